namespace Obrefen.CalveLor.Installer
{
    partial class StatusDisplay
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pictureBox0 = new System.Windows.Forms.PictureBox();
            this.message0 = new System.Windows.Forms.Label();
            this.action0 = new System.Windows.Forms.Label();
            this.actionMessage0 = new System.Windows.Forms.Label();
            this.panel0 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.actionMessage1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.action1 = new System.Windows.Forms.Label();
            this.message1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.actionMessage2 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.action2 = new System.Windows.Forms.Label();
            this.message2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox0)).BeginInit();
            this.panel0.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox0
            // 
            this.pictureBox0.Location = new System.Drawing.Point(0, 0);
            this.pictureBox0.Name = "pictureBox0";
            this.pictureBox0.Size = new System.Drawing.Size(32, 32);
            this.pictureBox0.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox0.TabIndex = 1;
            this.pictureBox0.TabStop = false;
            // 
            // message0
            // 
            this.message0.Location = new System.Drawing.Point(41, 0);
            this.message0.Name = "message0";
            this.message0.Size = new System.Drawing.Size(419, 32);
            this.message0.TabIndex = 2;
            this.message0.Text = "message0";
            this.message0.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // action0
            // 
            this.action0.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.action0.Location = new System.Drawing.Point(41, 35);
            this.action0.Name = "action0";
            this.action0.Size = new System.Drawing.Size(75, 23);
            this.action0.TabIndex = 3;
            this.action0.Text = "action0abc";
            // 
            // actionMessage0
            // 
            this.actionMessage0.Location = new System.Drawing.Point(122, 35);
            this.actionMessage0.Name = "actionMessage0";
            this.actionMessage0.Size = new System.Drawing.Size(338, 42);
            this.actionMessage0.TabIndex = 4;
            this.actionMessage0.Text = "actionMessage0";
            // 
            // panel0
            // 
            this.panel0.Controls.Add(this.actionMessage0);
            this.panel0.Controls.Add(this.pictureBox0);
            this.panel0.Controls.Add(this.action0);
            this.panel0.Controls.Add(this.message0);
            this.panel0.Location = new System.Drawing.Point(20, 64);
            this.panel0.Name = "panel0";
            this.panel0.Size = new System.Drawing.Size(460, 80);
            this.panel0.TabIndex = 6;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.actionMessage1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.action1);
            this.panel1.Controls.Add(this.message1);
            this.panel1.Location = new System.Drawing.Point(20, 148);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(460, 80);
            this.panel1.TabIndex = 7;
            // 
            // actionMessage1
            // 
            this.actionMessage1.Location = new System.Drawing.Point(122, 35);
            this.actionMessage1.Name = "actionMessage1";
            this.actionMessage1.Size = new System.Drawing.Size(338, 42);
            this.actionMessage1.TabIndex = 4;
            this.actionMessage1.Text = "actionMessage1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // action1
            // 
            this.action1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.action1.Location = new System.Drawing.Point(41, 35);
            this.action1.Name = "action1";
            this.action1.Size = new System.Drawing.Size(75, 23);
            this.action1.TabIndex = 3;
            this.action1.Text = "action1";
            // 
            // message1
            // 
            this.message1.Location = new System.Drawing.Point(41, 0);
            this.message1.Name = "message1";
            this.message1.Size = new System.Drawing.Size(419, 32);
            this.message1.TabIndex = 2;
            this.message1.Text = "message1";
            this.message1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.actionMessage2);
            this.panel2.Controls.Add(this.pictureBox2);
            this.panel2.Controls.Add(this.action2);
            this.panel2.Controls.Add(this.message2);
            this.panel2.Location = new System.Drawing.Point(20, 232);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(460, 80);
            this.panel2.TabIndex = 8;
            // 
            // actionMessage2
            // 
            this.actionMessage2.Location = new System.Drawing.Point(122, 35);
            this.actionMessage2.Name = "actionMessage2";
            this.actionMessage2.Size = new System.Drawing.Size(338, 42);
            this.actionMessage2.TabIndex = 4;
            this.actionMessage2.Text = "actionMessage2";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            // 
            // action2
            // 
            this.action2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.action2.Location = new System.Drawing.Point(41, 35);
            this.action2.Name = "action2";
            this.action2.Size = new System.Drawing.Size(75, 23);
            this.action2.TabIndex = 3;
            this.action2.Text = "action2";
            // 
            // message2
            // 
            this.message2.Location = new System.Drawing.Point(41, 0);
            this.message2.Name = "message2";
            this.message2.Size = new System.Drawing.Size(419, 32);
            this.message2.TabIndex = 2;
            this.message2.Text = "message2";
            this.message2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // StatusDisplay
            // 
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel0);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "StatusDisplay";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.StatusDisplayQueryCancel);
            this.Load += new System.EventHandler(this.StatusDisplayLoad);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.StatusDisplaySetActive);
            this.EnableDeveloperMode += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardEnableEventArgs>(this.StatusDisplayEnableDeveloperMode);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.StatusDisplayWizardNext);
            this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.StatusDisplayWizardFinish);
            this.Controls.SetChildIndex(this.panel0, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.panel2, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox0)).EndInit();
            this.panel0.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox0;
        private System.Windows.Forms.Label message0;
        private System.Windows.Forms.Label action0;
        private System.Windows.Forms.Label actionMessage0;
        private System.Windows.Forms.Panel panel0;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label actionMessage1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label action1;
        private System.Windows.Forms.Label message1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label actionMessage2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label action2;
        private System.Windows.Forms.Label message2;
    }
}
