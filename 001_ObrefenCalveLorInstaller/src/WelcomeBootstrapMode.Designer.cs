#pragma warning disable 1591  // Disable "missing XML comments" warnings
namespace Obrefen.CalveLor.Installer
{
    partial class WelcomeBootstrapMode
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label message;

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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.message = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(24, 80);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // message
            // 
            this.message.Location = new System.Drawing.Point(104, 80);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(370, 120);
            this.message.TabIndex = 2;
            this.message.Text = "message";
            // 
            // WelcomeBootstrapMode
            // 
            this.Controls.Add(this.message);
            this.Controls.Add(this.pictureBox1);
            this.Name = "WelcomeBootstrapMode";
            this.Load += new System.EventHandler(this.WelcomeBootstrapModeLoad);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.WelcomeBootstrapModeQueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomeBootstrapModeSetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.WelcomeBootstrapModeWizardNext);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.message, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
