/*
 * Removes the installed product as one wizard page. When the page becomes active,
 * ProductRemoveSetActive may ask the user to confirm (interactive Remove only). It then starts a
 * BackgroundWorker whose DoWork runs a fixed sequence of stop, unregister, uninstall and delete
 * steps chosen by GlobalData.InstallationMode: Remove and Upgrade get the full teardown, and
 * Reinstall gets a backup plus a shorter removal. The completion handler maps worker errors to
 * status codes, and FinalizeWork, on the UI thread, sets StatusCode, the reboot flag and the next
 * page. All steps share state through GlobalData and the log and utility singletons.
 */
namespace Obrefen.CalveLor.Installer
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    using Microsoft.Win32;

    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;
    using Obrefen.CalveLor.Installer.Properties;

    #endregion

    /// <summary>
    /// A wizard configure page whose work is driven entirely by the SetActive, QueryCancel and Load
    /// events and the worker events that InitializeComponent wires up; it adds no controls of its
    /// own beyond the inherited banner and animation.
    /// </summary>
    public class ProductRemove : WizardConfigurePage
    {
        #region Fields

        private IContainer components;
        /// <summary>
        /// Runs ProductRemoveWorkerDoWork off the UI thread and is started from
        /// ProductRemoveSetActive. RunWorkerAsync throws InvalidOperationException if the worker is
        /// still busy from an earlier start, and SetActive turns that into a failed result.
        /// </summary>
        private BackgroundWorker ProductRemoveWorker;

        /// <summary>
        /// Singletons captured once when the page is constructed. GlobalData carries the install
        /// mode, directories and flags read and written across the wizard; the log, user/group
        /// helper and utilities carry out the registry, process, service and file work for every
        /// step below.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly UserGroup usrGrp = Program.UserGroupSupport;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        #endregion

        #region Construction

        public ProductRemove()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public, and called last in the Remove/Upgrade sequence, after FinalRegistryCleanUp, so
        /// the uninstall entry disappears only once every other step has been attempted. Reinstall
        /// never calls it, so the entry stays in place for that mode.
        /// </summary>
        public void DeleteArpEntry()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_REMOVE_ARP);

            // The key name ends with the integer value of Configuration. For example, a
            // configuration whose enum value is 3 deletes "CalveLor_3".
            this.utils.RegistryDeleteSubKeyTree(
                InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_" + (int) this.data.Configuration);

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the product's machine-wide and per-user registry subtrees, then restores a
        /// document print command: if the unversioned document class key has a non-empty default
        /// print command, that string is written to the .7 key and to the .10 and .11 keys that
        /// exist. It runs just before DeleteArpEntry, after RemoveCleanFiles has already read
        /// LocalSupportDir from the installation key that is deleted here.
        /// </summary>
        public void FinalRegistryCleanUp()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_REGISTRYCLEANUP);

            // Five HKLM subtrees under SOFTWARE\Obrefen are removed one by one rather than the
            // parent key, so any other subkeys under that parent survive.
            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand");
            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Obrefen Document Submission");
            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\PDFW");
            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\DocuCS");
            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\CalveLorInst");

            // HKCU here is the hive of the account running the installer, so per-user keys of
            // other profiles on the machine are not touched.
            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.CurrentUser, @"SOFTWARE\Obrefen\Documents On Demand");

            this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.CurrentUser, @"SOFTWARE\Obrefen\Obrefen Document Submission");

            this.log.WriteLine("Restoring Adobe registry values.");
            // A missing value returns the String.Empty fallback, which the IsNullOrEmpty check
            // below treats like no command, so nothing is restored.
            String acrobatPrintCommand = (String)this.utils.RegistryGetValue(InstallerUtils.HKey.ClassesRoot, @"AcroExch.Document\shell\Print\command", String.Empty, String.Empty);

            if (!String.IsNullOrEmpty(acrobatPrintCommand))
            {
                // The .7 key is written without checking that it exists, whereas the loop below
                // writes only keys that are already present.
                this.utils.RegistrySetValue(InstallerUtils.HKey.ClassesRoot, @"AcroExch.Document.7\shell\Print\command", String.Empty, acrobatPrintCommand);
                // i takes the values 10 and 11 only, giving Acrobat.Document.10 and
                // Acrobat.Document.11.
                for (Int32 i = 10; i < 12; i++)
                {
                    String sKey = string.Format(CultureInfo.InvariantCulture, @"Acrobat.Document.{0}\shell\Print\command", i);
                    // OpenSubKey serves only as an existence probe; the handle is closed before
                    // the utility performs the write, and a null result skips that version.
                    RegistryKey workingKey = Registry.ClassesRoot.OpenSubKey(sKey);
                    if (workingKey != null)
                    {
                        workingKey.Close();
                        this.utils.RegistrySetValue(InstallerUtils.HKey.ClassesRoot, sKey, String.Empty, acrobatPrintCommand);
                    }
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Reinstall-only, and the first step of that sequence, so the settings are copied while
        /// the install directory is still intact. It copies two .properties files, the rms\config
        /// tree and ConvSettingUI.dll.config into the backup directory, then saves the
        /// ClientNewRepository registry value in GlobalData. The `as string` cast leaves that value
        /// null when it is absent or not a string. Each copy has its own try, so one failure is
        /// logged and the rest still run.
        /// </summary>
        private void BackupReinstallStuff()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_BACKUP);

            try
            {
                // The backup goes to the root of the install drive. For example,
                // D:\Obrefen\CalveLor gives D:\CalveLorReinstallBackup. If this fails, the
                // previous ReinstallBackupDirectory value is used.
                this.data.ReinstallBackupDirectory = Path.Combine(Directory.GetDirectoryRoot(this.data.InstallDirectory), "CalveLorReinstallBackup");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Exception getting InstallDirectory root: {0}", ex.ToString());
            }

            this.log.WriteLine("INFO: Reinstall backup directory: {0}", this.data.ReinstallBackupDirectory);

            try
            {
                // CreateDirectory returns normally when the folder already exists, so a backup
                // folder left from an earlier run is reused. If creation fails, every copy below
                // fails too and is logged on its own.
                Directory.CreateDirectory(this.data.ReinstallBackupDirectory);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception creating backup directory: {0}", ex.ToString());
            }

            try
            {
                String file = this.data.InstallDirectory + "\\RMSServerList.properties";
                if (File.Exists(file))
                {
                    // File.Copy without the overwrite flag throws when the target already exists,
                    // for example from an earlier backup; the error is logged and the older copy
                    // is kept.
                    File.Copy(file, this.data.ReinstallBackupDirectory + "\\RMSServerList.properties");
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception backing up RMSServerList.properties: {0}", ex.ToString());
            }

            try
            {
                String file = this.data.InstallDirectory + "\\RMSClient.properties";
                if (File.Exists(file))
                {
                    File.Copy(file, this.data.ReinstallBackupDirectory + "\\RMSClient.properties");
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception backing up RMSClient.properties: {0}", ex.ToString());
            }

            try
            {
                // The target rms\config folder, nested under the backup root, is created first,
                // and then CopyDirectoryTree fills it from the installed folder. Nothing is
                // created when the source folder is missing.
                String rmsConfigDirectory = Path.Combine(this.data.InstallDirectory, @"rms\config");
                String ReinstallRmsConfigDirectory = Path.Combine(this.data.ReinstallBackupDirectory, @"rms\config");
                if (Directory.Exists(rmsConfigDirectory))
                {
                    Directory.CreateDirectory(ReinstallRmsConfigDirectory);
                    this.utils.CopyDirectoryTree(rmsConfigDirectory, ReinstallRmsConfigDirectory);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception backing up RMS\\config directory: {0}", ex.ToString());
            }

            try
            {
                String file = Path.Combine(this.data.InstallDirectory, @"ConvSettingUI.dll.config");
                if (File.Exists(file))
                {
                    File.Copy(file, Path.Combine(this.data.ReinstallBackupDirectory, @"ConvSettingUI.dll.config"));
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception backing up ConvSettingUI.dll.config: {0}", ex.ToString());
            }

            // Read registry for values that need to be preserved
            this.data.PreviousClientNewRepositoryValue = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "ClientNewRepository",
                null) as string;

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs after RevokeUserRights in the Remove/Upgrade sequence. The order matters because
        /// RevokeUserRights checks that the account still exists and revokes nothing once it is
        /// gone.
        /// </summary>
        private void DeleteUserAccounts()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_DELETEACCOUNTS);

            this.usrGrp.DeleteLocalUser(this.data.XdlAdminAccountName);

            this.usrGrp.CleanUpXdlAdminProfiles();

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Turns the worker's result into wizard state and must run on the UI thread, which the
        /// completion handler guarantees. RebootRequired is set for Success, Failed and unknown
        /// codes but not for Canceled. Buttons are re-enabled only for Success and Canceled; Failed
        /// and unknown codes jump to Finish with the buttons still disabled from SetActive.
        /// </summary>
        private void FinalizeWork(int result)
        {
            switch (result)
            {
                case StatusCode.Success:
                    // No Errors
                    StatusCode.Instance.Code = StatusCode.Success;
                    this.data.RebootRequired = true;
                    this.EnableAllWizardButtons(true);
                    // For Upgrade, a successful removal is recorded as Failed and the Finish page
                    // is shown directly. Remove and Reinstall instead advance with Next.
                    if (this.data.InstallationMode == GlobalData.InstallMode.Upgrade)
                    {
                        StatusCode.Instance.Code = StatusCode.Failed;
                        this.SetActivePage("Finish");
                    }
                    else
                    {
                        // Pressing Next programmatically moves the wizard on to whatever page
                        // follows this one.
                        this.PressButton(WizardButtons.Next);
                    }

                    break;
                case StatusCode.Canceled:
                    // User Canceled
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    this.EnableAllWizardButtons(true);
                    this.SetActivePage("Finish");
                    break;
                case StatusCode.Failed:
                    // ERROR
                    StatusCode.Instance.Code = StatusCode.Failed;
                    this.data.RebootRequired = true;
                    this.SetActivePage("Finish");
                    break;
                // Reached when e.Result held an integer other than Success, Canceled or Failed.
                // DoWork itself only stores Success, so this needs a changed DoWork.
                default:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    this.log.WriteLine(StatusCode.Instance.Message);
                    this.data.RebootRequired = true;
                    this.SetActivePage("Finish");
                    break;
            }
        }

        /// <summary>
        /// Returns true only when at least one Uninstall*.exe exists at any depth under
        /// CpaInstallDirectory. A missing directory or an enumeration error, which is logged,
        /// returns false, so the common-printing question is not asked. Only the CPA directory is
        /// probed, although RemoveCommonPrinting also sweeps the CPS directory.
        /// </summary>
        private bool IsCommonPrintingInstalled()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            bool bInstalled = false;

            // Detect if files are present befor prompting

            if (Directory.Exists(this.data.CpaInstallDirectory))
            {
                try
                {
                    DirectoryInfo diCpa = new DirectoryInfo(this.data.CpaInstallDirectory);
                    // With AllDirectories, an unreadable subfolder makes GetFiles throw; the catch
                    // then leaves bInstalled false.
                    FileInfo[] uninstallerCpaList = diCpa.GetFiles("Uninstall*.exe", SearchOption.AllDirectories);
                    if (uninstallerCpaList.Length > 0)
                    {
                        bInstalled = true;
                    }
                }
                catch (Exception ex)
                {
                    this.log.WriteLine(ex.ToString());
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());

            return bInstalled;
        }

        /// <summary>
        /// Sets the banner texts and the animation once when the page loads, before any SetActive.
        /// </summary>
        private void ProductRemoveLoad(object sender, EventArgs e)
        {
            this.Banner.Title = Resources.IDS_REMOVE_TITLE;
            this.Banner.Subtitle = Resources.IDS_REMOVE_SUBTITLE;
            this.LoadAnimation(Resources.animation_configFF);
        }

        /// <summary>
        /// Sets e.Cancel on every cancel query, so each request to cancel while this page is
        /// current is refused.
        /// </summary>
        private void ProductRemoveQueryCancel(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            e.Cancel = true;

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs each time the wizard shows this page. It leaves only a disabled Abort button and a
        /// wait cursor, advances the step counter, and then takes one of three paths: an
        /// interactive Remove may end early on No; Remove, Upgrade and Reinstall start the worker;
        /// any other mode skips ahead with Next.
        /// </summary>
        private void ProductRemoveSetActive(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.SetWizardButtons(WizardButtons.Abort);
            this.EnableAllWizardButtons(false);
            Cursor = Cursors.WaitCursor;

            // Incrementing before ShowProgress makes the caption count this page; for example,
            // with the counter at 2 and a count of 7, the text built from IDS_STEP_OF_COUNT shows
            // 3 and 7.
            this.ConfigurePagesStep += 1;
            this.ShowProgress(Resources.IDS_STEP_OF_COUNT, this.ConfigurePagesStep, this.ConfigurePagesCount);

            if (this.data.InstallationMode == GlobalData.InstallMode.Remove)
            {
                if (this.data.UnattendedMode)
                {
                    this.data.CpaCpsRemove = true; // Always remove under Scripted Uninstall
                }
                else
                {
                    DialogResult answer;

                    // The common-printing question appears only when its uninstallers were
                    // detected; otherwise CpaCpsRemove keeps whatever value GlobalData already
                    // held.
                    if (this.IsCommonPrintingInstalled())
                    {
                        answer = MessageBox.Show(
                         this,
                         Resources.IDS_REMOVE_CPA_CONFIRM,
                         this.data.ProductInstallerName,
                         MessageBoxButtons.YesNo,
                         MessageBoxIcon.Question,
                         MessageBoxDefaultButton.Button1);
                        // Yes maps to true and No to false; this dialog defaults to Yes (Button1).
                        this.data.CpaCpsRemove = (answer == DialogResult.Yes);
                    }

                    String msg = this.data.IsAExpressConfig ? Resources.IDS_REMOVE_EXPRESS_DATAWARNING : Resources.IDS_REMOVE_QUESTION;

                    // Express configurations get the IDS_REMOVE_EXPRESS_DATAWARNING text instead
                    // of the plain question. This dialog defaults to No (Button2), so pressing
                    // Enter keeps the product.
                    answer = MessageBox.Show(
                     this,
                     msg,
                     this.data.ProductInstallerName,
                     MessageBoxButtons.YesNo,
                     MessageBoxIcon.Question,
                     MessageBoxDefaultButton.Button2);

                    // On No, the worker is never started, so neither the completion handler nor
                    // FinalizeWork runs for this path; the Finish page is reached directly with
                    // Canceled.
                    if (answer == DialogResult.No)
                    {
                        this.log.WriteLine("User selected NO to remove product.");
                        StatusCode.Instance.Code = StatusCode.Canceled;
                        // skip all remove steps
                        this.SetActivePage("Finish");
                        this.log.WriteLine("Early Exit #1");
                        this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Early exit on NO.");
                        return;
                    }
                    else
                    {
                        this.log.WriteLine("User selected YES to remove product.");
                    }
                }
            }

            // Unattended Remove, a confirmed interactive Remove, Upgrade and Reinstall all reach
            // this branch.
            if ((this.data.InstallationMode == GlobalData.InstallMode.Remove)
                || (this.data.InstallationMode == GlobalData.InstallMode.Upgrade)
                || (this.data.InstallationMode == GlobalData.InstallMode.Reinstall))
            {
                this.log.WriteLine("Starting uninstall. InstallationMode is {0}", this.data.InstallationMode);
                try
                {
                    // Returns at once; DoWork runs on a pool thread, and
                    // ProductRemoveWorkerRunWorkerCompleted reports back when it ends.
                    this.ProductRemoveWorker.RunWorkerAsync();
                }
                catch (InvalidOperationException ex)
                {
                    this.log.WriteLine(ex.ToString());

                    // If this happens, indicate error and display final page
                    StatusCode.Instance.Code = StatusCode.Failed;
                    // InstallationMode is switched to Upgrade before Finish is shown, so later
                    // code that reads the mode sees Upgrade rather than the mode that failed to
                    // start.
                    this.data.InstallationMode = GlobalData.InstallMode.Upgrade;
                    this.SetActivePage("Finish");
                }
            }
            else
            {
                // For any other mode the page is a pass-through: buttons and cursor are restored
                // and Next is pressed without doing any removal.
                this.log.WriteLine("***** Skipping Product Remove page");
                this.EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                this.PressButton(WizardButtons.Next);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #region Background Worker

        /// <summary>
        /// Runs on the worker thread. result is never changed from Success here. Steps that catch
        /// their own exceptions only log them, while an exception that escapes a step ends this
        /// method and reaches the completion handler as e.Error, which becomes Failed. Remove first
        /// unregisters schemas while the schema tool still exists; Remove and Upgrade then share
        /// the full teardown. Reinstall backs up and stops after IIS cleanup, leaving files,
        /// accounts, environment, registry and the uninstall entry in place.
        /// </summary>
        private void ProductRemoveWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            Int32 result = StatusCode.Success;

            this.log.WriteLine("Removing from Installation Directory: " + this.data.InstallDirectory);

            // Remove Applications
            this.ShowStatus(Resources.IDS_REMOVE_APPLICATIONS);

            // Only Remove unregisters the property schemas; Upgrade does not.
            if (this.data.InstallationMode == GlobalData.InstallMode.Remove)
            {
                this.UnregisterSchemas();
            }

            if ((this.data.InstallationMode == GlobalData.InstallMode.Remove)
                || (this.data.InstallationMode == GlobalData.InstallMode.Upgrade))
            {
                // Applications and services are stopped before their COM+ server, services and
                // packages are removed and before any files are deleted.
                this.StopApplicationsAndServices();
                this.RemoveComPlusServer();
                this.UnregisterAndUninstallAll();
                this.RemoveSharePointWebPart();
                this.RemoveVdi();

                // CpaCpsRemove is set by SetActive only in Remove mode; under Upgrade it keeps
                // whatever value GlobalData already held.
                if (this.data.CpaCpsRemove)
                {
                    this.RemoveCommonPrinting();
                }

                // The database is removed only when both GlobalData flags are set; this page never
                // sets either of them.
                if (this.data.CmsRemoveDatabase && this.data.IsAMakereadyConfig)
                {
                    this.RemoveCmsDatabase();
                }

                this.RemoveAuthorizationService();
                
                this.RemoveMsiPackagesInstalledByController();

                this.RemoveAcrobat();
                this.RemoveEnvironmentVariables();

                // Ten passes with a 6000 ms pause after each, about 60 seconds in total. Each pass
                // reconnects to IIS and retries both virtual directory removals, and a pass that
                // finds nothing only logs.
                for (int count = 0; count < 10; count++)
                {
                    this.RemoveInternetInformationServerSettings();
                    Thread.Sleep(6000);
                }

                this.utils.DeleteOnDemandConversionMessageQueues();

                this.ShowStatus(Resources.IDS_STATUS_FINAL_CLEAN);
                // RemoveCleanFiles must run before FinalRegistryCleanUp because it reads
                // LocalSupportDir from the installation key that FinalRegistryCleanUp deletes.
                this.RemoveCleanFiles();
                // Rights are revoked before the account is deleted, because RevokeUserRights skips
                // its work once the account no longer exists.
                this.RevokeUserRights();
                this.DeleteUserAccounts();
                this.utils.DeleteTempDirectories();
                this.FinalRegistryCleanUp();
                
                this.DeleteArpEntry();
            }
            else if (this.data.InstallationMode == GlobalData.InstallMode.Reinstall)
            {
                // The backup runs before any stop or removal step, while the files it copies are
                // still in the install directory.
                this.BackupReinstallStuff();
                this.StopApplicationsAndServices();
                this.RemoveComPlusServer();
                this.UnregisterAndUninstallAll();
                this.RemoveSharePointWebPart();
                this.RemoveMsiPackagesInstalledByController();

                // The same ten IIS passes as in Remove/Upgrade, but run back to back without
                // pauses.
                for (int count = 0; count < 10; count++)
                {
                    this.RemoveInternetInformationServerSettings();
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            // Always Success; failures are detected through e.Error in the completion handler
            // instead.
            e.Result = result;
        }

        /// <summary>
        /// BackgroundWorker raises this through the synchronization context of the thread that
        /// started it, so it normally arrives on the UI thread. The InvokeRequired branch marshals
        /// FinalizeWork when it does not.
        /// </summary>
        private void ProductRemoveWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Int32 result;
            if (e.Cancelled)
            {
                result = StatusCode.Canceled;
                this.log.WriteLine("RunWorkerCompleted: Canceled");
            }
            else if (e.Error != null)
            {
                // Reading e.Result while Error is set would rethrow the worker's exception, so
                // Result is read only in the last branch.
                result = StatusCode.Failed;
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
            }
            else
            {
                // Unboxes the Int32 that DoWork stored; an unexpected value there lands in the
                // default case of FinalizeWork.
                result = (Int32)e.Result;
                this.log.WriteLine("RunWorkerCompleted: Result: " + e.Result);
            }

            if (this.InvokeRequired)
            {
                // BeginInvoke queues FinalizeWork on the UI thread and returns without waiting for
                // it.
                FinalizeWorkDelegate sh = this.FinalizeWork;
                this.BeginInvoke(sh, new object[] {  result });
            }
            else
            {
                this.FinalizeWork(result);
            }
        }

        /// <summary>
        /// Matches FinalizeWork's signature so that the method can be passed to BeginInvoke with
        /// the result boxed in the argument array.
        /// </summary>
        private delegate void FinalizeWorkDelegate(Int32 result);

        #endregion

        /// <summary>
        /// Uninstalls the MSI whose product code is stored as PMAppGuidA in the installation key.
        /// The value is deleted only when RemoveMsiPackage returns true, so after an unsuccessful
        /// removal the code stays recorded. A .svn or _svn folder in the install directory skips
        /// the whole step.
        /// </summary>
        private void RemoveAcrobat()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_REMOVE_REMOVEACROBAT);

            if (Directory.Exists(Path.Combine(this.data.InstallDirectory, ".svn")) 
                || Directory.Exists(Path.Combine(this.data.InstallDirectory, "_svn")))
            {
                this.log.WriteLine("    Development Workspace Detected - Skipping Acrobat Removal");
                this.log.TraceExit(MethodInfo.GetCurrentMethod());
                return;
            }

            String acrobatProductCode = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "PMAppGuidA") as String;
            if (this.utils.RemoveMsiPackage(acrobatProductCode, "Acrobat"))
            {
                this.utils.RegistryDeleteValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                    "PMAppGuidA");
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs every Uninstall*.exe found at any depth under AuthorizationServiceInstallDirectory
        /// with "-i silent", one after another in enumeration order. An exception from any run
        /// stops the remaining ones and is logged; a missing directory does nothing.
        /// </summary>
        private void RemoveAuthorizationService()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_AUTHORIZATIONSERVICE);

            if (Directory.Exists(this.data.AuthorizationServiceInstallDirectory))
            {
                try
                {
                    DirectoryInfo dirAuthServ = new DirectoryInfo(this.data.AuthorizationServiceInstallDirectory);
                    FileInfo[] uninstallerAuthServList = dirAuthServ.GetFiles("Uninstall*.exe", SearchOption.AllDirectories);

                    foreach (FileInfo uninstaller in uninstallerAuthServList)
                    {
                        this.utils.RunCommand(uninstaller.FullName, "-i silent");
                    }
                }
                catch (Exception ex)
                {
                    this.log.WriteLine(ex.ToString());
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the Inf folder and then the whole install tree, prunes emptied parent folders,
        /// and removes PrinterAdmin under FixedDirectory and the two CMS ini files. In Remove mode
        /// only, it registers RunOnce commands that delete leftover directories at the next logon.
        /// Finally it removes the local support tree and its emptied parents. Each block has its
        /// own try, so one failure does not stop the next.
        /// </summary>
        private void RemoveCleanFiles()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_REMOVEFILES);

            // Remove Inf directory
            try
            {
                if (Directory.Exists(this.data.InstallDirectory + "\\Inf"))
                {
                    this.log.WriteLine("Deleting Directory: " + this.data.InstallDirectory + "\\Inf");
                    this.utils.RemoveDirectoryTree(this.data.InstallDirectory + "\\Inf");
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Error Deleting Directory: " + ex);
            }

            // Remove files
            try
            {
                this.log.WriteLine("Deleting remaining files: " + this.data.InstallDirectory);
                this.utils.RemoveDirectoryTree(this.data.InstallDirectory);

                this.log.WriteLine("Deleting empty path to install directory");
                // Walks upward from the install directory: each parent that is now empty is
                // deleted and the walk continues with its parent, and the first parent with any
                // entry ends the loop. For example, with InstallDirectory C:\Obrefen\CalveLor
                // removed and C:\Obrefen otherwise empty, C:\Obrefen is deleted and the walk stops
                // at C:\, which has content. An exception such as access denied also ends the walk
                // and is logged as INFO.
                DirectoryInfo dir = new DirectoryInfo(this.data.InstallDirectory);
                FileSystemInfo[] files = new FileSystemInfo[0];

                do
                {
                    if (dir.Parent != null)
                    {
                        string path = dir.Parent.FullName;
                        dir = new DirectoryInfo(path);
                        files = dir.GetFileSystemInfos();

                        if (files.Length == 0)
                        {
                            Directory.Delete(path);
                        }
                    }
                }
                while (files.Length == 0);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Deleting empty path: " + ex.Message);
            }

            // Remove this.data.FixedDirectoryfiles
            try
            {
                if (Directory.Exists(this.data.FixedDirectory + "\\PrinterAdmin"))
                {
                    this.log.WriteLine("Deleting Directory: " + this.data.FixedDirectory + "\\PrinterAdmin");
                    this.utils.RemoveDirectoryTree(this.data.FixedDirectory + "\\PrinterAdmin");
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Exception deleting directory: " + ex);
            }

            // Remove CMS ini files (Hosting)
            try
            {
                if (File.Exists(GlobalData.CmsServerIni))
                {
                    File.Delete(GlobalData.CmsServerIni);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Error deleting file: {0}", GlobalData.CmsServerIni);
                this.log.WriteLine(ex.ToString());
            }

            // Remove CMS ini files (Hosting)
            try
            {
                if (File.Exists(GlobalData.CmsCrapiIni))
                {
                    File.Delete(GlobalData.CmsCrapiIni);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Error deleting file: {0}", GlobalData.CmsCrapiIni);
                this.log.WriteLine(ex.ToString());
            }

            // Remove mode only; Upgrade, the other caller, registers no deferred deletions.
            if (this.data.InstallationMode == GlobalData.InstallMode.Remove)
            {
                // Setup run object to remove left over files after reboot
                StringBuilder cmdFixedFFFiles = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                // The command is ComSpec's value followed by /C RMDIR /S /Q and the quoted
                // directory, so cmd removes the tree quietly and recursively when RunOnce executes
                // it.
                cmdFixedFFFiles.Append("  /C RMDIR /S /Q  ");
                cmdFixedFFFiles.Append("\"" + this.data.InstallerFilesDirectory + "\"");
                this.utils.RegistrySetValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                    "RemoveInstallerFixedFiles",
                    cmdFixedFFFiles.ToString());

                // The install directory entry is added only if the tree survived the deletion
                // above and holds no .svn or _svn folder.
                if (Directory.Exists(this.data.InstallDirectory)
                    && !Directory.Exists(Path.Combine(this.data.InstallDirectory, ".svn"))
                    && !Directory.Exists(Path.Combine(this.data.InstallDirectory, "_svn")))
                {
                    StringBuilder cmdFFFiles = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                    cmdFFFiles.Append("  /C RMDIR /S /Q  ");
                    cmdFFFiles.Append("\"" + this.data.InstallDirectory + "\"");
                    this.utils.RegistrySetValue(
                        InstallerUtils.HKey.LocalMachine,
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                        "RemoveCalveLorDir",
                        cmdFFFiles.ToString());
                }
            }

            // Support
            string supportDir = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "LocalSupportDir",
                @"C:\Obrefen\CalveLor\Support") as string;

            // A missing LocalSupportDir value yields the default path in the read above. The tree
            // is removed and then its emptied parents are pruned with the same upward walk used
            // for the install directory.
            if (!string.IsNullOrEmpty(supportDir) && Directory.Exists(supportDir))
            {
                try
                {
                    this.log.WriteLine("Removing local support directory tree: " + supportDir);
                    this.utils.RemoveDirectoryTree(supportDir);

                    DirectoryInfo dir = new DirectoryInfo(supportDir);
                    FileSystemInfo[] files = new FileSystemInfo[0];

                    do
                    {
                        if (dir.Parent != null)
                        {
                            string path = dir.Parent.FullName;
                            dir = new DirectoryInfo(path);
                            files = dir.GetFileSystemInfos();

                            if (files.Length == 0)
                            {
                                Directory.Delete(path);
                            }
                        }
                    }
                    while (files.Length == 0);
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("Error removing local support directory: " + ex.Message);
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Stops the CCMDATABASE instance service, then runs setup.exe from the BootstrapDir
        /// recorded in the registry with a quiet engine removal for that instance. A missing
        /// BootstrapDir or a setup exception only adds a warning. Whatever setup did, the SQLPath
        /// directory, the instance registry key and the search-users local group are then removed.
        /// An exception from those last calls is not caught here and ends DoWork.
        /// </summary>
        private void RemoveCmsDatabase()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_SHAREPOINT);

            //unfortunately no SQL uninstall package exist for SQL server Express

            this.utils.StopService("MSSQL$CCMDATABASE", true);

            string installLocation = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Microsoft SQL Server\CCMDATABASE\Setup",
                "SQLPath",
                string.Empty) as string;

            string bootstrapDir = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Microsoft SQL Server\90\Bootstrap",
                "BootstrapDir",
                string.Empty) as string;

            if (!string.IsNullOrEmpty(bootstrapDir))
            {
                try
                {
                    //warning: long-running operation
                    this.utils.RunCommand(Path.Combine(bootstrapDir, "setup.exe"), "/qn REMOVE=SQL_Engine INSTANCENAME=CCMDATABASE");
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("INFO: There was a problem removing CMS data base.\n{0}", ex.ToString());
                    this.log.AddWarning(Resources.IDS_REMOVE_PROBLEM_CMSDB);
                }
            }
            else
            {
                 this.log.AddWarning(Resources.IDS_REMOVE_PROBLEM_CMSDB);
            }

            this.utils.RemoveDirectoryTree(installLocation);
            this.utils.RegistryDeleteSubKeyTree(
                InstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Microsoft\Microsoft SQL Server\CCMDATABASE");

            this.usrGrp.DeleteLocalGroup("Obrefen CalveLor Copyright Management Service Search Users");

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Starts MSDTC and then runs RemoveServer.vbs with the RemoveServerPR argument through
        /// RunCScript. A failure of either is logged and the removal continues.
        /// UnregisterAndUninstallAll later stops MSDTC again.
        /// </summary>
        private void RemoveComPlusServer()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_RUNNING_SCRIPTS);
            this.ShowStatusDetail("-> RemoveServer.vbs");

            try
            {
                this.utils.StartService("MSDTC");
                this.utils.RunCScript("RemoveServer.vbs", "RemoveServerPR", null);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Problem running script: {0}", "RemoveServer.vbs");
                this.log.WriteLine(ex.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Applies the same uninstaller sweep as RemoveAuthorizationService to the CPA directory
        /// and then the CPS directory. Each directory has its own try, so an error during the CPA
        /// pass does not prevent the CPS pass.
        /// </summary>
        private void RemoveCommonPrinting()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.ShowStatus(Resources.IDS_STATUS_REMOVE_CPACPS);

            // CPA
            if (Directory.Exists(this.data.CpaInstallDirectory))
            {
                try
                {
                    DirectoryInfo dirCpa = new DirectoryInfo(this.data.CpaInstallDirectory);
                    FileInfo[] uninstallerCpaList = dirCpa.GetFiles("Uninstall*.exe", SearchOption.AllDirectories);

                    foreach (FileInfo uninstaller in uninstallerCpaList)
                    {
                        this.utils.RunCommand(uninstaller.FullName, "-i silent");
                    }
                }
                catch (Exception ex)
                {
                    this.log.WriteLine(ex.ToString());
                }
            }

            // CPS
            if (Directory.Exists(this.data.CpsInstallDirectory))
            {
                try
                {
                    DirectoryInfo dirCps = new DirectoryInfo(this.data.CpsInstallDirectory);
                    FileInfo[] uninstallerCpsList = dirCps.GetFiles("Uninstall*.exe", SearchOption.AllDirectories);

                    foreach (FileInfo uninstaller in uninstallerCpsList)
                    {
                        this.utils.RunCommand(uninstaller.FullName, "-i silent");
                    }
                }
                catch (Exception ex)
                {
                    this.log.WriteLine(ex.ToString());
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Setting a machine variable to an empty string removes it. Each variable has its own try,
        /// so one failure does not block the others. PATH at machine and user scope is then
        /// rewritten with the value RemoveDupPathsAndStrip returns for the install directory.
        /// </summary>
        private void RemoveEnvironmentVariables()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.ShowStatus(Resources.IDS_STATUS_REMOVE_ENVIROMENTVARIABLES);

            try
            {
                Environment.SetEnvironmentVariable("SP_RELEASE", string.Empty, EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("SP_RELEASE: " + ex);
            }

            try
            {
                Environment.SetEnvironmentVariable("SP_TEMP", string.Empty, EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("SP_TEMP: " + ex);
            }

            try
            {
                Environment.SetEnvironmentVariable("XE_DATA_PATH", string.Empty, EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("XE_DATA_PATH: " + ex);
            }

            try
            {
                Environment.SetEnvironmentVariable("XT_RELEASE", string.Empty, EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                this.log.WriteLine(ex.ToString());
            }

            // remove install directory from machine path
            try
            {
                // A missing or empty PATH is logged and left alone instead of being written back.
                string path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);

                if (string.IsNullOrEmpty(path))
                {
                    this.log.WriteLine("PATH.Machine: No machine path.");
                }
                else
                {
                    Environment.SetEnvironmentVariable("PATH", this.utils.RemoveDupPathsAndStrip(path, this.data.InstallDirectory), EnvironmentVariableTarget.Machine);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("PATH.Machine: " + ex);
            }

            // remove install directory from user path
            try
            {
                string path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);

                if (string.IsNullOrEmpty(path))
                {
                    this.log.WriteLine("PATH.User: No user path.");
                }
                else
                {
                    Environment.SetEnvironmentVariable("PATH", this.utils.RemoveDupPathsAndStrip(path, this.data.InstallDirectory), EnvironmentVariableTarget.User);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("PATH.User: " + ex);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void RemoveInternetInformationServerSettings()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_WEB_SITE);

            DirectoryEntry iisServer = null;
            DirectoryEntry vrootEntry = null;

            try
            {
                // The DirectoryEntry constructor does not contact the server; the first real bind
                // happens at RefreshCache, which is why that call has its own catch.
                iisServer = new DirectoryEntry(@"IIS://localhost/W3SVC/1");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception connecting to Iis server on local host: {0}", ex.ToString());
            }

            try
            {
                if (iisServer != null)
                {
                    iisServer.RefreshCache();
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception refreshing Iis cache: {0}", ex.ToString());
            }

            try
            {
                if (iisServer != null)
                {
                    vrootEntry = iisServer.Children.Find("Root", "IIsWebVirtualDir");
                }
            }
            catch (DirectoryNotFoundException)
            {
                this.log.WriteLine("Root Virtual Directory Not Found Exception");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception finding root virtual directory: {0}", ex.ToString());
            }

            // removing Cms virtual directory
            try
            {
                this.log.WriteLine("Removing CMS virtual directory.");
                if (vrootEntry != null)
                {
                    // If Find throws, Remove and CommitChanges are skipped, and the CmsSearch
                    // removal below still runs because it sits in a separate try.
                    DirectoryEntry cmsEntry = vrootEntry.Children.Find("Cms", "IIsWebVirtualDir");
                    vrootEntry.Children.Remove(cmsEntry);
                    vrootEntry.CommitChanges();
                }
            }
            catch (DirectoryNotFoundException)
            {
                this.log.WriteLine("Cms virtual directory Not Found Exception");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception deleting CMS virtual directory: {0}", ex.ToString());
            }

            // removing CmsSearch virtual directory
            try
            {
                this.log.WriteLine("Removing CmsSearch virtual directory.");
                if (vrootEntry != null)
                {
                    DirectoryEntry cmsSearchEntry = vrootEntry.Children.Find("CmsSearch", "IIsWebVirtualDir");
                    vrootEntry.Children.Remove(cmsSearchEntry);
                    vrootEntry.CommitChanges();
                }
            }
            catch (DirectoryNotFoundException)
            {
                this.log.WriteLine("CmsSearch virtual directory Not Found Exception");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Exception deleting CmsSearch virtual directory: {0}", ex.ToString());
            }

            // Both entries are closed after all three removal attempts, whichever of them failed,
            // releasing the ADSI bindings before the next pass.
            if (vrootEntry != null)
            {
                vrootEntry.Close();
            }

            if (iisServer != null)
            {
                iisServer.Close();
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Reads the comma-separated product codes stored in the Uninstall value and removes each
        /// one in order through RemoveMsiPackage, except the single code matched below. The value
        /// is then deleted regardless of the outcomes. For example, "{A},{B}" removes {A} and then
        /// {B}. A missing value gives the empty fallback, and a non-string value gives null, which
        /// StringBuilder treats as empty. Either way Split returns one empty element, which is
        /// still passed on.
        /// </summary>
        private void RemoveMsiPackagesInstalledByController()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_INSTALL);

            StringBuilder value = new StringBuilder(this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "Uninstall",
                string.Empty) as string);
            string temp = value.ToString();
            string[] productCodes = temp.Split(',');
            foreach (string productCode in productCodes)
            {
                // Exact, case-sensitive comparison with no trimming, so only this exact spelling
                // is skipped; a copy with a leading space or lowercase letters would be removed.
                if (productCode.Equals("{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}"))
                {
                    this.log.WriteLine("Skipping FireStar removal. GUID = {0}", productCode);
                    continue;
                }

                this.ShowStatusDetail(Resources.IDS_REMOVE_MSI + "  " + productCode);
                // The code is passed again as the second argument, the place where RemoveAcrobat
                // passes a readable name.
                this.utils.RemoveMsiPackage(productCode, productCode);
            }

            // Deleted even when some removals failed, so a later run finds no list to retry.
            this.utils.RegistryDeleteValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "Uninstall");

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Handles one hive location. If BIN\stsadm.exe exists there and the web part cab exists
        /// under the install directory, it runs stsadm with "-o deletewppack -name
        /// Obrefen.CalveLor.SPWebPart.cab" from the cab's folder. Independently of that step, it
        /// deletes TEMPLATE\LAYOUTS\SPRdoHelper.cab under the same location.
        /// </summary>
        private void RemoveSharePoint(string sharepointLocation)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_SHAREPOINT);
            try
            {
                string cabFile = Path.Combine(this.data.InstallDirectory, @"WebPart\spWebPart\Obrefen.CalveLor.SPWebPart.cab");
                string fileName = Path.Combine(sharepointLocation, @"BIN\stsadm.exe");
                string arguments = "-o deletewppack -name " + Path.GetFileName(cabFile);
                string workingDirectory = Path.GetDirectoryName(cabFile);

                if (File.Exists(fileName))
                {
                    if (File.Exists(cabFile))
                    {
                        this.ShowStatus(Resources.IDS_STATUS_REMOVE_SHAREPOINT);
                        this.ShowStatusDetail(Resources.IDS_STATUS_CAB_REMOVE);
                        this.utils.RunCommand(fileName, arguments, workingDirectory);
                    }
                    else
                    {
                        this.log.WriteLine("Cannot find .cab file: {0}", cabFile);
                    }
                }
                else
                {
                    this.log.WriteLine("Skipping SharePoint uninstall from: {0}.", sharepointLocation);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Exception removing SharePoint  from: {0} \n {1}.", sharepointLocation, ex.ToString());
            }

            // Initialized before the try so that the catch can log a path even when Path.Combine
            // throws on invalid characters.
            string cabFileInTemplateLayout = string.Empty;
            try
            {
                cabFileInTemplateLayout = Path.Combine(sharepointLocation, @"TEMPLATE\LAYOUTS\SPRdoHelper.cab");
                if (File.Exists(cabFileInTemplateLayout))
                {
                    File.Delete(cabFileInTemplateLayout);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception deleting {0}: \n{1}", cabFileInTemplateLayout, ex.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Reads the Location value under both the 12.0 and 6.0 Web Server Extensions keys and
        /// calls RemoveSharePoint for each one present, so both hives are cleaned when both are
        /// recorded.
        /// </summary>
        private void RemoveSharePointWebPart()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            string shareLocation = this.utils.RegistryGetValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0",
                    "Location",
                    string.Empty) as string;

            if (!string.IsNullOrEmpty(shareLocation))
            {
                this.RemoveSharePoint(shareLocation);
            }

            shareLocation = this.utils.RegistryGetValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0",
                    "Location",
                    string.Empty) as string;

            if (!string.IsNullOrEmpty(shareLocation))
            {
                this.RemoveSharePoint(shareLocation);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs uninstall.exe from the install directory with /S and the quoted install.log path,
        /// using that directory as the working directory. Quoting keeps spaces in InstallDirectory
        /// intact. There is no try here, so any exception RunCommand lets through ends DoWork and
        /// is reported as Failed.
        /// </summary>
        private void RemoveVdi()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_VDI);
            if (File.Exists(this.data.InstallDirectory + "\\uninstall.exe"))
            {
                this.log.WriteLine("Removing VDI using uninstall.exe...");
                this.utils.RunCommand(
                    "\"" + this.data.InstallDirectory + "\\uninstall.exe\"",
                    "/S \"" + this.data.InstallDirectory + "\\install.log\"",
                    this.data.InstallDirectory);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs NtRights.exe from InstallerFilesDirectory and waits for it. Any exception is logged
        /// and does not propagate, so RevokeUserRights continues with the next right.
        /// </summary>
        private void RevokeRight(String user, String right)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.log.WriteLine("   User: {0}, Right: {1}", user, right);
            this.ShowStatusDetail(user + ": " + right);


            try
            {
                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(this.data.InstallerFilesDirectory, "NtRights.exe");
                // For right R and user U this builds -r R -u "U"; only the user name is quoted.
                process.StartInfo.Arguments = "-r " + right + " -u \"" + user + "\"";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                process.Start();
                process.WaitForExit(); // Added to prevent truncated log on return
                // The exit code is only logged; a nonzero code is not treated as an error.
                int result = process.ExitCode;
                process.Close();
                this.log.WriteLine("   Result: {0}", result.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception revoking rights: " + ex);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Revokes each right in Constants.XdlAdminRights from the admin account, with one NtRights
        /// run per right. If the account no longer exists, nothing runs and only a log line is
        /// written.
        /// </summary>
        private void RevokeUserRights()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REVOKERIGHTS);

            if (this.usrGrp.UserExists(this.data.XdlAdminAccountName))
            {
                foreach (String right in Constants.XdlAdminRights)
                {
                    this.RevokeRight(this.data.XdlAdminAccountName, right);
                }
            }
            else
            {
                this.log.WriteLine("User rights not revoked: " + this.data.XdlAdminAccountName);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Four passes in a fixed order: stop each listed application, stop the CalveLor services,
        /// stop the Windows services, and then call StopApp once more for each CalveLor service
        /// name. Both the Remove/Upgrade and the Reinstall sequences call this right before
        /// RemoveComPlusServer.
        /// </summary>
        private void StopApplicationsAndServices()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STOP_APPS);
            foreach (String app in Constants.CalveLorApplications)
            {
                this.ShowStatusDetail("-> " + app);
                this.utils.StopApp(app);
            }

            this.ShowStatus(Resources.IDS_STOP_SERVICES);
            // CalveLor services are stopped with true and Windows services with false as
            // StopService's second argument.
            foreach (String service in Constants.CalveLorServices)
            {
                this.ShowStatusDetail("-> " + service);
                this.utils.StopService(service, true);
            }

            foreach (String service in Constants.WindowsServices)
            {
                this.ShowStatusDetail("-> " + service);
                this.utils.StopService(service, false);
            }

            this.ShowStatus(Resources.IDS_STOP_APPS);
            // After all stop requests, StopApp is also given each CalveLor service name, using the
            // deeper "-->" detail label.
            foreach (String app in Constants.CalveLorServices)
            {
                this.ShowStatusDetail("--> " + app);
                this.utils.StopApp(app);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Stops MSDTC, removes every CalveLor service, runs UnRegisterAllComObjects.bat through
        /// cmd /C from the install directory and waits for it, then handles the standalone remote
        /// client events. The services were already stopped by StopApplicationsAndServices earlier
        /// in DoWork.
        /// </summary>
        private void UnregisterAndUninstallAll()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVE_UNREGISTER);

            // MSDTC is stopped before the CalveLor services are removed.
            this.utils.StopService("MSDTC", false);

            this.ShowStatus(Resources.IDS_STATUS_REMOVESERVICES);
            foreach (String service in Constants.CalveLorServices)
            {
                this.ShowStatusDetail("-> " + service);
                // RemoveService receives the same names that StopApplicationsAndServices stopped,
                // from Constants.CalveLorServices.
                this.utils.RemoveService(service);
            }

            this.ShowStatus(Resources.IDS_RUNNING_SCRIPTS);
            this.ShowStatusDetail("-> UnRegisterAllComObjects");

            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                process.StartInfo.Arguments = "/C \"" + this.data.InstallDirectory + "\\UnRegisterAllComObjects.bat\"";
                process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                // With UseShellExecute false and CreateNoWindow, no console window appears.
                // WaitForExit keeps later steps from starting until the batch file has finished.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                process.Start();
                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Process failure");
                this.log.WriteLine(ex.ToString());
            }

            // Additional Business rules for Standalone Remote client.
            this.UnregisterEventsForStandaloneRemoteClients();

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs removeeventforremote.vbs through RunCScript with the RemoteEventsLC argument, but
        /// only when the file exists in the install directory. Only the file name is passed, as
        /// RemoveComPlusServer does for its script. A missing file is logged and skipped.
        /// </summary>
        private void UnregisterEventsForStandaloneRemoteClients()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_UNREGISTERRSCEVENTS);

            try
            {
                string workingFile = Path.Combine(this.data.InstallDirectory, "removeeventforremote.vbs");
                if (File.Exists(workingFile))
                {
                    this.utils.RunCScript(Path.GetFileName(workingFile), "RemoteEventsLC", null);
                }
                else
                {
                    this.log.WriteLine("Not removing events for Standalone Remote Clients: {0}", workingFile);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Problem Occurred with Unregister Events For Standalone Remote Clients: \n" + ex);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Remove mode only, and the first step in DoWork, so CalveLorPropSchema.exe is still
        /// present. It runs the tool with -unregister and the descriptor path. A missing executable
        /// skips the step silently, and exceptions are logged and ignored.
        /// </summary>
        private void UnregisterSchemas()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowStatus(Resources.IDS_STATUS_REMOVESCHEMAS);
            try
            {
                string propSchemaExe = Path.Combine(this.data.InstallDirectory, "CalveLorPropSchema.exe");

                if (File.Exists(propSchemaExe))
                {
                    StringBuilder schemaArgs = new StringBuilder("-unregister  ");
                    // The descriptor sits on the install drive's root. For example,
                    // D:\Obrefen\CalveLor gives
                    // D:\XDLCabinets\FFExport_Output\ObrefenCalveLor.propdesc. A null root becomes
                    // empty, leaving a relative path.
                    schemaArgs.Append(Path.Combine(Path.GetPathRoot(this.data.InstallDirectory) ?? string.Empty, @"XDLCabinets\FFExport_Output\ObrefenCalveLor.propdesc"));
                    // RunCommand receives the switch and the descriptor path in one argument
                    // string.
                    this.utils.RunCommand(propSchemaExe, schemaArgs.ToString());
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Ignoring exception.");
                this.log.WriteLine(ex.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer container when called with disposing true, then lets the base page
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the worker and wires DoWork and RunWorkerCompleted, plus the page's QueryCancel,
        /// Load and SetActive handlers. Nothing runs until the wizard raises Load and SetActive.
        /// ResumeLayout(false) resumes layout without forcing an immediate pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProductRemoveWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // ProductRemoveWorker
            // 
            this.ProductRemoveWorker.DoWork += new DoWorkEventHandler(this.ProductRemoveWorkerDoWork);
            this.ProductRemoveWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ProductRemoveWorkerRunWorkerCompleted);
            // 
            // ProductRemove
            // 
            this.Name = "ProductRemove";
            this.QueryCancel += new CancelEventHandler(this.ProductRemoveQueryCancel);
            this.Load += new EventHandler(this.ProductRemoveLoad);
            this.SetActive += new CancelEventHandler(this.ProductRemoveSetActive);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
