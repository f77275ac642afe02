/*
 * Shows a wizard page where the user picks the bootstrap product from a single visible radio
 * button. Load enables that button only when the platform check passes, and developer mode can
 * enable it anyway. Checking it stores "SARMS" as the configuration string in GlobalData and
 * enables Next. Pressing Next turns on the bootstrap retrofit flag and logs the string. A cancel
 * the user confirms sets the Canceled status and jumps to a newly added Finish page.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public partial class StartupBootStrapMode : WizardFullPage
    {
        #region Private Members

        /// <summary>
        /// Both helpers are read from Program's static properties when the page is constructed, so
        /// they must already be set by then.
        /// </summary>
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        #endregion

        #region Public Constructors

        public StartupBootStrapMode()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// CheckedChanged fires when the button is unchecked as well as when it is checked, and
        /// this handler sets the string and enables Next either way.
        /// </summary>
        private void RadioButtonRemoteManagementServerCheckedChanged(object sender, EventArgs e)
        {
            GlobalData.Instance.ConfigurationString = "SARMS";
            EnableWizardButton(WizardButtons.Next, true);
        }

        /// <summary>
        /// This overrides the Enabled value that Load took from the platform check, so an
        /// unsupported platform can still be chosen.
        /// </summary>
        private void StartupBootStrapModeEnableDeveloperMode(object sender, WizardEnableEventArgs e)
        {
            radioButtonRemoteManagementServer.Enabled = true;
            groupBox1.Refresh();
            MessageBox.Show(this, "Developer Mode. This is not a supported Installation.", "CalveLor Bootstrap Program", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            log.WriteLine("Developer Override: Bootstrap product selection allowed for non-supported configuration.");
        }

        private void StartupBootStrapModeLoad(object sender, EventArgs e)
        {
            Initialization init = new Initialization();
            title.Text = Obrefen.CalveLor.Installer.Properties.Resources.IDS_INSTALLER_NAME;
            message.Text = Obrefen.CalveLor.Installer.Properties.Resources.IDS_BOOTSTRAP_SELECT;
            groupBox1.Text = string.Empty;
            // The hidden button is selected instead of the product button, so the product button
            // is not the one that gets the selection on load.
            radioButtonNoSelection.Visible = false;
            radioButtonNoSelection.Select();

            radioButtonRemoteManagementServer.Text = Properties.Resources.IDS_PRODUCT_NAME_SARMS;
            // The button is enabled only when Initialization reports that the standalone
            // configuration is supported on the current operating system.
            radioButtonRemoteManagementServer.Enabled = init.IsPlatformSupported(GlobalData.Config.StandaloneRms, GlobalData.Instance.OperatingSystem);

            groupBox1.Refresh();
        }

        private void StartupBootStrapModeQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());
            // CancelEventArgs.Cancel set to true blocks the cancel, so the branch below runs only
            // when ConfirmCancelEvent returns false and the cancel goes ahead.
            e.Cancel = utils.ConfirmCancelEvent();

            if (!e.Cancel)
            {
                StatusCode.Instance.Code = StatusCode.Canceled;
                AddSingleWizardPage(new Finish());
                SetActivePage("Finish");
            }
            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void StartupBootStrapModeSetActive(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            EnableAllWizardButtons(false);
            EnableWizardButton(WizardButtons.Back, true);
            // Next follows the button's current state, so returning to this page with the product
            // already checked leaves Next usable.
            EnableWizardButton(WizardButtons.Next, radioButtonRemoteManagementServer.Checked);
            SetTopmostWindow(true);
            Console.Beep();
            Console.Beep();

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void StartupBootStrapModeWizardNext(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            // The configuration string logged below is the one set by the CheckedChanged handler,
            // so it is present only if the button was checked.
            GlobalData.Instance.BootstrapRetrofitMode = true;
            
            log.WriteLine("bootstrap mode configuration string: " + GlobalData.Instance.ConfigurationString);
            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        #endregion
    }
}
