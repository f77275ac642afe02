#pragma warning disable 1591  // Disable "missing XML comments" warnings
namespace Obrefen.CalveLor.Installer
{
    partial class Welcome
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelNext;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelAttention;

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
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelNext = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelAttention = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(20, 72);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(450, 80);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.Text = "labelMessage";
            // 
            // labelNext
            // 
            this.labelNext.Location = new System.Drawing.Point(20, 160);
            this.labelNext.Name = "labelNext";
            this.labelNext.Size = new System.Drawing.Size(450, 40);
            this.labelNext.TabIndex = 2;
            this.labelNext.Text = "labelNext";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(24, 210);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // labelAttention
            // 
            this.labelAttention.Location = new System.Drawing.Point(64, 210);
            this.labelAttention.Name = "labelAttention";
            this.labelAttention.Size = new System.Drawing.Size(400, 80);
            this.labelAttention.TabIndex = 4;
            this.labelAttention.Text = "labelAttention";
            // 
            // Welcome
            // 
            this.Controls.Add(this.labelAttention);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelNext);
            this.Controls.Add(this.labelMessage);
            this.Name = "Welcome";
            this.Load += new System.EventHandler(this.WelcomeLoad);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.WelcomeQueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomeSetActive);
            this.Controls.SetChildIndex(this.labelMessage, 0);
            this.Controls.SetChildIndex(this.labelNext, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.labelAttention, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
