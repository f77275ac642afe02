/*
 * Runs the configuration step of an installation wizard page: activating the page starts a
 * BackgroundWorker whose DoWork handler chooses a branch from the selected configuration and calls
 * the private Configure* methods in a fixed order, then re-registers COM objects and services,
 * changes event log settings and restores backed-up user data. Most steps launch an external tool
 * (cmd, OSQL, appcmd, aspnet_regiis, makecab, stsadm, rundll32) and wait for it, or edit registry
 * values, INI files and IIS metabase entries through DirectoryEntry. Most steps catch their own
 * exceptions, log them and sometimes add a warning, so one failed step does not stop the steps
 * after it. The worker's integer result goes to RunWorkerCompleted and then to FinalizeWork on the
 * UI thread, which sets the shared status code and moves the wizard to the next, finish or removal
 * page. Shared state comes from singletons: GlobalData for choices and paths, the application log,
 * and the user-group and utility helpers.
 */
using System.Reflection;
namespace Obrefen.CalveLor.Installer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Globalization;
    using System.Management;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    /// A wizard page whose behaviour comes from the handlers wired in InitializeComponent and from
    /// the WizardConfigurePage base, which supplies ShowStatus, SetActivePage, button control and
    /// the ConfigurePagesStep and ConfigurePagesCount counters.
    /// </summary>
    public class ProductConfigure : WizardConfigurePage
    {
        /// <summary>
        /// IIS metabase authentication bits, combined with bitwise OR: anonymous 1, basic 2 and
        /// Windows 4; for example MdAuthNt | MdAuthAnonymous gives 5.
        /// </summary>
        private const int MdAuthAnonymous = 1;
        private const int MdAuthBasic = 2;
        private const int MdAuthNt = 4;
        /// <summary>
        /// Designer container; Dispose(bool) disposes it when it is not null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Runs ProductConfigureWorkerDoWork off the UI thread; it is created and wired in
        /// InitializeComponent and started from ProductConfigureSetActive.
        /// </summary>
        private BackgroundWorker ProductConfigureWorker;
        /// <summary>
        /// Process-wide singletons shared with the other wizard pages: data carries the user's
        /// choices and paths that every step reads, log receives each trace line, and usrGrp and
        /// utils wrap the account, registry, service and process helpers.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly UserGroup usrGrp = Program.UserGroupSupport;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        /// The constructor only wires the designer parts; no work starts until the page is
        /// activated.
        /// </summary>
        public ProductConfigure()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Has the same signature as FinalizeWork, so RunWorkerCompleted can pass the result code
        /// to the UI thread through BeginInvoke.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        /// <summary>
        /// Register all COM objects, configure, and install services.
        /// </summary>
        public void RegisterAndInstallAll()
        {
            // Runs its steps in a fixed order: register COM objects, remove the Auth.exe service,
            // remove servers by script, register COM objects again, install the Auth.exe service,
            // then, for Express only, run the PDF workflow script. Each step has its own try
            // block, so a failure is logged and the next step still runs. The worker calls this
            // public method after the configuration-specific steps, for every configuration.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_REGISTER_COM);

            Process process = null;
            // The batch file's output is appended to this separate log, which the finally block
            // merges into the main log under the ComRegPC1 name even when starting the process
            // throws.
            InstallerLog comRegLog = new InstallerLog("ComRegPC1", this.log.NamePrefix);

            try
            {
                process = new Process();

                // Every external step in this method follows the same pattern: cmd runs the tool
                // hidden, the command line is logged, and WaitForExit blocks until the tool ends.
                process.StartInfo.FileName = "CMD.EXE";
                // The batch path is wrapped in quotes, so an install directory that contains
                // spaces still reaches cmd as one path.
                process.StartInfo.Arguments = "/C \"" + this.data.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                // cmd performs the >> redirection, which appends to the log rather than truncating
                // it; no standard stream of the Process object is redirected here.
                process.StartInfo.Arguments += " >> " + comRegLog.LogFileShortPath;
                process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                // CreateNoWindow only takes effect when UseShellExecute is false; together with
                // the hidden style, no console window is shown.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                process.Start();
                // WaitForExit blocks the worker thread until registration ends, so the service and
                // script steps below start only after it.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception running process: " + ex);
            }
            finally
            {
                // process is null only if the Process constructor itself threw; otherwise Close
                // releases the process handle, whether the wait completed or Start failed.
                if (process != null)
                {
                    process.Close();
                }

                // Transfer the log
                this.log.MergeFile("ComRegPC1", comRegLog.LogFileShortPath, true);
            }

            // clean up any existing services and machine keys
            try
            {
                // The remove pass runs only when Auth.exe is present in the install directory;
                // when it is absent, this block starts nothing.
                if (File.Exists(Path.Combine(this.data.InstallDirectory, "Auth.exe")))
                {
                    process = new Process();

                    process.StartInfo.FileName = "CMD.EXE";
                    // -remove takes the existing service out before the second registration; the
                    // matching -install call further down installs it again.
                    process.StartInfo.Arguments = "/C \"" + this.data.InstallDirectory + "\\Auth.exe\" -remove";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                    process.Start();

                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception running process: " + ex);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            // RunCScript is called with the RemoveServer01 tag and no password; any exception is
            // logged and the method carries on to the second registration.
            try
            {
                // Ensure all services are cleared before re running the install.
                this.utils.RunCScript("RemoveServer.vbs", "RemoveServer01", null);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Error removing servers");
                this.log.WriteLine(ex.ToString());
            }

            // Redo the registration and server install a second time, just in case
            InstallerLog comRegLog2 = new InstallerLog("ComRegPC2", this.log.LogFileShortPath);

            // The second registration pass runs the same batch file as the first, with its output
            // going to the ComRegPC2 log, which the finally block merges.
            try
            {
                process = new Process();

                process.StartInfo.FileName = "CMD.EXE";
                process.StartInfo.Arguments = "/C \"" + this.data.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                process.StartInfo.Arguments += " >> " + comRegLog2.LogFileShortPath;
                process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                process.Start();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception running process:");
                this.log.WriteLine(ex.ToString());
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }

                // Transfer the log
                this.log.MergeFile("ComRegPC2", comRegLog2.LogFileShortPath, true);
            }

            // After the installation.
            try
            {
                // Installs the Auth.exe service again with -install, after both the second
                // registration and the server removal have run; this is skipped when Auth.exe is
                // absent.
                if (File.Exists(Path.Combine(this.data.InstallDirectory, "Auth.exe")))
                {
                    process = new Process();

                    process.StartInfo.FileName = "CMD.EXE";
                    process.StartInfo.Arguments = "/C \"" + this.data.InstallDirectory + "\\Auth.exe\" -install";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                    process.Start();

                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Exception running process: " + ex);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            // After the User has been created, Setup the PDFWF Server for the EZ
            try
            {
                // Only Express configurations reach the script; for other configurations this
                // block runs nothing.
                if (this.data.IsAExpressConfig)
                {
                    string userAccount = string.Empty;
                    string userPassword = string.Empty;
                    // The user-group helper fills both values by ref; the password is passed on as
                    // the third RunCScript argument.
                    this.usrGrp.GetXdlAdminAccountInformation(ref userAccount, ref userPassword);

                    string pdfWfScriptName = "SetupPDFWF.vbs";

                    if (this.data.IsAExpressConfig)
                    {
                        pdfWfScriptName = "SetupPDFWFEZ_2.vbs";

                        // The variable is set at machine level so that it persists for later
                        // processes, and at process level because a machine-level change does not
                        // update this process's own environment block; processes started
                        // afterwards by this installer inherit the process-level copy.
                        Environment.SetEnvironmentVariable("useAppDomain", "true", EnvironmentVariableTarget.Machine);
                        Environment.SetEnvironmentVariable("useAppDomain", "true", EnvironmentVariableTarget.Process);
                    }

                    this.utils.RunCScript(pdfWfScriptName, "SetupPDFWF", userPassword);
                }
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Problem running SetupPDFW script.");
                this.log.WriteLine(ex.ToString());
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the ccprof.tv file to support Japanese PDFs, if necessary.
        /// </summary>
        private void ConfigureCcprofLanguageProfile()
        {
            // Chooses a replacement profile from the language the OS was installed with: nl, fr,
            // de, it, es and pt select ccprof.tv.eu, zh, ja and ko select ccprof.tv.jp, and any
            // other language keeps the installed ccprof.tv. For example, an OS installed in
            // Japanese selects the .jp file, while an English one leaves ccprofSettings untouched
            // and logs that the default is used.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_CONFIGURE_CCPROF_SETTINGS);

            string ccprofSettings = this.data.InstallDirectory + "\\PDFN\\Profiles\\ccprof.tv";
            string ccProfFileToCopy = string.Empty;

            // Determine the current locale and the correct setting. NOTE: If the locale is neither EN or JP, then  
            // no file is copied and the installed provide ccprof.tv.eu is used based upon the existing OS setting!!!
            CultureInfo installedCulture = CultureInfo.InstalledUICulture;
            // InstalledUICulture is the culture the OS was installed with, not the current user's
            // display language, so a user who switched the display language still gets the profile
            // for the install language.
            if (installedCulture.TwoLetterISOLanguageName.Equals("nl")
                || installedCulture.TwoLetterISOLanguageName.Equals("fr")
                || installedCulture.TwoLetterISOLanguageName.Equals("de")
                || installedCulture.TwoLetterISOLanguageName.Equals("it")
                || installedCulture.TwoLetterISOLanguageName.Equals("es")
                || installedCulture.TwoLetterISOLanguageName.Equals("pt"))
            {
                ccProfFileToCopy = this.data.InstallDirectory + "\\PDFN\\Settings\\ccprof.tv.eu";
            }
            else if (installedCulture.TwoLetterISOLanguageName.Equals("zh")
                     || installedCulture.TwoLetterISOLanguageName.Equals("ja")
                     || installedCulture.TwoLetterISOLanguageName.Equals("ko"))
            {
                ccProfFileToCopy = this.data.InstallDirectory + "\\PDFN\\Settings\\ccprof.tv.jp";
            }

            if (string.IsNullOrEmpty(ccProfFileToCopy))
            {
                this.log.WriteLine("Using default ccprof.tv file.");
            }
            else
            {
                try
                {
                    // Both files must exist; if either is missing the copy is skipped without a
                    // log line, and the installed profile stays in place.
                    if (File.Exists(ccprofSettings) && File.Exists(ccProfFileToCopy))
                    {
                        // The backup copy is made before the overwrite, so a copy of the original
                        // profile remains; File.Copy with overwrite true then replaces ccprof.tv
                        // in place.
                        this.utils.CreateFileBackupCopy(ccprofSettings);

                        File.Copy(ccProfFileToCopy, ccprofSettings, true);

                        this.log.WriteLine("Changing ccprof.tv file to{0}.", ccProfFileToCopy);
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("Error switching ccprof: {0}: {1}", ccprofSettings, ccProfFileToCopy);
                    this.log.WriteLine(e.ToString());
                }
            }

            // Clears the status text that this method set at its start.
            this.ShowStatus(string.Empty);
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the CMS client, if necessary.
        /// </summary>
        private void ConfigureCmsClient()
        {
            // Client side of CMS: points the CRApi INI entry at the CMS server address, creates
            // the local search-users group and marks CMS as enabled in the registry. The server
            // path performs these same three writes, plus database and IIS work that is not done
            // here.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_CONFIGURE_CMS);

            this.utils.WritePrivateProfileString("CRApi", "CRApiConnection", this.data.CmsServerAddress, GlobalData.CmsCrapiIni);
            this.usrGrp.CreateLocalGroup(
                "Obrefen CalveLor Copyright Management Service Search Users",
                Properties.Resources.IDS_CONFIGURE_CMS_GROUP);

            this.utils.RegistrySetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "CmsEnabled",
                "true");

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the CMS server, if necessary.
        /// </summary>
        private void ConfigureCmsServer()
        {
            // Fixed location of OSQL.EXE. When the file is missing an error is logged, but each
            // OSQL command below is still attempted inside its own try block.
            const string OsqlPath = @"C:\Program Files\Microsoft SQL Server\130\Tools\Binn\OSQL.EXE";

            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_CONFIGURE_CMS);

            // Ensure correct CCM database instance is running
            this.utils.StopService("MSSQL$CCMDATABASE", false);
            // Stopping and then starting the MSSQL$CCMDATABASE service leaves the instance freshly
            // started before any OSQL command connects to it.
            this.utils.StartService("MSSQL$CCMDATABASE");

            // The CRApi connection and the three proxy settings are written on every run, whatever
            // the installation mode.
            this.utils.WritePrivateProfileString("CRApi", "CRApiConnection", this.data.CmsServerAddress, GlobalData.CmsCrapiIni);

            this.utils.WritePrivateProfileString("CmsConfiguration", "ProxyServer", this.data.CmsProxyServer, GlobalData.CmsServerIni);
            this.utils.WritePrivateProfileString("CmsConfiguration", "ProxyUserName", this.data.CmsProxyUserName, GlobalData.CmsServerIni);
            this.utils.WritePrivateProfileString("CmsConfiguration", "ProxyPassword", this.data.CmsProxyPassword, GlobalData.CmsServerIni);

            // The database is rebuilt for Install and Upgrade, and for Reinstall only when
            // CmsRemoveDatabase is set; every other case takes the else branch, which only runs
            // the alter script against the existing database. For example, a Reinstall with
            // CmsRemoveDatabase false keeps the data and applies alterTableScript.sql.
            if (this.data.InstallationMode == GlobalData.InstallMode.Install || (this.data.CmsRemoveDatabase && this.data.InstallationMode == GlobalData.InstallMode.Reinstall) || this.data.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                this.log.WriteLine("Creating CMS database.");

                this.log.WriteLine("Configuring CCM database.");
                StringBuilder param = new StringBuilder(string.Empty);
                // The connection string names the CCMDATABASE instance on this machine, database
                // CCM and the CMS database user; on a machine named HOST, for example, the data
                // source is HOST\CCMDATABASE.
                param.AppendFormat("Data Source={0}\\CCMDATABASE;database=CCM;User ID={1};PWD=", Environment.MachineName, this.data.CmsDbUserName);
                this.utils.WritePrivateProfileString("CmsConfiguration", "DBConnectionString", param.ToString(), GlobalData.CmsServerIni);

                // The pending-order log folder sits under the install directory. Its path is
                // written to the INI before the folder is created, and a failure to create it is
                // logged only as INFO.
                string pendingOrderActivityLogPath = this.data.InstallDirectory + @"\cmsLogs";
                this.utils.WritePrivateProfileString("CmsLogging", "PendingOrderActivityLogPath", pendingOrderActivityLogPath, GlobalData.CmsServerIni);
                try
                {
                    if (!Directory.Exists(pendingOrderActivityLogPath))
                    {
                        Directory.CreateDirectory(pendingOrderActivityLogPath);
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("INFO: {0}", e.Message);
                }

                if (!File.Exists(OsqlPath))
                {
                    this.log.WriteLine("ERROR: Unable to find OSQL.EXE");
                    this.log.WriteLine("Path: {0}", OsqlPath);
                }

                // Detach the CCM database
                this.log.WriteLine("Detaching database.");
                param = new StringBuilder(string.Empty);

                // Builds -U "user" -S MACHINE\CCMDATABASE -P "password" -Q"sp_detach_db 'CCM'",
                // with the query wrapped in quotes directly after -Q.
                param.AppendFormat("-U \"{0}\" -S {1}\\CCMDATABASE -P \"{2}\" -Q", this.data.CmsDbUserName, Environment.MachineName, this.data.CmsDbPassword);
                param.Append("\"");
                param.Append("sp_detach_db 'CCM'");
                param.Append("\"");

                // run OSQL.EXE tool to detach the database
                try
                {
                    // Detaching releases SQL Server's hold on the CCM data and log files, so the
                    // deletes below can remove them; whatever the detach outcome, the following
                    // steps still run.
                    this.utils.RunCommand(OsqlPath, param.ToString(), this.data.InstallDirectory, this.data.CmsDbPassword);
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.ToString());
                }

                // read the registry to determine the SQL Server installation dir
                string sqlServerDir = this.utils.RegistryGetValue(
                                                    InstallerUtils.HKey.LocalMachine, 
                                                    @"SOFTWARE\Microsoft\Microsoft SQL Server\CCMDATABASE\Setup",
                                                    "SQLPath", 
                                                    string.Empty) as string;

                // SQLPath under the instance's Setup key gives the SQL Server directory. When the
                // value is missing or is not a string, the as cast yields null and both file
                // deletes are skipped.
                if (!string.IsNullOrEmpty(sqlServerDir))
                {
                    // the CCM database will be installed in the same directory as the
                    // SQL master files...append with Data and Create Path
                    // then get a direct path to the CCM Data file
                    // to ensure that the file does not exist, delete it
                    string dataPath = Path.Combine(sqlServerDir, @"Data\CCM.mdf");
                    // For example, an SQLPath of C:\SQL\MSSQL gives C:\SQL\MSSQL\Data\CCM.mdf.
                    this.log.WriteLine("SQL database path: " + dataPath);
                    try
                    {
                        if (File.Exists(dataPath))
                        {
                            this.log.WriteLine("Deleting db file: {0}", dataPath);
                            File.Delete(dataPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine("INFO: Error deleting CMS file: {0}", dataPath);
                        this.log.WriteLine(ex.ToString());
                    }
                }

                // to ensure that the file does not exist, delete it
                if (!string.IsNullOrEmpty(sqlServerDir))
                {
                    // The same lookup for the transaction log file, in its own try block so that a
                    // failure to delete the data file does not prevent this delete.
                    string dataPath = Path.Combine(sqlServerDir, @"Data\CCM_log.LDF");
                    this.log.WriteLine("LogFile: " + dataPath);
                    try
                    {
                        if (File.Exists(dataPath))
                        {
                            this.log.WriteLine("Deleting log file: {0}", dataPath);
                            File.Delete(dataPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine("INFO: Error deleting CMS file: {0}", dataPath);
                        this.log.WriteLine(ex.ToString());
                    }
                }

                // create the new CCM database instance
                param = new StringBuilder(string.Empty);
                // -i makes OSQL run a script file, here createTableScript.sql in the install
                // directory, against the newly emptied instance.
                param.AppendFormat(CultureInfo.InvariantCulture, "-U \"{0}\" -S {1}\\CCMDATABASE -P \"{2}\" -i \"{3}\\createTableScript.sql\"", this.data.CmsDbUserName, Environment.MachineName, this.data.CmsDbPassword, this.data.InstallDirectory);

                try
                {
                    this.log.WriteLine("Running create table script");
                    this.utils.RunCommand(OsqlPath, param.ToString(), this.data.InstallDirectory, this.data.CmsDbPassword);
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.ToString());
                }

                // update the new CCM database instance
                param = new StringBuilder(string.Empty);
                // alterTableScript.sql runs right after the create script, so a fresh database
                // receives the same changes that an existing database receives in the else branch.
                param.AppendFormat(CultureInfo.InvariantCulture, "-U \"{0}\" -S {1}\\CCMDATABASE -P \"{2}\" -i \"{3}\\alterTableScript.sql\"", this.data.CmsDbUserName, Environment.MachineName, this.data.CmsDbPassword, this.data.InstallDirectory);

                try
                {
                    this.log.WriteLine("Running alter table script during install.");

                    this.utils.RunCommand(OsqlPath, param.ToString(), this.data.InstallDirectory, this.data.CmsDbPassword);
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.ToString());
                }
            }
            else
            {
                this.log.WriteLine("Skipping database install, updating previous database.");

                // Update the existing Database in case there are any changes.
                StringBuilder param = new StringBuilder(string.Empty);
                // The same alter script and arguments as on the rebuild path, here applied to the
                // database kept from the previous install.
                param.AppendFormat(CultureInfo.InvariantCulture, "-U \"{0}\" -S {1}\\CCMDATABASE -P \"{2}\" -i \"{3}\\alterTableScript.sql\"", this.data.CmsDbUserName, Environment.MachineName, this.data.CmsDbPassword, this.data.InstallDirectory);

                try
                {
                    this.log.WriteLine("Running alter table script as update.");

                    this.utils.RunCommand(OsqlPath, param.ToString(), this.data.InstallDirectory, this.data.CmsDbPassword);
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.ToString());
                }
            }

            // Creates two virtual directories under the Root of IIS site 1: Cms for the admin
            // pages and CmsSearch for the search pages. Each has its own try block, so the second
            // is attempted even when the first throws, including the InstallerException raised
            // when IIS cannot be reached.
            try
            {
                string adminpath = Path.Combine(this.data.InstallDirectory, @"Cms\adminweb");
                this.CreateVirtualDirectory("Cms", adminpath, "CmsAdmin.aspx");
            }
            catch (Exception e)
            {
                this.log.WriteLine("Ohhhh Nooo!!!" + e);
            }

            try
            {
                string searchpath = Path.Combine(this.data.InstallDirectory, @"Cms\searchweb");
                this.CreateVirtualDirectory("CmsSearch", searchpath, "CmsSearch.aspx");
            }
            catch (Exception e)
            {
                this.log.WriteLine("Ohhhh Nooo!!!" + e);
            }

            // Create a group for DoD users to search the CMS database.
            this.usrGrp.CreateLocalGroup(
                "Obrefen CalveLor Copyright Management Service Search Users",
                Properties.Resources.IDS_CONFIGURE_CMS_GROUP);

            // The search group created above is the one that the web.config rewrite below names in
            // its allow element, as MACHINE\group.
            this.utils.RegistrySetValue(
                InstallerUtils.HKey.LocalMachine, 
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "CmsEnabled", 
                "true");

            // Rewrites the search site's web.config: the file is backed up, deleted and rebuilt
            // line by line from the backup. When the file is absent nothing changes; when anything
            // throws, warning 1802 is added and the backup holds the original content.
            string searchWebConfigFile = Path.Combine(this.data.InstallDirectory, @"Cms\searchweb\web.config");

            StreamReader sr = null;
            StreamWriter sw = null;

            try
            {
                if (File.Exists(searchWebConfigFile))
                {
                    string backupfile = this.utils.CreateFileBackupCopy(searchWebConfigFile);

                    // The original is deleted before the writer opens, so the new file is created
                    // at the same path while the reader works from the backup copy.
                    File.Delete(searchWebConfigFile);

                    sr = new StreamReader(backupfile);
                    sw = new StreamWriter(searchWebConfigFile);

                    // <allow roles=""/>
                    while (!sr.EndOfStream)
                    {
                        string wLine = sr.ReadLine() ?? string.Empty;

                        // A line that passes this test, such as <allow roles=""/>, is replaced as
                        // a whole by an allow element naming the local machine's search-users
                        // group, followed by an XML comment; other text on that line is dropped.
                        // All other lines are copied unchanged.
                        if (wLine.Contains("allow roles") && wLine.Contains(string.Empty))
                        {
                            sw.WriteLine("        <allow roles=\"" + Environment.MachineName + "\\Obrefen CalveLor Copyright Management Service Search Users\" /> <!-- Allow only users who belongs to CMS Search group-->");
                        }
                        else
                        {
                            sw.WriteLine(wLine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.AddWarning(Properties.Resources.IDS_WARNING_1802);
                this.log.WriteLine(ex.ToString());
            }
            finally
            {
                // The reader and writer are closed in finally, so both files are released even
                // after a failed rewrite; closing sw also flushes its buffered lines.
                if (sr != null)
                {
                    sr.Close();
                }

                if (sw != null)
                {
                    sw.Close();
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the event logs (extends the "Log Persistence" period).
        /// </summary>
        private void ConfigureEventLogs()
        {
            // Lists each subkey under the Eventlog service key, one per event log, and sets
            // MaxSize and Retention on each through the registry helper. If the key cannot be
            // opened or read, serviceNames stays the empty array and the loop does nothing.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_EVENTLOGS);

            //
            // Sets the max event log size and retention time
            //
            string[] serviceNames = new string[] { };

            try
            {
                // OpenSubKey opens the key read-only, which is enough to list the subkeys; the
                // writes go through the helper.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog");

                if (registryKey != null)
                {
                    serviceNames = registryKey.GetSubKeyNames();
                    registryKey.Close();
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("Info: Unable to obtain list of service names.");
                this.log.WriteLine(e.ToString());
            }

            foreach (string serviceName in serviceNames)
            {
                // Both values are written to every subkey found, so logs that belong to other
                // software are changed as well.
                this.utils.RegistrySetValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"SYSTEM\CurrentControlSet\Services\Eventlog\" + serviceName, 
                    "MaxSize", 
                    0x200000);

                this.utils.RegistrySetValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"SYSTEM\CurrentControlSet\Services\Eventlog\" + serviceName,
                    "Retention", 
                    0x00);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the Express "Hot Folder".
        /// </summary>
        private void ConfigureExpressHotFolder()
        {
            // Keeps a previously stored hot folder: the ExpressHotFolder registry value is read
            // first, and the default under the install directory applies only when the value is
            // missing or empty. Either way the folder is created if needed and the chosen path is
            // written back. For example, with no stored value and an install directory of D:\App,
            // the folder becomes D:\App\Data\ExpressToPrint\HotFolder.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_STATUS_HOTFOLDER);

            string hotFolder = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine, 
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "ExpressHotFolder", 
                string.Empty) as string;

            if (string.IsNullOrEmpty(hotFolder))
            {
                hotFolder = Path.Combine(this.data.InstallDirectory, @"Data\ExpressToPrint\HotFolder");
            }

            try
            {
                if (!Directory.Exists(hotFolder))
                {
                    Directory.CreateDirectory(hotFolder);
                }

                this.utils.RegistrySetValue(
                    InstallerUtils.HKey.LocalMachine, 
                    @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                    "ExpressHotFolder", 
                    hotFolder);
            }
            catch (Exception e)
            {
                // A failure to create the folder or to write the value is logged and turned into
                // warning 1803; when CreateDirectory throws, the registry value is not written.
                this.log.WriteLine("Error: Setting up Hot Folder directory");
                this.log.WriteLine(e.ToString());
                this.log.AddWarning(Properties.Resources.IDS_WARNING_1803);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// On 64-bit systems only, sets enable32BitAppOnWin64 on DefaultAppPool by piping appcmd's
        /// XML listing of that pool into appcmd set apppool /in. The command runs through the
        /// command interpreter because the pipe is a cmd feature, and both captured output streams
        /// are written to the log.
        /// </summary>
        private void ConfigureIisToEnable32BitAppOnWin64()
        {
            string standardOutput = string.Empty;
            string standardErrorOutput = string.Empty;

            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // The helper decides bitness; on a 32-bit OS nothing runs and a single skip line is
            // logged.
            if (this.utils.Is64BitSystem())
            {
                string appCmdFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"inetsrv\appcmd.exe");
                // {0} appears twice, so both appcmd invocations use the full path under
                // System32\inetsrv; /in makes the set command read the pool definition from the
                // piped XML.
                string arguments = string.Format(
                                                CultureInfo.InvariantCulture,
                                                "  /c {0} list apppool /xml \"DefaultAppPool\" | {0} set apppool /in /enable32BitAppOnWin64:true",
                                                appCmdFileName);

                try
                {
                    Process process = new Process();

                    process.StartInfo.UseShellExecute = false;
                    // ComSpec normally holds the interpreter's full path; when the variable is not
                    // set, the bare name cmd.exe is resolved from the search path.
                    process.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe";
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.WorkingDirectory = Path.GetDirectoryName(process.StartInfo.FileName) ?? ".";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;

                    process.Start();

                    // Both redirected streams are read to the end, standard error alongside
                    // standard output, before waiting for the process to exit. The finally block
                    // logs whatever text was captured, even when an exception occurred.
                    var standardErrorReader = process.StandardError.ReadToEndAsync();
                    standardOutput = process.StandardOutput.ReadToEnd();
                    // Reading standard error asynchronously while standard output is read to the
                    // end keeps either pipe from filling up and stalling the child while this
                    // thread waits on the other.
                    standardErrorOutput = standardErrorReader.Result;
                    process.WaitForExit();
                    process.Close();
                }
                catch (Exception e)
                {
                    this.log.WriteLine("INFO: Error Enable 32bit App on Win64 IIS.");
                    this.log.WriteLine(e.ToString());
                }
                finally
                {
                    // The finally block runs on success and on failure alike, so the log always
                    // gets both sections; after an early exception they show the initial values of
                    // the two strings.
                    this.log.WriteLine("----- Begin Standard Output -----");
                    this.log.WriteLine(standardOutput);
                    this.log.WriteLine("Standard Output Was Suppressed");
                    this.log.WriteLine("----- End Standard Output -----");

                    this.log.WriteLine("----- Begin Standard Error -----");
                    this.log.WriteLine(standardErrorOutput);
                    this.log.WriteLine("----- End Standard Error -----");
                }
            }
            else
            {
                this.log.WriteLine("Skipping configuration. Not running on 64 bit OS.");
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the Internet Information Server.
        /// </summary>
        /// <param name="webSiteName">Name to assign to the web site.</param>
        /// <param name="pathToRoot">Directory to map the virtual root to.</param>
        /// <param name="tcpPort">Non-SSL port to assign to the web site.</param>
        /// <param name="sslPort">SSL port to assign to the web site.</param>
        private void ConfigureInternetInformationServices(string webSiteName, string pathToRoot, string tcpPort, string sslPort)
        {
            // Configures the first IIS web site found under W3SVC through the metabase: stops it,
            // sets its bindings from tcpPort and sslPort, its start state and its default
            // document, then creates or finds its Root virtual directory and sets the path,
            // isolation, application root and authentication. After the commits, aspnet_regiis -s
            // maps the ASP.NET scripts onto that root, and the 64-bit app pool setting is applied
            // last. Each worker branch that calls this method passes ports 8090 and 8091.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Obrefen.CalveLor.Installer.Properties.Resources.IDS_STATUS_CONFIGURE_IIS);

            this.log.WriteLine("Web site name: {0}", webSiteName);
            this.log.WriteLine("Path to root: {0}", pathToRoot);

            DirectoryEntry webService = null;
            DirectoryEntry webServer = null;
            DirectoryEntry webDir = null;

            // Site 1 is the fallback when no IIsWebServer node is found; in that case webServer
            // stays null, no bindings or virtual directory are set, and the script map step still
            // targets W3SVC/1/Root.
            int siteId = 1;

            // The System32 path needs to be appended to the beginning of the path
            // to correct the script map processing on the 64bit operating system.
            string system32Path = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string winPath = Environment.GetEnvironmentVariable("WINDIR") ?? @"C:\Windows";

            // aspnet_regiis -ir registers ASP.NET with IIS before the metabase edits; this call
            // sits outside any try block, so an exception it throws leaves the method.
            this.utils.RunCommand(Path.Combine(system32Path, Path.Combine(winPath, @"Microsoft.Net\Framework\v2.0.50727\aspnet_regiis.exe")), " -ir");

            try
            {
                // "IIS://localhost/W3SVC"
                webService = new DirectoryEntry("IIS://localhost/W3SVC");

                // find the Default Web Site and invoke site specific methods and properties
                foreach (DirectoryEntry node in webService.Children)
                {
                    // Only the first web server child is used; break ends the scan. Its name is
                    // the numeric site id, so a node named 1 gives siteId 1.
                    if (node.SchemaClassName == "IIsWebServer")
                    {
                        webServer = node;
                        // The site is stopped before its bindings change; the ServerState put
                        // below, commented as starting the site, takes effect when SetInfo
                        // commits.
                        webServer.Invoke("Stop");
                        siteId = Convert.ToInt32(node.Name, CultureInfo.InvariantCulture);
                        break;
                    }
                }

                // Sometimes this will log an error stating that the Virtual directory already exists on site 1
                // Ignore sites on tcp ports other than those our site is going to use
                try
                {
                    this.log.WriteLine("Invoking site to set values...");

                    this.log.WriteLine("INFO: TCP Port: {0}", tcpPort);
                    this.log.WriteLine("INFO: Default Document: {0}", "RepositoryServiceHome.aspx");
                    this.log.WriteLine("INFO: SSL Port: {0}", sslPort);

                    if (webServer != null)
                    {
                        webServer.Invoke("Put", "KeyType", "IIsWebServer");
                        // Bindings have the form IP:port:host; with empty IP and host parts, a
                        // tcpPort of 8090 gives :8090:, which binds all addresses. SecureBindings
                        // uses the same form with sslPort.
                        webServer.Invoke("Put", "ServerBindings", ":" + tcpPort + ":");
                        webServer.Invoke("Put", "ServerState", 2); // start site
                        webServer.Invoke("Put", "FrontPageWeb", 1); // create "front page web extensions"
                        webServer.Invoke("Put", "DefaultDoc", "RepositoryServiceHome.aspx");
                        webServer.Invoke("Put", "SecureBindings", ":" + sslPort + ":");
                        webServer.Invoke("Put", "ServerAutoStart", 1); // start site after rebooting
                        webServer.Invoke("Put", "ServerSize", 1); // site is Small
                        webServer.Invoke("SetInfo");
                        // Adding Root raises a COMException when Root already exists; the catch
                        // below turns that one error code into a Find and rethrows any other code
                        // to the outer catch.
                        webDir = webServer.Children.Add("Root", "IIsWebVirtualDir");
                    }
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    if (ce.ErrorCode.ToString(CultureInfo.InvariantCulture).Equals("-2147024713", StringComparison.OrdinalIgnoreCase))
                    {
                        this.log.WriteLine("INFO: Virtual directory name already exist: " + ce.Message);

                        // If the name is already added to site 1, then just find it.
                        if (webServer != null)
                        {
                            webDir = webServer.Children.Find("Root", "IIsWebVirtualDir");
                        }
                    }
                    else
                    {
                        throw;
                    }
                }

                // webDir is null when no site was found, or when neither adding nor finding Root
                // succeeded; in that case none of the directory properties are set.
                if (webDir != null)
                {
                    webDir.Properties["AppIsolated"].Value = 2; // Isoloate in separate process pool (IIS 6.0 mode)
                    
                    this.log.WriteLine("INFO: Virtual Directory Path: {0}", pathToRoot);
                    
                    webDir.Properties["Path"].Value = pathToRoot; // path
                    webDir.Properties["AccessFlags"].Value = 513;
                    webDir.Properties["FrontPageWeb"].Value = 1; // create "front page web extensions"
                    
                    this.log.WriteLine("INFO: Virtual Directory App Root Site ID: {0}", siteId.ToString(CultureInfo.InvariantCulture));
                    
                    // AppRoot is the metabase path of this directory; siteId 1, for example, gives
                    // /LM/W3SVC/1/Root.
                    webDir.Properties["AppRoot"].Value = "/LM/W3SVC/" + siteId + "/Root";
                    webDir.Properties["AppFriendlyName"].Value = "Root";
                    
                    // Set default to anonymous
                    int authFlags = (int)webDir.Properties["AuthFlags"].Value;
                    
                    // Add the IIS authentication setup request
                    authFlags = authFlags | (MdAuthAnonymous | MdAuthNt);
                    // Existing AuthFlags bits are kept and the anonymous and Windows bits are
                    // added, so an existing value of 2 (basic) becomes 2 | 1 | 4 = 7.
                    webDir.Properties["AuthFlags"].Value = authFlags;
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("Exception creating website in IIS: " + e);
            }
            finally
            {
                // The commits run in finally from the innermost entry outward, so settings made
                // before an exception are still saved.
                if (webDir != null)
                {
                    webDir.CommitChanges();
                    webDir.Close();
                }
                if (webServer != null)
                {
                    webServer.CommitChanges();
                    webServer.Close();
                }
                if (webService != null)
                {
                    webService.CommitChanges();
                }
            }

            // Update the script maps of the site root
            try
            {
                // aspnet_regiis -s W3SVC/<siteId>/Root installs the ASP.NET script maps on this
                // site's root only, for example -s W3SVC/1/Root. Only standard output is
                // redirected, and it is read to the end before WaitForExit.
                Process process = new Process();

                process.StartInfo.FileName = Path.Combine(winPath, @"Microsoft.Net\Framework\v2.0.50727\aspnet_regiis.exe");
                process.StartInfo.Arguments = "-s W3SVC/" + siteId + "/Root";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(process.StartInfo.FileName) ?? @"C:\Windows";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.RedirectStandardOutput = true;

                this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                process.Start();

                string standardOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                this.log.WriteLine("Results for aspnet_regiis.");
                this.log.WriteLine("Exit Code: {0}", process.ExitCode.ToString(CultureInfo.InvariantCulture));
                this.log.WriteLine("Standard Output: {0}", standardOutput);
                process.Close();
            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: Exception updating script maps for IIS: " + e);
            }

            // The app pool change comes after the site and its script maps have been set up.
            ConfigureIisToEnable32BitAppOnWin64();

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the metric file.
        /// </summary>
        private void ConfigureMetricSettings()
        {
            // Only updates the status line here; the utility helper does the actual work.
            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_METRIC_SETTINGS);

            this.utils.ConfigureMetricSettings();
        }

        /// <summary>
        /// Sets up the Obrefen CalveLor Print Server with needed "painted profiles".
        /// </summary>
        private void ConfigurePdfNormalizer()
        {
            // The order matters: the language profile is swapped first, then jp2klib.dll is copied
            // into PDFN\Profiles, and only then does ConfigureCCProf.exe run, with the quoted
            // install directory as its only argument. Each step logs its own failure, and the next
            // step still runs.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Obrefen.CalveLor.Installer.Properties.Resources.IDS_STATUS_CONFIGURE_NORMALIZER);

            this.ConfigureCcprofLanguageProfile();

            try
            {
                // Move the new method of adding the Profile JP library from the Configure CCPROF Language Profile,
                // and put it into the config pdfn step. This may seem to be arbitrary, but configure CCPROF for
                // the language should be part of the Normalizer. Also this would allow the JP Library related
                // functions in the CCPROF to function later.
                FileInfo jp2klibSourceFileInfo = new FileInfo(Path.Combine(this.data.InstallDirectory, "jp2klib.dll"));
                // CopyTo with overwrite true replaces a library left by an earlier install; a
                // missing source file is logged only as INFO.
                jp2klibSourceFileInfo.CopyTo(Path.Combine(this.data.InstallDirectory, @"PDFN\Profiles\jp2klib.dll"), true);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: Problem copying jp2klib.dll: " + ex.Message);
            }

            try
            {
                Process process = new Process();

                process.StartInfo.FileName = Path.Combine(this.data.InstallDirectory, @"PDFN\Profiles\ConfigureCCProf.exe");
                // The install directory is wrapped in quotes, so a path with spaces reaches the
                // tool as a single argument.
                process.StartInfo.Arguments = "\"" + this.data.InstallDirectory + "\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                process.Start();

                process.WaitForExit();
                process.Close();
            }
            catch (Exception e)
            {
                this.log.WriteLine("Exception executing ConfigureCCProf: " + e);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures performance enhancements.
        /// </summary>
        private void ConfigurePerformanceEnhancements()
        {
            // Two independent parts: per-user registry changes in the admin account's hive, done
            // only when that account exists, and a machine-wide compatibility layer for the
            // Express executable on two OS versions.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            const string AppCompatLayersRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
            const string MicrosoftOfficeWebOnlineRegistryKey11 = @"Software\Microsoft\Office\11.0\Common\Internet";
            const string MicrosoftOfficeWebOnlineRegistryKey12 = @"Software\Microsoft\Office\12.0\Common\Internet";

            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_PERFORMANCE);

            // Turn off search the web
            if (this.usrGrp.UserExists(this.data.XdlAdminAccountName))
            {
                // The helper writes into another user's registry using that user's name and
                // password; UseOnlineContent 0 is written under both versioned keys.
                this.usrGrp.RegistrySetValueForAnotherUser(
                    this.data.XdlAdminAccountName,
                    this.data.XdlAdminAccountPassword,
                    MicrosoftOfficeWebOnlineRegistryKey11,
                    "UseOnlineContent",
                    0);

                this.usrGrp.RegistrySetValueForAnotherUser(
                    this.data.XdlAdminAccountName,
                    this.data.XdlAdminAccountPassword,
                    MicrosoftOfficeWebOnlineRegistryKey12,
                    "UseOnlineContent",
                    0);

                // Clean up User temp directory.
                this.usrGrp.RegistryDeleteValueForAnotherUser(
                    this.data.XdlAdminAccountName, 
                    this.data.XdlAdminAccountPassword,
                    "Environment",
                    "Temp");

                // Deleting the Temp and Tmp values from that user's Environment key makes the user
                // fall back to the temp location defined in the machine-wide environment.
                this.usrGrp.RegistryDeleteValueForAnotherUser(
                    this.data.XdlAdminAccountName, 
                    this.data.XdlAdminAccountPassword,
                    "Environment",
                    "Tmp");
            }

            // The compatibility layer is set only for CalveLorEZ on Server2008 or Vista64bit. The
            // executable's full path is the value name under the Layers key.
            if (this.data.OperatingSystem == GlobalData.WindowsProduct.Server2008
                || this.data.OperatingSystem == GlobalData.WindowsProduct.Vista64bit)
            {
                if (this.data.Configuration == GlobalData.Config.Express)
                {
                    string calveLorEzPath = Path.Combine(this.data.InstallDirectory, "CalveLorEZ.exe");

                    // The value name is the executable's full path, the install directory followed
                    // by the executable name, and the data WINXPSP2 names the layer applied to it.
                    this.utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine, AppCompatLayersRegistryKey, calveLorEzPath, "WINXPSP2");
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the SharePoint RDO Connector (either SharePoint 2003 or 2007 must be installed).
        /// </summary>
        private void ConfigureSharePointConnector()
        {
            // Integrates with an installed SharePoint: copies the bundled GIF icons, adds
            // file-type mappings to DOCICON.XML, builds a web part CAB with makecab and installs
            // it with stsadm, copies a helper CAB, runs a quick-launch tool and then restarts IIS.
            // SharePointFound selects the registry key that holds SharePoint's install location,
            // and a missing location adds a warning and stops. Failures in individual steps are
            // logged, several of them as warnings, and the outer catch turns anything else into
            // the same warning.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_SHAREPOINT);

            string spLocation;

            // A value of 3 reads the 12.0 extensions key and 2 reads the 6.0 key; any other value,
            // such as 0, logs and returns before any file is touched.
            switch (this.data.SharePointFound)
            {
                case 3:
                    this.log.WriteLine("Configure SharePoint 3.0 Connector.");

                    spLocation = this.utils.RegistryGetValue(
                        InstallerUtils.HKey.LocalMachine,
                        @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0",
                        "Location",
                        string.Empty) as string;
                    break;

                case 2:
                    this.log.WriteLine("Configure SharePoint 2.0 Connector.");

                    spLocation = this.utils.RegistryGetValue(
                        InstallerUtils.HKey.LocalMachine,
                        @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0",
                        "Location",
                        string.Empty) as string;
                    break;

                default:
                    this.log.WriteLine("SharePoint not installed. Skipping SharePoint configuration.");
                    this.log.TraceExit(MethodBase.GetCurrentMethod());
                    return;
            }

            // A missing or non-string value, which is null after the as cast, stops the method
            // here with a warning, because every later path is built on spLocation.
            if (string.IsNullOrEmpty(spLocation))
            {
                this.log.WriteLine("SharePoint location value is Null or Empty.");
                this.log.AddWarning(Properties.Resources.IDS_CONFIGURE_NOCANCONFIGURESHAREPOINT);
                this.log.TraceExit(MethodBase.GetCurrentMethod(), "Error Configuring Share Point");
                return;
            }

            try
            {
                // put in an entry to copy the gif images
                this.ShowStatusDetail(Properties.Resources.IDS_STATUS_COPY_IMAGE_FILES);
                
                // Get list of bundled images
                string[] bundledImageFiles = Directory.GetFiles(Path.Combine(this.data.InstallDirectory, @"WebPart"), "*.gif");
                // Icons go into TEMPLATE\IMAGES under the location; each copy overwrites and has
                // its own try block, so one locked file does not stop the others.
                string spImagesDir = Path.Combine(spLocation, @"TEMPLATE\IMAGES");

                this.log.WriteLine("SharePoint Image Files Directory: {0}", spImagesDir);

                // copy these files on top of the existing files in the _layouts directory
                foreach (string bundledImageFile in bundledImageFiles)
                {
                    try
                    {
                        this.log.WriteLine("Copy: {0} -> {1}", bundledImageFile, spImagesDir);

                        string imageFileToCopy = Path.GetFileName(bundledImageFile);
                        if (imageFileToCopy != null)
                        {
                            FileInfo imageFileInfo = new FileInfo(bundledImageFile);
                            imageFileInfo.CopyTo(Path.Combine(spImagesDir, imageFileToCopy), true);
                        }
                    }
                    catch (Exception e)
                    {
                        this.log.WriteLine("Exception copying image files: " + e);
                    }
                }

                // put in an entry to let SharePoint know about this file type
                this.ShowStatusDetail(Obrefen.CalveLor.Installer.Properties.Resources.IDS_STATUS_EDIT_MAPPINGS);

                // DOCICON.XML under TEMPLATE\XML maps file extensions to icon names; the edited
                // copy replaces it through two renames further down.
                string xmlDir = Path.Combine(spLocation, @"TEMPLATE\XML");
                string docicon = Path.Combine(xmlDir, "DOCICON.XML");
                string docnew = Path.Combine(xmlDir, "DOCNEW.XML");
                string docold = Path.Combine(xmlDir, "DOCOLD.XML");

                // Delete any temporary files that are in the location already
                this.log.WriteLine("Deleting old DOCICON temporary files first.");
                // DOCNEW and DOCOLD are scratch names for that swap; they are deleted first
                // because FileInfo.MoveTo throws when the destination already exists.
                try
                {
                    if (File.Exists(docnew))
                    {
                        File.Delete(docnew);
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("Exception cleaning temporary {0} file: {1}", docnew, e.ToString());
                }

                try
                {
                    if (File.Exists(docold))
                    {
                        File.Delete(docold);
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("Exception cleaning temporary {0} file: {1}", docold, e.ToString());
                }

                // Modify the file to map the custom extension to a specific gif image
                this.log.WriteLine("Modifying XML file: " + docicon);
                try
                {
                    // DOCICON.XML is copied line by line into DOCNEW.XML; when a line contains
                    // /BYEXTENSION in any letter case, the new Mapping elements are written just
                    // before that line.
                    using (StreamReader sr = new StreamReader(docicon))
                    {
                        using (StreamWriter sw = new StreamWriter(docnew))
                        {
                            string wLine;
                            while ((wLine = sr.ReadLine()) != null)
                            {
                                if (wLine.ToUpperInvariant().Contains("/BYEXTENSION"))
                                {
                                    this.log.WriteLine("Adding file mappings to the XML file.");

                                    // The pdf mapping is written unless this is an Upgrade with
                                    // SharePointFound 2: a fresh install on 2 gets it, an upgrade
                                    // on 3 gets it, and an upgrade on 2 does not.
                                    if (this.data.InstallationMode != GlobalData.InstallMode.Upgrade || this.data.SharePointFound == 3)
                                    {
                                        // Stop modifying SharePoint 2003 files on an upgrade.
                                        sw.WriteLine("   <Mapping Key=\"pdf\" Value=\"icpdf.gif\"/>");
                                    }

                                    sw.WriteLine("   <Mapping Key=\"vpc\" Value=\"icvpc.gif\"/>");
                                    sw.WriteLine("   <Mapping Key=\"xpf\" Value=\"icticket.gif\"/>");
                                    sw.WriteLine("   <Mapping Key=\"xjt\" Value=\"icticket.gif\"/>");
                                    sw.WriteLine("   <Mapping Key=\"jdf\" Value=\"icticket.gif\"/>");
                                }

                                sw.WriteLine(wLine);
                                // Flushing after each line keeps the text already written on disk
                                // while the loop runs; the using blocks close both files
                                // afterwards.
                                sw.Flush();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("Exception modifying XML File: " + e);
                }

                // Take the modified file and replace the original DOCICON.XML file
                try
                {
                    // Remove the file attributes for read only
                    FileInfo docIconFileSystemInfo = new FileInfo(docicon);
                    // Clearing ReadOnly first lets MoveTo rename the original; the original
                    // becomes DOCOLD.XML and the edited copy takes over the DOCICON.XML name.
                    docIconFileSystemInfo.Attributes &= ~FileAttributes.ReadOnly;

                    // rename the existing docicon file to docold.
                    this.log.WriteLine("File Move: " + docicon + "->" + docold);
                    docIconFileSystemInfo.MoveTo(docold);

                    // Rename docnew file to the old docicon filename
                    FileInfo docNewFileSystemInfo = new FileInfo(docnew);
                    this.log.WriteLine("File Move: " + docnew + "->" + docicon);
                    docNewFileSystemInfo.MoveTo(docicon);
                }
                catch (Exception e)
                {
                    this.log.WriteLine("Exception copying files: " + e);
                }

                try
                {
                    // Only for SharePoint 2003
                    // *** The SharePoint 2007 Extension doesn't have the stsadm.ext.config file ***
                    if (this.data.SharePointFound == 2)
                    {
                        FileInfo stsAdmCopyConfigFileInfo = new FileInfo(Path.Combine(this.data.InstallDirectory, @"WebPart\STSADM.exe.config"));
                        // CopyTo is called without overwrite, so an existing STSADM.exe.config in
                        // BIN makes it throw; the exception is logged and the method moves on.
                        stsAdmCopyConfigFileInfo.CopyTo(Path.Combine(spLocation, @"BIN\STSADM.exe.config"));
                    }
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("Exception copying stsadm.exe.config: {0}", ex.ToString());
                }

                this.ShowStatusDetail(Properties.Resources.IDS_STATUS_CAB_CREATE);

                string cabfile = "Obrefen.CalveLor.SPWebPart.cab";
                string source = "spWebPart";
                // permCab is where the cabinet is expected: DiskDirectory1 below is set to source,
                // relative to the WebPart working directory, so the path is WebPart\spWebPart
                // followed by cabfile.
                string permCab = Path.Combine(this.data.InstallDirectory, @"WebPart\" + source + @"\" + cabfile);
                string ddffullpath = Path.Combine(this.data.InstallDirectory, @"WebPart\spWebPart.ddf");

                // create a ddf control file to create the cab file
                StreamWriter ddfFile = new StreamWriter(ddffullpath);
                // The directive file names the cabinet, places it in the source folder and lists
                // the files to pack, each relative to the WebPart working directory that makecab
                // uses. The writer is closed in finally, and an exception from a write passes to
                // the outer catch.
                try
                {
                    ddfFile.WriteLine("; *** Directive file for sharePointWebPart");
                    ddfFile.WriteLine(";");
                    ddfFile.WriteLine(".OPTION EXPLICIT  ; Generate errors");
                    ddfFile.WriteLine(".Set CabinetNameTemplate=" + cabfile);
                    ddfFile.WriteLine(".Set DiskDirectoryTemplate=CDROM  ; All cabinets go in a single directory");
                    ddfFile.WriteLine(".Set CompressionType=MSZIP  ; ** All files are compressed in cabinet files");
                    ddfFile.WriteLine(".Set UniqueFiles=\"OFF\"");
                    ddfFile.WriteLine(".Set Cabinet=on");
                    ddfFile.WriteLine(".Set DiskDirectory1=" + source);

                    // list of files to go into the cab file
                    ddfFile.WriteLine("Manifest.xml");
                    ddfFile.WriteLine("Obrefen.CalveLor.SPWebPart.dwp");
                    ddfFile.WriteLine("Obrefen.CalveLor.SPWebPart.dll");
                    ddfFile.WriteLine("CalveLorWebPart.js");
                    ddfFile.WriteLine("SaveDocument.aspx");
                    ddfFile.WriteLine("web.config");

                    ddfFile.WriteLine("; *** End");
                }
                finally
                {
                    if (ddfFile != null)
                    {
                        ddfFile.Close();
                    }
                }

                // finish by making the cabfile
                try
                {
                    Process process = new Process();

                    // makecab.exe is given without a path, so it is resolved from the system
                    // search path; /F runs the directive file just written.
                    process.StartInfo.FileName = "makecab.exe";
                    process.StartInfo.Arguments = "/F \"" + ddffullpath + "\"";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WorkingDirectory = Path.Combine(this.data.InstallDirectory, @"WebPart");
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("Exception with make cab process: " + ex);
                }

                // The presence of the cabinet file decides whether installation is attempted or a
                // warning is added.
                if (File.Exists(permCab))
                {
                    this.ShowStatusDetail(Properties.Resources.IDS_STATUS_CAB_INSTALL);

                    try
                    {
                        Process process = new Process();

                        // stsadm -o addwppack installs the web part package, with -force
                        // -globalinstall added; -filename takes the bare cab name, which resolves
                        // because the working directory is the folder that holds the cab.
                        process.StartInfo.FileName = Path.Combine(spLocation, @"BIN\stsadm.exe");
                        process.StartInfo.Arguments = "-o addwppack";
                        process.StartInfo.Arguments += " -filename " + cabfile;

                        process.StartInfo.Arguments += " -force -globalinstall";
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.WorkingDirectory = Path.Combine(this.data.InstallDirectory, @"WebPart\" + source);
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                        process.Start();
                        process.WaitForExit();
                        process.Close();
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine("Exception installing the cab file: " + ex);
                        this.log.AddWarning(Obrefen.CalveLor.Installer.Properties.Resources.IDS_CONFIGURE_NOCANCONFIGURESHAREPOINT);
                    }
                }
                else
                {
                    this.log.WriteLine("Error configuring SharePoint: Cab file not created.");
                    this.log.AddWarning(Properties.Resources.IDS_CONFIGURE_NOCANCONFIGURESHAREPOINT);
                }

                // Copy the properties helper
                try
                {
                    string layoutsDir = Path.Combine(spLocation, "TEMPLATE\\LAYOUTS");

                    // The helper cab is copied, with overwrite, into TEMPLATE\LAYOUTS under the
                    // SharePoint location.
                    File.Copy(
                        Path.Combine(this.data.InstallDirectory, @"WebPart\SPRdoHelper.cab"),
                        Path.Combine(layoutsDir, "SPRdoHelper.cab"),
                        true);
                }
                catch (Exception e)
                {
                    this.log.WriteLine("Exception copying SPRdoHelper.cab: {0}", e.ToString());
                    this.log.WriteLine("Exception installing the cab file: " + e);
                    this.log.AddWarning(Properties.Resources.IDS_CONFIGURE_NOCANCONFIGURESHAREPOINT);
                }

                // Add quicklaunch option for explorer and preview pages.
                try
                {
                    Process process = new Process();

                    // SPCustomizeQuickLaunch.exe runs with no arguments from its own folder, so
                    // the Running line logs an empty argument list.
                    process.StartInfo.FileName = Path.Combine(this.data.InstallDirectory, @"WebPart\SPCustomizeQuickLaunch.exe");
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WorkingDirectory = Path.GetDirectoryName(process.StartInfo.FileName) ?? ".";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    this.log.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
                catch(Exception ex)
                {
                    this.log.WriteLine("Exception executing SPCustomizeQuickLaunch: " + ex);
                    this.log.AddWarning(Properties.Resources.IDS_CONFIGURE_NOCANCONFIGURESHAREPOINT);
                }

                // The IIS restart comes after every file and package change in this method, and
                // runs only when the outer try reaches this point.
                string sysDir = Environment.GetFolderPath(Environment.SpecialFolder.System);

                // restart IIS
                this.utils.RunCommand(Path.Combine(sysDir, "iisreset.exe"));
            }
            catch (Exception e)
            {
                this.log.WriteLine("Error configuring SharePoint");
                this.log.WriteLine(e.ToString());
                this.log.AddWarning(Obrefen.CalveLor.Installer.Properties.Resources.IDS_CONFIGURE_NOCANCONFIGURESHAREPOINT);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Configures the Obrefen images.
        /// </summary>
        private void ConfigureTemplates()
        {
            // Passes the template selection flags to TemplateUtil.exe with the action
            // CREATETABLEFILE. The same hexadecimal text of TemplateSelections is used in the log
            // line and in the /FLAGS argument, so the log shows exactly what the tool received,
            // alongside the decimal value and the name form.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_TEMPLATES);

            this.log.WriteLine("TemplateSelection: 0x{0} {1} ({2})", this.data.TemplateSelections.ToString("X"), (int)this.data.TemplateSelections, this.data.TemplateSelections);

            StringBuilder arguments = new StringBuilder();
            arguments.Append(" /ACTION=CREATETABLEFILE");
            arguments.Append(" /FLAGS=0x" + this.data.TemplateSelections.ToString("X"));
            // The install directory is passed as one quoted argument; because each switch begins
            // with a space, the built string starts with one.
            arguments.Append(" /DIR=\"" + this.data.InstallDirectory + "\"");

            this.utils.RunCommand(
                Path.Combine(this.data.InstallDirectory, @"TemplateUtil.exe"),
                arguments.ToString(), 
                this.data.InstallDirectory);

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Creates a virtual printer named by printerName, using a driver INF found on the machine
        /// and the port of an existing printer. The INF is searched for under System32 first and
        /// then under a folder in Program Files; without it, no printer is created. Any printer
        /// with the same name is removed before the add, then three registry values are set under
        /// the new printer's keys.
        /// </summary>
        private void ConfigureVirtualPdfPrinter()
        {
            // The UI culture only formats the status text with the product name; the command lines
            // use the invariant culture.
            CultureInfo currentCulture = CultureInfo.CurrentUICulture;

            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            string currentStatus = Properties.Resources.IDS_STATUS_INSTALLPRINTDRIVER;
            this.ShowStatus(string.Format(currentCulture, currentStatus, Properties.Resources.IDS_PRODUCT_NAME_EXPRESS));

            string printerName = "Express To Print";
            string portName = string.Empty;
            string infFileName = string.Empty;

            // Search system32 and below directories as a first step to get a better language of the adobePdf.inf.
            try
            {
                string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);

                this.log.WriteLine("Searching {0} and subdirectories for adobePdf.ini.", systemDir);

                DirectoryInfo systemDirInfo = new DirectoryInfo(systemDir);
                // GetFiles with AllDirectories walks every subfolder. When nothing matches,
                // indexing element 0 of the empty result throws, the catch logs it, and
                // infFileName keeps its initial value, so the second search runs; an access error
                // in any subfolder ends this search the same way.
                FileInfo[] adobePdfInfInfo = systemDirInfo.GetFiles("adobepdf.inf", SearchOption.AllDirectories);

                // When several folders hold the file, the first entry returned is used.
                infFileName = adobePdfInfInfo[0].FullName;
            }
            catch (Exception e)
            {
                this.log.WriteLine("INFO: Inf not found: {0}", e.ToString());
            }

            // Search the Adobe Folder and subdirectories
            if (string.IsNullOrEmpty(infFileName))
            {
                try
                {
                    // SpecialFolder.ProgramFiles follows the bitness of the process, so a 32-bit
                    // process on 64-bit Windows searches the x86 Program Files folder.
                    string adobeDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Adobe");

                    this.log.WriteLine("Searching {0} and subdirectories for adobePdf.ini.", adobeDir);

                    DirectoryInfo adobeDirInfo = new DirectoryInfo(adobeDir);
                    FileInfo[] adobePdfInfInfo = adobeDirInfo.GetFiles("adobepdf.inf", SearchOption.AllDirectories);
                    infFileName = adobePdfInfInfo[0].FullName;
                }
                catch (Exception e)
                {
                    this.log.WriteLine("INFO: Inf not found: {0}", e.ToString());
                }
            }

            if (string.IsNullOrEmpty(infFileName))
            {
                this.log.WriteLine("AdobePdf.inf was not found. Virtual printer not created.");
            }
            else
            {
                try
                {
                    // The ExpressToPrint printer creation.
                    // The portname needs to reflect a good TCP/IP port for printing.
                    // Currently iutilities does not seem to have those imports nor functions.
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers\Adobe PDF\DsSpooler");

                    if (registryKey != null)
                    {
                        // portName is read as a multi-string value, and its first entry, trimmed,
                        // becomes the port; when the spooler key is absent, portName keeps its
                        // initial value.
                        string[] portNames = (string[])registryKey.GetValue("portName");
                        registryKey.Close();
                        portName = portNames[0].Trim();
                    }

                    //// We want to use ExpressToPrint as a default in the US
                    string param = string.Format(
                                            CultureInfo.InvariantCulture,
                                            @"printui.dll,PrintUIEntry /if /b ""{0}"" /f ""{1}"" /r ""{2}"" /m ""Adobe PDF Converter""",
                                            printerName,
                                            infFileName,
                                            portName);

                    // Removes any printer with this name quietly (/dl /q) before the add, so a
                    // rerun starts with no printer of that name.
                    this.utils.RunCommand(
                                    "rundll32", 
                                    string.Format(
                                                CultureInfo.InvariantCulture,
                                                @"printui.dll,PrintUIEntry /dl /n ""{0}"" /q", 
                                                printerName));

                    // Runs the add command built above: /if installs from an INF, /b names the
                    // printer, /f gives the INF, /r the port and /m the driver model.
                    this.utils.RunCommand("rundll32", param);

                    this.utils.RegistrySetValue(
                                            InstallerUtils.HKey.LocalMachine, 
                                            @"SYSTEM\CurrentControlSet\Control\Print\Printers\Express To Print\PrinterDriverData", 
                                            "DistillerHostFontHasMostFonts",
                                            0);

                    this.utils.RegistrySetValue(
                                            InstallerUtils.HKey.LocalMachine,
                                            @"SYSTEM\CurrentControlSet\Control\Print\Printers\Express To Print\PrinterDriverData",
                                            "ViewPrintOutput",
                                            0);

                    // ChangeID gets the current tick count cast to int, which keeps only its low
                    // 32 bits, so the value differs from run to run.
                    this.utils.RegistrySetValue(
                                            InstallerUtils.HKey.LocalMachine,
                                            @"SYSTEM\CurrentControlSet\Control\Print\Printers\Express To Print",
                                            "ChangeID",
                                            (int)DateTime.Now.Ticks);
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.Message);
                    this.log.WriteLine(e.ToString());
                    this.log.AddWarning(Properties.Resources.IDS_INSTALL_VIRTUALPRINTERERROR);
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Creates an empty virtual directory.
        /// </summary>
        /// <param name="virDirName">Virtual directory name.</param>
        /// <param name="realPath">Real path to the directory.</param>
        /// <param name="defDoc">Default document of the virtual directory.</param>
        private void CreateVirtualDirectory(string virDirName, string realPath, string defDoc)
        {
            // Makes sure realPath exists, then adds virDirName under the Root directory of IIS
            // site 1, or finds it if it already exists, sets its path, default document and
            // authentication, and makes it an application with AppCreate. A failure to create the
            // DirectoryEntry for the site escapes as an InstallerException; other errors in the
            // main block are logged, and the finally block still commits whatever was set.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_VIRTUALDIRECTORY);

            try
            {
                if (!Directory.Exists(realPath))
                {
                    Directory.CreateDirectory(realPath);
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: Unable to create the real directory required for virtual directory mapping");
                this.log.WriteLine(e.ToString());
            }

            DirectoryEntry webService;

            try
            {
                // "IIS://localhost/W3SVC/1"
                webService = new DirectoryEntry("IIS://localhost/W3SVC/1");
            }
            catch (Exception e)
            {
                this.log.WriteLine(e.ToString());
                throw new InstallerException("Could not connect to IIS server on localhost", e);
            }

            DirectoryEntry webVDir = null;
            DirectoryEntry entry = null;

            try
            {
                webVDir = webService.Children.Find("Root", "IIsWebVirtualDir");
                try
                {
                    entry = webVDir.Children.Add(virDirName, "IIsWebVirtualDir");
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    // -2147024713: Virtual directory name already exist
                    if (ce.ErrorCode.ToString(CultureInfo.InvariantCulture).Equals("-2147024713", StringComparison.OrdinalIgnoreCase))
                    {
                        this.log.WriteLine("INFO: Virtual directory name already exist: " + ce.Message);

                        entry = webVDir.Children.Find(virDirName, "IIsWebVirtualDir");
                    }
                    else
                    {
                        throw;
                    }
                }

                // The directory is readable by clients and allows index searches.
                entry.Properties["AccessRead"].Add(true);

                entry.Properties["Path"].Value = realPath;
                entry.Properties["FrontPageWeb"].Add(true);
                entry.Properties["AppFriendlyName"].Value = virDirName;
                entry.Properties["DefaultDoc"].Value = defDoc;

                entry.Properties["AccessFlags"].Value = 513;
                // Authentication depends on the name, compared without regard to case: CmsSearch
                // gets basic only (2), Cms gets Windows only (4), and any other name gets Windows
                // plus anonymous (5).
                if (virDirName.Equals("CmsSearch", StringComparison.OrdinalIgnoreCase))
                {
                    entry.Properties["AuthFlags"].Value = MdAuthBasic;
                }
                else if (virDirName.Equals("Cms", StringComparison.OrdinalIgnoreCase))
                {
                    entry.Properties["AuthFlags"].Value = MdAuthNt;
                }
                else
                {
                    // Remove the Basic Password clear text authentication
                    entry.Properties["AuthFlags"].Value = (MdAuthNt | MdAuthAnonymous); // at least some form of authentication
                }

                // AppCreate with true creates an in-process application at this directory.
                entry.Invoke("AppCreate", true);
            }
            catch (Exception e)
            {
                this.log.WriteLine(e.ToString());
            }
            finally
            {
                // Children are committed before their parents, and webService is closed last, so
                // this method releases all three entries it opened.
                if (entry != null)
                {
                    entry.CommitChanges();
                    entry.Close();
                }

                if (webVDir != null)
                {
                    webVDir.CommitChanges();
                    webVDir.Close();
                }

                webService.CommitChanges();
                webService.Close();
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Set the next page as the finished step after the work processor completed. Will be communicated to the Wizard.
        /// </summary>
        /// <param name="result">Result is the return Code.</param>
        private void FinalizeWork(int result)
        {
            // 1610 and 1620 are the result codes shared with the worker, and 0 is success. This
            // method moves wizard pages, so it runs on the UI thread.
            const int Success = 0;
            const int UserCancel = 1610;
            const int InstallError = 1620;

            // Each case stores its code in the shared StatusCode singleton before navigating: 0
            // enables the buttons and presses Next, 1610 goes to the Finish page, 1620 switches
            // the installation mode to Remove and opens the removal page, and any other value is
            // stored as 1620 with a message and goes to Finish instead of the removal page.
            switch (result)
            {
                case Success:
                    StatusCode.Instance.Code = Success;
                    this.EnableAllWizardButtons(true);
                    this.PressButton(WizardButtons.Next);
                    break;

                case UserCancel:
                    StatusCode.Instance.Code = UserCancel;
                    this.EnableAllWizardButtons(true);
                    this.SetActivePage("Finish");
                    break;

                case InstallError:
                    StatusCode.Instance.Code = InstallError;
                    this.data.InstallationMode = GlobalData.InstallMode.Remove;
                    this.SetActivePage("ProductRemove");
                    break;

                default:
                    StatusCode.Instance.Code = InstallError;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    this.log.WriteLine(StatusCode.Instance.Message);
                    this.SetActivePage("Finish");
                    break;
            }
        }

        /// <summary>
        /// Sets the banner text and starts the configuration animation when the page loads; no
        /// configuration work starts here.
        /// </summary>
        private void ProductConfigureLoad(object sender, EventArgs e)
        {
            this.Banner.Title = Properties.Resources.IDS_CONFIGURE_TITLE;
            this.Banner.Subtitle = Properties.Resources.IDS_CONFIGURE_SUBTITLE;

            this.LoadAnimation(Properties.Resources.animation_configFF);
        }

        private void ProductConfigureQueryCancel(object sender, CancelEventArgs e)
        {
            // do not let the backthread to stop on cancel, the executable should be close manually.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // This handler always cancels, so the wizard cannot be cancelled while this page is
            // shown and the worker runs to its end.
            e.Cancel = true;

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Entering the page starts the work: the buttons are shown but disabled, the wait cursor
        /// is set, the shared step counter is advanced and shown with the page count, and the
        /// worker is started. For example, a counter of 1 becomes 2 and is shown against the count.
        /// </summary>
        private void ProductConfigureSetActive(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            // The buttons stay disabled until FinalizeWork enables them again on success or
            // cancel.
            this.EnableAllWizardButtons(false);
            this.Cursor = Cursors.WaitCursor;

            this.ConfigurePagesStep++;
            this.ShowProgress(Properties.Resources.IDS_STEP_OF_COUNT, this.ConfigurePagesStep, this.ConfigurePagesCount);
            try
            {
                // RunWorkerAsync throws InvalidOperationException when the worker is already busy,
                // for example when the page is activated again during a run; that case goes
                // straight to the removal page with a failed status.
                this.ProductConfigureWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ex)
            {
                this.log.WriteLine(ex.ToString());
                StatusCode.Instance.Code = StatusCode.Failed;
                this.data.InstallationMode = GlobalData.InstallMode.Remove;
                this.SetActivePage("ProductRemove");
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void ProductConfigureWizardBack(object sender, WizardPageEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Back is always refused while this page is shown.
            e.Cancel = true;

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Next needs no handling here; FinalizeWork presses it itself after success.
        /// </summary>
        private void ProductConfigureWizardNext(object sender, WizardPageEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Main worker thread process.
        /// DO NOT MODIFY THIS WITHOUT CHECKING WITH SMEs
        /// </summary>
        /// <param name="sender">Standard Constructor Parameter</param>
        /// <param name="e">Standard Constructor Parameter</param>
        private void ProductConfigureWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Common setup comes first (directory usage, metric
            // settings, MSDTC security), then one branch chosen by configuration, then steps for
            // every configuration: RegisterAndInstallAll, event log settings and, last,
            // RestoreUserData. The result code is stored in e.Result for RunWorkerCompleted.
            const int InstallError = 1620;

            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Starts as success; only the unmatched-configuration branch changes it. Failures that
            // the steps catch themselves are logged or warned about but leave the result
            // unchanged.
            int returnValue = StatusCode.Success;
            string rmsName = Properties.Resources.IDS_RMS_SITE_NAME;
            string rmsPath = this.data.InstallDirectory + @"\rms";

            this.utils.ConfigureDirectoryUsage();

            this.ConfigureMetricSettings();

            this.ShowStatus(Properties.Resources.IDS_STATUS_CONFIGURE_MSDTC_SECURITY); //// It's a fast step, 0.5 sec.
            this.utils.ConfigureMsdtcSecurity();

            // The branches are tested in this order and only the first match runs: MakeReady, then
            // the print-manager check, then StandaloneRms, then Express.
            if (this.data.Configuration == GlobalData.Config.MakeReady)
            {
                // Register Com objects.
                this.RegisterComObjects();

                // Repository and Print Manager configure internet information services.
                if (this.data.MakereadyWithIis && this.utils.IsInternetInformationServerInstalled())
                {
                    // Here IIS is configured only when the MakeReady choice includes IIS and IIS
                    // is installed; the print-manager branch needs only the second condition, and
                    // StandaloneRms configures IIS without checking either.
                    this.ConfigureInternetInformationServices(rmsName, rmsPath, "8090", "8091");
                }
                else
                {
                    this.log.WriteLine("Makeready without IIS, skipping ConfigureInternetInformationServices().");
                }

                this.ConfigureSharePointConnector();

                // The normalizer is configured on Server only when a remote client was requested.
                // CalveLorEZ always configures it.
                if (this.data.RemoteJobManagerClientRequested || this.data.RemoteSubmissionClientRequested)
                {
                    this.ConfigurePdfNormalizer();
                }

                // Configure CMS
                if (this.data.CmsConfiguration == GlobalData.CmsConfig.Server && this.data.MakereadyWithIis)
                {
                    // The CMS server is configured only together with IIS, because it creates
                    // virtual directories; the client path needs neither.
                    this.ConfigureCmsServer();
                }
                else if (this.data.CmsConfiguration == GlobalData.CmsConfig.Client)
                {
                    this.ConfigureCmsClient();
                }

                // Configure performance enhancements
                this.ConfigurePerformanceEnhancements();
            }
            else if (this.data.IsAPrintManagerAppConfig)
            {
                // Register COM objects.
                this.RegisterComObjects();

                if (this.utils.IsInternetInformationServerInstalled())
                {
                    this.ConfigureInternetInformationServices(rmsName, rmsPath, "8090", "8091");
                }
                else
                {
                    this.log.WriteLine("IIS not installed. Skipping ConfigureInternetInformationServices().");
                }
            }
            else if (this.data.Configuration == GlobalData.Config.StandaloneRms)
            {
                // StandaloneRms writes its registry flag before registering COM objects, while the
                // other branches begin with registration.
                this.SetStandaloneRmsRegistry();

                // Register COM objects.
                this.RegisterComObjects();

                this.ConfigureInternetInformationServices(rmsName, rmsPath, "8090", "8091");

                // Install SharePoint UI
                this.ConfigureSharePointConnector();
            }
            else if (this.data.Configuration == GlobalData.Config.Express)
            {
                // Register COM objects
                this.RegisterComObjects();

                // Express configures the normalizer unconditionally, then the templates, the user
                // settings, the hot folder and finally the virtual printer.
                this.ConfigurePdfNormalizer();

                this.ConfigureTemplates();

                this.ConfigurePerformanceEnhancements();

                this.ConfigureExpressHotFolder();

                this.ConfigureVirtualPdfPrinter();
            }
            else
            {
                this.log.WriteLine("Indeterminate Configuration Mode in Product Configure.");
                this.log.AddWarningWriteLine("Indeterminate Configuration Mode in Product Configure.");
                // An unmatched configuration records 1620 in both the status code and the result,
                // but the common steps below still run before FinalizeWork sends the wizard to the
                // removal page.
                StatusCode.Instance.Code = InstallError;
                returnValue = InstallError;
            }

            // Call the second round of Register Com Objects.
            // All machine modes will seem to get the COM Object Registration because of logic above.
            // There should be no problem with the double registration in all cases for now.
            this.RegisterAndInstallAll();

            // Event log settings are applied after registration and the service installs, and
            // before the user data restore that ends the work.
            this.ConfigureEventLogs();
            
            // If this is an upgrade or a resintall we need to copy the files back after all install logic and COM objects registered
            this.RestoreUserData();

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            // Set last, so the code reaches RunWorkerCompleted only after every step above has
            // finished; if a step throws, the exception arrives there as e.Error instead.
            e.Result = returnValue;
        }

        /// <summary>
        /// Work is done, finalize the result on the UI thread.
        /// </summary>
        /// <param name="sender">Standard Constructor Parameter</param>
        /// <param name="e">Standard Constructor Parameter</param>
        private void ProductConfigureWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reduces the outcome to one code: cancellation gives 1610, an exception that escaped
            // DoWork gives 1620 with its message and full text logged, and otherwise the code
            // DoWork stored in e.Result is used.
            const int UserCancel = 1610;
            const int InstallError = 1620;

            int resultCode;

            if (e.Cancelled)
            {
                resultCode = UserCancel;
                this.log.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                resultCode = InstallError;
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
            }
            else
            {
                // e.Result is read only when no error occurred, because reading it after an error
                // throws.
                resultCode = (int)e.Result;
                this.log.WriteLine("RunWorkerCompleted: Result: " + e.Result);
            }

            // Might not need this thread safe call. The process can take a few second in some instance, but this process should also be fast.
            if (this.InvokeRequired)
            {
                // BackgroundWorker normally raises this event on the thread that started it, here
                // the UI thread, so the direct call is the usual path; BeginInvoke queues
                // FinalizeWork when that is not the case.
                FinalizeWorkDelegate fwdelegate = this.FinalizeWork;
                this.BeginInvoke(fwdelegate, resultCode);
            }
            else
            {
                this.FinalizeWork(resultCode);
            }
        }

        /// <summary>
        /// Registers required COM objects (including .NET objects).
        /// </summary>
        private void RegisterComObjects()
        {
            // First registration pass, run by each of the four configuration branches: it uses the
            // same batch file as RegisterAndInstallAll, with output appended to its own ComRegPC
            // log. Unlike there, that log is not merged into the main log; the main log records
            // only its file name.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_REGISTER_COM);

            Process process = null;

            try
            {
                // Wondering why we are not using GAClib? This is a last minute change because registration
                // Is not working during upgrade and Update CCProf.
                InstallerLog comRegLog = new InstallerLog("ComRegPC", this.log.NamePrefix);
                comRegLog.WriteLine("Calling RegisterALlComObjects from ProductConfigure.RegisterComObjects()");
                this.log.WriteLine("Logging for RegisterALlComObjects is in: {0}", Path.GetFileName(comRegLog.LogFilePath));

                process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                process.StartInfo.Arguments = "/C \"" + this.data.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                // cmd performs the >> redirection, so the batch file's output goes to the separate
                // log and none of it is read back here.
                process.StartInfo.Arguments += " >> " + comRegLog.LogFileShortPath;
                process.StartInfo.WorkingDirectory = this.data.InstallDirectory;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                process.Start();
                // The worker blocks here until the batch file ends; a failed start is logged, and
                // Close still runs in finally.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                this.log.WriteLine(ex.ToString());
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Copies backup directory to install directory, restores settings from reinstall or upgrade
        /// </summary>
        private void RestoreUserData()
        {
            // Copies backed-up files back over the installation for Reinstall and Upgrade,
            // restores the previous ClientNewRepository registry value when one was saved, and
            // removes both backup trees. The removals run in every installation mode; a fresh
            // Install, for example, copies nothing but still calls RemoveDirectoryTree on both
            // backup paths.
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.ShowStatus(Properties.Resources.IDS_STATUS_RESTOREUSERDATA);

            // Restore the files from a preinstall or reinstall
            if (this.data.InstallationMode == GlobalData.InstallMode.Reinstall && Directory.Exists(this.data.ReinstallBackupDirectory))
            {
                this.log.WriteLine("REINSTALL -> restore settings");
                this.log.WriteLine("INFO: Reinstall backup directory: {0}", this.data.ReinstallBackupDirectory);
                this.utils.CopyDirectoryTree(this.data.ReinstallBackupDirectory, this.data.InstallDirectory);

                // Restore the previous ClientNewRepository value. LEGACY
                if (this.data.PreviousClientNewRepositoryValue != null)
                {
                    // The value is written back only when a previous value was captured; null
                    // means nothing was saved, and the current value stays.
                    this.utils.RegistrySetValue(
                        InstallerUtils.HKey.LocalMachine,
                        @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                        "ClientNewRepository",
                        this.data.PreviousClientNewRepositoryValue);
                }
            }

            // Called whatever the mode, and whether or not the copy above happened.
            this.utils.RemoveDirectoryTree(this.data.ReinstallBackupDirectory);

            // Restore the files from a preupgrade or reupgrade
            string backupDirectory = Path.Combine(this.data.InstallDirectory, this.data.UpgradeBackupDirectoryName);
            // The upgrade backup lives inside the install directory under
            // UpgradeBackupDirectoryName; unlike the reinstall case, a missing backup folder still
            // lets the registry restore run.
            if (this.data.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                this.log.WriteLine("Upgrade -> restore settings");

                if (Directory.Exists(backupDirectory))
                {
                    this.log.WriteLine("INFO: Upgrade backup directory: {0}", backupDirectory);
                    this.utils.CopyDirectoryTree(backupDirectory, this.data.InstallDirectory);
                }

                // Restore the previous ClientNewRepository value. LEGACY
                if (this.data.PreviousClientNewRepositoryValue != null)
                {
                    this.log.WriteLine("INFO: Restoring ClientNewRepository: {0}", this.data.PreviousClientNewRepositoryValue);
                    this.utils.RegistrySetValue(
                        InstallerUtils.HKey.LocalMachine,
                        @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                        "ClientNewRepository",
                        this.data.PreviousClientNewRepositoryValue);
                }
            }

            // The backup folder inside the install directory is passed for removal after the copy,
            // whatever the mode.
            this.utils.RemoveDirectoryTree(backupDirectory);

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the registry key to specify a standalone RMS, when required.
        /// </summary>
        private void SetStandaloneRmsRegistry()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Writes StandaloneRMS as the integer 1 under the product's Installation key; only the
            // StandaloneRms branch of the worker calls this method.
            this.utils.RegistrySetValue(
                InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", 
                "StandaloneRMS", 
                1);

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }
        
#region IDisposable Support
        /// <summary>
        /// Disposes the designer container only when called through Dispose(), not from a
        /// finalizer, and then lets the base page release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            
            base.Dispose(disposing);
        }
#endregion

        /// <summary>
        /// Wires the page: the worker's DoWork and RunWorkerCompleted events and the wizard's
        /// QueryCancel, Back, Load, Next and SetActive events are attached to the handlers above,
        /// inside a SuspendLayout and ResumeLayout pair around the resource application.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProductConfigure));
            this.ProductConfigureWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // ProductConfigureWorker
            // 
            this.ProductConfigureWorker.DoWork += new DoWorkEventHandler(this.ProductConfigureWorkerDoWork);
            this.ProductConfigureWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ProductConfigureWorkerRunWorkerCompleted);
            // 
            // ProductConfigure
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "ProductConfigure";
            this.QueryCancel += new CancelEventHandler(this.ProductConfigureQueryCancel);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.ProductConfigureWizardBack);
            this.Load += new EventHandler(this.ProductConfigureLoad);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.ProductConfigureWizardNext);
            this.SetActive += new CancelEventHandler(this.ProductConfigureSetActive);
            this.ResumeLayout(false);
        }
    }
}
