#pragma warning disable 1591  // Disable "missing XML comments" warnings
namespace Obrefen.CalveLor.Installer
{
    partial class OptionsInstall
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox remoteJobManagerClientCheckBox;
        private System.Windows.Forms.CheckBox remoteSubmissionClientCheckBox;
        private System.Windows.Forms.GroupBox optionsGroupBox;
        private System.Windows.Forms.GroupBox cmsGroupBox;
        private System.Windows.Forms.RadioButton cmsServerRadioButton;
        private System.Windows.Forms.RadioButton cmsClientRadioButton;
        private System.Windows.Forms.RadioButton cmsNoneRadioButton;
        private System.Windows.Forms.TextBox cmsServerAddress;
        private System.Windows.Forms.Label cmsServerAddrLbl;
        private System.Windows.Forms.HelpProvider helpProvider1;
        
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsInstall));
            this.remoteJobManagerClientCheckBox = new System.Windows.Forms.CheckBox();
            this.remoteSubmissionClientCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsGroupBox = new System.Windows.Forms.GroupBox();
            this.cmsGroupBox = new System.Windows.Forms.GroupBox();
            this.cmsServerAddrLbl = new System.Windows.Forms.Label();
            this.cmsServerAddress = new System.Windows.Forms.TextBox();
            this.cmsNoneRadioButton = new System.Windows.Forms.RadioButton();
            this.cmsServerRadioButton = new System.Windows.Forms.RadioButton();
            this.cmsClientRadioButton = new System.Windows.Forms.RadioButton();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.cmsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // remoteJobManagerClientCheckBox
            // 
            resources.ApplyResources(this.remoteJobManagerClientCheckBox, "remoteJobManagerClientCheckBox");
            this.remoteJobManagerClientCheckBox.Name = "remoteJobManagerClientCheckBox";
            this.remoteJobManagerClientCheckBox.CheckedChanged += new System.EventHandler(this.RemoteJobManagerClientCheckBoxCheckedChanged);
            // 
            // remoteSubmissionClientCheckBox
            // 
            resources.ApplyResources(this.remoteSubmissionClientCheckBox, "remoteSubmissionClientCheckBox");
            this.remoteSubmissionClientCheckBox.Name = "remoteSubmissionClientCheckBox";
            this.remoteSubmissionClientCheckBox.CheckedChanged += new System.EventHandler(this.RemoteSubmissionClientCheckBoxCheckedChanged);
            // 
            // optionsGroupBox
            // 
            resources.ApplyResources(this.optionsGroupBox, "optionsGroupBox");
            this.optionsGroupBox.Name = "optionsGroupBox";
            this.optionsGroupBox.TabStop = false;
            // 
            // cmsGroupBox
            // 
            this.cmsGroupBox.Controls.Add(this.cmsServerAddrLbl);
            this.cmsGroupBox.Controls.Add(this.cmsServerAddress);
            this.cmsGroupBox.Controls.Add(this.cmsNoneRadioButton);
            this.cmsGroupBox.Controls.Add(this.cmsServerRadioButton);
            this.cmsGroupBox.Controls.Add(this.cmsClientRadioButton);
            resources.ApplyResources(this.cmsGroupBox, "cmsGroupBox");
            this.cmsGroupBox.Name = "cmsGroupBox";
            this.cmsGroupBox.TabStop = false;
            // 
            // cmsServerAddrLbl
            // 
            resources.ApplyResources(this.cmsServerAddrLbl, "cmsServerAddrLbl");
            this.cmsServerAddrLbl.Name = "cmsServerAddrLbl";
            // 
            // cmsServerAddress
            // 
            this.helpProvider1.SetHelpString(this.cmsServerAddress, resources.GetString("cmsServerAddress.HelpString"));
            resources.ApplyResources(this.cmsServerAddress, "cmsServerAddress");
            this.cmsServerAddress.Name = "cmsServerAddress";
            this.helpProvider1.SetShowHelp(this.cmsServerAddress, ((bool)(resources.GetObject("cmsServerAddress.ShowHelp"))));
            // 
            // cmsNoneRadioButton
            // 
            resources.ApplyResources(this.cmsNoneRadioButton, "cmsNoneRadioButton");
            this.cmsNoneRadioButton.Name = "cmsNoneRadioButton";
            this.cmsNoneRadioButton.CheckedChanged += new System.EventHandler(this.CmsNoneRadioButtonCheckedChanged);
            // 
            // cmsServerRadioButton
            // 
            resources.ApplyResources(this.cmsServerRadioButton, "cmsServerRadioButton");
            this.cmsServerRadioButton.Name = "cmsServerRadioButton";
            this.cmsServerRadioButton.CheckedChanged += new System.EventHandler(this.CmsServerRadioButtonCheckedChanged);
            // 
            // cmsClientRadioButton
            // 
            resources.ApplyResources(this.cmsClientRadioButton, "cmsClientRadioButton");
            this.cmsClientRadioButton.Name = "cmsClientRadioButton";
            this.cmsClientRadioButton.CheckedChanged += new System.EventHandler(this.CmsClientRadioButtonCheckedChanged);
            // 
            // OptionsInstall
            // 
            this.Controls.Add(this.cmsGroupBox);
            this.Controls.Add(this.remoteJobManagerClientCheckBox);
            this.Controls.Add(this.remoteSubmissionClientCheckBox);
            this.Controls.Add(this.optionsGroupBox);
            resources.ApplyResources(this, "$this");
            this.Name = "Options";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.OptionsInstallQueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.OptionsInstallWizardBack);
            this.Load += new System.EventHandler(this.OptionsInstallLoad);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.OptionsInstallWizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.OptionsInstallSetActive);
            this.Controls.SetChildIndex(this.optionsGroupBox, 0);
            this.Controls.SetChildIndex(this.remoteSubmissionClientCheckBox, 0);
            this.Controls.SetChildIndex(this.remoteJobManagerClientCheckBox, 0);
            this.Controls.SetChildIndex(this.cmsGroupBox, 0);
            this.cmsGroupBox.ResumeLayout(false);
            this.cmsGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
