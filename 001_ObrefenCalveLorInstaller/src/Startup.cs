using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// This is the application init page.  Initialize and check pre-install requirements.
    /// </summary>
    public class Startup : WizardFullPage
    {
        // ====================================================================
        // Startup Page Logic ---
        // 
        // 1. This page runs in full-screen mode, (No title bar)
        // 2. This page start a background thread to perform the application initialization (page load).
        // 3. When the background thread completes, the next page is selected, or an error message shown.
        // 
        // ====================================================================

        // ====================================================================
        // Startup Page Initialization ---
        // Set title bar & wizard buttons & selectively delete registry entries.
        // ====================================================================

        #region Startup Page Initialization

        // user cancel exit code, no change to installed pkgs
        private const int CancelCode = 1610;
        // internal error sentinel value
        private const int ErrorCode = 1620;
        // success code
        private const int SuccessCode = 0;

        /// <summary>
        /// Specific entry point to the wizard page's class constructor.
        /// </summary>
        public Startup()
        {
            // All controls, including the worker and its handlers, are created here. The worker
            // does not start until the page becomes active.
            InitializeComponent();
        }

        /// <summary>
        /// Complete the start up phase of the controller install package.
        /// </summary>
        /// <param name="result">Result code from startup background worker's DoWork method.</param>
        private void FinalizeWork(int result)
        {
            // Cancel and error both add and activate the Finish page, while success leaves the
            // pages added by AddWizardPages in place. In every case the status code is set before
            // the Next press below.
            switch (result)
            {
                case CancelCode /* user cancel exit code, no change to installed pkgs */:
                    StatusCode.Instance.Code = CancelCode;
                    AddSingleWizardPage(new Finish());
                    SetActivePage("Finish");
                    break; // silent exit
                case ErrorCode /* internal error sentinel value */:
                    StatusCode.Instance.Code = ErrorCode;
                    AddSingleWizardPage(new Finish());
                    SetActivePage("Finish");
                    break; // Finish page will show error dialog
                default:
                {
                    StatusCode.Instance.Code = SuccessCode;
                    break;
                }
            }

            // delay before moving to the next page to allow the user to see what we're doing.
            Thread.Sleep(2000);
            SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);
            EnableAllWizardButtons(true);
            Cursor = Cursors.Default;

            // Pressing Next is what moves the wizard on automatically. The buttons are re-enabled
            // first so the press is accepted.
            PressButton(WizardButtons.Next);
        }

        /// <summary>
        /// Parse the command line for master controller information
        /// </summary>
        private void ParseCommandLine()
        {
            // Running on the background thread, the message boxes here are shown directly, not
            // through ShowMessageBox.
            log.TraceEnter(MethodBase.GetCurrentMethod());

            var args = Environment.GetCommandLineArgs();
            // Environment.GetCommandLineArgs returns at least the executable path, so this branch
            // guards only a null result.
            if (args == null)
            {
                throw new InstallerException("Command line arguments not found.");
            }

            try
            {
                for (var i = 1; i < args.Length; i++)
                {
                    var arg = args[i];
                    // The first element is the executable's own path, so it is skipped. Any
                    // element that matches no branch below ends the startup with an error.
                    log.WriteLine("Reading command line parameter: " + arg);

                    // Matching is by substring, not by whole argument. "/UNINSTALL" contains
                    // "/INSTALL", so this test must stay ahead of the install test, or every
                    // uninstall would be read as an install.
                    if (arg.IndexOf("/UNINSTALL", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        log.WriteLine("  uninstall switch");
                        GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Remove;
                    }
                    else if (arg.IndexOf("/SD:", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        log.WriteLine("  installation source directory switch");
                        // The value is whatever follows the first four characters, trimmed. For
                        // example "/SD:D:\media\" gives "D:\media\".
                        GlobalData.Instance.InstallationSourceDirectory = arg.Substring("/SD:".Length).Trim();
                    }
                    else if (arg.IndexOf("/INSTALL", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        log.WriteLine("  install switch");
                        GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Install;
                    }
                    else if (arg.IndexOf("/TD:", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        log.WriteLine("  installation temp directory switch");
                        GlobalData.Instance.InstallationTempDirectory = arg.Substring("/TD:".Length).Trim();
                    }
                    else if (arg.IndexOf("/SilentRemove", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        log.WriteLine("  silent remove switch");
                        // Silent remove is an unattended uninstall. It sets the same mode as
                        // "/UNINSTALL" and also suppresses prompting.
                        GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Remove;
                        GlobalData.Instance.UnattendedMode = true;
                    }
                    else if (arg.IndexOf("CONTROLLER", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Ignore master controller control stream parameter, loop for more.
                    }
                    else /* catches mis-typed switch and careless slash */
                    {
                        log.WriteLine("Invalid command line parameter: " + arg);
                        MessageBox.Show(Properties.Resources.IDS_INVALIDS_PARAMETER + arg,
                                        Support.GlobalData.Instance.ProductInstallerName,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        throw new System.IO.InvalidDataException("Invalid command line parameter:" + arg);
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteLine("ERROR: Exception reading command line arguments: {0}", ex.ToString());
                // The exception is rethrown so the worker reports it as an error and the Finish
                // page is shown.
                throw;
            }

            //
            // Validate or adjust command line parameter values.
            // 
            // The installation source directory and temp directory parameters are only
            // required during install mode, they use the current directory during uninstall mode.
            // 
            if (GlobalData.Instance.InstallationMode != GlobalData.InstallMode.Remove)
            {
                // Install mode needs both the source and temp directories. A missing one shows the
                // launch-with-setup message and stops startup with an error.
                if (String.IsNullOrEmpty(GlobalData.Instance.InstallationSourceDirectory))
                {
                    log.WriteLine("ERROR: Installation Source Directory is invalid.");
                    MessageBox.Show(Properties.Resources.IDS_LAUNCHWITHSETUP,
                                    Support.GlobalData.Instance.ProductInstallerName,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new DirectoryNotFoundException("Installation Source Directory Not Specified");
                }

                // A trailing separator is removed so later path joins do not double it. For
                // example "D:\media\" becomes "D:\media".
                Support.GlobalData.Instance.InstallationSourceDirectory = Support.GlobalData.Instance.InstallationSourceDirectory.TrimEnd(new char[] { Path.DirectorySeparatorChar });
                log.WriteLine("Installation Source Directory: " + Support.GlobalData.Instance.InstallationSourceDirectory);

                if (String.IsNullOrEmpty(Support.GlobalData.Instance.InstallationTempDirectory))
                {
                    log.WriteLine("ERROR: Installation Temp Directory is invalid.");
                    MessageBox.Show(Properties.Resources.IDS_LAUNCHWITHSETUP, Support.GlobalData.Instance.ProductInstallerName,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new DirectoryNotFoundException("Installation Temp Directory Not Specified");
                }

                Support.GlobalData.Instance.InstallationTempDirectory = Support.GlobalData.Instance.InstallationTempDirectory.TrimEnd(new char[] { Path.DirectorySeparatorChar });
                log.WriteLine("Installation Temp Directory: " + Support.GlobalData.Instance.InstallationTempDirectory);
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Read the controller's installer ini file
        /// </summary>
        private void ReadControllerIniFirstPass()
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());
            // The ini path comes from the global data, so it must already be set, possibly by the
            // XML restore.
            var controllerIni = Support.GlobalData.Instance.ControllerIni;

            if ((GlobalData.Instance.InstallationMode != GlobalData.InstallMode.Remove) &&
                !GlobalData.Instance.BootstrapRetrofitMode)
            {
                // A missing key reads as "false". Only a case-insensitive "true" turns the mode
                // on. The ini is not consulted when the mode is already on, so a restored or
                // earlier value of true is never turned off here.
                var value = utils.ReadPrivateProfileString("controller", "BootStrapRetroFitMode", "false",
                                                           controllerIni);
                GlobalData.Instance.BootstrapRetrofitMode = value.Equals("true", System.StringComparison.OrdinalIgnoreCase);
            }

            // The configuration string is compared trimmed and in upper case, so " express"
            // selects the same variant as "EXPRESS".
            switch (Support.GlobalData.Instance.ConfigurationString.ToUpperInvariant().Trim())
            {
                case "MAKEREADY":
                    Support.GlobalData.Instance.Configuration = Support.GlobalData.Config.MakeReady;
                    Support.GlobalData.Instance.ProductName = Properties.Resources.IDS_PRODUCT_NAME_MAKEREADY;
                    Support.GlobalData.Instance.ProductInstallerName = Properties.Resources.IDS_INSTALLER_NAME_MAKEREADY;
                    Support.GlobalData.Instance.DiskFolder = @"Makeready";
                    Support.GlobalData.Instance.DiskMarker = @"makeready.label";
                    break;
                case "FFPMAPP":
                    Support.GlobalData.Instance.Configuration = Support.GlobalData.Config.PrintManagerApp;
                    Support.GlobalData.Instance.ProductName = Properties.Resources.IDS_PRODUCT_NAME_FFPMAPP;
                    Support.GlobalData.Instance.ProductInstallerName = Properties.Resources.IDS_INSTALLER_NAME_FFPMAPP;
                    Support.GlobalData.Instance.DiskFolder = @"PrintManagerApp";
                    Support.GlobalData.Instance.DiskMarker = @"ffpmapp.label";
                    break;
                case "SARMS":
                    Support.GlobalData.Instance.Configuration = Support.GlobalData.Config.StandaloneRms;
                    Support.GlobalData.Instance.ProductName = Properties.Resources.IDS_PRODUCT_NAME_SARMS;
                    Support.GlobalData.Instance.ProductInstallerName = Properties.Resources.IDS_INSTALLER_NAME_SARMS;
                    Support.GlobalData.Instance.DiskFolder = @"StandaloneRmsServer";
                    Support.GlobalData.Instance.DiskMarker = @"sarms.label";
                    break;
                case "EXPRESS":
                    Support.GlobalData.Instance.Configuration = Support.GlobalData.Config.Express;
                    Support.GlobalData.Instance.ProductName = Properties.Resources.IDS_PRODUCT_NAME_EXPRESS;
                    Support.GlobalData.Instance.ProductInstallerName = Properties.Resources.IDS_INSTALLER_NAME_EXPRESS;
                    // This variant has no disk folder or marker file, so both are set to empty
                    // strings.
                    Support.GlobalData.Instance.DiskFolder = string.Empty;
                    Support.GlobalData.Instance.DiskMarker = string.Empty;
                    break;
                // An unknown configuration throws. The worker then completes with an error, and
                // the Finish page reports it.
                default:
                    Support.GlobalData.Instance.Configuration = Support.GlobalData.Config.None;
                    log.WriteLine("Error: Configuration Unknown");
                    throw new System.ArgumentOutOfRangeException(Properties.Resources.IDS_ERROR_FATALINIT);
            }

            // Set the title
            SetWindowTitle(data.ProductInstallerName + "  ");

            // these logfile entries are very important, don't delete
            log.WriteLine(" Configuration:  {0}, {1}", Support.GlobalData.Instance.Configuration, (int)Support.GlobalData.Instance.Configuration);
            log.WriteLine(" Product Name:   {0}", Support.GlobalData.Instance.ProductName);
            log.WriteLine(" Installer Name: {0}", Support.GlobalData.Instance.ProductInstallerName);

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Debugging convenience write to installer temp directory.
        /// </summary>
        [Conditional("DEBUG")]
        private void SetDefaultDirectoryForDebugging()
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            try
            {
                // executing... installer/Controller/Temp/Controller_ea/Controller_ea.exe
                // we want...   installer/Controller/Temp/

                Support.GlobalData.Instance.InstallationTempDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var installPath = Support.GlobalData.Instance.InstallationTempDirectory;
                if (installPath != null)
                {
                    // This removes everything from the marker onward. For example
                    // "C:\x\Installer\Controller\Temp\Controller_ea" gives "C:\x\". If the marker
                    // is absent, IndexOf returns -1 and Substring throws, which the catch below
                    // absorbs.
                    Support.GlobalData.Instance.InstallationSourceDirectory = installPath.Substring(0, installPath.IndexOf(@"Installer\Controller", System.StringComparison.OrdinalIgnoreCase));
                }
            }
            catch
            {
                log.WriteLine("INF: Unable to set debugging defaults.");
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Startup Page Load
        /// </summary>
        private void StartUpLoad(object sender, EventArgs e)
        {
            // Load Strings
            label1.Text = Properties.Resources.IDS_INSTALLER_NAME;
            label2.Text = Properties.Resources.IDS_START_STARTING;

            // Load Images
            pictureBox1.Image = Properties.Resources.animation_progressIcon;
        }


        /// <summary>
        /// Startup Page Show, start background thread.
        /// </summary>
        private void StartUpSetActive(object sender, CancelEventArgs e)
        {
            // Only Cancel is offered, and it is disabled while the background work runs. This
            // stops the user from leaving the page mid-initialization.
            SetWizardButtons(WizardButtons.Cancel);
            EnableAllWizardButtons(false);
            Cursor = Cursors.WaitCursor;
            SetTopmostWindow(true);

            try
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy,
                // for example when the page is activated a second time. That case goes straight to
                // the Finish page with the error code.
                StartUpWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ex)
            {
                log.WriteLine(ex.ToString());
                Support.StatusCode.Instance.Code = ErrorCode;
                SetActivePage("Finish");
            }
        }

        #endregion
        #region Startup Background Thread

        /// <summary>
        /// Startup Page, start program background work
        /// </summary>
        private void StartUpWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // IMPORTANT: All THE STATIC FUNCTION CALLS in this function 
            // occur on a background thread, NOT on the application thread
            // so it is ALWAYS NECESSARY TO USE A DELEGATE (or two or three) to
            // call back to application thread for any prompting.

            // *******************
            // Is the current user an administrator?
            // *******************
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // If no identity is returned, the administrator check is skipped and startup
            // continues.
            if (identity != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    ShowMessageBox(Properties.Resources.IDS_INT_NOT_ADMINISTRATOR, Properties.Resources.IDS_INSTALLER_NAME,
                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    log.WriteLine("----- Current User Is Not Administrator -----");
                    log.TraceExit(MethodBase.GetCurrentMethod(), "Canceling install!");

                    // A non-administrator run returns before any logging, parsing or registry
                    // changes, so nothing on the machine is altered.
                    e.Result = CancelCode; // this is "success" from the user perspective, thus it is placed in the e.Result, rather than the sentinel value .Error
                    return;
                }
            }

            // We need system information
            if (GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Restarting)
            {
                log.RecordSystemInfo();
                log.RecordDriveInfo();
                log.RecordNetworkInfo();
                log.RecordCultureInfo();
                log.RecordEnvironmentVariables();

                // Dump the existing registry for cross the domain troubleshooting.
                log.DumpRegistry();

                // Save the install mode because the serialized value will override it.
                GlobalData.InstallMode saveInstallMode = data.InstallationMode;

                // restore serialized values from MasterController installer launch
                GlobalData.Instance.RestoreFromXml(log);

                // Restore the required install mode.
                GlobalData.Instance.InstallationMode = saveInstallMode;

                // Read the serialized or default setting for debugging purposes
                GlobalData.Instance.DumpGlobalData(log);

                // Parse command line switches
                ParseCommandLine();

                // Read attributes from ini file
                ReadControllerIniFirstPass();

                // Purge stale installer logs
                utils.CleanupInstallerLogs();
            }

            // Remove any potential orphaned uninstall cleanup actions from previous removal
            utils.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerFixedFiles");
            // Deleting each value separately means the entries are handled one by one. These are
            // the RunOnce actions a previous removal may have left to run at the next logon.
            utils.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveCalveLorDir");
            utils.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerTemp");
            utils.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveUserProfile");
            utils.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerStaging");

            // SEE_MASK_NOZONECHECKS set to "1" suppresses the zone security warning when files are
            // launched. Writing the Machine target needs administrator rights, which were checked
            // above. The Process target makes the setting apply at once to processes started from
            // here.
            Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.Machine);
            Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.User);
            Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.Process);

            // Add pages to the wizard
            AddWizardPages();

            // The success code is 0, and FinalizeWork's default branch maps it to the success
            // status.
            e.Result = SuccessCode; // indicate success to master controller
        }

        /// <summary>
        /// Startup Background Thread Exit
        /// </summary>
        private void StartUpWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result;

            // The checks run in this order because reading e.Result rethrows the worker's
            // exception when e.Error is set. Cancelled and Error must be tested before the result
            // is read.
            if (e.Cancelled)
            {
                result = CancelCode;
                log.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                result = ErrorCode;
                log.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
            }
            else
            {
                // Every return path in DoWork sets an int result, so this cast holds whenever no
                // error occurred.
                result = (int)e.Result;
                log.WriteLine("RunWorkerCompleted: Result: " + e.Result);
            }

            // Complete the work back on the application thread
            if (false == InvokeRequired)
            {
                FinalizeWork(result);
            }
            else
            {
                FinalizeWorkDelegate FinalizeWorkMethod = FinalizeWork;
                BeginInvoke(FinalizeWorkMethod, result);
            }
        }

        /// <summary>
        /// The delegate lets FinalizeWork be marshalled to the application thread through
        /// BeginInvoke.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        #endregion

        #region Component Designer generated code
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
        #endregion

        // global access
        private readonly GlobalData data = GlobalData.Instance;
        // global access
        private readonly InstallerLog log = Program.ApplicationLog;
        // global access
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        #region IDE Generated Code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.BackgroundWorker StartUpWorker;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// IDE Generated.
        /// </summary>
        private void InitializeComponent()
        {
            this.StartUpWorker = new System.ComponentModel.BackgroundWorker();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // StartUpWorker
            // 
            this.StartUpWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.StartUpWorkerDoWork);
            this.StartUpWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.StartUpWorkerRunWorkerCompleted);
            // 
            // pictureBox1
            // 
            this.pictureBox1.InitialImage = global::Obrefen.CalveLor.Installer.Properties.Resources.animation_progressIcon;
            this.pictureBox1.Location = new System.Drawing.Point(277, 181);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(165, 9);
            this.label1.MaximumSize = new System.Drawing.Size(320, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(165, 70);
            this.label2.MaximumSize = new System.Drawing.Size(165, 70);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "label2";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Startup
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "Startup";
            this.Load += new System.EventHandler(this.StartUpLoad);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.StartUpSetActive);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
