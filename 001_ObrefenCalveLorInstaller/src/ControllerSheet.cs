/*
 * Builds and drives the installer's wizard window. The constructor reads the controller ini to
 * choose a configuration and adds the startup pages, and AddWizardPages later appends the rest of
 * the page sequence from the shared GlobalData settings. Page-adding calls may come from other
 * threads, so they are marshalled onto the UI thread with Invoke. Cancel and close requests go to
 * the active page first; if that page lets them through, the user is moved to the last page
 * instead of the window closing. The window also answers the shell's QueryCancelAutoPlay message
 * so that AutoPlay is suppressed while it is open.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Properties;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Licensing;

namespace Obrefen.CalveLor.Installer {
    public class ControllerSheet : Wizard.WizardSheet {
        private delegate void AddSingleWizardPageCallback(Wizard.WizardPage pageToAdd);

        private delegate void AddWizardPagesCallback();
        
        private IContainer components;

        private readonly GlobalData data = GlobalData.Instance;

        private readonly InstallerLog log = Program.ApplicationLog;

        /// <summary>
        /// Message ID returned by RegisterWindowMessage. A value of 0 means it is not registered
        /// yet, so WndProc registers it lazily.
        /// </summary>
        private uint queryCancelAutoPlay;

        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        ///     Constructor
        /// </summary>
        public ControllerSheet() {
            InitializeComponent();

            string controllerIni = GlobalData.Instance.ControllerIni;
            // A missing ini is fatal: ConfigurationString is cleared, the miss is logged, and the
            // FileNotFoundException aborts construction.
            if (File.Exists(controllerIni)) {
                log.WriteLine("Using controller ini: {0}", controllerIni);
                // Reads the Configuration key of the controller section, passing "None" as the
                // default.
                GlobalData.Instance.ConfigurationString =
                    utils.ReadPrivateProfileString(
                        "controller", "Configuration", "None", controllerIni);
            } else {
                GlobalData.Instance.ConfigurationString = string.Empty;
                log.WriteLine("INFO: Unable to locate controller ini file.");
                throw new FileNotFoundException(Resources.IDS_ERROR_FATALINIT);
            }

            // Bootstrap retrofit mode needs three things: no /UNINSTALL and no /SilentRemove
            // anywhere in the command line (checked as case-insensitive substrings), and a
            // configuration string equal to BootStrap in any case. AddWizardPages reads the
            // resulting flag to insert WelcomeBootstrapMode.
            if (Environment.CommandLine.IndexOf("/UNINSTALL", StringComparison.OrdinalIgnoreCase) < 0 &&
                Environment.CommandLine.IndexOf("/SilentRemove", StringComparison.OrdinalIgnoreCase) < 0 &&
                GlobalData.Instance.ConfigurationString.Equals("BootStrap", StringComparison.OrdinalIgnoreCase)) {
                GlobalData.Instance.BootstrapRetrofitMode = true;
                Pages.Add(new StartupBootStrapMode());
            }

            Pages.Add(new Startup());
        }

        /// <summary>
        ///     WindowsForms.Control.Invoke
        /// </summary>
        public override void AddSingleWizardPage(Wizard.WizardPage pageToAdd) {
            // Off the UI thread, this re-enters the same method on the UI thread through a
            // delegate. Invoke blocks until the page has been added.
            if (InvokeRequired) {
                AddSingleWizardPageCallback d = AddSingleWizardPage;
                Invoke(d, new object[] {pageToAdd});
            } else Pages.Add(pageToAdd);
        }

        /// <summary>
        ///     WindowsForms.Control.Invoke
        /// </summary>
        public override void AddWizardPages() {
            if (InvokeRequired) {
                AddWizardPagesCallback d = AddWizardPages;
                Invoke(d);
            } else {
                // There are three outcomes. A non-Remove mode with a configuration gets the full
                // sequence, Remove mode uses AddWizardPagesForRemove, and a non-Remove mode with
                // configuration None gets only Finish.
                if ((data.InstallationMode != GlobalData.InstallMode.Remove) &&
                    (data.Configuration != GlobalData.Config.None)) {
                    // A Restarting controller skips the interactive front pages and resumes at
                    // Preparation. Example: Express, not restarting, no bootstrap adds 8 front
                    // pages plus the 6 pages from Preparation to Finish, 14 in all, and raises
                    // ConfigurePagesCount by 7. When restarting, only the 6 pages are added and
                    // the count rises by 6.
                    if (data.ControllerMode != GlobalData.ControlMode.Restarting) {
                        if (GlobalData.Instance.BootstrapRetrofitMode)
                            Pages.Add(new WelcomeBootstrapMode());

                        Pages.Add(new Initialization());
                        Pages.Add(new StatusDisplay());
                        Pages.Add(new Welcome());

                        if (data.Configuration == GlobalData.Config.Express ||
                            data.Configuration == GlobalData.Config.PrintManagerApp ||
                            data.Configuration == GlobalData.Config.PrintManagerApp ||
                            data.Configuration == GlobalData.Config.MakeReady)
                            Pages.Add(new Eula());

                        if (data.Configuration == GlobalData.Config.MakeReady ||
                            data.Configuration == GlobalData.Config.PrintManagerApp)
                            Pages.Add(new LicenseMgr(log, utils));

                        if (data.Configuration == GlobalData.Config.MakeReady)
                            Pages.Add(new OptionsInstall());

                        if (data.Configuration == GlobalData.Config.MakeReady)
                            Pages.Add(new CopyrightManagement());

                        if (data.Configuration == GlobalData.Config.Express)
                            Pages.Add(new TemplateSelection());

                        Pages.Add(new DestinationFolder());
                        Pages.Add(new ReadyToInstall());
                        Pages.Add(new LegacyCleaner());
                        // The whole front block counts as one step of ConfigurePagesCount, while
                        // each page after it adds one.
                        ConfigurePagesCount += 1;
                    }

                    Pages.Add(new Preparation());
                    ConfigurePagesCount += 1;

                    Pages.Add(new ProductRemove());
                    ConfigurePagesCount += 1;

                    Pages.Add(new ProductInstall());
                    ConfigurePagesCount += 1;

                    Pages.Add(new ProductConfigure());
                    ConfigurePagesCount += 1;

                    Pages.Add(new ProductFinalize());
                    ConfigurePagesCount += 1;

                    // Finish must stay the last page added, because OnQueryCancel jumps to index
                    // Pages.Count - 1.
                    Pages.Add(new Finish());
                    ConfigurePagesCount += 1;
                    return;
                }

                if (data.InstallationMode == GlobalData.InstallMode.Remove) AddWizardPagesForRemove();
                else Pages.Add(new Finish());
            }
        }

        /// <summary>
        ///     WindowsForms.Form.OnQueryCancel
        /// </summary>
        protected override void OnQueryCancel(CancelEventArgs e) {

            // Send an OnQueryCancel event to the active wizard page
            ActivePage.OnQueryCancel(e);
            // The sheet acts only when the active page did not veto. It then cancels the close
            // itself and sends the user to the last page.
            if (!e.Cancel) {
                // Do not allow the wizard to close until the ending page.
                e.Cancel = true;

                // Put the user on the end page.
                SetActivePage(Pages.Count - 1);
            }
        }

        /// <summary>
        ///     WindowsForms.Form.WndProc
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m) {
            // The base handler runs first, so for the AutoPlay message the Result set afterwards
            // overrides whatever the base handler produced.
            base.WndProc(ref m);

            // While the stored ID is still 0, registration is retried on every incoming message.
            if (queryCancelAutoPlay == 0) queryCancelAutoPlay = NativeMethods.RegisterWindowMessage("QueryCancelAutoPlay");
            // A non-zero result for QueryCancelAutoPlay tells the shell to cancel AutoPlay.
            if (m.Msg == queryCancelAutoPlay) m.Result = new IntPtr(1);
        }

        /// <summary>
        ///     Adds the appropriate wizard pages to the collection.
        /// </summary>
        private void AddWizardPagesForRemove() {
            // The remove sequence adds six pages. Only ProductRemove and Finish raise
            // ConfigurePagesCount, so it goes up by 2 in total.
            Pages.Add(new Initialization());
            Pages.Add(new StatusDisplay());
            Pages.Add(new Welcome());
            Pages.Add(new OptionsRemove());
            Pages.Add(new ProductRemove());
            ConfigurePagesCount += 1;
            Pages.Add(new Finish());
            ConfigurePagesCount += 1;
        }


        /// <summary>
        ///     WindowsForms.Form.Closing
        /// </summary>
        private void ControllerSheetClosing(object sender, CancelEventArgs e) {
            // With Cancel disabled the window cannot be closed at all. With Cancel enabled but
            // Finish disabled, the close goes through OnQueryCancel. Once Finish is enabled, the
            // close proceeds.
            if (!CancelButton.Enabled) e.Cancel = true;
            // do not allow close unless the finish button is enabled
            else if (!FinishButton.Enabled)
                    OnQueryCancel(e);
        }

        /// <summary>
        ///     WindowsForms.Form.Load
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"),
        SuppressMessage("Microsoft.Reliability", "CA2202:Do not dispose objects multiple times")]
        private void ControllerSheetLoad(object sender, EventArgs e) {
            // Caption and button labels are set at load time, and Refresh repaints them with the
            // new texts.
            Text = "CalveLor";
            BackButton.Text = Resources.IDS_BUTTON_BACK;
            NextButton.Text = Resources.IDS_BUTTON_NEXT;
            CancelButton.Text = Resources.IDS_BUTTON_CANCEL;
            FinishButton.Text = Resources.IDS_BUTTON_FINISH;
            Refresh();
        }

        /// <summary>
        ///     WindowsForms.Form.Dispose
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Designer generated method.
        /// </summary>
        [SuppressMessage(
        "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void InitializeComponent() {
            SuspendLayout();
            // ControllerSheet
            AcceptButton = NextButton;
            AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            ClientSize = new System.Drawing.Size(500, 361);
            HelpButton = true;
            Name = "ControllerSheet";
            Closing += ControllerSheetClosing;
            Load += ControllerSheetLoad;
            ResumeLayout(false);
        }
    }
}
