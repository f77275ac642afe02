/*
 * Collects the database account password and proxy settings for one wizard page and stores them in
 * the shared GlobalData singleton. Load sets the captions from resources, then refills the fields
 * from the stored server INI file, decrypting the saved database password. SetActive passes
 * straight through the page when the configuration is not Server, and that choice is kept for the
 * Next handler. Next checks the entered account, offers to accept a password that differs from the
 * existing one, checks local account policy, and writes the password and proxy values into
 * GlobalData.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Properties;


namespace Obrefen.CalveLor.Installer
{
    public partial class CopyrightManagement : WizardBannerPage
    {
        #region Private Members

        /// <summary>
        /// Shared with the other pages: this page reads CmsDbUserName and CmsConfiguration, and
        /// writes CmsDbPassword and the three proxy values.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly UserGroup usrGrp = Program.UserGroupSupport;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;
        /// <summary>
        /// Once the user agrees to a password change, this stays true for the life of the page, so
        /// later Next presses no longer ask about ExistingPasswordNotMatched.
        /// </summary>
        private bool changePassword = false;
        /// <summary>
        /// Set by SetActive and read by WizardNext; true means the page is being passed through and
        /// no account is checked.
        /// </summary>
        private bool skipAccountValidation = false;

        #endregion

        #region Public Constructors
        public CopyrightManagement()
        {
            // The designer help strings are placeholders; the calls below overwrite them with
            // resource texts.
            InitializeComponent();

            // set default help text
            helpProvider1.SetHelpString(dbUserNameTextBox, Resources.IDS_CMS_HELP_ACCOUNT);
            helpProvider1.SetHelpString(dbUserPasswordTextBox1, Resources.IDS_CMS_HELP_PASSWORD);
            helpProvider1.SetHelpString(dbUserPasswordTextBox2, Resources.IDS_CMS_HELP_PASSWORD);
            helpProvider1.SetHelpString(proxyServerTextBox, Resources.IDS_CMS_HELP_PROXYSERVER);
            helpProvider1.SetHelpString(proxyPasswordTextBox, Resources.IDS_CMS_HELP_PROXYPASSWORD);
            helpProvider1.SetHelpString(proxyUserTextBox, Resources.IDS_CMS_HELP_PROXYUSER);
        }
        #endregion

        #region Event Handlers
        private void CopyrightManagementLoad( object sender, EventArgs e )
        {
            //
            // Populate the fields here...
            //

            Banner.Title = Resources.IDS_CMS_TITLE;
            Banner.Subtitle = Resources.IDS_CMS_SUBTITLE;

            // Texts
            groupBox1.Text = Resources.IDS_CMS_GROUPBOX1;
            dbUserNameLabel.Text = Resources.IDS_CMS_DBADMINNAME;
            passwordLabel.Text = Resources.IDS_CMS_DBPASSWORD;
            passwordReenterLabel.Text = Resources.IDS_CMS_DBPASSWORDAGAIN;
            groupBox2.Text = Resources.IDS_CMS_GROUPBOX2;
            proxyServerLabel.Text = Resources.IDS_CMS_PROXYSERVER;
            proxyUserLabel.Text = Resources.IDS_CMS_PROXYUSER;
            proxyPasswordLabel.Text = Resources.IDS_CMS_PROXYPASSWORD;
            
            //
            //  ALWAYS THIS USER ACCOUNT FOR CMS DATABASE
            //

            dbUserNameTextBox.Text = data.CmsDbUserName;
            // The account name always comes from GlobalData and cannot be edited. The password
            // boxes are cleared here, but the settings load at the end refills them.
            dbUserNameTextBox.Enabled = false;
            dbUserPasswordTextBox1.Text = string.Empty;
            dbUserPasswordTextBox2.Text = string.Empty;

            // clean out the fields
            proxyServerTextBox.Text = string.Empty;
            proxyUserTextBox.Text = string.Empty;
            proxyPasswordTextBox.Text = string.Empty;
            // Must run after the clearing above so stored values win. A missing INI key yields an
            // empty field through the string.Empty default.
            LoadPreviousCopyrightManagementSettings();
        }

        private void CopyrightManagementQueryCancel( object sender, CancelEventArgs e )
        {
            log.TraceEnter( MethodBase.GetCurrentMethod() );

            // Cancel is set from the user's confirmation, so the wizard stays open when it returns
            // false.
            e.Cancel = utils.ConfirmCancelEvent();

            log.TraceExit( MethodBase.GetCurrentMethod() );
        }

        private void CopyrightManagementSetActive( object sender, CancelEventArgs e )
        {
            log.TraceEnter( MethodBase.GetCurrentMethod() );

            // Reset on every activation so an earlier skip does not carry over if the
            // configuration has since changed.
            skipAccountValidation = false;
            this.SetWizardButtons( 
                Wizard.WizardButtons.Back | 
                Wizard.WizardButtons.Next | 
                Wizard.WizardButtons.Cancel );
            EnableAllWizardButtons( true );
            // For any configuration other than Server, the last button is pressed again. Arriving
            // by Next moves on, and arriving by Back moves further back.
            if ( data.CmsConfiguration != GlobalData.CmsConfig.Server )
            {
                log.WriteLine( "***** Skipping Copyright Management Server Configuration." );
                skipAccountValidation = true;
                EnableAllWizardButtons( true );
                PressButton( LastButtonPressed );
            }

            log.TraceExit( MethodBase.GetCurrentMethod() );
        }

        private void CopyrightManagementWizardBack( object sender, WizardPageEventArgs e )
        {
            log.TraceEnter( MethodBase.GetCurrentMethod() );

            log.TraceExit( MethodBase.GetCurrentMethod() );
        }

        private void CopyrightManagementWizardNext( object sender, WizardPageEventArgs e )
        {
            log.TraceEnter( MethodBase.GetCurrentMethod() );

            Cursor = Cursors.WaitCursor;
            if ( skipAccountValidation )
            {
                // The password is cleared so a value loaded from the INI file is not kept for a
                // configuration that does not use it.
                data.CmsDbPassword = string.Empty;
            }
            else
            {
                string errMsg;
                UserGroup.Status status;
                //
                // validate new user account
                //
                status = usrGrp.CheckUserInformation(
                    dbUserNameTextBox.Text.Trim(),
                    dbUserPasswordTextBox1.Text.Trim(),
                    dbUserPasswordTextBox2.Text.Trim(),
                    out errMsg );
                // ExistingPasswordNotMatched is the only failure the user can override. Yes turns
                // it into Success, while No blocks navigation and returns before the proxy values
                // below are stored.
                if ( status == UserGroup.Status.ExistingPasswordNotMatched && !changePassword )
                {
                    Banner.SubtitleColor = Color.Yellow;
                    Banner.Subtitle = errMsg;
                    Banner.Refresh();
                    System.Console.Beep();
                    System.Console.Beep();

                    if ( MessageBox.Show( this, Resources.IDS_PASWRD_CHANGE, data.ProductInstallerName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2 ) == DialogResult.Yes )
                    {
                        status = UserGroup.Status.Success;
                        changePassword = true;
                    }
                    else
                    {
                        e.Cancel = true;
                        Cursor = Cursors.Default;
                        return;
                    }
                }
                // The policy check runs only when the account check passed or was overridden, and
                // its errMsg replaces the earlier one.
                if ( status == UserGroup.Status.Success )
                {
                    status = usrGrp.CheckLocalAccountPolicy(
                        dbUserNameTextBox.Text.Trim(),
                        dbUserPasswordTextBox1.Text.Trim(),
                        out errMsg );
                }
                // On any failure the banner shows errMsg in yellow with two beeps, e.Cancel keeps
                // the wizard on this page, and CmsDbPassword keeps its earlier value.
                if ( status == UserGroup.Status.Success )
                {
                    data.CmsDbPassword = dbUserPasswordTextBox1.Text.Trim();
                }
                else
                {
                    Banner.SubtitleColor = Color.Yellow;
                    Banner.Subtitle = errMsg;
                    Banner.Refresh();
                    System.Console.Beep();
                    System.Console.Beep();
                    e.Cancel = true;
                }
            }
            Cursor = Cursors.Default;
            // update the global settings
            data.CmsProxyServer = proxyServerTextBox.Text.Trim();
            data.CmsProxyUserName = proxyUserTextBox.Text.Trim();
            data.CmsProxyPassword = proxyPasswordTextBox.Text.Trim();

            log.TraceExit( MethodBase.GetCurrentMethod() );
        }
        #endregion

        #region Private Functions

        private void LoadPreviousCopyrightManagementSettings()
        {
            log.TraceEnter( MethodBase.GetCurrentMethod() );
            // The DBPassword key in the CmsConfiguration section holds the encrypted password. A
            // missing key gives an empty string, which skips decryption.
            string encryptedPassword = utils.ReadPrivateProfileString(
                "CmsConfiguration", "DBPassword", string.Empty, 
                GlobalData.CmsServerIni );
            // Any decryption exception is logged and leaves an empty password, so the page still
            // loads.
            try
            {
                data.CmsDbPassword = string.IsNullOrEmpty( encryptedPassword ) ? string.Empty
                    : NativeMethods.getDecryptedString( encryptedPassword );
            }
            catch ( Exception ex )
            {
                data.CmsDbPassword = string.Empty;
                log.WriteLine( "Could not DecryptPassword: {0}", ex.Message );
            }
            dbUserNameTextBox.Text = data.CmsDbUserName;
            // Both boxes get the same value, so a password restored from the INI file already
            // matches its re-entry field.
            dbUserPasswordTextBox1.Text = data.CmsDbPassword;
            dbUserPasswordTextBox2.Text = data.CmsDbPassword;
            proxyServerTextBox.Text = utils.ReadPrivateProfileString(
                "CmsConfiguration", "ProxyServer", string.Empty,
                GlobalData.CmsServerIni );
            proxyUserTextBox.Text = utils.ReadPrivateProfileString(
                "CmsConfiguration", "ProxyUserName", string.Empty,
                GlobalData.CmsServerIni );
            // The proxy password is read as stored, with no decryption, unlike the database
            // password above.
            proxyPasswordTextBox.Text = utils.ReadPrivateProfileString(
                "CmsConfiguration", "ProxyPassword", string.Empty,
                GlobalData.CmsServerIni );
            log.TraceExit( MethodBase.GetCurrentMethod() );
        }
        #endregion
    }
}
