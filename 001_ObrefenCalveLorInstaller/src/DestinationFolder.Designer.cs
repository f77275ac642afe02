namespace Obrefen.CalveLor.Installer
{
    partial class DestinationFolder
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DestinationFolder));
            this.changeButton = new System.Windows.Forms.Button();
            this.selectedInstallDirectory = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cpaInstallDirectory = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.changeButtonCpa = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // changeButton
            // 
            resources.ApplyResources(this.changeButton, "changeButton");
            this.changeButton.Name = "changeButton";
            this.changeButton.Click += new System.EventHandler(this.ChangeButtonClick);
            // 
            // selectedInstallDirectory
            // 
            this.selectedInstallDirectory.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.selectedInstallDirectory, "selectedInstallDirectory");
            this.selectedInstallDirectory.Name = "selectedInstallDirectory";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.selectedInstallDirectory);
            this.groupBox1.Controls.Add(this.changeButton);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cpaInstallDirectory
            // 
            resources.ApplyResources(this.cpaInstallDirectory, "cpaInstallDirectory");
            this.cpaInstallDirectory.Name = "cpaInstallDirectory";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.changeButtonCpa);
            this.groupBox2.Controls.Add(this.cpaInstallDirectory);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // changeButtonCpa
            // 
            resources.ApplyResources(this.changeButtonCpa, "changeButtonCpa");
            this.changeButtonCpa.MaximumSize = new System.Drawing.Size(425, 30);
            this.changeButtonCpa.Name = "changeButtonCpa";
            this.changeButtonCpa.Click += new System.EventHandler(this.ChangeButtonCpaClick);
            // 
            // DestinationFolder
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "DestinationFolder";
            this.Load += new System.EventHandler(this.DestinationFolderLoad);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.DestinationFolderQueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.DestinationFolderSetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.DestinationFolderWizardNext);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label selectedInstallDirectory;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button changeButton;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label cpaInstallDirectory;
        private System.Windows.Forms.Button changeButtonCpa;

    }
}
