namespace Obrefen.CalveLor.Installer
{
    partial class StartupBootStrapMode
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonNoSelection = new System.Windows.Forms.RadioButton();
            this.radioButtonRemoteManagementServer = new System.Windows.Forms.RadioButton();
            this.title = new System.Windows.Forms.Label();
            this.message = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonNoSelection);
            this.groupBox1.Controls.Add(this.radioButtonRemoteManagementServer);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(160, 115);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(330, 187);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // radioButtonNoSelection
            // 
            this.radioButtonNoSelection.AutoEllipsis = true;
            this.radioButtonNoSelection.Location = new System.Drawing.Point(8, 164);
            this.radioButtonNoSelection.Name = "radioButtonNoSelection";
            this.radioButtonNoSelection.Size = new System.Drawing.Size(315, 17);
            this.radioButtonNoSelection.TabIndex = 9;
            this.radioButtonNoSelection.TabStop = true;
            this.radioButtonNoSelection.Text = "radioButtonNoSelection";
            this.radioButtonNoSelection.UseVisualStyleBackColor = true;
            // 
            // radioButtonRemoteManagementServer
            // 
            this.radioButtonRemoteManagementServer.AutoEllipsis = true;
            this.radioButtonRemoteManagementServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonRemoteManagementServer.Location = new System.Drawing.Point(8, 28);
            this.radioButtonRemoteManagementServer.Name = "radioButtonRemoteManagementServer";
            this.radioButtonRemoteManagementServer.Size = new System.Drawing.Size(315, 17);
            this.radioButtonRemoteManagementServer.TabIndex = 8;
            this.radioButtonRemoteManagementServer.TabStop = true;
            this.radioButtonRemoteManagementServer.Text = "Remote Management Server";
            this.radioButtonRemoteManagementServer.UseVisualStyleBackColor = true;
            this.radioButtonRemoteManagementServer.CheckedChanged += new System.EventHandler(this.RadioButtonRemoteManagementServerCheckedChanged);
            // 
            // title
            // 
            this.title.AutoSize = true;
            this.title.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.title.Location = new System.Drawing.Point(165, 10);
            this.title.MaximumSize = new System.Drawing.Size(320, 48);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(32, 16);
            this.title.TabIndex = 2;
            this.title.Text = "title";
            // 
            // message
            // 
            this.message.AutoSize = true;
            this.message.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.message.Location = new System.Drawing.Point(165, 55);
            this.message.MaximumSize = new System.Drawing.Size(320, 62);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(41, 15);
            this.message.TabIndex = 3;
            this.message.Text = "label1";
            // 
            // StartupBootStrapMode
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.message);
            this.Controls.Add(this.title);
            this.Controls.Add(this.groupBox1);
            this.Name = "StartupBootStrapMode";
            this.Load += new System.EventHandler(this.StartupBootStrapModeLoad);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.StartupBootStrapModeQueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.StartupBootStrapModeSetActive);
            this.EnableDeveloperMode += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardEnableEventArgs>(this.StartupBootStrapModeEnableDeveloperMode);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.StartupBootStrapModeWizardNext);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.title, 0);
            this.Controls.SetChildIndex(this.message, 0);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButtonRemoteManagementServer;
        private System.Windows.Forms.Label title;
        private System.Windows.Forms.Label message;
        private System.Windows.Forms.RadioButton radioButtonNoSelection;
    }
}
