/*
 * Reads installer command-line options into the shared DBInstallerData singleton, opens a log
 * named after the requested operation, then picks a database action and runs one or two worker
 * classes. The worker's integer result becomes the process exit code. Main must call
 * ParseCommandLine first, because that is what creates the log that LOG returns. It must then
 * build the utilities, because SetActionAndConfigurationMode calls UTIL.OracleExists. Parsing
 * writes install mode, action, configuration mode and paths into DBInstallerData.Instance, and
 * every later step reads them back from there.
 */
using System;
using System.Resources;
using System.Globalization;
using System.ServiceProcess;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Xml.XPath;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Only static members are used; the private constructor keeps callers from creating instances.
    /// </summary>
    public sealed class Program
    {
        /// <summary>
        /// Created only by ParseCommandLine when createLog is true, so it stays null if parsing
        /// throws or is called with createLog false.
        /// </summary>
        private static DBInstallerLog _instLog;
        /// <summary>
        /// Set in Main after parsing and passed into every worker constructor together with the
        /// log.
        /// </summary>
        private static DBInstallerUtils _instUtils;

        private Program() { }

        /// <summary>
        /// Returns null until ParseCommandLine has created the log, so code that runs earlier must
        /// not write through it.
        /// </summary>
        public static DBInstallerLog LOG
        {
            get
            {
                return _instLog;
            }
        }

        /// <summary>
        /// Returns null until Main builds the utilities, which happens after parsing and before
        /// SetActionAndConfigurationMode runs.
        /// </summary>
        public static DBInstallerUtils UTIL
        {
            get
            {
                return _instUtils;
            }
        }

        /// <summary>
        /// The main entry point for the application. This routine does the following items.
        /// It first parses the command line chaning any necessary data. Once the command line is parsed it
        /// attempts to execute the proper action based on the installation mode. Finally this routines checks
        /// the return code and sends it back to the native custom action to finish up. The only way this application
        /// communicates to the rest of the installer is via its return code.
        /// </summary>
        private static int Main(string[] args)
        {
            int iRet;

            try
            {
                // A false result means either -help was shown or none of -im=, -configure,
                // -remove, -patch, -export or -import appeared; both end with Canceled (1610)
                // before any log line is written.
                if (!Program.ParseCommandLine(args, true))
                {
                    return StatusCode.Canceled;
                }

                // Enter the MethodBase
                LOG.TraceEnter(System.Reflection.MethodInfo.GetCurrentMethod());
                LOG.WriteLine("CommandLine: " + Environment.CommandLine);
                LOG.WriteLine("Instantiating utilities...");
                // This must come before the Oracle check and before SetActionAndConfigurationMode,
                // since both call through UTIL.
                _instUtils = new DBInstallerUtils(_instLog);
                
                //Check for existing database type.
                UTIL.CheckOracleDB();
                
                //Determine the database action and configuration mode.
                if (!SetActionAndConfigurationMode())
                {
                    return StatusCode.Failed;
                }
                
                // Each case below replaces this default; the default branch sets Failed itself.
                iRet = StatusCode.Success;
                LOG.WriteLine("DBInstall Action Type = {0}, configuration mode  = {1}", 
                    DBInstallerData.Instance.DBInstallAction.ToString(),
                    DBInstallerData.Instance.DatabaseConfigurationMode.ToString());

                switch (DBInstallerData.Instance.DBInstallAction)
                {
                    case DBInstallerData.DatabaseActionType.Install:
                        iRet = InstallDatabase();
                        break;
                    case DBInstallerData.DatabaseActionType.Configure:
                        iRet = ConfigureDatabase();
                        break;
                    case DBInstallerData.DatabaseActionType.Remove:
                        DatabaseRemove remove = new DatabaseRemove(Program.LOG, Program.UTIL);
                        iRet = remove.DoWork();
                        break;
                    // Upgrade and Patch both run DatabasePatch; they differ only in the
                    // configuration mode chosen earlier (None in both shown paths).
                    case DBInstallerData.DatabaseActionType.Upgrade:
                        DatabasePatch upgrade = new DatabasePatch(Program.LOG, Program.UTIL);
                        iRet = upgrade.DoWork();
                        break;
                    case DBInstallerData.DatabaseActionType.Patch:
                        DatabasePatch patch = new DatabasePatch(Program.LOG, Program.UTIL);
                        iRet = patch.DoWork();
                        break;
                    // Configuration runs only after a successful install, so a failed install
                    // returns its own code without touching configuration.
                    case DBInstallerData.DatabaseActionType.InstallAndConfigure:
                        iRet = InstallDatabase();
                        if (iRet == StatusCode.Success)
                        {
                            iRet = ConfigureDatabase();
                        }

                        break;
                    case DBInstallerData.DatabaseActionType.Export:
                        DatabaseExport export = new DatabaseExport(Program.LOG, Program.UTIL);
                        iRet = export.DoWork();
                        break;
                    // A Failed import switches to Recreate and runs a configuration pass. That
                    // pass's return value is not used, so Main still returns Failed. A Canceled
                    // import is reported to the installer as Failed.
                    case DBInstallerData.DatabaseActionType.Import:
                        DatabaseImport import = new DatabaseImport(Program.LOG, Program.UTIL);
                        iRet = import.DoWork();
                        if (iRet == StatusCode.Failed)
                        {
                            DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.Recreate;
                            ConfigureDatabase();
                        }
                        else if (iRet == StatusCode.Canceled)
                            iRet = StatusCode.Failed;

                        break;
                    // Reached when SetActionAndConfigurationMode left an action that none of the
                    // cases above handles.
                    default:
                        LOG.WriteLine("Database install action type was not set.");
                        iRet = StatusCode.Failed;
                        break;
                }

                LOG.WriteLine("INFO: Return status {0}", iRet.ToString());
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());

            }
            catch (Exception ex)
            {
                // Any exception from parsing or from an action becomes Failed (1620), so the
                // installer always gets a defined exit code.
                // LOG is still null when parsing throws (a bad -im= or -configure= value).
                LOG?.WriteLine("ERROR: Exiting with exception!");
                LOG?.WriteLine(ex.ToString());
                LOG?.WriteLine("INFO: Return status {0}", StatusCode.Failed.ToString());
                LOG?.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());

                return StatusCode.Failed;
            }

            // Reached only when no exception escaped, so this is the result of the switch above.
            return iRet;
        }

        /// <summary>
        /// Builds a DatabaseInstall worker on the shared log and utilities and returns its DoWork
        /// status unchanged.
        /// </summary>
        private static int InstallDatabase()
        {
            DatabaseInstall databaseInstall = new DatabaseInstall(Program.LOG, Program.UTIL);

            return databaseInstall.DoWork();
        }

        /// <summary>
        /// Builds a DatabaseConfigure worker on the shared log and utilities and returns its DoWork
        /// status unchanged.
        /// </summary>
        private static int ConfigureDatabase()
        {
            DatabaseConfigure databaseConfigure = new DatabaseConfigure(Program.LOG, Program.UTIL);

            return databaseConfigure.DoWork();
        }

        /// <summary>
        /// Each argument is matched by prefix in a fixed order and written straight into
        /// DBInstallerData.Instance. Local flags record what was seen, and those flags only decide
        /// what gets logged. The result is true once any mode or action option was found. Main uses
        /// that result to decide whether to continue.
        /// </summary>
        public static bool ParseCommandLine(string[] args, bool createLog)
        {
            DateTime now = DateTime.Now;
            // Default log stamp in a culture-independent year.month.day.hour.minute form; a -lt=
            // option replaces it.
            string logTime = now.ToString("yyyy.MM.dd.HH.mm", System.Globalization.CultureInfo.InvariantCulture);
            bool installModeFound = false;
            bool installActionFound = false;
            bool directoryFound = false;
            bool tempSourceFound = false;
            bool versFound = false;
            bool noComReg = false;
            bool oraInstDrvFound = false;
            bool exportDirFound = false;
            // Becomes true when an -im= arrives after any earlier mode or action option, such as a
            // second -im= or a -configure.
            bool moreThanOneFound = false;
            string dbConfigMode = string.Empty;
            ArrayList unknownOptions = new ArrayList();

            foreach (string arg in args)
            {
                // Every double quote anywhere in the argument is removed, so -fi="C:\A B" yields
                // the path C:\A B.
                string option = arg.Replace("\"", "");
                // Prefix matching means longer words also match, for example -removeall takes the
                // -remove branch.
                if(option.StartsWith("-im=", StringComparison.InvariantCultureIgnoreCase))
                {
                    SetInstallationMode(option);
                    // Because installModeFound is never reset, once this becomes true it stays
                    // true for the rest of the loop.
                    moreThanOneFound = installModeFound;
                    installModeFound = true;
                }
                else if (option.StartsWith("-configure", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the first mode-setting option counts here; a -configure after -im=,
                    // -remove or -patch is dropped without a warning.
                    if (!installModeFound)
                    {
                        DBInstallerData.Instance.InstallationMode = DBInstallerData.InstallMode.None;
                        DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Configure;
                        dbConfigMode = SetDatabaseConfigurationMode(option);
                        installModeFound = true;
                        installActionFound = true;
                    }
                }
                else if (option.StartsWith("-remove", StringComparison.InvariantCultureIgnoreCase))
                {
                    // -remove sets only the mode, not an action, so the log name and action come
                    // from mode Remove later.
                    if (!installModeFound)
                    {
                        DBInstallerData.Instance.InstallationMode = DBInstallerData.InstallMode.Remove;
                        installModeFound = true;
                    }
                }
                else if (option.StartsWith("-patch", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Patch uses mode None, and SetActionAndConfigurationMode accepts that
                    // combination as valid.
                    if (!installModeFound)
                    {
                        DBInstallerData.Instance.InstallationMode = DBInstallerData.InstallMode.None;
                        DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Patch;
                        SetDatabaseConfigurationMode(DBInstallerData.DatabaseConfigMode.None);
                        installActionFound = true;
                        installModeFound = true;
                    }
                }
                else if (option.StartsWith("-export", StringComparison.InvariantCultureIgnoreCase))
                {
                    // -export and -import skip the installModeFound check, so they override any
                    // earlier mode option and never raise the multiple-mode warning.
                    DBInstallerData.Instance.InstallationMode = DBInstallerData.InstallMode.Upgrade;
                    DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.Upgrade;
                    DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Export;
                    installModeFound = true;
                    installActionFound = true;
                    // Both option words are seven characters long, so an '=' at index 7 means
                    // -export=path. For example, -export=C:\exp stores C:\exp.
                    if(option.IndexOf('=') == 7)
                    {
                        DBInstallerData.Instance.TempExportDir = option.Substring(8);
                        exportDirFound = true;
                    }
                }
                else if (option.StartsWith("-import", StringComparison.InvariantCultureIgnoreCase))
                {
                    DBInstallerData.Instance.InstallationMode = DBInstallerData.InstallMode.Upgrade;
                    DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.Upgrade;
                    DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Import;
                    installModeFound = true;
                    installActionFound = true;
                    if (option.IndexOf('=') == 7)
                    {
                        DBInstallerData.Instance.TempExportDir = option.Substring(8);
                        exportDirFound = true;
                    }
                }
                else if(option.StartsWith("-fi=", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The value is everything after the four-character prefix; -fi= with nothing
                    // after it stores an empty string.
                    DBInstallerData.Instance.InstallDirectory = option.Substring(4);
                    directoryFound = true;
                }
                else if(option.StartsWith("-ts=", StringComparison.InvariantCultureIgnoreCase))
                {
                    DBInstallerData.Instance.TempSourceDirectory = option.Substring(4);
                    tempSourceFound = true;
                }
                else if(option.StartsWith("-pv=", StringComparison.InvariantCultureIgnoreCase))
                {
                    DBInstallerData.Instance.PreviousVersion = option.Substring(4);
                    versFound = true;
                }
                else if(option.StartsWith("-nocomreg", StringComparison.InvariantCultureIgnoreCase))
                {
                    DBInstallerData.Instance.NoComReg = true;
                    noComReg = true;
                }
                else if(option.StartsWith("-od=", StringComparison.InvariantCultureIgnoreCase))
                {
                    string driveStr = option.Substring(4);
                    // A bare drive gets a trailing backslash, so -od=D: becomes D:\. An empty
                    // value also matches, because -1 equals Length - 1, and becomes a single
                    // backslash.
                    if(driveStr.LastIndexOf(':') == driveStr.Length - 1)
                    {
                        driveStr += "\\";
                    }

                    DBInstallerData.Instance.OracleInstallDrv = driveStr;
                    oraInstDrvFound = true;
                }
                else if(option.StartsWith("-lt=", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                         logTime = option.Substring(4);
                    }
                    catch
                    {
                        logTime = DateTime.Now.ToString("yyyy.MM.dd.HH.mm", System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else if(option.StartsWith("-help", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Returning false makes Main exit with Canceled before any log is created.
                    ShowHelp();
                    return false;
                }
                else
                {
                    // Unknown options do not stop parsing; they are only reported as warnings
                    // below.
                    unknownOptions.Add(option);
                }
            }

            // create a log file
            if (createLog)
            {
                // Upgrade, Remove, Abort or Patch runs get their own log name. For example,
                // -import produces Database.Import and -remove produces Database.Remove.
                if(installModeFound && (DBInstallerData.Instance.InstallationMode == DBInstallerData.InstallMode.Upgrade ||
                   DBInstallerData.Instance.InstallationMode == DBInstallerData.InstallMode.Remove ||
                   DBInstallerData.Instance.InstallationMode == DBInstallerData.InstallMode.Abort ||
                   DBInstallerData.Instance.DBInstallAction == DBInstallerData.DatabaseActionType.Patch))
                {
                    if(installActionFound)
                    {
                        _instLog = new DBInstallerLog("Database." + DBInstallerData.Instance.DBInstallAction.ToString(), logTime);
                    }
                    else
                    {
                        _instLog = new DBInstallerLog("Database." + DBInstallerData.Instance.InstallationMode.ToString(), logTime);
                    }
                }
                else
                {
                   // Every other case, including -configure and -im= with an install value, writes
                   // to Database.Install.
                   _instLog = new DBInstallerLog("Database.Install", logTime);
                }

                _instLog.WriteLine("Parse Command Line");
                _instLog.WriteLine("  Installation Mode: {0}",
                    installModeFound ? DBInstallerData.Instance.InstallationMode.ToString() : "Not specified");
                // dbConfigMode is set only by -configure; a bare -configure yields the text None,
                // which is still logged.
                if(!string.IsNullOrEmpty(dbConfigMode))
				{
                    _instLog.WriteLine("  Database Config Mode: {0}",
                        dbConfigMode);
				}
              
                if(installActionFound)
                {
                    _instLog.WriteLine("  InstallAction: {0}",
                        DBInstallerData.Instance.DBInstallAction);
                }
                
                if(directoryFound)
                {
                    _instLog.WriteLine("  InstallDirectory: {0}",
                        DBInstallerData.Instance.InstallDirectory);
                }

                if(tempSourceFound)
                {
                    _instLog.WriteLine("  TempSourceDirectory: {0}",
                        DBInstallerData.Instance.TempSourceDirectory);
                }

                if(versFound)
                {
                    _instLog.WriteLine("  PreviousVersion: {0}",
                        DBInstallerData.Instance.PreviousVersion);
                }

                if(noComReg)
                {
                    _instLog.WriteLine("  NoComReg: {0}",
                         DBInstallerData.Instance.NoComReg);
                }

                if (oraInstDrvFound)
                {
                    _instLog.WriteLine("  Oracle Install Drive: {0}",
                        DBInstallerData.Instance.OracleInstallDrv);
                }

                if (exportDirFound)
                {
                    _instLog.WriteLine("  Export Directory: {0}",
                        DBInstallerData.Instance.TempExportDir);
                }

                if(moreThanOneFound)
                {
                    _instLog.WriteLine("Warning: more than one install mode on command line, last one will be used");
                }

                foreach(string s in unknownOptions)
                {
                    _instLog.WriteLine("Warning: invalid option \"" + s + "\"");
                }

                _instLog.WriteLine("Parse Command Line Complete");
                _instLog.WriteLine("===============================================================================");
            }
            else
            {
                // Without a log, warnings go to the console, while the parsed values themselves
                // are not printed.
                if(moreThanOneFound)
                {
                    Console.WriteLine("Warning: more than one install mode on command line, last one will be used");
                }

                foreach(string s in unknownOptions)
                {
                    Console.WriteLine("Warning: invalid option \"" + s + "\"");
                }
            }

            // True when any mode or action option was seen, even if its value later turns out to
            // be invalid.
            return installModeFound;
        }

        private static void ShowHelp()
        {
            Console.WriteLine("-im=< calvelor installation mode> | -help");
            Console.WriteLine("  mode is the Int32 value for one of the following calvelor installation mode enums");
            Console.WriteLine("  Possible enums are: 1000 (install) | 1020 (upgrade) | 1040 (remove) | 1080 (abort) | 1100 (reinstall)");
            Console.WriteLine("-lt=\"<log time as ticks, long value, no commas>\"");
            Console.WriteLine("-ts=\"<path to installer temp source>\"");
            Console.WriteLine("-fi=\"<path to CalveLor installation>\"");
            Console.WriteLine("-pv=\"<previous version>\"");
            Console.WriteLine("-nocomreg");
            Console.WriteLine("-od=\"<folder to install Oracle>\"");
            Console.WriteLine("-export=\"<folder to export database>\"");
            Console.WriteLine("-import=\"<folder with database export>\"");
        }

        /// <summary>
        /// Stores the mode in DBInstallerData.Instance and returns its name; Main ignores the
        /// returned name.
        /// </summary>
        private static string SetInstallationMode(string argument)
        {
            int eqPos = argument.IndexOf('=');

            if (eqPos == -1)
            {
                return DBInstallerData.InstallMode.None.ToString();
            }

            string modeStr = argument.Substring(eqPos + 1);

            try
            {
                // A numeric value such as -im=1020 is cast to the enum with no range check. A
                // number that names no member falls into the default case of
                // SetActionAndConfigurationMode.
                int mode = Convert.ToInt32(modeStr, System.Globalization.CultureInfo.InvariantCulture);
                DBInstallerData.Instance.InstallationMode = (DBInstallerData.InstallMode)mode;
            }
            catch (Exception)
            {
                // Non-numeric text is matched against member names ignoring case; an unknown name
                // or an empty value makes Enum.Parse throw, and Main turns that into Failed.
                DBInstallerData.Instance.InstallationMode =
                    (DBInstallerData.InstallMode)Enum.Parse(typeof(DBInstallerData.InstallMode), modeStr, true);
            }

            return DBInstallerData.Instance.InstallationMode.ToString();
        }

        /// <summary>
        /// Turns the install mode into an action and a configuration mode; returns false for a mode
        /// it does not accept, which Main reports as Failed.
        /// </summary>
        private static bool SetActionAndConfigurationMode()
        {
            bool returnCode = true;

            switch (DBInstallerData.Instance.InstallationMode)
            {
                case DBInstallerData.InstallMode.Install:
                    DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.InstallAndConfigure;
                    // A zero result from OracleExists selects NewInstall; any other result selects
                    // Recreate over the existing database.
                    if (UTIL.OracleExists() == 0)
                        DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.NewInstall;
                    else
                        DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.Recreate;
                    break;
                // With a zero OracleExists result this behaves like Install; otherwise it only
                // reruns configuration.
                case DBInstallerData.InstallMode.Reinstall:
                    if (UTIL.OracleExists() == 0)
                    {
                        DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.InstallAndConfigure;
                        DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.NewInstall;
                    }
                    else
                    {
                        DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Configure;
                        DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.Rerun;
                    }
                    break;
                case DBInstallerData.InstallMode.Upgrade:
                    // -export and -import also set mode Upgrade; they keep their own action.
                    if (DBInstallerData.Instance.DBInstallAction == DBInstallerData.DatabaseActionType.Export ||
                        DBInstallerData.Instance.DBInstallAction == DBInstallerData.DatabaseActionType.Import)
                        break;
                    // Reached only for a plain -im= upgrade, which is then carried out by
                    // DatabasePatch in Main.
                    DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Upgrade;
                    DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.None;
                    break;
                // Abort and Remove both run DatabaseRemove with no configuration mode.
                case DBInstallerData.InstallMode.Remove:
                case DBInstallerData.InstallMode.Abort:
                    DBInstallerData.Instance.DBInstallAction = DBInstallerData.DatabaseActionType.Remove;
                    DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.None;
                    break;
                case DBInstallerData.InstallMode.None:
                    // Mode None is accepted only when -configure or -patch already set the action
                    // during parsing.
                    if(DBInstallerData.Instance.DBInstallAction == DBInstallerData.DatabaseActionType.Configure ||
                       DBInstallerData.Instance.DBInstallAction == DBInstallerData.DatabaseActionType.Patch)
                    {
                        // Configure/DatabasePatch with no install mode is OK
                    }
                    else
                    {
                        LOG.WriteLine("Invalid calvelor install mode.");
                        returnCode = false;
                    }
                    break;
                // Catches numeric -im= values cast to an undefined InstallMode as well as any
                // member not listed above.
                default:
                    LOG.WriteLine("Invalid calvelor install mode.");
                    returnCode = false;
                    break;
            }

            return returnCode;
        }

        /// <summary>
        /// Accepts either a number or a member name after '=', ignoring case, and returns the name
        /// for logging. With no '=' the stored mode is left as it was and None is returned.
        /// </summary>
        private static string SetDatabaseConfigurationMode(string argument)
        {
            int eqPos = argument.IndexOf('=');

            if (eqPos == -1)
            {
                return DBInstallerData.DatabaseConfigMode.None.ToString();
            }

            string modeStr = argument.Substring(eqPos + 1);

            try
            {
                int mode = Convert.ToInt32(modeStr, System.Globalization.CultureInfo.InvariantCulture);
                DBInstallerData.Instance.DatabaseConfigurationMode = (DBInstallerData.DatabaseConfigMode)mode;
            }
            catch (Exception)
            {
                // An unknown name makes Enum.Parse throw, and that exception reaches Main's catch
                // and becomes Failed.
                DBInstallerData.Instance.DatabaseConfigurationMode =
                    (DBInstallerData.DatabaseConfigMode)Enum.Parse(typeof(DBInstallerData.DatabaseConfigMode), modeStr, true);
            }

            return DBInstallerData.Instance.DatabaseConfigurationMode.ToString();
        }

        /// <summary>
        /// Sets the stored mode directly; used by -patch to force None.
        /// </summary>
        private static void SetDatabaseConfigurationMode(DBInstallerData.DatabaseConfigMode mode)
        {
            DBInstallerData.Instance.DatabaseConfigurationMode = mode;
        }

        /// <summary>
        /// Accepts only an integer after '=' and throws FormatException otherwise. It returns the
        /// mode and does not store it in DBInstallerData.
        /// </summary>
        private static DBInstallerData.DatabaseConfigMode GetDatabaseConfigurationMode(string argument)
        {
            int eqPos = argument.IndexOf('=');
            // With no '=', IndexOf returns -1, so the whole argument is handed to Convert.ToInt32.
            string modeStr = argument.Substring(eqPos + 1);
            int mode = Convert.ToInt32(modeStr, System.Globalization.CultureInfo.InvariantCulture);
            return (DBInstallerData.DatabaseConfigMode)mode;
        }
    }
}
