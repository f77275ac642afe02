#pragma warning disable 1591  // Disable "missing XML comments" warnings
namespace Obrefen.CalveLor.Installer
{
    partial class OptionsRemove
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxRemoveDatabase;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxRemoveDatabase = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxRemoveDatabase);
            this.groupBox1.Location = new System.Drawing.Point(20, 72);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(450, 79);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // checkBoxRemoveDatabase
            // 
            this.checkBoxRemoveDatabase.Location = new System.Drawing.Point(25, 31);
            this.checkBoxRemoveDatabase.Name = "checkBoxRemoveDatabase";
            this.checkBoxRemoveDatabase.Size = new System.Drawing.Size(400, 24);
            this.checkBoxRemoveDatabase.TabIndex = 0;
            this.checkBoxRemoveDatabase.Text = "checkBoxRemoveDatabase";
            this.checkBoxRemoveDatabase.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(24, 165);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(64, 165);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(400, 128);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";
            // 
            // OptionsRemove
            // 
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Name = "OptionsRemove";
            this.Load += new System.EventHandler(this.OptionsRemoveLoad);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler (this.OptionsRemoveQueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler (this.OptionsRemoveSetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs> (this.OptionsRemoveWizardNext);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        
    }
}
