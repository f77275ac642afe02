/*
 * Gives the installers one object that does machine-level setup and teardown. It reads and writes
 * the registry in every hive, copies and cleans files and folders, and controls services and
 * processes. It also configures MSMQ and MSDTC, installs printer drivers, runs helper installers
 * and detects Acrobat and IIS. Each instance shares the GlobalData singleton, which supplies paths
 * and configuration flags and receives results such as ResourceCulture and RebootRequired, and
 * writes all trace lines and warnings to one InstallerLog. Higher-level steps are built from lower
 * helpers: registry access goes through RegistryGetValue, RegistrySetValue and the RegistryDelete
 * methods, external tools through RunCommand or WaitOnProcess, and folder copies through
 * CopyDirectoryTree and CopyTree. Many operations catch and log their own failures and report a
 * bool, a status code or nothing, while some throw or rethrow to the caller.
 */
namespace Obrefen.CalveLor.Installer.Support
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.EnterpriseServices.Internal;
    using System.Globalization;
    using System.IO;
    using System.Messaging;
    using System.Reflection;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Obrefen.CalveLor.Installer.Support.Properties;
    
    /// <summary>
    /// Utility Class: This class implements functionality that is used by
    /// the installers in this solution. It has a binary log object internal
    /// to it and always logs its calls. No passing of log objects is required
    /// to log calls to the methods in this class
    /// </summary>
    public class InstallerUtils
    {
        /// <summary>
        /// Millisecond counts used by every wait in the class; for example OneMinute * 10 gives the
        /// 600000 ms limit RemoveMsiPackage passes to WaitOnProcess.
        /// </summary>
        private const int OneMinute = 60000;
        private const int OneSecond = 1000;
        /// <summary>
        /// The log every method writes to: either the caller's log or one the constructor creates.
        /// The same instance is handed to usrGrp, so both write to one log.
        /// </summary>
        private readonly InstallerLog log;
        /// <summary>
        /// Helper that grants directory access. It is built with this instance and its log, and
        /// ModifyIndesignDirectory and ModifyJobOptionsDirectory use it.
        /// </summary>
        private readonly UserGroup usrGrp;

        /// <summary>
        /// Acrobat version subkeys, tried in this order. IsAcrobatInstalled stops at the first
        /// entry that yields an install path, so an earlier entry wins when several versions are
        /// registered. CopyJobOptionsFiles visits every entry.
        /// </summary>
        private readonly string[] acrobatRegistryVersions = new[]
        {
            "9.0",
            "10.0",
            "11.0",
            "DC",
            "2015",
            "2016",
            "2017",
            "2020"
        };

        /// <summary>
        /// Process-wide GlobalData singleton. It supplies install paths, configuration flags and OS
        /// information, and it receives values this class sets, such as ResourceCulture,
        /// AcrobatVersionFound and RebootRequired.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;

        /// <summary>
        /// Mirrors the Win32 Registry Hives.
        /// One does not exist in .NET and we need internally so we created it.
        /// </summary>
        public enum HKey : int
        {
            /// <summary>
            /// As an extremely safe action we have this non-reachable vale.
            /// </summary>
            None = 0,
            /// <summary>
            /// Win32 HKEY_LOCAL_MACHINE
            /// </summary>
            LocalMachine = -2147483646,
            /// <summary>
            /// Win32 HKEY_CURRENT_USER
            /// </summary>
            CurrentUser = -2147483647,
            /// <summary>
            /// Win32 HKEY_CLASSES_ROOT
            /// </summary>
            ClassesRoot = -2147483648,
            /// <summary>
            /// Win32 HKEY_USERS
            /// </summary>
            Users = -2147483645,
            /// <summary>
            /// Win32 HKEY_CURRENT_CONFIG
            /// </summary>
            CurrentConfig = -2147483643,
        }

        /// <summary>
        /// A method to force the process to wait for another console process
        /// to complete its work.
        /// </summary>
        /// <param name="process">Process to be "waited upon"</param>
        /// <param name="waitTime">Time in milliseconds to wait</param>
        public static void WaitOnProcess(Process process, int waitTime)
        {
            // Polls in 3-second steps and checks HasExited only after each sleep. The caller
            // therefore always waits at least 3 seconds, even for a process that has already
            // exited. The limit is covered in whole steps; for example 300000 ms allows at most
            // 100 polls.
            int elapsedMilliseconds = 0;
            do
            {
                System.Threading.Thread.Sleep(3 * OneSecond);
                elapsedMilliseconds += 3 * OneSecond;
            }
            while (process.HasExited == false && elapsedMilliseconds < waitTime);

            if (elapsedMilliseconds > waitTime)
            {
                // The process is left running when this is thrown; RemoveMsiPackage and
                // RegistryExport catch the exception and report failure.
                throw new System.TimeoutException(process.StartInfo.FileName + "Has timed out.");
            }
        }

        /// <summary>
        /// Constructor: Merely instantiates an internal instance of the InstallerLog class
        /// and the UserGroup class for logging and user group manipulations
        /// </summary>
        /// <param name="applicationLog">The parents application log for logging</param>
        public InstallerUtils(InstallerLog applicationLog)
        {
            // A null log is replaced by a new one named InstallerSupport. Its prefix is the
            // current time in yyyy.MM.dd.HH.mm form, 16 characters, the same length
            // CleanupInstallerLogs cuts from log file names.
            InstallerLog iLog = applicationLog;
            if (applicationLog == null)
            {
                iLog = new InstallerLog("InstallerSupport", DateTime.Now.ToString("yyyy.MM.dd.HH.mm", CultureInfo.InvariantCulture));
            }
            
            this.log = iLog;

            // UserGroup receives both the log and this instance, so it is created only after log
            // has been assigned.
            this.usrGrp = new UserGroup(this.log, this);
        }

        /// <summary>
        /// Appends productCode to the comma-separated Uninstall value under the product's HKLM
        /// Installation key, creating the value on first use. Example: stored {A} plus {B} becomes
        /// {A},{B}. There is no duplicate check, so adding {B} again gives {A},{B},{B}.
        /// </summary>
        public void AddPackageToUninstallList(string productCode)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.log.WriteLine("Product Code: [{0}]", productCode);

            if (string.IsNullOrEmpty(productCode))
            {
                throw new InstallerException("Product Code value is null or empty.");
            }

            // The as-cast turns a non-string value into null, and a StringBuilder built from null
            // starts empty. Such a value is therefore replaced rather than appended to.
            var currentValue = new StringBuilder(this.RegistryGetValue(
                HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "Uninstall",
                string.Empty) as string);

            if (string.IsNullOrEmpty(currentValue.ToString()))
            {
                currentValue = new StringBuilder(productCode);
            }
            else
            {
                currentValue.Append("," + productCode);
            }

            this.RegistrySetValue(HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "Uninstall", currentValue.ToString());

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to associate PDF printing with domgr.exe
        /// </summary>
        public void AssociatePdfPrintingWithDoMgrExe()
        {
            // Points the Print verb of four Acrobat ProgIDs under HKCR at domgr.exe, passing the
            // document as %1. It returns silently when domgr.exe is not in the install directory,
            // and the success result of each write is ignored.
            if (!File.Exists(Path.Combine(this.data.InstallDirectory, "domgr.exe")))
            {
                return;
            }

            this.log.WriteLine("Associating PDF with domgr.exe...");
            // Example: install directory C:\App gives "C:\App\domgr.exe" "%1" as the default value
            // of each command key.
            var doMgrWithParam = "\"" + this.data.InstallDirectory + "\\domgr.exe\" \"%1\"";

            this.RegistrySetValue(HKey.ClassesRoot, @"AcroExch.Document.7\shell\Print\command", string.Empty, doMgrWithParam);
            this.RegistrySetValue(HKey.ClassesRoot, @"AcroExch.Document\shell\Print\command", string.Empty, doMgrWithParam);
            this.RegistrySetValue(HKey.ClassesRoot, @"Acrobat.Document.10\shell\Print\command", string.Empty, doMgrWithParam);
            this.RegistrySetValue(HKey.ClassesRoot, @"Acrobat.Document.11\shell\Print\command", string.Empty, doMgrWithParam);
        }

        /// <summary>
        /// This method moves log files from the current working directory
        /// ( C:\Obrefen\CalveLor ) and from backup directories to a central directory.
        /// Then, only the lasted twelve of each file type will be kept.
        /// </summary>
        public void CleanupInstallerLogs()
        {
            // Gathers .log, .cab and .rpt files from OldLogs, PatchLogs and the top of the logs
            // directory. Files from earlier runs are moved: install and patch logs go into per-run
            // history folders, other logs go to the logs root. It then keeps only the newest 12
            // history folders and deletes OldLogs and PatchLogs. Every step logs its own failure
            // and goes on, so nothing is thrown to the caller.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // OldLogs and PatchLogs are drained here and deleted at the end. InstallHistory
            // receives the install and patch logs, grouped in one subfolder per timestamp prefix.
            var oldLogs = Path.Combine(this.data.LogsDirectory, "OldLogs");
            var patchLogs = Path.Combine(this.data.LogsDirectory, "PatchLogs");
            var historyLogs = Path.Combine(this.data.LogsDirectory, "InstallHistory");

            var logFiles = new List<string>();

            if (Directory.Exists(oldLogs))
            {
                this.AddFileToList(logFiles, oldLogs, "*.log", SearchOption.AllDirectories);
                this.AddFileToList(logFiles, oldLogs, "*.cab", SearchOption.AllDirectories);
                this.AddFileToList(logFiles, oldLogs, "*.rpt", SearchOption.AllDirectories);
            }

            if (Directory.Exists(patchLogs))
            {
                this.AddFileToList(logFiles, patchLogs, "*.log", SearchOption.AllDirectories);
                this.AddFileToList(logFiles, patchLogs, "*.cab", SearchOption.AllDirectories);
                this.AddFileToList(logFiles, patchLogs, "*.rpt", SearchOption.AllDirectories);
            }
            
            // Only top-level files of the logs directory itself are added, not its subfolders, so
            // the history folders are not scanned again.
            this.AddFileToList(logFiles, this.data.LogsDirectory, "*.log", SearchOption.TopDirectoryOnly);
            this.AddFileToList(logFiles, this.data.LogsDirectory, "*.cab", SearchOption.TopDirectoryOnly);
            this.AddFileToList(logFiles, this.data.LogsDirectory, "*.rpt", SearchOption.TopDirectoryOnly);

            try
            {
                if (!Directory.Exists(historyLogs))
                {
                    Directory.CreateDirectory(historyLogs);
                }

                foreach (var logFull in logFiles)
                {
                    try
                    {
                        // GetFileName returns null only for a null path; the fallback name keeps
                        // the 16-character cut below valid in that case.
                        var logShort = Path.GetFileName(logFull) ?? "0000.00.00.00.00.NoName.log";
                        // The first 16 characters are the yyyy.MM.dd.HH.mm stamp. A shorter name
                        // makes Substring throw, and the outer per-file catch only logs it. Files
                        // whose stamp equals the current log's NamePrefix belong to this run and
                        // stay where they are.
                        var namePrefix = logShort.Substring(0, 16);
                        if (!namePrefix.Equals(this.log.NamePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            var destination = string.Empty;
                            try
                            {
                                // The test is on the upper-cased full path. Example:
                                // yyyy.MM.dd.HH.mm.Main.Install.log goes to
                                // InstallHistory\yyyy.MM.dd.HH.mm, while a file without .INSTALL
                                // or .PATCH goes to the logs directory root.
                                if (logFull.ToUpperInvariant().Contains(".INSTALL") ||
                                    logFull.ToUpperInvariant().Contains(".PATCH"))
                                {
                                    destination = Path.Combine(historyLogs, namePrefix);
                                }
                                else
                                {
                                    destination = this.data.LogsDirectory;
                                }

                                if (!Directory.Exists(destination))
                                {
                                    Directory.CreateDirectory(destination);
                                }

                                // File.Move does not overwrite. A name that already exists at the
                                // destination makes it throw, which is logged, and the file stays
                                // where it was.
                                File.Move(logFull, Path.Combine(destination, logShort));
                            }
                            catch (Exception unableToMoveFile)
                            {
                                this.log.WriteLine("INFO: Unable to move {0} to {1}", Path.GetFileName(logFull), destination);
                                this.log.WriteLine("INFO: " + unableToMoveFile);
                            }
                        }
                    }
                    catch (Exception unableToMoveLog)
                    {
                        this.log.WriteLine("INFO: " + unableToMoveLog);
                    }
                }

                // Clean up the history directory
                try
                {
                    // Keeps the 12 history folders whose full paths sort last. Folder names are
                    // the timestamp prefix, so these are the newest 12. Example: with 15 folders,
                    // the sorted entries at indexes 0 to 2, the oldest, are deleted.
                    var history = new DirectoryInfo(historyLogs);
                    var historyFolders = history.GetDirectories("*", SearchOption.TopDirectoryOnly);
                    if (historyFolders.Length > 12)
                    {
                        var dirNameList = new List<string>();
                        foreach (var dir in historyFolders)
                        {
                            dirNameList.Add(dir.FullName);
                        }
                    
                        dirNameList.Sort();
                    
                        var numberOfHistoryFolders = historyFolders.Length - 12;
                        for (var idx = 0; idx < numberOfHistoryFolders; idx++)
                        {
                            try
                            {
                                Directory.Delete(dirNameList[idx], true);                                
                            }
                            catch (Exception daException)
                            {
                                this.log.WriteLine("INFO: " + daException.Message);
                            }
                        }
                    }
                }
                catch (Exception cleanUpAttemptFailed)
                {
                    this.log.WriteLine("INFO: " + cleanUpAttemptFailed);
                }

                // OldLogs and PatchLogs are removed whole, including any file that could not be
                // moved above.
                if (Directory.Exists(oldLogs))
                {
                    Directory.Delete(oldLogs, true);
                }

                if (Directory.Exists(patchLogs))
                {
                    Directory.Delete(patchLogs, true);
                }
            }
            catch (Exception logsDirEx)
            {
                this.log.WriteLine("INFO: " + logsDirEx);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// This is a "singular" use method and relies upon a GacFiles folder
        /// in the installation temp directory.
        /// </summary>
        public void CleanupLegacyGacFiles()
        {
            // Copies every top-level file of the GacFiles folder under the installation temp
            // directory into the install directory, overwriting. It then removes the legacy
            // assemblies from the GAC; that removal runs even when the GacFiles folder does not
            // exist.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            var tempGacFilesDir = Path.Combine(this.data.InstallationTempDirectory, "GacFiles");
            if (Directory.Exists(tempGacFilesDir))
            {
                this.log.WriteLine("Cleaning up legacy GAC files...");

                var directoryInfo = new DirectoryInfo(tempGacFilesDir);
                var filesInfo = directoryInfo.GetFiles("*", SearchOption.TopDirectoryOnly);

                foreach (var source in filesInfo)
                {
                    try
                    {
                        File.Copy(source.FullName, Path.Combine(this.data.InstallDirectory, source.Name), true);
                    }
                    catch (Exception filesInfoEx)
                    {
                        this.log.WriteLine("File copy file for: {0}", source.FullName);
                        this.log.WriteLine(filesInfoEx.ToString());
                    }
                }
            }

            this.RemoveLegacyGacFiles();

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to ensure the appSettings get replaced in
        /// DirectoryUsage.xml
        /// </summary>
        public void ConfigureDirectoryUsage()
        {
            // Publishes the path of DirectoryUsage.xml in a machine environment variable. If the
            // file is not yet in the install directory, the first copy found in the installation
            // source tree is copied there. The file's placeholders are then filled in by
            // ReplacePathsInConfigFile.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            string directoryUsage = Path.Combine(this.data.InstallDirectory, "DirectoryUsage.xml");
            // The variable is set at machine scope before the file is checked, so it names the
            // path even when no copy can be found.
            Environment.SetEnvironmentVariable("DIRECTORY_USAGE_XML", directoryUsage, EnvironmentVariableTarget.Machine);

            if (!File.Exists(directoryUsage))
            {
                try
                {
                    DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(this.data.InstallationSourceDirectory);
                    // Searches the whole installation source tree and takes the first match. When
                    // nothing matches, usageFiles[0] throws and the catch only logs it.
                    FileInfo[] usageFiles = sourceDirectoryInfo.GetFiles("DirectoryUsage.xml", SearchOption.AllDirectories);
                    File.Copy(usageFiles[0].FullName, directoryUsage, true);
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("INFO: Problem copying directory usage file.\n{0}", ex.ToString());
                }
            }

            // Runs whether or not the copy succeeded. With no file present, the read inside
            // ReplacePathsInConfigFile fails, a warning is added and that exception reaches the
            // caller.
            this.ReplacePathsInConfigFile(directoryUsage);

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to handle copying metric settings to the default settings locations
        /// for the printer's controller application
        /// </summary>
        public void ConfigureMetricSettings()
        {
            // Chooses default settings by region. In a metric region it overlays the
            // MetricSettings tree onto the install directory and swaps in the metric DEFPPP file.
            // Otherwise it moves aside one specific default.xpf template.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Handle the DefaultSettings
            if (RegionInfo.CurrentRegion.IsMetric)
            {
                // RegionInfo.CurrentRegion follows the regional settings of the account running
                // the installer, so that account decides which branch runs.
                this.log.WriteLine("Metric Region: Copying metric DefaultSettings.");
                // Files under MetricSettings, subfolders included, overwrite same-named files in
                // the install directory.
                this.CopyDirectoryTree(this.data.InstallDirectory + @"\MetricSettings", this.data.InstallDirectory);

                var defPppFSource = Path.Combine(this.data.InstallDirectory, "DEFPPP.XJT");
                var defPppFTarget = Path.Combine(this.data.InstallDirectory, "DEFPPPMN.XJT");

                try
                {
                    // DEFPPP.XJT is swapped only when the metric variant DEFPPPMN.XJT exists. The
                    // current file is renamed to .bak, after an older .bak is deleted because
                    // File.Move will not overwrite, and then the metric file is copied over it.
                    if (File.Exists(defPppFTarget))
                    {
                        if (File.Exists(defPppFSource))
                        {
                            if (File.Exists(defPppFSource + ".bak"))
                            {
                                File.Delete(defPppFSource + ".bak");
                            }
                            
                            File.Move(defPppFSource, defPppFSource + ".bak");
                        }

                        File.Copy(defPppFTarget, defPppFSource, true);
                    }
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("Error switching defppp.xjt: {0}: {1}", defPppFSource, defPppFTarget);
                    this.log.WriteLine(ex.ToString());
                }
            }
            else
            {
                this.log.WriteLine("System is not in metric region.");
                try
                {
                    // Rename a bad Default.xpf in the \Template\Default.con\ directory
                    var defaultXpf = Path.Combine(this.data.InstallDirectory, @"Template\Default.con\default.xpf");
                    var defaultXpfSaved = defaultXpf + ".saved";

                    if (File.Exists(defaultXpf))
                    {
                        var fileInfo = new FileInfo(defaultXpf);
                        this.log.WriteLine("File found: {0}", fileInfo.ToString());
                        this.log.WriteLine("CreationTime:  {0}", fileInfo.CreationTime);
                        this.log.WriteLine("LastWriteTime: {0}", fileInfo.LastWriteTime);
                        // An existing .saved file is first copied to a numbered backup and then
                        // deleted, because the File.Move below would fail on an existing target.
                        if (File.Exists(defaultXpfSaved))
                        {
                            this.CreateFileBackupCopy(defaultXpfSaved);
                            File.Delete(defaultXpfSaved);
                        }

                        // Only a file last written on one specific day, matched on month, day and
                        // year, is renamed aside. Any other default.xpf stays in use.
                        if (fileInfo.LastWriteTime.Month == 1)
                        {
                            if (fileInfo.LastWriteTime.Day == 22)
                            {
                                if (fileInfo.LastWriteTime.Year == 2008)
                                {
                                    File.Move(defaultXpf, defaultXpfSaved);
                                    this.log.WriteLine("Default.xpf file renamed to default.xpf.saved");
                                }
                            }
                        }
                    }
                }
                catch (Exception renameEx)
                {
                    this.log.WriteLine("INFO: Error renaming bad Default.xpf file.");
                    this.log.WriteLine("INFO: {0}", renameEx.Message);
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to handle disabling security settings on MSDTC.
        /// Simplifying MSDTC connectivity between Express, Sharepoint, RMS
        /// </summary>
        public void ConfigureMsdtcSecurity()
        {
            // Stops MSDTC, writes the RPC security flags, the network DTC access flags and the
            // XADLL entry under HKLM, then starts the service again. Each write block catches its
            // own failure, so one failed block does not prevent the next block or the restart.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.StopService("MSDTC", false);

            try
            {
                // CreateSubKey opens the key, creating it if needed. The values are stored as
                // DWORDs because they are passed as boxed ints.
                var iMsdtc = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSDTC");
                if (iMsdtc != null)
                {
                    iMsdtc.SetValue("AllowOnlySecureRpcCalls", 0);
                    iMsdtc.SetValue("TurnOffRpcSecurity", 1);
                    iMsdtc.Close();
                }
            }
            catch (Exception msdtcException)
            {
                this.log.WriteLine("WARNING: Exception writing MSDTC security values: " + msdtcException);
            }
            
            try
            {
                var iSecurity = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSDTC\Security");
                if (iSecurity != null)
                {
                    iSecurity.SetValue("NetworkDtcAccess", 1);
                    iSecurity.SetValue("NetworkDtcAccessAdmin", 1);
                    iSecurity.SetValue("NetworkDtcAccessTransactions", 1);
                    iSecurity.SetValue("XATransactions", 1);
                    iSecurity.SetValue("NetworkDtcAccessOutbound", 1);
                    iSecurity.SetValue("NetworkDtcAccessInbound", 1);
                    iSecurity.Close();
                }
            }
            catch (Exception msdtcSecurityException)
            {
                this.log.WriteLine("WARNING: Exception writing MSDTC security values: " + msdtcSecurityException);
            }

            // This is the entire reason for the configuration
            this.RegistrySetValue(
                HKey.LocalMachine,
                @"SOFTWARE\Microsoft\MSDTC\XADLL",
                "mtxoci.dll",
                (Environment.SystemDirectory + "\\mtxoci.dll"));

            // StartService waits up to three minutes for Running and reports failure by returning
            // false rather than throwing; that result is not checked here.
            this.StartService("MSDTC");

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Asks the user to confirm the cancel and returns true only when the user declines. Yes
        /// sets the shared status to Canceled and returns false. No sets it to Success, replacing
        /// any earlier code, and returns true. If the status is already Canceled, no dialog is
        /// shown and false is returned.
        /// </summary>
        public bool ConfirmCancelEvent()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            bool doNotCancel = false;
            // Remove mode has its own question text. The dialog caption is the installer's product
            // name.
            var question = this.data.InstallationMode == GlobalData.InstallMode.Remove ? Resources.IDS_CANCEL_QUESTION_REMOVE : Resources.IDS_CANCEL_QUESTION;

            if (StatusCode.Instance.Code != StatusCode.Canceled)
            {
                var response = MessageBox.Show(
                    question,
                    this.data.ProductInstallerName,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);
                if (response == DialogResult.Yes)
                {
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    this.log.WriteLine("User selected to cancel.");
                }
                else
                {
                    this.log.WriteLine("User change their mind. Not canceling.");
                    StatusCode.Instance.Code = StatusCode.Success;
                    doNotCancel = true;
                }
            }

            this.log.WriteLine("  SC.Code: {0}", StatusCode.Instance.Code);
            this.log.WriteLine("  return: {0}", doNotCancel);
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return doNotCancel;
        }

        /// <summary>
        /// Copies everything with the *.* pattern, which also makes CopyTree create empty
        /// destination folders.
        /// </summary>
        public bool CopyDirectoryTree(string source, string destination)
        {
            return this.CopyDirectoryTree(source, destination, "*.*");
        }

        /// <summary>
        /// Returns true when the source does not exist, so a missing optional folder does not count
        /// as a failure. Otherwise it returns CopyTree's result, which is false if any file failed
        /// to copy.
        /// </summary>
        public bool CopyDirectoryTree(string source, string destination, string searchPattern)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            
            this.log.WriteLine("  Source: " + source);
            this.log.WriteLine("  Destination: " + destination);
            this.log.WriteLine("  Search pattern: " + searchPattern);

            var isSuccess = true;

            if (Directory.Exists(source))
            {
                var sourceDirInfo = new DirectoryInfo(source);
                var destDirInfo = new DirectoryInfo(destination);
                isSuccess = this.CopyTree(sourceDirInfo, destDirInfo, searchPattern);
            }
            else
            {
                this.log.WriteLine("Source directory does not exist. Skipping copy.");
            }
            
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return isSuccess;
        }

        /// <summary>
        /// Runs ModifyJobOptionsDirectory on the Distiller job options folder of every listed
        /// Acrobat version found under HKLM, and on the folder in the default value of the PDF
        /// Settings key. A warning is added only when no version-specific folder was found and the
        /// configuration requires Acrobat.
        /// </summary>
        public void CopyJobOptionsFiles()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            bool hasFoundAcrobatJobOptionsDirectory = false;

            string jdo;
            foreach (string acrobatRegistryVersion in this.acrobatRegistryVersions)
            {
                var jdoRegistryKey = $@"SOFTWARE\Adobe\Acrobat Distiller\{acrobatRegistryVersion}";
                // The empty default covers a missing key or value. The cast expects the stored
                // value to be a string.
                jdo = (string)this.RegistryGetValue(HKey.LocalMachine, jdoRegistryKey, "JobOptionsFolder", string.Empty);
                if (string.IsNullOrEmpty(jdo))
                {
                    this.log.WriteLine("Job options directory for Acrobat {0} not found.", acrobatRegistryVersion);
                }
                else
                {
                    hasFoundAcrobatJobOptionsDirectory = true;
                    this.ModifyJobOptionsDirectory(jdo);
                }
            }

            if (!hasFoundAcrobatJobOptionsDirectory && this.data.AcrobatRequired)
            {
                this.log.AddWarning(Resources.IDS_JOBOPTIONSNOTFOUND);
            }

            // Distiller 9 installs a 3rd registry setting
            jdo = (string)this.RegistryGetValue(HKey.LocalMachine, @"SOFTWARE\Adobe\PDF Settings", string.Empty, string.Empty);
            if (string.IsNullOrEmpty(jdo))
            {
                this.log.WriteLine("INFO: No entry found for alternate job Options Directory.");
            }
            else
            {
                this.ModifyJobOptionsDirectory(jdo);
            }
        }

        /// <summary>
        /// Although all vignettes have been localized for 6.0 we only deliver 
        /// vignettes in the "English only" locales and for the "Express Config"
        /// </summary>
        public void CopyLocalizedFiles()
        {
            // Copies localized resources for data.ResourceCulture, the value SetResourceCulture
            // stores, through RecursiveResources. For Express configurations it then copies the
            // top-level files of that culture's help folder into the install directory's help
            // folder, overwriting.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            string resourcePath = Path.Combine(this.data.InstallationSourceDirectory, @"Resources\" + this.data.ResourceCulture);
            this.log.WriteLine("Resource Directory: {0}", resourcePath);
            if (Directory.Exists(resourcePath))
            {
                this.RecursiveResources(resourcePath);
            }

            // Copy vignettes for the Express configuration
            var vigsPath = Path.Combine(resourcePath, "help");
            // The vignette step does not depend on the resource walk; it needs only the help
            // subfolder to exist.
            if (this.data.IsAExpressConfig && Directory.Exists(vigsPath))
            {
                this.log.WriteLine("Copying Express to Print vignettes.");
                try
                {
                    var destPathPrefix = Path.Combine(this.data.InstallDirectory, "help");

                    if (!Directory.Exists(destPathPrefix))
                    {
                        Directory.CreateDirectory(destPathPrefix);
                    }

                    foreach (var fileInfo in new DirectoryInfo(vigsPath).GetFiles("*.*", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            File.Copy(fileInfo.FullName, Path.Combine(destPathPrefix, fileInfo.Name), true);
                        }
                        catch (Exception vignetteEx)
                        {
                            this.log.WriteLine("INFO Error copying vignette: {0}", fileInfo.Name);
                            this.log.WriteLine(vignetteEx.ToString());
                        }
                    }                        
                }
                catch (Exception vignetteRootEx)
                {
                    this.log.WriteLine("INFO: Error while copying vignettes");
                    this.log.WriteLine(vignetteRootEx.ToString());
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to copy the FX specific XST files to the 
        /// required destination directory (for each relevant
        /// ResourceCulture)
        /// </summary>
        public void CopyLocalizedFujiFiles()
        {
            // Copies the FX resources for the current culture into the install directory: AllCfg
            // always, then one configuration folder. Nothing is copied when the culture folder
            // under ResourcesFX is missing.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            var resourcePath = Path.Combine(this.data.InstallationSourceDirectory, @"ResourcesFX\" + this.data.ResourceCulture);
            if (Directory.Exists(resourcePath))
            {
                this.log.WriteLine("Copying FX localized files.");
                this.CopyDirectoryTree(Path.Combine(resourcePath, "AllCfg"), this.data.InstallDirectory);

                // At most one configuration folder is copied, chosen by the first true flag in the
                // order Makeready, PrintManagerApp, Express, StandaloneRms.
                if (this.data.IsAMakereadyConfig)
                {
                    this.CopyDirectoryTree(Path.Combine(resourcePath, "Makeready"), this.data.InstallDirectory);
                }
                else if (this.data.IsAPrintManagerAppConfig)
                {
                    this.CopyDirectoryTree(Path.Combine(resourcePath, "PrintManagerApp"), this.data.InstallDirectory);
                }
                else if (this.data.IsAExpressConfig)
                {
                    this.CopyDirectoryTree(Path.Combine(resourcePath, "Express"), this.data.InstallDirectory);
                }
                else if (this.data.IsAStandaloneRmsConfig)
                {
                    this.CopyDirectoryTree(Path.Combine(resourcePath, "RmsServer"), this.data.InstallDirectory);
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        public void CreateArpRegistryEntry()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            var uninstallRegistryKey = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_{(int)this.data.Configuration}";
            try
            {
                // Create a simple Uninstal key - uninstall logic is external
                this.log.WriteLine("Uninstall registry: " + uninstallRegistryKey);

                var ourUninstallKey = Registry.LocalMachine.CreateSubKey(uninstallRegistryKey);

                // The key is created before the version is split. A version with no dot makes
                // versionParts[1] throw; the catch logs it and the key stays without values.
                var versionParts = this.data.Version.Split('.');

                if (ourUninstallKey != null)
                {
                    ourUninstallKey.SetValue("DisplayName", string.Format(CultureInfo.InvariantCulture, "{0} {1}.{2}", this.data.ProductName, versionParts[0], versionParts[1]));
                    // The uninstall command is controller.exe in the installer files directory
                    // with /uninstall. NoModify and NoRepair leave only Remove available for the
                    // entry.
                    ourUninstallKey.SetValue("UninstallString", Path.Combine(this.data.InstallerFilesDirectory, @"controller.exe") + @"  /uninstall");
                    ourUninstallKey.SetValue("DisplayIcon", Path.Combine(this.data.InstallerFilesDirectory, @"Installer.ico"));
                    ourUninstallKey.SetValue("Publisher", Resources.IDS_OBREFEN_CORPORATION);
                    ourUninstallKey.SetValue("DisplayVersion", this.data.Version);
                    ourUninstallKey.SetValue("NoModify", 1);
                    ourUninstallKey.SetValue("NoRepair", 1);

                    // These configurations get DisplayIcon written twice: the generic icon first,
                    // then the configuration's own icon replaces it.
                    if (this.data.IsAExpressConfig)
                    {
                        ourUninstallKey.SetValue("DisplayIcon", Path.Combine(this.data.InstallerFilesDirectory, @"ffex.ico"));
                    }
                    else if (this.data.IsAMakereadyConfig)
                    {
                        ourUninstallKey.SetValue("DisplayIcon", Path.Combine(this.data.InstallerFilesDirectory, @"DSMR.ico"));
                    }
                    else if (this.data.IsAPrintManagerAppConfig)
                    {
                        ourUninstallKey.SetValue("DisplayIcon", Path.Combine(this.data.InstallerFilesDirectory, @"ffpmPro.ico"));
                    }
                    else if (this.data.IsAStandaloneRmsConfig)
                    {
                        ourUninstallKey.SetValue("DisplayIcon", Path.Combine(this.data.InstallerFilesDirectory, @"app_FFAT.ico"));
                    }

                    ourUninstallKey.Close();
                }
            }
            catch (Exception ourUninstallKeyEx)
            {
                this.log.WriteLine("INFO: " + ourUninstallKeyEx);
            }

            // Remove legacy uninstall entries
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_Express");
            // A missing key makes RegistryDeleteSubKeyTree log the error and return false. The
            // result is ignored, so an absent legacy entry causes no harm.
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_FFPM");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_FFPMAPP");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_Main");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_QuickPrint");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_RemoteClients");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_RmsSA");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_None");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_Normal");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_Rebooting");
            this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_Restarting");

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// This method will  "copy" a given file and return a formatted
        /// message for writing to a log file.
        /// </summary>
        /// <param name="file">Full File Path and Name</param>
        /// <returns>The "name" of the backup file</returns>
        public string CreateFileBackupCopy(string file)
        {
            // Copies file to the next free numbered name and returns that name. It scans the
            // folder for names that start with the file's base name and parses each last extension
            // as a number. The new number is one more than the highest found, starting at 1,
            // padded to four digits.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            if (!File.Exists(file))
            {
                this.log.WriteLine("   Nothing to backup. Looked for: {0}", file);
                this.log.TraceExit(MethodBase.GetCurrentMethod());
            }

            // For a bare file name, GetDirectoryName returns an empty string, not null, so the
            // fallbacks do not apply. The search below then throws on the empty path, is logged,
            // and fileCount stays 1.
            var sourcePath = Path.GetDirectoryName(file) ?? Path.GetPathRoot(file) ?? file;
            var destinationFile = new StringBuilder(file);

            var fileCount = 1;

            try
            {
                // See if file has been renamed as ".nnn", if so count it
                var fileList = Directory.GetFiles(sourcePath, Path.GetFileNameWithoutExtension(file) + ".*");
                // Example: for DirectoryUsage.xml the pattern DirectoryUsage.* finds
                // DirectoryUsage.xml and DirectoryUsage.xml.0001. The .xml extension fails to
                // parse and is only logged, .0001 gives 1, so the new copy is
                // DirectoryUsage.xml.0002.
                foreach (var backupFile in fileList)
                {
                    var ext = Path.GetExtension(backupFile) ?? ".000";

                    try
                    {
                        int idx = Convert.ToInt32(ext.TrimStart('.'), 10);
                        fileCount = Math.Max(fileCount, idx + 1);
                    }
                    catch (Exception bakUpEx)
                    {
                        this.log.WriteLine("Creating file extension: {0}", bakUpEx.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: " + ex);
            }

            // The format pads to four digits: 1 becomes .0001, while 12345 stays .12345.
            destinationFile.AppendFormat(".{0:000#}", fileCount);

            this.log.WriteLine("Original file: {0}", file);
            this.log.WriteLine("Backup file: {0}", destinationFile);
            try
            {
                // Overwrite is on, so an existing file with the chosen name is replaced. A copy
                // failure is logged and the name is still returned.
                File.Copy(file, destinationFile.ToString(), true);
            }
            catch (Exception fileCopyEx)
            {
                this.log.WriteLine("Error: File copy failed");
                this.log.WriteLine("Exception: {0}", fileCopyEx.Message);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return destinationFile.ToString();
        }

        /// <summary>
        /// This method deletes an item (file or directory) from SpecialFolders
        /// such as Desktop, Program, Etc... The item could be either a file or a
        /// directory and under certain conditions the item could be a directory tree.
        /// </summary>
        /// <param name="item">The folders name</param>
        /// <param name="csidl">value for what type of special folder</param>
        public void DeleteItemFromSpecialFolder(string item, int csidl)
        {
            // Resolves the special folder for csidl and appends item. The result is deleted as a
            // directory tree through RemoveDirectoryTree, or as a single file; nothing happens
            // when neither exists. Failures are logged, not thrown.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("  item: {0}", item);
            this.log.WriteLine("  csidl: {0}", csidl);

            // SHGetFolderPath writes the folder path into this buffer, and the buffer is then
            // extended in place with the item name.
            StringBuilder specialPath = new StringBuilder(256);
            try
            {
                NativeMethods.SHGetFolderPath(
                    IntPtr.Zero,
                    csidl,
                    IntPtr.Zero,
                    0,
                    specialPath);

                this.log.WriteLine("  Item: {0}", item);
                this.log.WriteLine("  Path: {0}", specialPath);
                // Example: folder C:\Users\Public\Desktop and item App.lnk give
                // C:\Users\Public\Desktop\App.lnk.
                specialPath.Append(@"\" + item);
                this.log.WriteLine("  Folder: {0}", specialPath);

                if (Directory.Exists(specialPath.ToString()))
                {
                    this.RemoveDirectoryTree(specialPath.ToString());
                }
                else if (File.Exists(specialPath.ToString()))
                {
                    File.Delete(specialPath.ToString());
                }
            }
            catch (Exception filePathEx)
            {
                log.WriteLine("INFO: {0}", filePathEx.Message);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Attempts to delete all of the on demand conversion message queues 
        /// from a local machine.
        /// </summary>
        public void DeleteOnDemandConversionMessageQueues()
        {
            // Records whether MSDTC and MSMQ are running and starts MSMQ if needed. It then
            // deletes four local private conversion queues, stops MSMQ again if it had been
            // stopped, and returns MSDTC to its recorded state. A missing MSDTC service adds a
            // warning and the exception is rethrown. An exception while reading MSMQ's status
            // skips the deletions. A failed MSMQ start only returns false, and the deletions are
            // still attempted.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            bool isMsdtcRunning;
            try
            {
                // Reading Status on a service that does not exist throws; that is how a missing
                // MSDTC is detected.
                using (var iMsdtc = new ServiceController("MSDTC"))
                {
                    isMsdtcRunning = iMsdtc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception msdtcEx)
            {
                this.log.WriteLine("INFO: " + msdtcEx);
                this.log.WriteLine("MSDTC Service not installed.");
                this.log.AddWarning("Microsoft Distributed Transaction Service not available.");
                throw;
            }

            bool isMsmqRunning;
            try
            {
                using (var iMsmq = new ServiceController("MSMQ"))
                {
                    isMsmqRunning = iMsmq.Status == ServiceControllerStatus.Running;
                }

                if (!isMsmqRunning)
                {
                    this.StartService("MSMQ");
                }
            }
            catch (Exception msmqEx)
            {
                this.log.WriteLine("Skipping Message Queue deletion do to error...");
                this.log.WriteLine("INFO: " + msmqEx);
                this.log.TraceExit(MethodBase.GetCurrentMethod());
                return;
            }

            // Each call catches and logs its own failure, so one queue that cannot be deleted does
            // not stop the others.
            this.DeleteSingleMessageQueue(@".\private$\conversionspending");
            this.DeleteSingleMessageQueue(@".\private$\conversionsprocessing");
            this.DeleteSingleMessageQueue(@".\private$\conversionscomplete");
            this.DeleteSingleMessageQueue(@".\private$\conversionsscheduled");

            if (!isMsmqRunning)
            {
                this.StopService("MSMQ", false);
            }

            // Returns MSDTC to the state recorded on entry: started if it was running, stopped if
            // it was not.
            if (isMsdtcRunning)
            {
                this.StartService("MSDTC");
            }
            else
            {
                this.StopService("MSDTC", false);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes one queue by path if it exists. A path of the form .\private$\name names a
        /// private queue on the local machine. Errors are logged and swallowed.
        /// </summary>
        public void DeleteSingleMessageQueue(string queueName)
        {
            try
            {
                if (MessageQueue.Exists(queueName))
                {
                    this.log.WriteLine("Deleting Queue: " + queueName);
                    MessageQueue.Delete(queueName);
                }
                else
                {
                    this.log.WriteLine("Queue not found: " + queueName);
                }
            }
            catch (Exception queueEx)
            {
                this.log.WriteLine("INFO: " + queueEx.Message);
            }
        }

        /// <summary>
        /// This method doesn't really "do work". It merely puts entries into the RunOnceKey
        /// that ensures the temporary working directories are removed when the OS reboots.
        /// You cannot put in an entry to remove the temporary working directory while it has
        /// been "recursed" into by the installer.
        /// </summary>
        public void DeleteTempDirectories()
        {
            // Each entry is a cmd.exe command line, ComSpec /C RMDIR /S /Q "folder", stored under
            // HKLM RunOnce. The command runs once, the next time RunOnce entries are processed.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.log.WriteLine("Creating RunOnce entry to remove temp working directory.");
            // The StringBuilder itself is passed as the value; RegistryKey.SetValue stores an
            // object of such a type as its ToString text.
            var removeTempDir = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
            removeTempDir.Append("  /C RMDIR /S /Q  ");
            removeTempDir.Append("\"" + this.data.InstallationTempDirectory + "\"");
            this.RegistrySetValue(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerTemp", removeTempDir);

            removeTempDir = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
            removeTempDir.Append("  /C RMDIR /S /Q  ");
            removeTempDir.Append("\"" + this.data.StagingArea + "\"");
            this.RegistrySetValue(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerStaging", removeTempDir);
           
            //// Remove the source archived temporary directories           
            try
            {
                // Example: source C:\Temp\RarSFX0 has parent C:\Temp. Every RarSFX* folder there,
                // RarSFX0 included, gets its own value, such as RemoveRarSFX0Temp.
                if (new DirectoryInfo(this.data.InstallationSourceDirectory).Parent != null)
                {
                    var sourceDir = new DirectoryInfo(new DirectoryInfo(this.data.InstallationSourceDirectory).Parent.FullName);
                    var sourceDirs = sourceDir.GetDirectories("RarSFX*", SearchOption.TopDirectoryOnly);
                    foreach (var tempDir in sourceDirs)
                    {
                        this.log.WriteLine("Creating RunOnce entry to remove: {0}", tempDir.FullName);
                        removeTempDir = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                        removeTempDir.Append("  /C RMDIR /S /Q  ");
                        removeTempDir.Append("\"" + tempDir.FullName + "\"");
                        this.RegistrySetValue(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "Remove" + tempDir.Name + "Temp", removeTempDir);
                    }
                }
            }
            catch (Exception rusEx)
            {
                this.log.WriteLine("IGNORE: {0}", rusEx.Message);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// This method is like the COPY command. It will inspect the
        /// Target path and create any directory if needed
        /// </summary>
        /// <param name="source">Source path and file</param>
        /// <param name="destination">Destination path and file</param>
        public void ForceFileCopy(string source, string destination)
        {
            // Three independent steps, each logging its own failure. First the destination folder
            // is created. Then the attributes of an existing destination file are cleared so a
            // read-only target can be overwritten. Then the file is copied with overwrite on.
            // Clearing attributes on a target that does not exist yet just fails and is logged,
            // and no failure reaches the caller.
            this.log.WriteLine("--Force Copy {0} --> {1}", source, destination);
            
            try
            {
                var destinationPath = Path.GetDirectoryName(destination);
                if (destinationPath != null)
                {
                    Directory.CreateDirectory(destinationPath);
                }
                else
                {
                    this.log.WriteLine("--Directory Name was null: {0}", destination);
                }
            }
            catch (Exception forceCopyEx)
            {
                this.log.WriteLine("--Error Creating Directory: {0} : {1}", forceCopyEx.Message, destination);
            }

            try
            {
                File.SetAttributes(destination, FileAttributes.Normal);
            }
            catch (Exception setAttributesEx)
            {
                this.log.WriteLine("--Error Setting Attributes: {0} : {1}", setAttributesEx.Message, destination);
            }

            try
            {
                File.Copy(source, destination, true);
            }
            catch (Exception prepareCopyEx)
            {
                this.log.WriteLine("--Error Copying File: {0} : {1}", prepareCopyEx.Message, destination);
            }
        }

        /// <summary>
        /// Runs AS_install.exe from the support directory silently, with the Authorization Service
        /// install directory as target. When patching, it first removes the legacy local support
        /// folders and copies the installer into LocalSupportDirectory\AuthorizationService. A
        /// nonzero exit code or an exception adds a warning; in patch mode the warning names that
        /// local copy.
        /// </summary>
        public void InstallAuthorizationService(bool patching)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            
            var asDir = Path.Combine(this.data.LocalSupportDirectory, "AuthorizationService");
            var asExe = Path.Combine(asDir, "AS_install.exe");

            if (patching)
            {
                this.RemoveLegacyLocalSupportFolders();

                try
                {
                    if (!Directory.Exists(asDir))
                    {
                        Directory.CreateDirectory(asDir);
                    }

                    File.Copy(Path.Combine(this.data.SupportDirectory, @"AuthorizationService\AS_install.exe"), asExe, true);
                }
                catch (Exception failedCopyEx)
                {
                    this.log.WriteLine("Error copying Authorization Service installer to local disk.");
                    this.log.WriteLine(failedCopyEx.ToString());
                    this.log.WriteLine();
                }
            }

            var iArgs = new StringBuilder("-i silent");
            // Example: install directory C:\AS gives the arguments -i silent
            // -DUSER_INSTALL_DIR="C:\AS".
            iArgs.Append(" -DUSER_INSTALL_DIR=\"" + this.data.AuthorizationServiceInstallDirectory + "\"");

            try
            {
                if (this.RunCommand(Path.Combine(this.data.SupportDirectory, @"AuthorizationService\AS_install.exe"), iArgs.ToString()) != 0)
                {
                    this.log.AddWarning(
                        patching
                            ? string.Format(
                                Resources.IDS_WARNING_1604_PATCH,
                                asExe)
                            : Resources.IDS_WARNING_1604);
                }
            }
            catch
            {
                // An exception from RunCommand, such as a missing executable, is handled like a
                // nonzero exit code. RunCommand has already logged the exception itself.
                this.log.AddWarning(
                    patching
                        ? string.Format(
                            Resources.IDS_WARNING_1604_PATCH,
                            asExe)
                        : Resources.IDS_WARNING_1604);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        public void InstallCommonPrinterSupport(bool patching)
        {
            // Prepares for and runs the CPA and CPS installers silently. It clears the
            // compatibility flags left by an earlier standalone install, sets BuildPDFInTemp and
            // extends the process PATH. In patch mode it also copies both installers to
            // LocalSupportDirectory\CommonPrinter. Each installer's nonzero exit or exception adds
            // its own warning, and CPS runs even when CPA failed.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            try
            {
                //// If there is a Common Print Ticket converter InstallerFile.txt, then it is was most likely installed
                //// prior to a suite installation, so remove the AppCompatFlags entries that it left behind
                var pf = Environment.GetEnvironmentVariable("ProgramFiles");
                // The presence of this marker file is the only test for an earlier standalone
                // install.
                var testFile = Path.Combine(pf ?? "C:", @"Obrefen\CalveLor\ExpressToPrint\InstallerFile.txt");
                if (File.Exists(testFile))
                {
                    this.RemoveCpaCpsApplicationCompatibilityFlags();
                }

                // Stored as DWORD 1 because the value is a boxed int.
                this.RegistrySetValue(
                    HKey.LocalMachine,
                    @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\DSMR\xdprend",
                    "BuildPDFInTemp",
                    1);
            }
            catch (Exception regSetValueEx)
            {
                this.log.WriteLine("INFO: Error setting environment variable for CPA/CPS.");
                this.log.WriteLine(regSetValueEx.Message);
            }

            try
            {
                // Only this process's PATH changes. Child processes started afterwards, such as
                // the installers run below, inherit it, and the machine PATH is not touched.
                string systemPath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);

                if (string.IsNullOrEmpty(systemPath))
                {
                    systemPath = string.Empty;
                }

                var newPath = new StringBuilder(systemPath);
                newPath.Append(";" + this.data.InstallDirectory);
                newPath.Append(";" + this.data.InstallDirectory + @"\Convert\bin");
                newPath.Append(";" + this.data.InstallDirectory + @"\JRE\bin");
                newPath.Append(";" + this.data.InstallDirectory + @"\JRE\bin\Client");

                // With an empty pattern, RemoveDupPathsAndStrip only removes duplicates, so
                // running this step again does not keep growing PATH. Example: a;C:\App with
                // ;C:\App;C:\App\Convert\bin appended becomes a;C:\App;C:\App\Convert\bin.
                Environment.SetEnvironmentVariable(
                    "PATH", this.RemoveDupPathsAndStrip(newPath.ToString(), string.Empty), EnvironmentVariableTarget.Process);
            }
            catch (Exception setPathEx)
            {
                this.log.WriteLine("INFO: problem setting Process path.", setPathEx.ToString());
            }

            var iArgs = new StringBuilder("-i silent");
            iArgs.Append(" -DUSER_INSTALL_DIR=\"" + this.data.CpaInstallDirectory + "\"");
            // -DSECURE=FALSE is passed to CPA only; CPS gets just the silent switch and its
            // install directory.
            iArgs.Append(" -DSECURE=FALSE");

            // Once we are using a copy on first install the ability to patch will be determined
            // by the style of build, HOTFIX or HOURLY.
            var cpaDir = Path.Combine(this.data.LocalSupportDirectory, "CommonPrinter");
            var cpaExe = Path.Combine(cpaDir, "CPA_install.exe");
            var cpsExe = Path.Combine(cpaDir, "CPS_install.exe");

            if (patching)
            {
                try
                {
                    if (!Directory.Exists(cpaDir))
                    {
                        Directory.CreateDirectory(cpaDir);
                    }

                    File.Copy(Path.Combine(this.data.SupportDirectory, @"CommonPrinter\CPA_install.exe"), cpaExe, true);
                    File.Copy(Path.Combine(this.data.SupportDirectory, @"CommonPrinter\CPS_install.exe"), cpsExe, true);
                }
                catch (Exception cpsCpaEx)
                {
                    this.log.WriteLine("Error copying CPA/CPS installer to local disk.");
                    this.log.WriteLine(cpsCpaEx.ToString());
                    this.log.WriteLine();
                }
            }

            try
            {
                // Both installers run from the support directory; the local copies made above are
                // the paths the patch-mode warnings name.
                if (this.RunCommand(Path.Combine(this.data.SupportDirectory, @"CommonPrinter\CPA_install.exe"), iArgs.ToString()) != 0)
                {
                    this.log.AddWarning(
                        patching
                            ? string.Format(
                                Resources.IDS_WARNING_1602_PATCH,
                                cpaExe)
                            : Resources.IDS_WARNING_1602);
                }
            }
            catch
            {
                this.log.AddWarning(
                    patching
                        ? string.Format(
                            Resources.IDS_WARNING_1602_PATCH,
                            cpaExe)
                        : Resources.IDS_WARNING_1602);
            }

            iArgs = new StringBuilder("-i silent");
            iArgs.Append(" -DUSER_INSTALL_DIR=\"" + this.data.CpsInstallDirectory + "\"");

            try
            {
                if (this.RunCommand(Path.Combine(this.data.SupportDirectory, @"CommonPrinter\CPS_install.exe"), iArgs.ToString()) != 0)
                {
                    this.log.AddWarning(
                        patching
                            ? string.Format(
                                Resources.IDS_WARNING_1603_PATCH,
                                cpsExe)
                            : Resources.IDS_WARNING_1603);
                }
            }
            catch
            {
                this.log.AddWarning(
                    patching
                        ? string.Format(
                            Resources.IDS_WARNING_1603_PATCH,
                            cpsExe)
                        : Resources.IDS_WARNING_1603);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The "printui" commands are kind've wacky when it comes to attributes
        /// and switches. Attributes are needed sometimes and not others. The <code>
        /// "switch"</code> depending on OS are required in some cases and not others. Because
        /// of this, this method has to be somewhat convoluted and kludgy.
        /// </summary>
        public void InstallIGenPrinterDriver()
        {
            // Installs the iGen4 PS driver from the support directory's iGen\i386 or iGen\x64
            // folder through rundll32 printui.dll. It then adds a printer named CalveLor PS Writer
            // on the file: port. Any existing printer of that name is deleted first. Exit codes
            // are ignored and only exceptions are logged.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            try
            {
                var iGenDriverDir = Path.Combine(this.data.SupportDirectory, @"iGen\i386");
                var iGenInfFile = Path.Combine(iGenDriverDir, "x2IG3P.inf");
                // The x86 command adds /K, /h "Windows NT x86" and /v "3". On 64-bit systems it is
                // replaced by the x64 form below, which gives only the architecture.
                var addPrinter = string.Format(
                    CultureInfo.InvariantCulture,
                     "printui.dll,PrintUIEntry /ia /K /m \"Obrefen iGen4 PS\" /h \"Windows NT x86\" /v \"3\" /l \"{0}\" /f \"{1}\"",
                     iGenDriverDir, 
                     iGenInfFile);
                var addThePort = string.Format(
                    CultureInfo.InvariantCulture,
                    "printui.dll,PrintUIEntry /if /b \"CalveLor PS Writer\" /f \"{0}\" /r \"file:\" /m \"Obrefen iGen4 PS\"",
                    iGenInfFile);

                if (this.Is64BitSystem())
                {
                    iGenDriverDir = Path.Combine(this.data.SupportDirectory, @"iGen\x64");
                    iGenInfFile = Path.Combine(iGenDriverDir, "x2IG3P.inf");
                    addPrinter = string.Format(
                        CultureInfo.InvariantCulture,
                        "printui.dll,PrintUIEntry /ia /m \"Obrefen iGen4 PS\" /h \"x64\" /l \"{0}\" /f \"{1}\"",
                        iGenDriverDir, 
                        iGenInfFile);
                    // The printer command is the same on both architectures; only the INF path
                    // inside it changes.
                    addThePort = string.Format(
                        CultureInfo.InvariantCulture,
                        "printui.dll,PrintUIEntry /if /b \"CalveLor PS Writer\" /f \"{0}\" /r \"file:\" /m \"Obrefen iGen4 PS\"",
                        iGenInfFile);
                }

                // Delete the Port, if it exists and then add it back
                this.RunCommand(@"rundll32", "printui.dll,PrintUIEntry /dl /n \"CalveLor PS Writer\" /q");

                // Install the iGen4 driver
                this.RunCommand(@"rundll32", addPrinter, iGenDriverDir);

                // Both install commands run with the driver folder as working directory.
                this.RunCommand(@"rundll32", addThePort, iGenDriverDir);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INF: " + ex.Message);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        public void InstallMsmq()
        {
            // Enables MSMQ with the tool suited to the OS. Windows 8 and 10 use dism with the
            // container, server, triggers and multicast features. Server 2012 and 2016 use dism
            // with their own feature set. Any other OS uses sysocmgr with an answer file.
            // RunMsmqInstallProcess runs the tool; any exception while preparing or running adds
            // warning IDS_WARNING_1605 instead of propagating.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            string msmqBinaryLogFile = string.Empty;

            try
            {
                var winDir = Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows";
                var msmqExe = Path.Combine(Environment.SystemDirectory, @"ocsetup.exe");
                // This log is created on every OS. In the dism branches its path is kept and the
                // log disposed so the file can be deleted at the end, and a second log named MSMQ
                // supplies dism's /LogPath.
                InstallerLog msmqBinaryLog = new InstallerLog("MSMQ.Binary", this.log.NamePrefix);
                string msmqArgs;
                switch (this.data.OperatingSystem)
                {
                    case GlobalData.WindowsProduct.Windows8:
                    case GlobalData.WindowsProduct.Windows10:
                        msmqExe = Path.Combine(Environment.SystemDirectory, @"dism.exe");
                        msmqBinaryLogFile = msmqBinaryLog.LogFileShortPath;
                        msmqBinaryLog.Dispose();

                        msmqBinaryLog = new InstallerLog("MSMQ", this.log.NamePrefix);
                        msmqArgs = "/Online /Quiet /NoRestart /Enable-Feature " +
                                   "/FeatureName:MSMQ-Container " +
                                   "/FeatureName:MSMQ-Server " +
                                   "/FeatureName:MSMQ-Triggers " +
                                   "/FeatureName:MSMQ-Multicast " +
                                   "/LogLevel:4 /LogPath:" +
                                   msmqBinaryLog.LogFileShortPath;

                        break;
                    case GlobalData.WindowsProduct.Server2012:
                    case GlobalData.WindowsProduct.Server2016:
                        msmqExe = Path.Combine(Environment.SystemDirectory, @"dism.exe");
                        msmqBinaryLogFile = msmqBinaryLog.LogFileShortPath;
                        msmqBinaryLog.Dispose();

                        msmqBinaryLog = new InstallerLog("MSMQ", this.log.NamePrefix);
                        msmqArgs = "/Online /Quiet /NoRestart /Enable-Feature" +
                                   " /FeatureName:MSMQ " +
                                   " /FeatureName:MSMQ-Services" +
                                   " /FeatureName:MSMQ-Triggers" +
                                   " /all" +
                                   " /FeatureName:MSMQ-Multicast" +
                                   " /all" +
                                   " /LogLevel:4 /LogPath:" +
                                   msmqBinaryLog.LogFileShortPath;

                        break;
                    default:
                        msmqExe = Path.Combine(Environment.SystemDirectory, @"sysocmgr.exe");
                        // sysocmgr reads its component choices from sysocmgrMsmq.txt in the
                        // support directory. windir\msmqinst.log is deleted first, so the copy
                        // RunMsmqInstallProcess makes afterwards comes from this run.
                        msmqArgs = "/r /q /c /i:" + winDir + @"\inf\sysoc.inf /u:""" + Path.Combine(this.data.SupportDirectory, "sysocmgrMsmq.txt") + "\"";
                        try
                        {
                            if (File.Exists(Path.Combine(winDir, "msmqinst.log")))
                            {
                                File.Delete(Path.Combine(winDir, "msmqinst.log"));
                            }
                        }
                        catch (Exception sysOcEx)
                        {
                            this.log.WriteLine("INFO: " + sysOcEx);
                        }

                        break;
                }

                this.RunMsmqInstallProcess(msmqExe, msmqArgs);
            }
            catch
            {
                this.log.AddWarning(Resources.IDS_WARNING_1605);
            }

            try
            {
                if (File.Exists(msmqBinaryLogFile))
                {
                    File.Delete(msmqBinaryLogFile);
                }
            }
            catch (Exception fluffEx)
            {
                this.log.WriteLine("INFO: Error deleting binary log file. " + fluffEx);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Determines if a Windows 64-bit platform
        /// </summary>
        /// <returns>True if the Installer is running on a 64-bit platform.</returns>
        public bool Is64BitSystem()
        {
            // A 64-bit process returns true at once. A 32-bit process returns the WOW64 flag,
            // which is true only when it runs on 64-bit Windows.
            bool curProcIsWow64 = false;
            NativeMethods.IsWow64Process(Process.GetCurrentProcess().Handle, out curProcIsWow64);
            if (IntPtr.Size == 8)
            {
                return true;
            }

            return IntPtr.Size == 4 ? curProcIsWow64 : false;
        }

        public bool IsAcrobatInstalled()
        {
            // Finds the first listed Acrobat version with an InstallPath under HKLM, or else HKCU.
            // It returns true when Acrobat.dll in that folder has file major version 9 or higher,
            // and stores the version info in data.AcrobatVersionFound. A missing path, a missing
            // DLL or any exception gives false.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            var isAcrobatInstalled = false;

            this.log.WriteLine("Looking for Acrobat version: {0} or higher.", 9);
            try
            {
                string acrobatPath = string.Empty;
                foreach (string acrobatRegistryVersion in this.acrobatRegistryVersions)
                {
                    var insRegistryKey = $@"SOFTWARE\Adobe\Adobe Acrobat\{acrobatRegistryVersion}\InstallPath";

                    // This overload defaults to null, and the as-cast also turns a non-string
                    // value into null, so both count as not found.
                    acrobatPath = this.RegistryGetValue(HKey.LocalMachine, insRegistryKey, string.Empty) as string;
                    if (string.IsNullOrEmpty(acrobatPath))
                    {
                        acrobatPath = this.RegistryGetValue(HKey.CurrentUser, insRegistryKey, string.Empty) as string;
                    }

                    if (!string.IsNullOrEmpty(acrobatPath))
                    {
                        break;
                    }
                }

                if (string.IsNullOrEmpty(acrobatPath))
                {
                    this.log.WriteLine("Acrobat installation path not found.");
                }
                else
                {
                    this.log.WriteLine("Checking file version: " + acrobatPath + @"\Acrobat.dll");
                    if (File.Exists(acrobatPath + @"\Acrobat.dll"))
                    {
                        var fileVersionInfo = FileVersionInfo.GetVersionInfo(acrobatPath + @"\Acrobat.dll");
                        this.data.AcrobatVersionFound = fileVersionInfo;
                        this.log.WriteLine("Adobe Acrobat {0} detected.", fileVersionInfo.FileVersion);

                        // Only the first version found is checked. Example: FileVersion 11.0.23
                        // has major part 11 and passes; 8.1.0 would not.
                        isAcrobatInstalled = fileVersionInfo.FileMajorPart >= 9;
                    }
                    else
                    {
                        this.log.WriteLine("Acrobat.dll file does not exist: indeterminate version of Adobe Acrobat");
                    }
                }
            }
            catch (Exception dllAccessEx)
            {
                this.log.WriteLine("INFO: Exception checking for Acrobat: {0}", dllAccessEx);
                isAcrobatInstalled = false;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return isAcrobatInstalled;
        }

        public bool IsGoodDrive(string path)
        {
            // Accepts a path only on a writable fixed drive, or on a removable drive when the
            // Windows system folder is itself on a removable drive. Network, CD-ROM, unknown and
            // rootless drives give false, and so does any invalid path.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("  path: {0}", path);
            bool isGoodDrive;

            try
            {
                // A path without a root gives an empty string, and DriveInfo throws on it; the
                // outer catch turns that into false.
                var targetPathInfo = new DriveInfo(Path.GetPathRoot(path) ?? string.Empty);

                switch (targetPathInfo.DriveType)
                {
                    case DriveType.Fixed:
                        isGoodDrive = true;
                        break;
                    case DriveType.Removable:
                        {
                            var windowsPathInfo = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)));
                            // Example: a target on a USB drive is accepted only when Windows
                            // itself runs from a removable drive.
                            isGoodDrive = windowsPathInfo.DriveType == DriveType.Removable;
                            break;
                        }

                    default: // Network, CDRom, Unknown, NoRootDirectory
                        isGoodDrive = false;
                        break;
                }

                if (isGoodDrive)
                {
                    // OK it might be "Removal", check to see if it is Read Only
                    try
                    {
                        // Reads the attributes of the drive's root directory. A ReadOnly flag
                        // there rejects the drive, and so does a failure to read them.
                        isGoodDrive = (File.GetAttributes(targetPathInfo.RootDirectory.Root.ToString()) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly;
                    }
                    catch (Exception ex)
                    {
                        isGoodDrive = false;
                        this.log.WriteLine("INFO: " + ex);
                    }
                }
            }
            catch (Exception pathEx)
            {
                this.log.WriteLine("Path was invalid: {0}", pathEx.Message);
                isGoodDrive = false;
            }

            this.log.WriteLine("  return: {0}", isGoodDrive);
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return isGoodDrive;
        }

        public bool IsInternetInformationServerInstalled()
        {
            // Returns true only when every listed component value under InetStp\Components is
            // nonzero. The loop does not stop at the first gap, so the log names every missing
            // component.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            bool isIisInstalled = true;
            const string IisRegistryKeyForDetectAndRepair = @"SOFTWARE\Microsoft\InetStp\Components";

            // Detect & Repair: each of these IIS components must be installed
            var iisFeatures = new[]
            {
                "ADSICompatibility",
                "ASP",
                "ASPBinaries",
                "ASPNET",
                "AnonymousAuthentication",
                "AnonymousAuthenticationBinaries",
                "BasicAuthentication",
                "BasicAuthenticationBinaries",
                "Caching",
                "CachingBase",
                "CachingBaseBinaries",
                "CompressionBinaries",
                "CoreWebEngine",
                "DefaultDocument",
                "DefaultDocumentBinaries",
                "DirectoryBrowse",
                "DirectoryBrowseBinaries",
                "FTPSvc",
                "HttpCache",
                "HttpCacheBinaries",
                "HttpCompressionStatic",
                "HttpCompressionStaticBinaries",
                "HttpErrors",
                "HttpErrorsBinaries",
                "HttpLogging",
                "HttpLoggingBinaries",
                "HttpProtocol",
                "HttpProtocolBinaries",
                "ISAPIExtensions",
                "ISAPIExtensionsBinaries",
                "ISAPIFilter",
                "ISAPIFilterBinaries",
                "LegacyScripts",
                "LegacySnapin",
                "ManagementConsole",
                "Metabase",
                "NetFxEnvironment",
                "NetFxExtensibility",
                "ProcessModel",
                "ProcessModelLibraries",
                "RequestFiltering",
                "RequestFilteringBinaries",
                "RequestMonitor",
                "RequestMonitorBinaries",
                "ServerSideInclude",
                "ServerSideIncludeBinaries",
                "SharedLibraries",
                "StaticContent",
                "StaticContentBinaries",
                "W3SVC",
                "WASConfigurationAPI",
                "WMICompatibility",
                "WindowsAuthentication",
                "WindowsAuthenticationBinaries",
            };

            foreach (var feature in iisFeatures)
            {
                // Logging is turned off for these reads. A missing value yields the boxed default
                // 0, which counts as not installed.
                int featureInstalledValue = (int)this.RegistryGetValue(HKey.LocalMachine, IisRegistryKeyForDetectAndRepair, feature, 0, false);

                if (featureInstalledValue == 0)
                {
                    isIisInstalled = false;
                    this.log.WriteLine("Not installed: {0}.", feature);
                }
                else
                {
                    this.log.WriteLine("Installed {0}.", feature);
                }
            }
            
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return isIisInstalled;
        }

        /// <summary>
        /// A method to set the permissions necessary for XTEND on the Adobe Indesign registry
        /// key location. For Vista we actually must use the TAKEOWN command-line utility.
        /// </summary>
        public void ModifyIndesignDirectory()
        {
            // The folder is taken from the default value of HKLM PDF Admin Settings. On Windows
            // 6.0 and later, ownership is overridden first. UserGroup then grants full control to
            // the local Administrators and Everyone groups, and every file's attributes are reset
            // to Normal.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            var indesignDirectory = (string)this.RegistryGetValue(HKey.LocalMachine, @"SOFTWARE\Adobe\PDF Admin Settings", string.Empty, string.Empty);
            if (string.IsNullOrEmpty(indesignDirectory))
            {
                this.log.WriteLine("InDesign Directory Not Found. No Modifications made.");
            }
            else
            {
                this.log.WriteLine("InDesign Directory: {0}", indesignDirectory);

                // Major version above 5 means Windows Vista or later, where takeown and icacls are
                // run first.
                if (Environment.OSVersion.Version.Major > 5)
                {
                    this.OverrideAdobeSecuritySettingsWindows60(indesignDirectory);
                }

                // Each group is identified by its well-known SID and turned into the local account
                // name by UserGroup.GetLocalName.
                this.usrGrp.GrantFullAccessToDirectory(
                    this.usrGrp.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid),
                    indesignDirectory);

                this.usrGrp.GrantFullAccessToDirectory(
                    this.usrGrp.GetLocalName(WellKnownSidType.WorldSid),
                    indesignDirectory);

                this.SetFileAttributesToNormal(indesignDirectory, "*");
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Modifies the access on an existing Adobe Acrobat Distiller Job Options directory.
        /// All users need full permissions to create and modify files.
        /// </summary>
        public void ModifyJobOptionsDirectory(string jobOptionsDirectory)
        {
            // Throws ArgumentNullException for an empty path. After opening up security and
            // attributes, it copies each *.joboptions file from the install directory into the
            // folder without overwriting. An existing file of the same name is kept and its copy
            // error logged. Finally it clears attributes on all job options files there.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Job Options Directory: {0}", jobOptionsDirectory);

            if (string.IsNullOrEmpty(jobOptionsDirectory))
            {
                throw new ArgumentNullException("jobOptionsDirectory");
            }

            if (Environment.OSVersion.Version.Major > 5)
            {
                this.OverrideAdobeSecuritySettingsWindows60(jobOptionsDirectory);
            }

            this.usrGrp.GrantFullAccessToDirectory(
                this.usrGrp.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid),
                jobOptionsDirectory);

            this.usrGrp.GrantFullAccessToDirectory(
                this.usrGrp.GetLocalName(WellKnownSidType.WorldSid),
                jobOptionsDirectory);

            this.SetFileAttributesToNormal(jobOptionsDirectory, "*.joboptions");

            string[] iFiles = null;
            try
            {
                // A failure to list the install directory leaves iFiles null, which the check
                // below treats as no files.
                iFiles = Directory.GetFiles(this.data.InstallDirectory, "*.joboptions");
            }
            catch (Exception jobOptionsDirEx)
            {
                this.log.WriteLine(@"Directory.GetFiles(data.InstallDirectory, '*.joboptions');");
                this.log.WriteLine(jobOptionsDirEx.ToString());
            }

            if (iFiles != null && iFiles.Length > 0)
            {
                this.log.WriteLine("*** Copying Job Options Files ***");

                for (var i = 0; i < iFiles.Length; i++)
                {
                    try
                    {
                        // The entry is replaced by the bare file name, so one name builds both the
                        // source and the target path.
                        iFiles[i] = Path.GetFileName(iFiles[i]);

                        this.log.WriteLine(
                            "Copy: " + this.data.InstallDirectory + @"\" +
                            iFiles[i] + " -> " + jobOptionsDirectory + @"\" + iFiles[i]);

                        File.Copy(
                            this.data.InstallDirectory + @"\" + iFiles[i],
                            jobOptionsDirectory + @"\" + iFiles[i],
                            false);
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine(ex.ToString());
                    }
                }

                // Finally, set the attributes on the files copied into the directory.
                var jFiles = Directory.GetFiles(jobOptionsDirectory, "*.joboptions");
                foreach (var jFile in jFiles)
                {
                    try
                    {
                        File.SetAttributes(jFile, FileAttributes.Normal);
                    }
                    catch (Exception joEx)
                    {
                        this.log.WriteLine("INFO: Problem setting file attributes: " + joEx.Message);
                    }
                }
            }
            else
            {
                this.log.WriteLine("INFO: Did not find any job option files to copy.");
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The version numbering scheme has changed gradually and this method has to
        /// account for this.
        /// 
        /// Numbering scheme prior to 6.0.18.0
        /// 
        /// 6.0.6.P007.LOT022[IntegrationBuild-12-7-2009]
        /// ^^^^^ ^^^^ ^^^^ ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
        /// 1     2    3    4
        /// 
        /// 1) 6.0.6 The major service pack number of CalveLor WCS
        /// 2) P007 The latest patch to CalveLor WCS 6.0.6
        /// 3) LOT022 The latest localization patch to CalveLor WCS 6.0.6
        /// 4) [IntegrationBuild-12-7-2009] Date of an integration build
        /// 
        /// OR...
        /// 
        /// 6.0.6.P007.LOT022[HourlyBuild-18-Aug-09]
        /// ^^^^^ ^^^^ ^^^^ ^^^^^^^^^^^^^^^^^^^^^^^^^
        /// 1     2    3    4
        /// 
        /// 1) 6.0.6 The major service pack number of CalveLor WCS
        /// 2) P007 The latest patch to CalveLor WCS 6.0.6
        /// 3) LOT022 The latest localization patch to CalveLor WCS 6.0.6
        /// 4) [HourlyBuild-16-Aug-09] Date of an hourly build
        /// 
        /// </summary>
        /// <param name="dgpVersion">Version number as listed in the file</param>
        /// <returns>A numeric version string</returns>
        public string NormalizeVersionString(string dgpVersion)
        {
            // Builds a four-part dotted version from dgpVersion. Letters are stripped from the
            // whole string, which is then split on dots and spaces to get the number tokens. The
            // text between the first [ and the first ] is split the same way, and its token count
            // picks the format. Four bracket tokens give first.second.0.0; five or six give the
            // first four number tokens. Any other count, missing brackets or a null input end in
            // the catch and return an empty string.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Full DGP version string: {0}", dgpVersion);

            var dgpNumericVersion = string.Empty;
            try
            {
                var abbreviatedVersion = dgpVersion;

                // Strip off all the letters, but keep embedded numbers
                foreach (var ch in dgpVersion)
                {
                    if (char.IsLetter(ch))
                    {
                        abbreviatedVersion = abbreviatedVersion.Replace(Convert.ToString(ch, CultureInfo.InvariantCulture), string.Empty);
                    }
                }

                var versionTokens = abbreviatedVersion.Split('.', ' ');
                // Without a [ IndexOf returns -1, so startIndex is 0. Without a ] the length is
                // negative and Substring throws.
                var startIndex = dgpVersion.IndexOf("[", 0, StringComparison.OrdinalIgnoreCase) + 1;
                var length = dgpVersion.IndexOf("]", 0, StringComparison.OrdinalIgnoreCase) - startIndex;
                var finalTokenString = dgpVersion.Substring(startIndex, length).Trim();
                var finalTokens = finalTokenString.Split('.', ' ');

                switch (finalTokens.Length)
                {
                    case 4:
                        this.log.WriteLine("Legacy Integration build version: {0}", finalTokenString);
                        dgpNumericVersion = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}.{1}.{2}.{3}",
                            versionTokens[0],
                            versionTokens[1],
                            0,
                            0);
                        break;
                    case 5:
                        this.log.WriteLine("Legacy Hourly build version: {0}", finalTokenString);
                        dgpNumericVersion = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}.{1}.{2}.{3}",
                            versionTokens[0],
                            versionTokens[1],
                            versionTokens[2],
                            versionTokens[3]);
                        break;
                    case 6:
                        this.log.WriteLine("Standardized CalveLor build version: {0}", finalTokenString);
                        dgpNumericVersion = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}.{1}.{2}.{3}",
                            versionTokens[0],
                            versionTokens[1],
                            versionTokens[2],
                            versionTokens[3]);
                        break;
                    default:
                        throw new ArgumentException("Unknown version string format.", dgpVersion);
                }
            }
            catch (Exception versionEx)
            {
                this.log.WriteLine("Error converting version number.");
                this.log.WriteLine("INFO: " + versionEx);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod(), dgpNumericVersion);
            return dgpNumericVersion;
        }

        /// <summary>
        /// This is a convenience method too "wrap and create" a call to the
        /// uint GetPrivateProfileStringA(string, string, string, string, uint, string);
        /// windows function
        /// </summary>
        /// <param name="section">The field to look for</param>
        /// <param name="key">The key to look for</param>
        /// <param name="defaultValue">The value to return if not found</param>
        /// <param name="fileName">full path to the ini file to look in</param>
        /// <returns>The value of the specified field or key or empty, none or the "default value"</returns>
        public string ReadPrivateProfileString(string section, string key, string defaultValue, string fileName)
        {
            // Reads one INI value through the native GetPrivateProfileString into a 1024-character
            // buffer and returns it trimmed. A null fileName throws. When the file does not exist,
            // the native call is skipped and an empty string is returned, not defaultValue. A
            // longer value is cut to fit the buffer.
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("  section: {0}", section);
            this.log.WriteLine("  key: {0}", key);
            this.log.WriteLine("  defaultValue: {0}", defaultValue);
            this.log.WriteLine("  fileName: {0}", fileName);

            StringBuilder result = new StringBuilder(string.Empty, 1024);

            if (File.Exists(fileName))
            {
                NativeMethods.GetPrivateProfileString(section, key, defaultValue, result, 1024, fileName);
            }

            this.log.WriteLine("  return: {0}", result.ToString().Trim());
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return result.ToString().Trim();
        }

        /// <summary>
        /// A method for dealing with "recurive" resource files.
        /// </summary>
        /// <param name="currentDirectory">The current scan directory, initially this equals resourcePath</param>
        public void RecursiveResources(string currentDirectory)
        {
            // Walks a localized resource tree depth-first, copying files into the install
            // directory with ForceFileCopy. Satellite .resources.dll files go to a subfolder named
            // after the folder that holds them. Any other file is copied only when a same-named
            // file already exists at the install root; the SharePoint web part is copied only when
            // it already exists under WebPart. Errors are logged per file and per folder, so one
            // bad entry does not stop the walk.
            this.log.WriteLine();

            this.log.WriteLine("Resource Directory: " + currentDirectory);

            try
            {
                // Process the list of files found in the directory.
                var fileEntries = Directory.GetFiles(currentDirectory);
                var resourceFile = string.Empty;
                var resourceDir = string.Empty;
                var targetPath = string.Empty;
                var webPartTargetPath = string.Empty;

                foreach (var resourcePath in fileEntries)
                {
                    try
                    {
                        resourceFile = Path.GetFileName(resourcePath) ?? "NotNull";
                        this.log.WriteLine("Resource File: {0}", resourceFile);

                        // Handle direct localized files
                        if (resourceFile.IndexOf(".resources.dll", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // All three branches below compute the same target. The en check and
                            // the name tests only decide which branch runs.
                            if (File.Exists(Path.Combine(Path.Combine(this.data.InstallDirectory, "en"), resourceFile)))
                            {
                                // Example: Resources\de\Tool.resources.dll goes to
                                // <install>\de\Tool.resources.dll, while
                                // Resources\de\x\Tool.resources.dll goes to
                                // <install>\x\Tool.resources.dll.
                                resourceDir = Path.GetFileName(Path.GetDirectoryName(resourcePath));
                                targetPath = Path.Combine(Path.Combine(this.data.InstallDirectory, resourceDir ?? "en"), resourceFile);
                                this.ForceFileCopy(resourcePath, targetPath);
                            }
                            else
                            {
                                if (resourceFile.IndexOf("InstallerSupport.resources", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                   resourceFile.IndexOf("LicenseTool.resources", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                   resourceFile.IndexOf("InstSupCS.resources", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    resourceDir = Path.GetFileName(Path.GetDirectoryName(resourcePath));
                                    targetPath = Path.Combine(Path.Combine(this.data.InstallDirectory, resourceDir ?? "en"), resourceFile);
                                    this.ForceFileCopy(resourcePath, targetPath);
                                }
                                else
                                {
                                    resourceDir = Path.GetFileName(Path.GetDirectoryName(resourcePath));
                                    targetPath = Path.Combine(Path.Combine(this.data.InstallDirectory, resourceDir ?? "en"), resourceFile);
                                    this.ForceFileCopy(resourcePath, targetPath);
                                }
                            }
                        }
                        else
                        {      
                            // Handle special cases / strong named DLL's, etc...                      
                            targetPath = Path.Combine(this.data.InstallDirectory, resourceFile);
                            // Only files already at the install root are replaced, so localized
                            // copies of components that were not installed are never added.
                            if (File.Exists(targetPath))
                            {
                                this.ForceFileCopy(resourcePath, targetPath);
                            }
                            else if (!string.IsNullOrEmpty(resourceFile) && resourceFile.Equals("Obrefen.CalveLor.SPWebPart.dwp", StringComparison.OrdinalIgnoreCase))
                            {
                                webPartTargetPath = Path.Combine(Path.Combine(this.data.InstallDirectory, "WebPart"), resourceFile);
                                if (File.Exists(webPartTargetPath))
                                {
                                    this.ForceFileCopy(resourcePath, webPartTargetPath);
                                }
                            }                       
                        }
                    }
                    catch (Exception reSourcesEx)
                    {
                        this.log.WriteLine("Error copying localized resource: " + resourceFile);
                        this.log.WriteLine(reSourcesEx.ToString());
                    }
                }
            }
            catch (Exception resDirEx)
            {
                this.log.WriteLine(resDirEx.ToString());
            }

            // Recurse into subdirectories of this directory.
            try
            {
                // Recursion into subfolders runs even when listing this folder's files failed.
                string[] subdirEntries = Directory.GetDirectories(currentDirectory);
                foreach (string subdirnew in subdirEntries)
                {
                    this.RecursiveResources(subdirnew);
                }
            }
            catch (Exception subDirEx)
            {
                this.log.WriteLine(subDirEx.ToString());
            }
        }

        /// <summary>
        /// A utility method to remove a named subkey from the registry if it
        /// exists.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="subKey">The subkey name</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool RegistryDeleteSubKey(InstallerUtils.HKey hive, string subKey)
        {
            // Deletes one subkey that has no subkeys of its own. The framework call throws when
            // the key is missing or still has subkeys, and that becomes false. HKey.None matches
            // no case and returns true without touching the registry.
            this.log.WriteLine("RegistryDeleteSubKey()-> HKey:   {0}", hive);
            this.log.WriteLine("RegistryDeleteSubKey()-> SubKey: {0}", subKey);

            bool isSuccess = true;
            try
            {
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        Registry.ClassesRoot.DeleteSubKey(subKey);
                        break;
                    case InstallerUtils.HKey.CurrentConfig:
                        Registry.CurrentConfig.DeleteSubKey(subKey);
                        break;
                    case InstallerUtils.HKey.CurrentUser:
                        Registry.CurrentUser.DeleteSubKey(subKey);
                        break;
                    case InstallerUtils.HKey.LocalMachine:
                        Registry.LocalMachine.DeleteSubKey(subKey);
                        break;
                    case InstallerUtils.HKey.Users:
                        Registry.Users.DeleteSubKey(subKey);
                        break;
                }

                this.log.WriteLine("RegistryDeleteSubKey()-> SubKey Deleted.");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("RegistryDeleteSubKey()-> {0}", ex.Message);
                isSuccess = false;
            }

            this.log.WriteLine();
            return isSuccess;
        }

        /// <summary>
        /// A utility method to remove a key from the registry, this method will recursively
        /// remove all the sub keys and their values if there are any.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="subKeyTree">The subkey name and path</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool RegistryDeleteSubKeyTree(InstallerUtils.HKey hive, string subKeyTree)
        {
            // Deletes a key with all its subkeys and values. A missing key makes the framework
            // call throw, so the method logs it and returns false. HKey.None returns true with
            // nothing deleted.
            this.log.WriteLine("RegistryDeleteSubKeyTree()-> hive:       {0}", hive);
            this.log.WriteLine("RegistryDeleteSubKeyTree()-> subKeyTree: {0}", subKeyTree);

            bool isSuccess = true;
            try
            {
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        Registry.ClassesRoot.DeleteSubKeyTree(subKeyTree);
                        break;
                    case InstallerUtils.HKey.CurrentConfig:
                        Registry.CurrentConfig.DeleteSubKeyTree(subKeyTree);
                        break;
                    case InstallerUtils.HKey.CurrentUser:
                        Registry.CurrentUser.DeleteSubKeyTree(subKeyTree);
                        break;
                    case InstallerUtils.HKey.LocalMachine:
                        Registry.LocalMachine.DeleteSubKeyTree(subKeyTree);
                        break;
                    case InstallerUtils.HKey.Users:
                        Registry.Users.DeleteSubKeyTree(subKeyTree);
                        break;
                }

                this.log.WriteLine("RegistryDeleteSubKeyTree()-> SubKeyTree deleted.");
            }
            catch (Exception ex)
            {
                this.log.WriteLine("RegistryDeleteSubKeyTree()-> {0}", ex.Message);
                isSuccess = false;
            }

            this.log.WriteLine();
            return isSuccess;
        }

        /// <summary>
        /// A utility method to remove a value from the specified registry key.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="key">If null or empty nothing happens</param>
        /// <param name="name">The name of the value to delete</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool RegistryDeleteValue(InstallerUtils.HKey hive, string key, string name)
        {
            // Opens the key for writing and deletes one value. A missing key is logged but still
            // returns true. A missing value makes DeleteValue throw and returns false. The key is
            // closed in finally on every path.
            this.log.WriteLine("RegistryDeleteValue()-> hive: {0}", hive);
            this.log.WriteLine("RegistryDeleteValue()-> key:  {0}", key);
            this.log.WriteLine("RegistryDeleteValue()-> name: {0}", name);

            bool isSuccess = true;
            RegistryKey subKey = null;
            try
            {
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        subKey = Registry.ClassesRoot.OpenSubKey(key, true);
                        break;
                    case InstallerUtils.HKey.CurrentConfig:
                        subKey = Registry.CurrentConfig.OpenSubKey(key, true);
                        break;
                    case InstallerUtils.HKey.CurrentUser:
                        subKey = Registry.CurrentUser.OpenSubKey(key, true);
                        break;
                    case InstallerUtils.HKey.LocalMachine:
                        subKey = Registry.LocalMachine.OpenSubKey(key, true);
                        break;
                    case InstallerUtils.HKey.Users:
                        subKey = Registry.Users.OpenSubKey(key, true);
                        break;
                }

                if (subKey != null)
                {
                    subKey.DeleteValue(name);
                    this.log.WriteLine("RegistryDeleteValue()-> Value Deleted");
                }
                else
                {
                    this.log.WriteLine("RegistryDeleteValue()-> Key Not Found.");
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("RegistryDeleteValue()-> {0}", ex.Message);
                isSuccess = false;
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
            }

            this.log.WriteLine();
            return isSuccess;
        }

        /// <summary>
        /// This utility method "exports" registry values using RegEdit.exe
        /// as the tool to export the registry.
        /// </summary>
        /// <param name="hive">REQUIRED: Any valid value from the HKey enum</param>
        /// <param name="subKey">REQUIRED: The name of the key export</param>
        /// <param name="file">REQUIRED: The "full path" to the file save as name</param>
        /// <returns>0 if successful, otherwise a value from the Status codes in the SDK</returns>
        public int RegistryExport(InstallerUtils.HKey hive, string subKey, string file)
        {
            // Exports a key to a .reg file with regedit /E, quoting the full hive path. After
            // waiting up to five minutes it reports StatusCode.Failed when the file does not
            // exist, or when starting or waiting throws. Example: LocalMachine with SOFTWARE\X
            // gives /E "file" "HKEY_LOCAL_MACHINE\SOFTWARE\X".
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            var statusValue = 0;

            try
            {
                StringBuilder regKey = new StringBuilder();
                regKey.Append("\"");
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        regKey.Append(@"HKEY_CLASSES_ROOT\");
                        break;
                    case InstallerUtils.HKey.CurrentConfig:
                        regKey.Append(@"HKEY_CURRENT_CONFIG\");
                        break;
                    case InstallerUtils.HKey.CurrentUser:
                        regKey.Append(@"HKEY_CURRENT_USER\");
                        break;
                    case InstallerUtils.HKey.LocalMachine:
                        regKey.Append(@"HKEY_LOCAL_MACHINE\");
                        break;
                    case InstallerUtils.HKey.Users:
                        regKey.Append(@"HKEY_USERS\");
                        break;
                }

                regKey.Append(subKey);
                regKey.Append("\"");

                this.log.WriteLine("Key: {0}, File: {1}", regKey, file);

                Process regEdit = new Process();
                regEdit.StartInfo.FileName = "regedit";
                regEdit.StartInfo.Arguments = "/E \"" + file + "\" " + regKey;
                regEdit.Start();

                WaitOnProcess(regEdit, 300000);

                if (File.Exists(file) == false)
                {
                    statusValue = StatusCode.Failed;
                }
            }
            catch (Exception regExportEx)
            {
                statusValue = StatusCode.Failed;
                this.log.WriteLine("INFO: Problem exporting registry.");
                this.log.WriteLine(regExportEx.ToString());
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return statusValue;
        }

        /// <summary>
        /// A utility method to read a value from the specified registry key.
        /// This method will not create or write new registry values or keys.
        /// If none can be found this method will return a null value.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="key">If null or empty nothing happens</param>
        /// <param name="name">If null or empty the keys default value is read and returned</param>
        /// <returns>A copy of the value read from the registry, or null if not value exists</returns>
        public object RegistryGetValue(InstallerUtils.HKey hive, string key, string name)
        {
            // Null default with logging on, so a missing value returns null.
            return this.RegistryGetValueDoWork(hive, key, name, null, true);
        }

        /// <summary>
        /// A utility method to read a value from the specified registry key.
        /// This method will not create or write new registry values or keys.
        /// If none can be found the "defaultValue" object will be returned.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="key">If null or empty nothing happens</param>
        /// <param name="name">If null or empty the keys default value is read and returned</param>
        /// <param name="defaultValue">The default value to use is none if found</param>
        /// <returns>A copy of the value read from the registry, or  the "defaultValue" object if not value exists</returns>
        public object RegistryGetValue(InstallerUtils.HKey hive, string key, string name, object defaultValue)
        {
            // Logging on; defaultValue is returned when the key or value is missing or the read
            // fails.
            return this.RegistryGetValueDoWork(hive, key, name, defaultValue, true);
        }

        /// <summary>
        /// A utility method to read a value from the specified registry key.
        /// This method will not create or write new registry values or keys.
        /// If none can be found the "defaultValue" object will be returned.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="key">If null or empty nothing happens</param>
        /// <param name="name">If null or empty the keys default value is read and returned</param>
        /// <param name="defaultValue">The default value to use is none if found</param>
        /// <returns>A copy of the value read from the registry, or the "defaultValue" object if not value exists</returns>
        public object RegistryGetValue(
            InstallerUtils.HKey hive, string key, string name, object defaultValue, bool logEnabled)
        {
            // With logEnabled false this method writes no log lines of its own, though the 64-bit
            // fallback still logs.
            return this.RegistryGetValueDoWork(hive, key, name, defaultValue, logEnabled);
        }

        private object RegistryGetValueDoWork(
            InstallerUtils.HKey hive, string key, string name, object defaultValue, bool logEnabled)
        {
            // Reads through the managed registry first. On a 64-bit system, if that read returned
            // the default object, it reads again through GetValueFrom64BitRegisty, using the
            // native hive handle recorded in the switch. A failed managed read is logged and
            // leaves the default in place.
            if (logEnabled)
            {
                this.log.WriteLine("RegistryGetValue()-> hive:    {0}", hive);
                this.log.WriteLine("RegistryGetValue()-> key:     {0}", key);
                this.log.WriteLine("RegistryGetValue()-> name:    {0}", name);
                this.log.WriteLine("RegistryGetValue()-> default: {0}", defaultValue);
            }

            object value = defaultValue;
            
            // Stays zero for HKey.None. The native retry then fails to open the key and returns
            // the default.
            UIntPtr hiveValue = UIntPtr.Zero;

            RegistryKey subKey = null;
            try
            {
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        subKey = Registry.ClassesRoot.OpenSubKey(key);
                        // Each case records the native handle of the same hive for the fallback
                        // below. The HKey member values are these handles read as signed ints; for
                        // example ClassesRoot -2147483648 is 0x80000000.
                        hiveValue = (UIntPtr)0x80000000u;
                        break;
                    case InstallerUtils.HKey.CurrentConfig:
                        subKey = Registry.CurrentConfig.OpenSubKey(key);
                        hiveValue = (UIntPtr)0x80000005u;
                        break;
                    case InstallerUtils.HKey.CurrentUser:
                        subKey = Registry.CurrentUser.OpenSubKey(key);
                        hiveValue = (UIntPtr)0x80000001u;
                        break;
                    case InstallerUtils.HKey.LocalMachine:
                        subKey = Registry.LocalMachine.OpenSubKey(key);
                        hiveValue = (UIntPtr)0x80000002u;
                        break;
                    case InstallerUtils.HKey.Users:
                        subKey = Registry.Users.OpenSubKey(key);
                        hiveValue = (UIntPtr)0x80000003u;
                        break;
                }

                if (subKey != null)
                {
                    // GetValue returns the caller's defaultValue object itself when the value is
                    // missing.
                    value = subKey.GetValue(name, defaultValue);
                }
            }
            catch (Exception ex)
            {
                if (logEnabled)
                {
                    this.log.WriteLine("RegistryGetValue()-> {0}", ex.Message);
                }

                value = defaultValue;
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
            }

            // The == compares object references, so the fallback runs only when the exact default
            // instance came back. Example: with a boxed 0 as default, a stored DWORD 0 is a new
            // box and skips the retry, while a missing value returns the same box and triggers it.
            // A null default retries whenever the result is null.
            if (this.Is64BitSystem() && value == defaultValue)
            {
                value = this.GetValueFrom64BitRegisty(hiveValue, key, name, defaultValue);
            }

            if (logEnabled)
            {
                this.log.WriteLine("RegistryGetValue()-> Returning: " + value);
                this.log.WriteLine();
            }

            return value;
        }

        /// <summary>
        /// This utility method "imports" registry values using RegEdit.exe
        /// as the tool to import the registry.
        /// </summary>
        /// <param name="file">REQUIRED: The "full path" to the file to import</param>
        /// <returns>0 if successful, otherwise a value from the Status codes in the SDK</returns>
        public int RegistryImport(string file)
        {
            // Imports a .reg file silently with regedit /S /I, waiting up to five minutes. Only a
            // missing file gives StatusCode.Failed; regedit's own result is not read, and a start
            // failure or timeout is thrown to the caller.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            int statusValue = 0;
            this.log.WriteLine("File: {0}", file);

            if (File.Exists(file))
            {
                Process regEdit = new Process();
                regEdit.StartInfo.FileName = "regedit";
                regEdit.StartInfo.Arguments = "/S /I \"" + file + "\"";
                regEdit.Start();

                WaitOnProcess(regEdit, 300000);
            }
            else
            {
                statusValue = StatusCode.Failed;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return statusValue;
        }

        /// <summary>
        /// A utility method to write a value to the specified registry key.
        /// If the specified registry key does not exist it will be created
        /// and if the registry value itself does not exist it will be created.
        /// </summary>
        /// <param name="hive">A value from the HKey enum</param>
        /// <param name="key">If null or empty nothing happens</param>
        /// <param name="name">If empty the keys default value is written</param>
        /// <param name="value">A reference {string, integer, binary} to the data to be written to the registry</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool RegistrySetValue(InstallerUtils.HKey hive, string key, string name, object value)
        {
            // Creates or opens the key and writes one value whose registry type follows the
            // object's type. An empty key, a null name or a null value throw ArgumentNullException
            // before anything is logged; an empty name writes the key's default value. Other
            // failures are logged and return false, and HKey.None writes nothing and returns true.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.log.WriteLine("RegistrySetValue()-> hive:  {0}", hive);
            this.log.WriteLine("RegistrySetValue()-> key:   {0}", key);
            this.log.WriteLine("RegistrySetValue()-> name:  {0}", name);

            // If the data being written is a "password", the value will be hidden in the log
            if (name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Whenever the value name contains "password" in any case, the value is passed to
                // WriteLineSecure as the text to hide.
                this.log.WriteLineSecure(value.ToString(), "RegistrySetValue()-> value: {0}", value);
            }
            else
            {
                this.log.WriteLine("RegistrySetValue()-> value: {0}", value);
            }

            bool isSuccess = true;
            RegistryKey subKey = null;
            try
            {
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        subKey = Registry.ClassesRoot.CreateSubKey(key);
                        break;
                    case InstallerUtils.HKey.CurrentConfig:
                        subKey = Registry.CurrentConfig.CreateSubKey(key);
                        break;
                    case InstallerUtils.HKey.CurrentUser:
                        subKey = Registry.CurrentUser.CreateSubKey(key);
                        break;
                    case InstallerUtils.HKey.LocalMachine:
                        subKey = Registry.LocalMachine.CreateSubKey(key);
                        break;
                    case InstallerUtils.HKey.Users:
                        subKey = Registry.Users.CreateSubKey(key);
                        break;
                }
                
                if (subKey != null)
                {
                    subKey.SetValue(name, value);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("RegistrySetValue()-> {0}", ex.Message);
                isSuccess = false;
            }

            this.log.WriteLine();
            return isSuccess;
        }

        /// <summary>
        /// This method merely deletes a directory tree that has "stuff" in
        /// them, resists normal directory deletion functions to do so.
        /// You "could" use the controllers removeBackup method as well.
        /// </summary>
        /// <param name="dirName">Directory to "recusively" delete</param>
        public void RemoveDirectoryTree(string dirName)
        {
            // Deletes a directory tree through RecursiveDirectoryRemover, which clears attributes
            // file by file before deleting. A missing directory is only logged, and no exception
            // reaches the caller.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            
            this.log.WriteLine("Directory name: {0}", dirName);

            try
            {
                if (Directory.Exists(dirName))
                {
                    DirectoryInfo dir = new DirectoryInfo(dirName);
                    this.RecursiveDirectoryRemover(dir);
                }
                else
                {
                    this.log.WriteLine("Directory does not exist.");
                }
            }
            catch (Exception rmTreeEx)
            {
                this.log.WriteLine("INFO: Exception removing directory: {0}", rmTreeEx);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes duplicate paths from a source semi-colon delimited path list.
        /// </summary>
        /// <param name="source">A string of semi-colon separated paths</param>
        /// <param name="searchPattern">"CUT" this if it appears in the source string</param>
        /// <returns>A string of cleaned up paths</returns>
        public string RemoveDupPathsAndStrip(string source, string searchPattern)
        {
            // Splits on semicolons and drops every entry that contains searchPattern in any case.
            // Of entries that differ only in case, the first is kept, in the original order, and
            // the rest are rejoined with semicolons. Example: C:\A;c:\a;C:\B with pattern b gives
            // C:\A.
            string[] sourcePaths = source.Split(';');
            IList<string> uniquePaths = new List<string>();
            // An empty pattern becomes ??, which a Windows path cannot contain, so only duplicates
            // are removed.
            var searchUpper = string.IsNullOrEmpty(searchPattern) ? "??" : searchPattern.ToUpperInvariant();
            
            foreach (var oldPath in sourcePaths)
            {
                if (oldPath.ToUpperInvariant().Contains(searchUpper) == false)
                {
                    var foundDup = false;
                    foreach (var newPath in uniquePaths)
                    {
                        if (oldPath.Equals(newPath, StringComparison.OrdinalIgnoreCase))
                        {
                            foundDup = true;
                        }
                    }

                    if (foundDup == false)
                    {
                        uniquePaths.Add(oldPath);
                    }
                }
            }

            var finalString = new StringBuilder(string.Empty);

            foreach (string newPath in uniquePaths)
            {
                finalString.Append(newPath);
                finalString.Append(";");
            }

            // Example: the source a; gives the entries a and an empty one, the builder holds a;;,
            // and TrimEnd leaves a.
            return finalString.ToString().TrimEnd(';');
        }

        /// <summary>
        /// Not to be confused with RemoveLegacyGacFilesByForce. This method removes
        /// our strong name assemblies from the GAC, a single use method
        /// to correct our mistakes from a very early installation of
        /// 6.0.x
        /// </summary>
        public void RemoveLegacyGacFiles()
        {
            // Runs RemoveGacFile for each listed assembly. RemoveLegacyGacFilesByForce then
            // deletes matching folders under %windir%\assembly directly, catching anything the
            // first pass left.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Remove all of our strong name assemblies from the GAC
            string[] gacFilesToRemove = 
            {
                "dgpcmncs.dll", 
                "dgpcmncs.Soap.dll", 
                "DirectoryUsage.dll",
                "ICSharpCode.SharpZipLib.dll", 
                "log4net.dll", 
                "RMSConfiguration.dll",
                "WeOnlyDo.Client.SFTP.dll", 
                "Obrefen.CalveLor.Rms.CsClient.dll",
                "Obrefen.CalveLor.Rms.StringManager.dll",
            };

            foreach (var file in gacFilesToRemove)
            {
                this.RemoveGacFile(file);
            }

            this.RemoveLegacyGacFilesByForce();

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// This method is intended to remove the "legacy" Support folders.
        /// </summary>
        public void RemoveLegacyLocalSupportFolders()
        {
            // C:\Obrefen\CalveLor\Support and C:\Obrefen\Support... .net25\setup.exe
            // left folders behind that are blank, remove them if they are there
            string[] dirsToRemove = 
            {
                @"C:\Obrefen\CalveLor\Support",
                @"C:\Obrefen\Support",
            };

            // Deletes two fixed legacy folders on drive C:. It then climbs their parents, deleting
            // each one that is now empty, and stops at the first parent that still has content.
            // Failures are logged per folder.
            foreach (var dirFullPathName in dirsToRemove)
            {
                if (!string.IsNullOrEmpty(dirFullPathName) && Directory.Exists(dirFullPathName) == true)
                {
                    try
                    {
                        this.log.WriteLine("Removing local legacy support directory tree: " + dirFullPathName);
                        this.RemoveDirectoryTree(dirFullPathName);
                        var iDirInfo = new DirectoryInfo(dirFullPathName);
                        // Starting with an empty array lets the do-while loop make its first pass.
                        FileSystemInfo[] iInfo = new FileSystemInfo[0];

                        // There should only be ones to remove, but just in case the .Net 2.0.
                        // equivalent folders are blank, remove them as well
                        do
                        {
                            // Example: after C:\Obrefen\CalveLor\Support is removed, an empty
                            // C:\Obrefen\CalveLor is deleted, then C:\Obrefen if it is empty; C:\
                            // still has content and ends the loop. If the first folder was not
                            // fully removed, its parent is not empty and nothing more is deleted.
                            if (iDirInfo.Parent != null)
                            {
                                var iFileFullPath = iDirInfo.Parent.FullName;
                                iDirInfo = new DirectoryInfo(iFileFullPath);
                                iInfo = iDirInfo.GetFileSystemInfos();
                                if (iInfo.Length == 0)
                                {
                                    Directory.Delete(iFileFullPath);
                                }                               
                            }
                        }
                        while (iInfo.Length == 0);
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine("INFO: Something went wrong deleting legacy support directory.");
                        this.log.WriteLine("INFO: Directory: " + dirFullPathName);
                        this.log.WriteLine(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Remove a given MSI package from the local system.
        /// This method should only be called BEFORE a new product is installed
        /// in an upgrade situation and only if the MSI package is in the
        /// current patch list.
        /// </summary>
        /// <param name="productCode">The GUID that identifies the product package to be uninstalled.</param>
        /// <param name="productName">The optional name of the package matching the Code.</param>
        /// <returns>False if something bad happened, true if not</returns>
        public bool RemoveMsiPackage(string productCode, string productName)
        {
            // Uninstalls an MSI product with msiexec /x when MsiQueryProductState reports it
            // installed. It uses the /qb! UI, a verbose log named Remove.<name> and suppressed
            // reboot, and waits up to ten minutes. msiexec's exit code is not read, so only a
            // start failure or a timeout returns false. An empty code returns false; a product
            // that is not installed returns true.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            bool isSuccess = true;
            if (string.IsNullOrEmpty(productCode))
            {
                this.log.TraceExit(MethodBase.GetCurrentMethod(), "Product Code was null or empty.");
                return false;
            }

            // The product name labels the removal log, or the product code when no name is given.
            var namePrefix = string.IsNullOrEmpty(productName) ? productCode : productName;

            this.log.WriteLine("Package: {0}, Code: {1}", productName, productCode);
            int msiState = NativeMethods.MsiQueryProductState(productCode);

            if (msiState == NativeMethods.INSTALLSTATE_DEFAULT)
            {
                this.log.WriteLine("Install state: InstallStateDefault");
                InstallerLog removeLog = new InstallerLog("Remove." + namePrefix, this.log.NamePrefix);

                try
                {
                    var iArgs = " /qb! /Lv* \"" + removeLog.LogFileShortPath + "\" REBOOT=ReallySuppress /x" + productCode;
                    this.log.WriteLine("Run msiexec.exe with arguments: {0}", iArgs);

                    var msi = new Process();
                    msi.StartInfo.FileName = "msiexec.exe";
                    msi.StartInfo.Arguments = iArgs;

                    msi.Start();

                    WaitOnProcess(msi, OneMinute * 10);
                }
                catch (Exception msiexecEx)
                {
                    this.log.WriteLine("Error: running msiexec.exe. Ignore maybe Yes? No?.");
                    this.log.WriteLine("Exception Message: " + msiexecEx.Message);
                    isSuccess = false;
                }
            }
            else
            {
                this.log.WriteLine("Product is NOT Installed");
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return isSuccess;
        }

        /// <summary>
        /// A method to remove an InstallUtil Win32 service.
        /// </summary>
        public bool RemoveService(string serviceName)
        {
            // Tries harder and harder ways to remove a service, checking IsServiceInstalled after
            // each. First InstallUtil /u from the .NET 2.0 folder on the service's ImagePath, then
            // the executable with -remove, then with /UnregServer. Last, it deletes the service's
            // key under CurrentControlSet\Services. Returns true when the service was not
            // installed or any step removed it; after a successful key deletion the service
            // manager is not asked again.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Service name: " + serviceName);

            bool isStillInstalled = this.IsServiceInstalled(serviceName);
            if (isStillInstalled)
            {
                this.log.WriteLine("Removing {0} service...", serviceName);
                var removeProcess = new Process();
                var execPath = string.Empty;

                try
                {
                    var installKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
                    if (installKey != null)
                    {
                        // execPath stays empty when the key is missing, and each process start
                        // below then fails and is logged.
                        execPath = (string)installKey.GetValue("ImagePath");
                        installKey.Close();
                    }

                    this.log.WriteLine("Service exec path: {0}", execPath);

                    var windowsFolder = Environment.GetEnvironmentVariable("WINDIR") ?? @"C:\Windows";
                    // InstallUtil is taken from the .NET 2.0 folder under WINDIR, with C:\Windows
                    // used when the variable is missing.
                    removeProcess.StartInfo.FileName = Path.Combine(windowsFolder, @"Microsoft.Net\Framework\v2.0.50727\InstallUtil.exe");
                    removeProcess.StartInfo.Arguments = string.Format(CultureInfo.InvariantCulture, @"/u ""{0}""", execPath);
                    removeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(execPath);
                    removeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    this.log.WriteLine("Run process: {0} {1}", removeProcess.StartInfo.FileName, removeProcess.StartInfo.Arguments);

                    removeProcess.Start();
                    // Each attempt may take up to seven minutes. A TimeoutException from
                    // WaitOnProcess is caught as a failed attempt, and the next check decides what
                    // runs next.
                    WaitOnProcess(removeProcess, OneMinute * 7);
                    removeProcess.Close();
                }
                catch (Exception utilEx)
                {
                    this.log.WriteLine("INFO: running process, service may not be removed.");
                    this.log.WriteLine("INFO: " + utilEx);
                }

                // Check again
                if (this.IsServiceInstalled(serviceName))
                {
                    this.log.WriteLine("Trying to remove {0} as NT service: -remove.", serviceName);
                    removeProcess = new Process();
                    try
                    {
                        removeProcess.StartInfo.FileName = execPath;
                        removeProcess.StartInfo.Arguments = @"-remove";
                        removeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(execPath);
                        removeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        this.log.WriteLine("Run process: {0} {1}", removeProcess.StartInfo.FileName, removeProcess.StartInfo.Arguments);

                        removeProcess.Start();
                        WaitOnProcess(removeProcess, OneMinute * 7);
                        removeProcess.Close();
                    }
                    catch (Exception execPathEx)
                    {
                        this.log.WriteLine("INFO: Service not removed as NT service. {0}", execPathEx.Message);
                    }
                }

                // Check again
                if (this.IsServiceInstalled(serviceName))
                {
                    this.log.WriteLine("Trying to remove {0} as NT service: /UnregServer.", serviceName);
                    removeProcess = new Process();
                    try
                    {
                        removeProcess.StartInfo.FileName = execPath;
                        removeProcess.StartInfo.Arguments = @"/UnregServer";
                        removeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(execPath);
                        removeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        this.log.WriteLine("Run process: {0} {1}", removeProcess.StartInfo.FileName, removeProcess.StartInfo.Arguments);

                        removeProcess.Start();
                        WaitOnProcess(removeProcess, OneMinute * 7);
                        removeProcess.Close();
                    }
                    catch (Exception serverEx)
                    {
                        this.log.WriteLine("INFO: Service not removed using UnregServer.{0}", serverEx.Message);
                    }
                }

                isStillInstalled = this.IsServiceInstalled(serviceName);

                // If it is still not removed just obliterate the reg key
                if (isStillInstalled)
                {
                    this.log.WriteLine("Dang service is still installed. Blowing aware registry key.");
                    try
                    {
                        var installKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services", true);
                        if (installKey != null)
                        {
                            installKey.DeleteSubKeyTree(serviceName);
                            installKey.Close();
                        }

                        isStillInstalled = false;
                    }
                    catch (Exception deleteKeyEx)
                    {
                        this.log.WriteLine("INFO: Giving up, can't even delete the registry key.");
                        this.log.WriteLine("INFO: " + deleteKeyEx);
                        isStillInstalled = true;
                    }
                }
                else
                {
                    this.log.WriteLine("INFO: Yippee, Yippee, Yeah The service was removed.");
                }
            }
            else
            {
                this.log.WriteLine("INFO: Service is NOT Installed: {0}", serviceName);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return !isStillInstalled;
        }

        public void RemoveTwainFilesFromSystem32()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            string[] files = 
            {
                "twain_32.dll",
                "twain.dll",
                "twunk_16.exe",
                "twunk_32.exe",
            };

            string fullFilePath = string.Empty;

            foreach (string file in files)
            {
                try
                {
                    fullFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), file);
                    if (File.Exists(fullFilePath))
                    {
                        File.Delete(fullFilePath);
                    }
                }
                catch (Exception fileEx)
                {
                    this.log.WriteLine(fileEx.ToString());
                    // MoveFileEx with a null target and the delay-until-reboot flag schedules the
                    // file for deletion at the next restart.
                    NativeMethods.MoveFileEx(fullFilePath, null, NativeMethods.MOVEFILE_DELAY_UNTIL_REBOOT);
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Run a cscript directly with full parameter pass-thru and the "application"
        /// must be in the path or it isn't run.
        /// </summary>
        /// <param name="scriptName">Just the script name, NOT the full query path or name</param>
        /// <param name="linePrefix">The files line prefix</param>
        /// <param name="password">An optional password to pass to the script</param>
        public void RunCScript(string scriptName, string linePrefix, string password)
        {
            // Runs a script from the install directory with CScript under cmd.exe. The install
            // directory and an optional password are passed as quoted arguments. The script's
            // output is appended to a separate log, which is merged into the main log afterwards.
            // It waits with no time limit, and any failure is logged and rethrown.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            try
            {
                InstallerLog infLog = new InstallerLog(linePrefix, this.log.NamePrefix);
                var cScript = new Process();

                cScript.StartInfo.FileName = "CMD.EXE";
                cScript.StartInfo.UseShellExecute = false;
                cScript.StartInfo.CreateNoWindow = true;
                cScript.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Example: script a.vbs in C:\App gives /C "CScript.exe "C:\App\a.vbs" "C:\App""
                // >> <log path>. The outer quotes wrap the whole command, so cmd /C runs it as one
                // line and handles the redirection.
                cScript.StartInfo.Arguments = " /C \"CScript.exe";
                cScript.StartInfo.Arguments += " \"" + Path.Combine(this.data.InstallDirectory, scriptName) + "\"";
                cScript.StartInfo.Arguments += " \"" + this.data.InstallDirectory + "\"";
                if (!string.IsNullOrEmpty(password))
                {
                    cScript.StartInfo.Arguments += "  \"" + password + "\"";
                }
                
                cScript.StartInfo.Arguments += "\" >> " + infLog.LogFileShortPath;

                if (string.IsNullOrEmpty(password))
                {
                    this.log.WriteLine("Running: " + cScript.StartInfo.FileName + " " + cScript.StartInfo.Arguments);
                }
                else
                {
                    // The password is passed to WriteLineSecure so it is hidden in the logged
                    // command line.
                    this.log.WriteLineSecure(password, "Running: " + cScript.StartInfo.FileName + " " + cScript.StartInfo.Arguments);
                }

                cScript.Start();
                cScript.WaitForExit();
                cScript.Close();

                this.log.MergeFile(linePrefix, infLog.LogFileShortPath, true);
            }
            catch (Exception cScriptEx)
            {
                this.log.WriteLine(cScriptEx.Message);
                throw;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to provide the ability to tell the installer to use an external
        /// system tool to "compress and install" inf files as may be requiremed. Drivers
        /// etc...
        /// 
        /// This version of RunCommand includes a check for empty or null exePath, arguments or
        /// weringDir and calls the appropriate static process method.
        /// </summary>
        /// <param name="exePath">REQUIRED: The fully qualified path an the name of the install driver to use</param>
        /// <returns>0 if successful at executing the command string, otherwise some windows
        /// error status or other non-zero value
        /// </returns>
        public int RunCommand(string exePath)
        {
            // Each overload forwards to the five-argument RunCommand, filling missing arguments
            // with null and logging on.
            return this.RunCommand(exePath, null, null, null, true);
        }

        public int RunCommand(string exePath, string arguments)
        {
            return this.RunCommand(exePath, arguments, null, null, true);
        }

        /// <summary>
        /// logStandardInOut false hides only standard output in the log; standard error is always
        /// written.
        /// </summary>
        public int RunCommand(string exePath, string arguments, bool logStandardInOut)
        {
            return this.RunCommand(exePath, arguments, null, null, logStandardInOut);
        }

        /// <summary>
        /// Every occurrence of clearText is masked in the logged arguments.
        /// </summary>
        public int RunCommand(string exePath, string arguments, string workingDir, string clearText)
        {
            return this.RunCommand(exePath, arguments, workingDir, clearText, true);
        }

        public int RunCommand(string exePath, string arguments, string workingDir)
        {
            return this.RunCommand(exePath, arguments, workingDir, null, true);
        }
                        
        public int RunCommand(string exePath, string arguments, string workingDir, string clearText, bool logStandardInOut)
        {
            // Runs exePath without the shell, hidden, with both output streams redirected. It
            // waits with no time limit and returns the exit code. Any exception is logged and
            // rethrown, so callers that must go on wrap the call.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            int statusToReturn;
            string standardOutput;
            string standardError;
            try
            {
                var process = new Process { StartInfo = { UseShellExecute = false, FileName = exePath } };

                this.log.WriteLine("  Exe:  {0}", process.StartInfo.FileName);

                if (!string.IsNullOrEmpty(arguments))
                {
                    process.StartInfo.Arguments = arguments;

                    if (string.IsNullOrEmpty(clearText))
                    {
                        this.log.WriteLine("  Args: {0}", process.StartInfo.Arguments);
                    }
                    else
                    {
                        // Each occurrence of clearText in the logged arguments becomes nine
                        // asterisks, and its GlobalData.EncodeValue form is logged on its own
                        // line. The real arguments are passed unchanged.
                        this.log.WriteLine("  Args: {0}", arguments.Replace(clearText, "*********"));
                        this.log.WriteLine("  Data: {0}", this.data.EncodeValue(clearText));
                    }
                }

                if (!string.IsNullOrEmpty(workingDir))
                {
                    process.StartInfo.WorkingDirectory = workingDir;
                    this.log.WriteLine("  Dir:  {0}", process.StartInfo.WorkingDirectory);
                }

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                // Standard error is read asynchronously while standard output is read to the end.
                // A child that fills one pipe therefore cannot block while this process waits on
                // the other.
                var standardErrorReader = process.StandardError.ReadToEndAsync();
                standardOutput = process.StandardOutput.ReadToEnd();
                // Result blocks until the error stream has been read to its end.
                standardError = standardErrorReader.Result;
                process.WaitForExit();
                statusToReturn = process.ExitCode;
                process.Close();
            }
            catch (Exception excutionEx)
            {
                this.log.WriteLine("Exception when running command.");
                this.log.WriteLine("INFO: " + excutionEx);
                throw;
            }

            this.log.WriteLine("----- Begin Standard Output -----");
            this.log.WriteLine(logStandardInOut ? standardOutput : "Standard Output Was Suppressed");
            this.log.WriteLine("----- End Standard Output -----");
            this.log.WriteLine("----- Begin Standard Error -----");
            this.log.WriteLine(standardError);
            this.log.WriteLine("----- End Standard Error -----");
            this.log.WriteLine("  ExitCode: {0}", statusToReturn);
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return statusToReturn;
        }

        /// <summary>
        /// A method to force a culture directory that we know "we have"
        /// </summary>
        public void SetResourceCulture()
        {
            // Sets data.ResourceCulture to the UI language's two-letter name when Resources\<name>
            // exists in the installation source. Otherwise it takes the first of zh-CHT and zh-CHS
            // that exists, and finally en. A two-letter name never has a script suffix, so those
            // two folders can only be chosen by the fallback.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.data.ResourceCulture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            this.log.WriteLine("CurrentUICulture.TwoLetterISOLanguageName: {0}", this.data.ResourceCulture);
            if (!Directory.Exists(Path.Combine(this.data.InstallationSourceDirectory, @"Resources" + @"\" + this.data.ResourceCulture)))
            {
                if (Directory.Exists(Path.Combine(this.data.InstallationSourceDirectory, @"Resources" + @"\" + "zh-CHT")))
                {
                    this.data.ResourceCulture = "zh-CHT";
                }
                else if (Directory.Exists(Path.Combine(this.data.InstallationSourceDirectory, @"Resources" + @"\" + "zh-CHS")))
                {
                    this.data.ResourceCulture = "zh-CHS";
                }
                else
                {
                    this.data.ResourceCulture = "en";
                    this.log.WriteLine("INFO: Unable to find localized resource files, defaulting to English.");
                }
            }

            this.log.WriteLine("Resource Culture set to: {0}", this.data.ResourceCulture);
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to wrap the starting of a windows service, this method exists because
        /// of a lack of a Start() method taking a timeout value that can never be reached.
        /// This method will turn that kind of error into a CLEANER message not an exception.
        /// At least that's the premise behind it even though catching exceptions is expected.
        /// </summary>
        /// <returns>
        /// False if something "bad" happened, or true
        /// </returns>
        public bool StartService(string serviceName)
        {
            // Starts only an installed service. Start is followed by a wait of up to three minutes
            // for Running. Success is reported unless the status is then Stopped, and a timeout or
            // any other exception is logged and gives false. Starting a service that is already
            // running throws inside Start and so also gives false.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Service name: " + serviceName);

            bool ok = false;
            ServiceController wService = null;
            if (this.IsServiceInstalled(serviceName))
            {
                try
                {
                    wService = new ServiceController(serviceName);
                    wService.Start();
                    var timeOut = new TimeSpan(0, 3, 0);
                    wService.WaitForStatus(ServiceControllerStatus.Running, timeOut);
                    if (wService.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        this.log.WriteLine("Service did not start.");
                    }
                    else
                    {
                        ok = true;
                        this.log.WriteLine("Service was started.");
                    }
                }
                catch (System.ServiceProcess.TimeoutException toEx)
                {
                    this.log.WriteLine("INFO: Timeout: " + toEx);
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("INFO: Message: " + ex.Message);
                }
            }
            else
            {
                this.log.WriteLine("Service not installed.");
            }

            if (wService != null)
            {
                wService.Close();
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return ok;
        }

        public void StopApp(string appName)
        {
            // Stops every process with the given name, the image name without .exe. A responding
            // process is asked to close its main window and a hung one is killed. After a wait of
            // up to two minutes, a survivor is killed again and waited on once more. A failure
            // with one process is logged and the next is tried.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            Process[] processes;
            var procDebugInfo = new StringBuilder(string.Empty);
            
            this.log.WriteLine("Checking for running app: " + appName);

            try
            {
                processes = Process.GetProcessesByName(appName);
            }
            catch (Exception processListEx)
            {
                this.log.WriteLine("ERROR: Unable to create a process list.");
                this.log.WriteLine("INFO: " + processListEx);
                this.log.WriteLine("Exit early, skipping rest of method.");
                this.log.TraceExit(MethodBase.GetCurrentMethod());

                return;
            }

            foreach (var process in processes)
            {
                try
                {
                    procDebugInfo.AppendFormat("Process: {0} {1}", process.Id, process.ProcessName);

                    this.log.WriteLine("Stopping application...");
                    if (process.Responding)
                    {
                        process.CloseMainWindow();
                        this.log.WriteLine("Trying close main window...");
                    }
                    else
                    {
                        process.Kill();
                        this.log.WriteLine("Kill running app...");
                    }

                    WaitOnProcess(process, OneMinute * 2);
                    if (!process.HasExited)
                    {
                        this.log.WriteLine("Kill it again...");
                        process.Kill();
                    }

                    WaitOnProcess(process, OneMinute * 2);
                    this.log.WriteLine(!process.HasExited ? "Bummer: Application did not stop!" : "Yeah!: Application stopped.");

                    procDebugInfo.Length = 0;
                }
                catch (Win32Exception win32Ex)
                {
                    this.log.WriteLine("INFO: Unable to stop or kill application!");
                    this.log.WriteLine("INFO: " + win32Ex.Message);
                }
                catch (Exception processEx)
                {
                    this.log.WriteLine("INFO: " + processEx);
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to stop (and disable) a service... which are killed
        /// harder when disabled.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>False if there is a problem or true</returns>
        public bool StopService(string serviceName, bool disable)
        {
            // Stops an installed service, optionally disabling it first, and waits up to two
            // minutes for Stopped. Returns true only when it stopped here or the service is not
            // installed. In every other case, including a service that was not running or cannot
            // take a stop, KillProcess then kills processes named like the service.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Service name: " + serviceName);
            this.log.WriteLine("Disable service: " + disable);

            bool result = false;
            if (this.IsServiceInstalled(serviceName))
            {
                try
                {
                    var myService = new ServiceController(serviceName);
                    // The disabling registry writes happen before the stop request.
                    if (disable)
                    {
                        // Disable the service
                        this.RegistrySetValue(HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "Start", 4);

                        // Delete failure options
                        this.RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName + @"\FailureActions");
                    }

                    this.log.WriteLine("Checking if {0} service can stop...", serviceName);

                    // Refresh the service value
                    myService.Refresh();
                    // CanStop is false while the service is stopped or pending, so those states
                    // skip the stop request.
                    if (myService.CanStop)
                    {
                        if (myService.Status.Equals(ServiceControllerStatus.Running))
                        {
                            this.log.WriteLine("Stopping {0} service.", serviceName);

                            myService.Stop();
                            TimeSpan timeOut = new TimeSpan(0, 2, 0);
                            myService.WaitForStatus(ServiceControllerStatus.Stopped, timeOut);

                            if (myService.Status.Equals(ServiceControllerStatus.Stopped))
                            {
                                result = true;
                                this.log.WriteLine("Service was stopped.");
                            }
                            else
                            {
                                this.log.WriteLine("Service would not stop.");
                            }
                        }
                        else
                        {
                            this.log.WriteLine("Service was not running.");
                        }
                    }
                    else
                    {
                        this.log.WriteLine("Service not ready for stop command. Status = {0}", myService.Status.ToString());
                    }

                    myService.Close();
                }
                catch (System.ServiceProcess.TimeoutException toEx)
                {
                    this.log.WriteLine("INFO: Timeout: " + toEx);
                }
                catch (Exception svcPrcEx)
                {
                    this.log.WriteLine("INFO: " + svcPrcEx);
                }
            }
            else
            {
                this.log.WriteLine("Service not installed.");

                // If the service is not installed it is "effectively" stopped
                result = true;
            }

            // The SCM doesn't stop this quick enough for our purposes, so the process is killed
            if (!result)
            {
                // Processes are looked up by the service name, so this finds only a process whose
                // image name equals it.
                this.KillProcess(serviceName);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// This is a convenience method too "wrap and create" a call to the
        /// uint WritePrivateProfileStringA(string, string, string, string);
        /// windows function
        /// </summary>
        /// <param name="section">The field to look for</param>
        /// <param name="key">The key to look for</param>
        /// <param name="val">The value to write</param>
        /// <param name="filePath">full path to the ini file to write to</param>
        public int WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            // Writes one INI value through the native call and returns its result unchanged. Any
            // exception from the call returns the fixed code 1620 instead.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("  section: {0}", section);
            this.log.WriteLine("  key: {0}", key);
            this.log.WriteLine("  value: {0}", val);
            this.log.WriteLine("  filePath: {0}", filePath);

            int result;
            try
            {
                result = NativeMethods.WritePrivateProfileString(section, key, val, filePath);
            }
            catch (Exception wppsEx)
            {
                this.log.WriteLine("INFO: " + wppsEx);
                result = 1620;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Appends matching files to the list and logs any listing error, such as a missing folder,
        /// instead of throwing. Callers can therefore collect from several folders in sequence.
        /// </summary>
        private void AddFileToList(ICollection<string> list, string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                var logFiles = Directory.GetFiles(path, searchPattern, searchOption);
                foreach (var logFile in logFiles)
                {
                    list.Add(logFile);
                }
            }
            catch (Exception addFilesEx)
            {
                this.log.WriteLine("INFO: " + addFilesEx);
            }
        }

        /// <summary>
        /// Recursively copies files matching searchPattern from source to destination, clearing
        /// attributes on an existing target before overwriting it. A failed file copy makes the
        /// result false but the rest are still copied. Failing to list the source or to create the
        /// destination aborts that level with false.
        /// </summary>
        private bool CopyTree(DirectoryInfo source, DirectoryInfo destination, string searchPattern)
        {
            var result = true;
            FileInfo[] infoFiles;
            try
            {
                infoFiles = source.GetFiles(searchPattern);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR in file copy source. ");
                this.log.WriteLine(ex.ToString());
                return false;
            }

            try
            {
                // The destination is created when this level has matches or the pattern is *.*, so
                // only a full copy reproduces empty folders. When a deeper level has matches,
                // DirectoryInfo.Create also creates the missing parents.
                if (infoFiles.Length > 0 || searchPattern == "*.*")
                {
                    if (!destination.Exists)
                    {
                        destination.Create();
                    }
                }                
            }
            catch (Exception exN)
            {
                this.log.WriteLine("ERROR in creating destination folder. ");
                this.log.WriteLine(exN.ToString());
                return false;
            }

            foreach (var t in infoFiles)
            {
                var destFile = Path.Combine(destination.FullName, t.Name);
                if (File.Exists(destFile))
                {
                    try
                    {
                        File.SetAttributes(destFile, FileAttributes.Normal);
                    }
                    catch (Exception ctAttrEx)
                    {
                        this.log.WriteLine("INFO: Problem setting file attributes: " + ctAttrEx.Message);
                    }
                }

                try
                {
                    t.CopyTo(destFile, true);
                }
                catch (Exception copyEx)
                {
                    result = false;
                    this.log.WriteLine("File copy error for: {0}", t.Name);
                    this.log.WriteLine("Exception Message: " + copyEx.Message);
                }
            }

            var infoDirs = source.GetDirectories();
            foreach (var t in infoDirs)
            {
                var localDestPath = Path.Combine(destination.FullName, t.Name);
                // The &= keeps the result false once any level has failed, while every subfolder
                // is still copied.
                result &= this.CopyTree(t, new DirectoryInfo(localDestPath), searchPattern);
            }

            return result;
        }

        /// <summary>
        /// Reads a value through the native registry API with the given hive handle and its own
        /// access mask, then decodes the raw bytes by registry type. A missing value returns
        /// defaultValue; any other failure, an unsupported type included, is logged and also
        /// returns defaultValue.
        /// </summary>
        private object GetValueFrom64BitRegisty(UIntPtr hive, string key, string name, object defaultValue)
        {
            this.log.WriteLine("GetValueFrom64BitRegisty()-> hive:    {0}", hive);
            this.log.WriteLine("GetValueFrom64BitRegisty()-> key:     {0}", key);
            this.log.WriteLine("GetValueFrom64BitRegisty()-> name:    {0}", name);
            this.log.WriteLine("GetValueFrom64BitRegisty()-> default: {0}", defaultValue);

            object value;
            try
            {
                UIntPtr hKey;

                // For HKey.None the handle is zero, opening fails, and the Win32Exception leads to
                // the default.
                int ret = NativeMethods.RegOpenKeyEx(hive, key, 0, 0x20119, out hKey);
                if (ret != NativeMethods.ERROR_SUCCESS)
                {
                    throw new Win32Exception(ret);
                }

                // The buffer starts at 16000 bytes and doubles each time the call reports more
                // data: 16000, 32000, 64000 and so on.
                int bufLen = 16000;
                int dataLen = bufLen;
                int valType;
                byte[] valBuf = new byte[bufLen];

                while ((ret = NativeMethods.RegQueryValueEx(hKey, name, IntPtr.Zero, out valType, valBuf, ref dataLen)) == NativeMethods.ERROR_MORE_DATA)
                {
                    // increase the buffer size and retry
                    bufLen *= 2;
                    dataLen = bufLen;
                    valBuf = new byte[bufLen];
                }

                if (ret == NativeMethods.ERROR_FILE_NOT_FOUND)
                {
                    return defaultValue;
                }
                
                if (ret != NativeMethods.ERROR_SUCCESS)
                {
                    throw new Win32Exception(ret);
                }

                switch (valType)
                {
                    case NativeMethods.REG_BINARY:
                    case NativeMethods.REG_NONE:
                        value = valBuf;
                        break;

                    case NativeMethods.REG_DWORD_LITTLE_ENDIAN:
                        // Little-endian bytes 01 00 00 00 give 1; the result is boxed as an int.
                        value = (valBuf[0] | (valBuf[1] << 8) | (valBuf[2] << 16) | (valBuf[3] << 24));
                        break;

                    case NativeMethods.REG_DWORD_BIG_ENDIAN:
                        value = (valBuf[3] | (valBuf[2] << 8) | (valBuf[1] << 16) | (valBuf[0] << 24));
                        break;

                    case NativeMethods.REG_QWORD_LITTLE_ENDIAN:
                        {
                            uint lo = (uint)(valBuf[0] | (valBuf[1] << 8) | (valBuf[2] << 16) | (valBuf[3] << 24));
                            uint hi = (uint)(valBuf[4] | (valBuf[5] << 8) | (valBuf[6] << 16) | (valBuf[7] << 24));
                            // The low four bytes form lo and the next four form hi. Example: hi 1
                            // and lo 0 give 4294967296, returned as a long.
                            value = (long)(((ulong)hi) << 32 | lo);
                            break;
                        }

                    case NativeMethods.REG_SZ:
                        // dataLen includes the terminating UTF-16 null as two bytes, which are cut
                        // off. Example: "ab" is stored as 6 bytes and 4 are decoded.
                        value = Encoding.Unicode.GetString(valBuf, 0, dataLen - 2); // Uni data may be double-null terminated
                        break;

                    case NativeMethods.REG_EXPAND_SZ:
                        value = Environment.ExpandEnvironmentVariables(Encoding.Unicode.GetString(valBuf, 0, dataLen));
                        break;

                    case NativeMethods.REG_MULTI_SZ:
                        {
                            var list = new List<string>();
                            string longString = Encoding.Unicode.GetString(valBuf, 0, dataLen);
                            int startIndex = 0;
                            // Splits at each null and stops at the first empty entry, the double
                            // null that ends the list. Example: a\0bc\0\0 gives [a, bc].
                            int zeroIndex = longString.IndexOf('\0', startIndex);
                            while (zeroIndex > startIndex)
                            {
                                list.Add(longString.Substring(startIndex, zeroIndex - startIndex));
                                startIndex = zeroIndex + 1;
                                zeroIndex = longString.IndexOf('\0', startIndex);
                            }

                            value = list.ToArray();
                            break;
                        }

                    default:
                        // unsupported type, throw
                        throw new NotSupportedException();
                }

                NativeMethods.RegCloseKey(hKey);
            }
            catch (Exception registryEx)
            {
                value = defaultValue;
                this.log.WriteLine(registryEx.ToString());
            }

            this.log.WriteLine("GetValueFrom64BitRegisty()-> Returning: " + value);
            this.log.WriteLine();
            return value;
        }

        private bool IsServiceInstalled(string serviceName)
        {
            // Looks for the name among the services known to the service manager, ignoring case.
            // GetServices does not list device drivers. A failure to list the services counts as
            // not installed.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Service name: " + serviceName);

            bool result = false;
            try
            {
                var services = ServiceController.GetServices();
                foreach (var service in services)
                {
                    if (string.Compare(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (Exception getServicesEx)
            {
                this.log.WriteLine("INFO: {0}", getServicesEx.ToString());
                result = false;
            }

            this.log.WriteLine("   return: {0}", result);
            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        private void KillProcess(string name)
        {
            // Uses the same close-then-kill sequence as StopApp on every process with the given
            // name, with two waits of up to two minutes each. The final wait and the status line
            // run even when the stop attempt threw.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            var procDebugInfo = new StringBuilder(string.Empty);
            try
            {
                var processes = Process.GetProcessesByName(name);
                foreach (var process in processes)
                {
                    procDebugInfo.AppendFormat("Process: {0} {1}", process.Id, process.ProcessName);
                    try
                    {
                        this.log.WriteLine("  Stopping...");

                        if (process.Responding)
                        {
                            this.log.WriteLine("  Trying close main window...");
                            process.CloseMainWindow();
                        }
                        else
                        {
                            this.log.WriteLine("  Kill running process...");
                            process.Kill();
                        }

                        WaitOnProcess(process, OneMinute * 2);

                        if (!process.HasExited)
                        {
                            this.log.WriteLine("  Kill it again...");
                            process.Kill();
                        }
                    }
                    catch (Win32Exception win32Ex)
                    {
                        this.log.WriteLine("INFO: Unable to stop or kill application!");
                        this.log.WriteLine("INFO: " + win32Ex.Message);
                    }
                    catch (Exception processEx)
                    {
                        this.log.WriteLine("INFO: " + processEx);
                    }

                    WaitOnProcess(process, OneMinute * 2);
                    this.log.WriteLine(!process.HasExited ? "Bummer: Process did not stop!" : "Yeah!: Process stopped.");

                    procDebugInfo.Length = 0;
                }
            }
            catch (Exception processEx)
            {
                this.log.WriteLine("INFO: {0}", processEx.ToString());
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to override Windows 6.0 security in a very "violent fashion"
        /// </summary>
        /// <param name="fullPath">The full path of an existing file or directory</param>
        private void OverrideAdobeSecuritySettingsWindows60(string fullPath)
        {
            // Runs takeown, icacls and attrib on the grandparent of fullPath, and on the Adobe
            // SLStore folder under common application data when that folder exists. Ownership goes
            // to the Administrators group recursively. icacls grants full control to
            // administrators on the first folder and to Everyone on SLStore. The attrib pair sets
            // and then clears read-only and hidden, leaving both flags cleared on everything
            // below. Exit codes are ignored.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }

            try
            {
                // Since Windows 6.0, we must also use the takeown and icacls utilities
                var dInfo = new DirectoryInfo(fullPath);
                // Example: fullPath C:\P\Adobe\Settings\JobOptions works on C:\P\Adobe. A path
                // without two parent levels skips this block.
                if (dInfo.Parent != null && dInfo.Parent.Parent != null)
                {
                    var path = dInfo.Parent.Parent.FullName;
                    // /D Y answers takeown's prompts with yes. takeown's standard output is kept
                    // out of the log.
                    this.RunCommand("takeown", @"/F """ + path + @""" /A /R /D Y", false);
                    this.RunCommand("icacls", "\"" + path + "\" /grant administrators:F /T");
                    this.RunCommand("attrib", "+R +H \"" + path + "\\*\" /S /D");
                    this.RunCommand("attrib", "-R -H \"" + path + "\\*\" /S /D");
                }

                var path2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Adobe\SLStore");
                if (Directory.Exists(path2))
                {
                   this.log.WriteLine("INFO: Adobe SLStore folder found: {0}", path2);

                    this.RunCommand("takeown", @"/F """ + path2 + @""" /A /R /D Y", false);
                    this.RunCommand("icacls", "\"" + path2 + "\" /grant Everyone:F /T");
                    this.RunCommand("attrib", "+R +H \"" + path2 + "\\*\" /S /D");
                    this.RunCommand("attrib", "-R -H \"" + path2 + "\\*\" /S /D");
                }
            }
            catch (Exception iccEx)
            {
                this.log.WriteLine("INFO: {0}", iccEx.Message);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void RecursiveDirectoryRemover(DirectoryInfo dirInfo)
        {
            // Works depth-first: it clears attributes on and deletes each file, recurses into
            // subfolders, then deletes this folder recursively. Each failure is logged and the
            // walk goes on, so a file that cannot be deleted leaves its folders in place while the
            // rest is removed.
            var fileList = dirInfo.GetFiles();
            foreach (var file in fileList)
            {
                try
                {
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                }
                catch (Exception rdrEx)
                {
                    this.log.WriteLine("INFO: Problem setting file attributes: " + rdrEx.Message);
                }

                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception recrEx)
                {
                    this.log.WriteLine("INFO: RecursiveDirectoryRemover(): {0}, {1},", dirInfo.FullName, recrEx.Message);
                }
            }

            var dirList = dirInfo.GetDirectories();
            foreach (var subDir in dirList)
            {
                this.RecursiveDirectoryRemover(subDir);
            }

            try
            {
                Directory.Delete(dirInfo.FullName, true);
            }
            catch (Exception dirEx)
            {
                this.log.WriteLine("Directory did not delete: {0}: {1}", dirInfo.FullName, dirEx.Message);
            }
        }

        private void RemoveCpaCps64BitApplicationCompatibilityFlags()
        {
            // Do everything here in case of errors
            var hive = (UIntPtr)0x80000002u;
            try
            {
                UIntPtr hKey;

                var keyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";

                var ret = NativeMethods.RegOpenKeyEx(hive, keyName, 0, 0x20107, out hKey);
                if (ret != NativeMethods.ERROR_SUCCESS)
                {
                    throw new Win32Exception(ret);
                }

                // Get a list of likely candidates, then delete them after enumeration
                var valuesToDelete = new List<string>();

                var value = new StringBuilder(0x1000);
                // On the end code, i is set to 0x7FFFFFFF, and the increment then makes the loop
                // condition fail.
                for (uint i = 0; i < 0x7FFFFFFF; i++)
                {
                    // bufLen is reset before each call because the native function overwrites it
                    // with the length of the name it returned.
                    int bufLen = 0x1000;
                    ret = NativeMethods.RegEnumValue(hKey, i, value, ref bufLen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    if (ret == 259)
                    {
                        // enumeration completed
                        i = 0x7FFFFFFF;
                    }
                    else if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        var valueStr = value.ToString().ToUpperInvariant();
                        if (valueStr.Contains("PAOVERRIDE") || valueStr.Contains("PRINTER REGISTRATION") ||
                        valueStr.Contains("REGISTERED PRINTER LIST LOCATOR") || valueStr.Contains("PRINTER STATUS"))
                        {
                            valuesToDelete.Add(value.ToString());
                        }
                    }
                }

                foreach (var name in valuesToDelete)
                {
                    NativeMethods.RegDeleteValue(hKey, name);
                }

                NativeMethods.RegCloseKey(hKey);
            }
            catch (Exception applEx)
            {
                this.log.WriteLine(applEx.ToString());
            }
        }

        private void RemoveCpaCpsApplicationCompatibilityFlags()
        {
            // Deletes value names under HKLM AppCompatFlags\Layers that contain PAOVERRIDE,
            // PRINTER REGISTRATION, REGISTERED PRINTER LIST LOCATOR or PRINTER STATUS. It does
            // this through the managed registry first and, on 64-bit systems, through the native
            // pass as well. Each failed delete is logged on its own.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            RegistryKey registryKey = null;
            try
            {
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", true);
                // The single empty name keeps the loop valid when the key is missing; an empty
                // name matches none of the markers.
                string[] iValues = { string.Empty };
                if (registryKey != null)
                {
                    iValues = registryKey.GetValueNames();
                }

                foreach (var value in iValues)
                {
                    try
                    {
                        var upperValue = value.ToUpperInvariant();
                        if (upperValue.Contains("PAOVERRIDE") || upperValue.Contains("PRINTER REGISTRATION") ||
                            upperValue.Contains("REGISTERED PRINTER LIST LOCATOR") || upperValue.Contains("PRINTER STATUS"))
                        {
                            if (registryKey != null)
                            {
                                registryKey.DeleteValue(value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine("INFO: Error deleting registry value: {0}", value);
                        this.log.WriteLine("INFO: {0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Error deleting CPA/CPS registry value.");
                this.log.WriteLine("INFO: {0}", ex.Message);
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }

            if (this.Is64BitSystem())
            {
                this.RemoveCpaCps64BitApplicationCompatibilityFlags();
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A method to remove previously delivered GAC files from the global assembly cache
        /// </summary>
        /// <param name="gacFile">The file name, such as SomeAssembly.dll</param>
        private void RemoveGacFile(string gacFile)
        {
            // Reads the version from gacFile by a reflection-only load and removes the installer
            // traced references for that name and version. It then calls Publish.GacRemove with
            // the name without extension. Each step catches and logs its own failure, so the GAC
            // removal is tried even when the version lookup fails.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.log.WriteLine("Removing {0} from the GAC.", gacFile);
            var fullPath = Path.Combine(this.data.InstallDirectory, gacFile);

            // First try and remove the Traced References
            try
            {
                var versionStr = Assembly.ReflectionOnlyLoadFrom(gacFile).GetName().Version.ToString();
                this.RemoveTracedRefereceCounts(Path.GetFileNameWithoutExtension(fullPath), versionStr);
            }
            catch (Exception tracedReferencesEx)
            {
                this.log.WriteLine("FYI: Unable to remove reference counts: {0}", tracedReferencesEx.Message);
            }

            // Now try to remove the assembly from the GAC
            try
            {
                var publish = new Publish();
                publish.GacRemove(Path.GetFileNameWithoutExtension(fullPath));
                this.log.WriteLine("GacRemove success: {0}", Path.GetFileNameWithoutExtension(fullPath));
            }
            catch (Exception gacEx)
            {
                this.log.WriteLine("FYI: GacRemove exception: {0}", gacEx.Message);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void RemoveLegacyGacFilesByForce()
        {
            // Deletes assembly folders from the on-disk GAC directly. For every top-level folder
            // under %windir%\assembly, it tests each immediate subfolder's upper-cased full path
            // for any listed name and deletes a matching folder tree. The test is a substring
            // match, so DGPCMNCS also matches the DGPCMNCS.SOAP folder.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            string[] iGacNames = 
            {
                "DGPCMNCS", 
                "DGPCMNCS.SOAP", 
                "DIRECTORYUSAGE",
                "ICSHARPCODE.SHARPZIPLIB", 
                "LOG4NET", 
                "RMSCONFIGURATION",
                "WEONLYDO.CLIENT.SFTP", 
                "OBREFEN.CALVELOR.RMS.CSCLIENT",
                "OBREFEN.CALVELOR.RMS.STRINGMANAGER",
            };

            // There are 2 directories to cleanup in GAC... and then [each toplevel
            // folder] there are sub-folders for the CPU type... this "could"
            // be a recursion mess... but it is not, only 2 levels must be handled
            var gacDirFullPath = Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "c:\\windows", @"assembly");
            var gdiTopLvl = new DirectoryInfo(gacDirFullPath);
            var gTopDirs = gdiTopLvl.GetDirectories("*", SearchOption.TopDirectoryOnly);

            foreach (var gTopDir in gTopDirs)
            {
                this.log.WriteLine("Checking GAC Folders: {0}", gTopDir.FullName);

                var gdiGacDir = new DirectoryInfo(gTopDir.FullName);
                var gacAssemblyDirs = gdiGacDir.GetDirectories("*", SearchOption.TopDirectoryOnly);

                foreach (var gacAssemblyDir in gacAssemblyDirs)
                {
                    this.log.WriteLine(" Checking gacName: {0}", gacAssemblyDir.FullName);
                    foreach (var legacyName in iGacNames)
                    {
                        this.log.WriteLine("   Checking legacyName: {0}", legacyName);
                        if (gacAssemblyDir.FullName.ToUpperInvariant().Contains(legacyName))
                        {
                            try
                            {
                                this.log.WriteLine("   Deleting: {0}", gacAssemblyDir.FullName);
                                Directory.Delete(gacAssemblyDir.FullName, true);
                            }
                            catch (Exception gacEx)
                            {
                                this.log.WriteLine("ERROR: Unable to delete GAC folder: {0}", gacAssemblyDir.FullName);
                                this.log.WriteLine(gacEx.Message);
                            }
                        }
                    }
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void RemoveTracedRefereceCounts(string assemblyName, string assemblyVersion)
        {
            // Removes Windows Installer assembly reference values whose names start with the
            // assembly name and version: first machine-wide under HKLM, then per user under HKCU.
            // Deletion goes through RegistryDeleteValue, which logs each failure and does not
            // throw.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("  Name: {0}", assemblyName);
            this.log.WriteLine("  Version: {0}", assemblyVersion);

            // make a key prefix - assembly name plus the version
            var keyPrefix = assemblyName + ",Version=\"" + assemblyVersion;

            // go through all the keys to get a list of candidates to remove
            string[] valueNames = null;

            // Check the "Machine Wide" value keys
            try
            {
                this.log.WriteLine(@"Searching registry: [HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Installer\Assemblies\Global]");

                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Assemblies\Global");
                if (registryKey != null)
                {
                    valueNames = registryKey.GetValueNames();
                    registryKey.Close();
                }
            }
            catch (Exception rgEx1)
            {
                this.log.WriteLine("Info: Unable to obtain list of assembly traced reference values for local machine.");
                this.log.WriteLine(rgEx1.ToString());
            }

            // for each of the value names that starts with the key prefix, remove the value
            this.log.WriteLine("Checking values for starts with: {0}", keyPrefix);

            if (valueNames != null)
            {
                foreach (string s in valueNames)
                {
                    if (s.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        RegistryDeleteValue(HKey.LocalMachine, @"SOFTWARE\Classes\Installer\Assemblies\Global", s);
                    }
                }
            }

            // Check the per user values
            try
            {
                this.log.WriteLine(@"Searching registry: [HKEY_CURRENT_USER\Software\Microsoft\Installer\Assemblies\Global]");

                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Installer\Assemblies\Global");
                if (registryKey != null)
                {
                    valueNames = registryKey.GetValueNames();
                    registryKey.Close();
                }
            }
            catch (Exception rgEx2)
            {
                this.log.WriteLine("Info: Unable to obtain list of assembly traced reference values for current user.");
                this.log.WriteLine(rgEx2.ToString());
            }

            // for each of the value names that starts with the key prefix, remove the value
            this.log.WriteLine("Checking values for starts with: {0}", keyPrefix);
            if (valueNames != null)
            {
                foreach (string s in valueNames)
                {
                    if (s.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        RegistryDeleteValue(HKey.CurrentUser, @"Software\Microsoft\Installer\Assemblies\Global", s);
                    }
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void ReplacePathsInConfigFile(string configFilePath)
        {
            // Fills placeholders in a config file. The file is made writable, copied to a numbered
            // backup, read back from that backup and rewritten in place. %INSTALL_DIR%, %DATA_DIR%
            // and %ICCPROFILES_DIR% become the install directory, and %APPDATA% becomes the
            // APPDATA variable. The result is merged into the log; a read or write failure adds a
            // warning and is rethrown.
            try
            {
                File.SetAttributes(configFilePath, FileAttributes.Normal);
            }
            catch (Exception exAttrib)
            {
                this.log.WriteLine("INFO: Problem setting file attributes.\n{0}", exAttrib.ToString());
            }

            var backupFilePath = this.CreateFileBackupCopy(configFilePath);

            try
            {
                StringBuilder configText;
                // Reading from the backup leaves the original free to be overwritten below. On a
                // rerun the file has no placeholders left, so the same text is written back and
                // only a new backup is added.
                using (var iReader = new StreamReader(backupFilePath))
                {
                    configText = new StringBuilder(iReader.ReadToEnd());
                    iReader.Close();
                }

                configText.Replace("%INSTALL_DIR%", this.data.InstallDirectory);
                // A missing APPDATA variable gives null, and StringBuilder.Replace with null
                // removes the placeholder.
                configText.Replace("%APPDATA%", Environment.GetEnvironmentVariable("APPDATA"));
                configText.Replace("%DATA_DIR%", this.data.InstallDirectory);
                configText.Replace("%ICCPROFILES_DIR%", this.data.InstallDirectory);
                
                using (var iWriter = new StreamWriter(configFilePath))
                {
                    iWriter.Write(configText);
                    iWriter.Flush();
                    iWriter.Close();
                }

                this.log.MergeFile(Path.GetFileNameWithoutExtension(configFilePath), configFilePath);
            }
            catch (Exception applShadowEx)
            {
                this.log.WriteLine("Error populating {0} usage file.", Path.GetFileNameWithoutExtension(configFilePath));
                this.log.WriteLine(applShadowEx.Message);
                this.log.WriteLine(applShadowEx.ToString());

                this.log.AddWarning(
                    string.Format(
                    CultureInfo.InvariantCulture, 
                    "Error configuring {0}:\n{1}\n\n{2}", 
                    configFilePath, 
                    applShadowEx.Message, 
                    applShadowEx));
                throw;
            }
        }

        private void RunMsmqInstallProcess(string fileName, string arguments)
        {
            // Stops any running sysocmgr and ocsetup and marks a reboot as required before
            // anything runs. It then runs the given tool hidden, from the system directory, with a
            // wait of up to five minutes. A failure adds warning IDS_WARNING_1605. In every case a
            // windir\msmqinst.log that exists is copied into a new MSMQ installer log.
            log.TraceEnter(MethodBase.GetCurrentMethod());

            this.StopApp("sysocmgr");
            this.StopApp("ocsetup");
            // RebootRequired is set whether or not the tool succeeds.
            this.data.RebootRequired = true;

            try
            {
                Process msmq = new Process();
                msmq.StartInfo.FileName = fileName;
                msmq.StartInfo.Arguments = arguments;
                msmq.StartInfo.UseShellExecute = false;
                msmq.StartInfo.WorkingDirectory = Environment.SystemDirectory;
                msmq.StartInfo.CreateNoWindow = true;
                msmq.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                this.log.WriteLine("  Running: " + msmq.StartInfo.FileName + " " + msmq.StartInfo.Arguments);

                msmq.Start();
                WaitOnProcess(msmq, OneMinute * 5);
                msmq.Close();
            }
            catch (Exception ex)
            {
                this.log.WriteLine("ERROR: Running MsMq Process: " + ex);
                this.log.AddWarning(Resources.IDS_WARNING_1605);
            }
            finally
            {
                try
                {
                    if (File.Exists(Path.Combine(Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows", "msmqinst.log")))
                    {
                        InstallerLog iLog = new InstallerLog("MSMQ", this.log.NamePrefix);
                        File.Copy(Path.Combine(Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows", "msmqinst.log"), iLog.LogFileShortPath, true);
                        this.log.WriteLine("MSMQ Installation Log copied to: " + iLog.LogFilePath);
                    }
                }
                catch (Exception fileLogEx)
                {
                    this.log.WriteLine("INFO: " + fileLogEx);
                }
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Resets attributes to Normal on files in one folder, not its subfolders, that match
        /// filter. A listing failure and each per-file failure are logged, and nothing is thrown.
        /// </summary>
        private void SetFileAttributesToNormal(string directory, string filter)
        {
            try
            {
                var files = Directory.GetFiles(directory, filter);
                foreach (var file in files)
                {
                    try
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    catch (Exception fullPathEx)
                    {
                        this.log.WriteLine("{0} : {1}", fullPathEx.Message, file);
                    }
                }
            }
            catch (Exception attrEx)
            {
                this.log.WriteLine("Directory.GetFiles({0}, {1})", directory, filter);
                this.log.WriteLine(attrEx.ToString());
            }
        }
    }
}
