namespace Obrefen.CalveLor.Installer
{
    partial class CopyrightManagement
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dbUserPasswordTextBox2 = new System.Windows.Forms.TextBox();
            this.passwordReenterLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.dbUserPasswordTextBox1 = new System.Windows.Forms.TextBox();
            this.dbUserNameTextBox = new System.Windows.Forms.TextBox();
            this.dbUserNameLabel = new System.Windows.Forms.Label();
            this.proxyPasswordTextBox = new System.Windows.Forms.TextBox();
            this.proxyUserTextBox = new System.Windows.Forms.TextBox();
            this.proxyServerTextBox = new System.Windows.Forms.TextBox();
            this.proxyPasswordLabel = new System.Windows.Forms.Label();
            this.proxyUserLabel = new System.Windows.Forms.Label();
            this.proxyServerLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.dbUserPasswordTextBox2 );
            this.groupBox1.Controls.Add( this.passwordReenterLabel );
            this.groupBox1.Controls.Add( this.passwordLabel );
            this.groupBox1.Controls.Add( this.dbUserPasswordTextBox1 );
            this.groupBox1.Controls.Add( this.dbUserNameTextBox );
            this.groupBox1.Controls.Add( this.dbUserNameLabel );
            this.groupBox1.Location = new System.Drawing.Point( 20, 72 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size( 460, 110 );
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // dbUserPasswordTextBox2
            // 
            this.helpProvider1.SetHelpString(this.dbUserPasswordTextBox2, "Re-enter Help");
            this.dbUserPasswordTextBox2.Location = new System.Drawing.Point( 214, 75 );
            this.dbUserPasswordTextBox2.Name = "dbUserPasswordTextBox2";
            this.dbUserPasswordTextBox2.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.dbUserPasswordTextBox2, true);
            this.dbUserPasswordTextBox2.Size = new System.Drawing.Size( 104, 21 );
            this.dbUserPasswordTextBox2.TabIndex = 6;
            this.dbUserPasswordTextBox2.Text = "dbUserPasswordTextBox2";
            // 
            // passwordReenterLabel
            // 
            this.passwordReenterLabel.Location = new System.Drawing.Point( 16, 75 );
            this.passwordReenterLabel.Name = "passwordReenterLabel";
            this.passwordReenterLabel.Size = new System.Drawing.Size( 120, 21 );
            this.passwordReenterLabel.TabIndex = 5;
            this.passwordReenterLabel.Text = "passwordReenterLabel";
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point( 16, 48 );
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size( 99, 21 );
            this.passwordLabel.TabIndex = 3;
            this.passwordLabel.Text = "passwordLabel";
            // 
            // dbUserPasswordTextBox1
            // 
            this.helpProvider1.SetHelpString(this.dbUserPasswordTextBox1, "Enter Help");
            this.dbUserPasswordTextBox1.Location = new System.Drawing.Point( 214, 48 );
            this.dbUserPasswordTextBox1.Name = "dbUserPasswordTextBox1";
            this.dbUserPasswordTextBox1.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.dbUserPasswordTextBox1, true);
            this.dbUserPasswordTextBox1.Size = new System.Drawing.Size( 104, 21 );
            this.dbUserPasswordTextBox1.TabIndex = 4;
            this.dbUserPasswordTextBox1.Text = "dbUserPasswordTextBox1";
            // 
            // dbUserNameTextBox
            // 
            this.helpProvider1.SetHelpString(this.dbUserNameTextBox, "DB Name Help");
            this.dbUserNameTextBox.Location = new System.Drawing.Point( 214, 21 );
            this.dbUserNameTextBox.Name = "dbUserNameTextBox";
            this.helpProvider1.SetShowHelp(this.dbUserNameTextBox, true);
            this.dbUserNameTextBox.Size = new System.Drawing.Size( 104, 21 );
            this.dbUserNameTextBox.TabIndex = 2;
            this.dbUserNameTextBox.Text = "dbUserNameTextBox";
            // 
            // dbUserNameLabel
            // 
            this.dbUserNameLabel.Location = new System.Drawing.Point( 16, 21 );
            this.dbUserNameLabel.Name = "dbUserNameLabel";
            this.dbUserNameLabel.Size = new System.Drawing.Size( 208, 21 );
            this.dbUserNameLabel.TabIndex = 1;
            this.dbUserNameLabel.Text = "dbUserNameLabel";
            // 
            // proxyPasswordTextBox
            // 
            this.helpProvider1.SetHelpString(this.proxyPasswordTextBox, "Password Help");
            this.proxyPasswordTextBox.Location = new System.Drawing.Point( 248, 72 );
            this.proxyPasswordTextBox.Name = "proxyPasswordTextBox";
            this.proxyPasswordTextBox.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.proxyPasswordTextBox, true);
            this.proxyPasswordTextBox.Size = new System.Drawing.Size( 192, 21 );
            this.proxyPasswordTextBox.TabIndex = 13;
            this.proxyPasswordTextBox.Text = "proxyPasswordTextBox";
            // 
            // proxyUserTextBox
            // 
            this.helpProvider1.SetHelpString(this.proxyUserTextBox, "User Help");
            this.proxyUserTextBox.Location = new System.Drawing.Point( 248, 48 );
            this.proxyUserTextBox.Name = "proxyUserTextBox";
            this.helpProvider1.SetShowHelp(this.proxyUserTextBox, true);
            this.proxyUserTextBox.Size = new System.Drawing.Size( 192, 21 );
            this.proxyUserTextBox.TabIndex = 11;
            this.proxyUserTextBox.Text = "proxyUserTextBox";
            // 
            // proxyServerTextBox
            // 
            this.helpProvider1.SetHelpString(this.proxyServerTextBox, "Server Help");
            this.proxyServerTextBox.Location = new System.Drawing.Point( 248, 24 );
            this.proxyServerTextBox.Name = "proxyServerTextBox";
            this.helpProvider1.SetShowHelp(this.proxyServerTextBox, true);
            this.proxyServerTextBox.Size = new System.Drawing.Size( 192, 21 );
            this.proxyServerTextBox.TabIndex = 9;
            this.proxyServerTextBox.Text = "proxyServerTextBox";
            // 
            // proxyPasswordLabel
            // 
            this.proxyPasswordLabel.Location = new System.Drawing.Point( 16, 72 );
            this.proxyPasswordLabel.Name = "proxyPasswordLabel";
            this.proxyPasswordLabel.Size = new System.Drawing.Size( 224, 23 );
            this.proxyPasswordLabel.TabIndex = 12;
            this.proxyPasswordLabel.Text = "proxyPasswordLabel";
            // 
            // proxyUserLabel
            // 
            this.proxyUserLabel.Location = new System.Drawing.Point( 16, 48 );
            this.proxyUserLabel.Name = "proxyUserLabel";
            this.proxyUserLabel.Size = new System.Drawing.Size( 224, 23 );
            this.proxyUserLabel.TabIndex = 10;
            this.proxyUserLabel.Text = "proxyUserLabel";
            // 
            // proxyServerLabel
            // 
            this.proxyServerLabel.Location = new System.Drawing.Point( 16, 24 );
            this.proxyServerLabel.Name = "proxyServerLabel";
            this.proxyServerLabel.Size = new System.Drawing.Size( 224, 23 );
            this.proxyServerLabel.TabIndex = 8;
            this.proxyServerLabel.Text = "proxyServerLabel";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add( this.proxyPasswordLabel );
            this.groupBox2.Controls.Add( this.proxyUserLabel );
            this.groupBox2.Controls.Add( this.proxyServerLabel );
            this.groupBox2.Controls.Add( this.proxyUserTextBox );
            this.groupBox2.Controls.Add( this.proxyPasswordTextBox );
            this.groupBox2.Controls.Add( this.proxyServerTextBox );
            this.groupBox2.Location = new System.Drawing.Point( 20, 192 );
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size( 460, 104 );
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "groupBox2";
            // 
            // CopyrightManagement
            // 
            this.Controls.Add( this.groupBox2 );
            this.Controls.Add( this.groupBox1 );
            this.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.Name = "CopyrightManagement";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.CopyrightManagementQueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.CopyrightManagementWizardBack);
            this.Load += new System.EventHandler(this.CopyrightManagementLoad);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.CopyrightManagementWizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.CopyrightManagementSetActive);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label proxyServerLabel;
        private System.Windows.Forms.Label proxyUserLabel;
        private System.Windows.Forms.Label proxyPasswordLabel;
        private System.Windows.Forms.TextBox proxyServerTextBox;
        private System.Windows.Forms.TextBox proxyUserTextBox;
        private System.Windows.Forms.TextBox proxyPasswordTextBox;
        private System.Windows.Forms.TextBox dbUserNameTextBox;
        private System.Windows.Forms.Label dbUserNameLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label passwordReenterLabel;
        private System.Windows.Forms.TextBox dbUserPasswordTextBox1;
        private System.Windows.Forms.TextBox dbUserPasswordTextBox2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.HelpProvider helpProvider1;
    }
}
