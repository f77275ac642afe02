using System;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.IO;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// This class runs either the 8.0 to 9.0 upgrade or the patch scripts through SQL*Plus. Each
    /// SQL*Plus run writes to its own temporary log, which is merged into the main install log.
    /// </summary>
    public sealed class DatabasePatch
    {

        #region Local Variables

        /// <summary>
        /// The Instance of the singleton data object for storing information 
        /// </summary>
        private readonly DBInstallerData DATA = DBInstallerData.Instance;

        /// <summary>
        /// The Instance of the log object used for writing to the log
        /// </summary>
        private DBInstallerLog LOG;

        /// <summary>
        /// The Instance of the Dll for utilities used in installation
        /// </summary>
        private DBInstallerUtils UTIL;

        /// <summary>
        /// storage for the ffInstall Directory
        /// </summary>
        private string CalveLorInstallDirectory;

        /// <summary>
        /// the Oracle home directory
        /// </summary>
        private string OracleInstallDirectory;

        /// <summary>
        /// storage for the oracle DOC USer account name
        /// </summary>
        private string DocUserAccountName;

        /// <summary>
        /// storage for the oracle doc user password
        /// </summary>
        private string DocUserAccountPassword;

        /// <summary>
        /// the name of the TNS listener service
        /// </summary>
        private readonly string OracleTNSListenerServiceName = "Oracle" + DBInstallerData.Instance.OracleHomeName + "TNSListener";

        /// <summary>
        /// the name of the oracle service
        /// </summary>
        private readonly string OracleServiceServiceName = "OracleService"+ DBInstallerData.Instance.OracleSid;

        //Expanding the XWFLOB1 tbspace (based on number of volumes) by the following amount:
        private const int XWFLOBTBSpaceSizeIncreaseGB  = 12;
        private const string XWFDATATblspc = "XWFDATA";
        /// <summary>
        /// Each size here is a round size plus 64 KB, for example 200 MB is 204800 KB, and 204800 +
        /// 64 = 204864.
        /// </summary>
        private const int XWFDATAInitialSizeKB = 204864; //204864 (200 MB), 2097216 (2 GB)
        private const int XWFDATAMaxFileSizeKB = 2097216;

        private const string XWFINDXTblspc = "XWFINDX";
        private const int XWFINDXInitialSizeKB = 20544; //20544 (20 MB) 2097216 (2 GB)
        private const int XWFINDXMaxFileSizeKB = 2097216;

        private const string XWFLOBTblspc = "XWFLOB1";
        private const string LOBDatafileNameRoot = "xwflob1";
        private const int expandedXWFLOBInitialSizeKB = 1088; //54KB per volume for 20 volumes = 1080 KB
        /// <summary>
        /// 4 GB is 4194304 KB, and 4194304 + 64 = 4194368.
        /// </summary>
        private const int XWFLOBMaxFileSizeKB = 4194368;  //4194368 (4 GB)

        /// <summary>
        /// The numeric values are not passed to any script. Only the tablespace constants chosen in
        /// ExpandOraSegment are.
        /// </summary>
        public enum OraSegment
        {
            TABLESegment = 1,
            INDEXSegment = 2,
            LOBSegment = 3,
            LOBINDEXSegment = 4
        }
        #endregion


        #region Constructor

        /// <summary>
        /// The constructor for the class
        /// </summary>
        /// <param name="log">The log location used to write to </param>
        /// <param name="utilities">The utility dll</param>
        public DatabasePatch(DBInstallerLog log, DBInstallerUtils utilities)
        {
            this.LOG = log;
            this.UTIL = utilities;
        }
        #endregion

        #region DoWork

        /// <summary>
        /// Runs the entire upgrade process and returns 0 if sucessful and other codes if 
        /// not sucessful
        /// </summary>
        /// <returns>0 for sucess and other codes if not sucesaful</returns>
        public int DoWork()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            //Locate ORACLE_HOME
            OracleInstallDirectory = UTIL.LocateOraHomeDirectory();

            //Try to get install directory from the parameter passed from the dbinstaller.exe
            if (string.IsNullOrEmpty(DATA.InstallDirectory))
            {
                CalveLorInstallDirectory = UTIL.GetFFInstallDirectory();
            }
            else
            {
                CalveLorInstallDirectory = DATA.InstallDirectory;
            }

            DocUserAccountName = DATA.OracleUserAccountName;
            DocUserAccountPassword = DATA.OracleUserAccountPassword;
            // Oracle services are started before the account lookup and the scripts, since both
            // need the database.
            UTIL.StartOracleServices();

            LOG.WriteLine("*** Getting account information ***");
            // The name and password are passed by ref, so the values read from DATA above may be
            // replaced here.
            UTIL.GetDocUserAccountInformation(
                ref DocUserAccountName,
                ref DocUserAccountPassword);

            // The product's servers are stopped before any schema change and are restarted at the
            // end only if the scripts succeeded.
            UTIL.StopProcessManagerServerServices();

            //Do schema upgrade
            int exitCode;
            // The stopwatch starts before the scripts run, so the wait below only makes up the
            // rest of 20 seconds. A script taking 25 seconds adds no wait, and one taking 5
            // seconds adds about 15.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Upgrade mode runs the tablespace expansion and the schema upgrade. Every other mode
            // runs the patch scripts.
            if (DATA.InstallationMode == DBInstallerData.InstallMode.Upgrade)
            {   
                exitCode = UpgradeFF80ToFF90ToSameDBMSVersion();
            }
            else
                exitCode = RunDatabasePatchScripts();
            //wait ~20s for XRX_JOB refresh cross-check (which runs every 20s) - 
            while (stopWatch.Elapsed.TotalSeconds < 20)
            {
                System.Threading.Thread.Sleep(1000);
            }

            // The servers stopped earlier are restarted only on success. After any failure they
            // stay stopped.
            if (exitCode == 0)
            {
                UTIL.StartProcessManagerServerServices();
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return exitCode;
        }
        #endregion

        #region UpgradeFFtoFF90 to same DBMS version

        private int UpgradeFF80ToFF90ToSameDBMSVersion()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
           
            // Expand XWFLOB1 tablespace           
            int expandResult, schemaResult;
            LOG.WriteLine("Increasing  XWFLOB1 tablespace size by {0} GB.....", XWFLOBTBSpaceSizeIncreaseGB);          
            expandResult = ExpandOraSegment(DatabasePatch.OraSegment.LOBSegment, XWFLOBTBSpaceSizeIncreaseGB);
            LOG.WriteLine("Increasing  XWFLOB1 : result= {0}. {1}", expandResult, (expandResult == 0 ? "Success" : "Error"));          
          
            // Update Schema for xeroxcalvelor_9_0
            LOG.WriteLine("Udating schema to FF9.0 .....");
            schemaResult = UpdateDBSchema();
            LOG.WriteLine("Udating schema to FF9.0: result= {0}. {1}", schemaResult, (schemaResult == 0 ? "Success" : "Error"));
            //Done
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            // Both steps always run. The schema update runs even when the tablespace expansion
            // failed, and a failure in either gives 1620.
            if (  (expandResult != 0) || (schemaResult != 0))  return StatusCode.Failed;

            return StatusCode.Success;
        }

        /// <summary>
        /// This runs xwfadm.sql as sysdba with the temporary log path as its only script argument.
        /// It returns 0 or 1620.
        /// </summary>
        private int CompileOraPackage()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());


            int exitCode = 0;
            string oraSqlAppPath = System.IO.Path.Combine(OracleInstallDirectory, @"bin\SqlPlus.exe");

            string strSQLScriptDir = System.IO.Path.Combine(CalveLorInstallDirectory, @"Orant");

            // Create a log file to log this step
            DBInstallerLog scriptLog = new DBInstallerLog("UpgradeCompileXWFAdm.SqlScript", LOG.NamePrefix);

            // start the process with the correct arguments to run the script, not connect to the database
            string sqlPlusArguments = string.Format(
                                                   "{0}/{1} as sysdba @\"{2}\\xwfadm.sql\" \"{3}\" ",
                                                   DATA.OracleSysAccountName,
                                                   DATA.OracleAdminAccountPassword,
                                                   strSQLScriptDir,                                                  
                                                   scriptLog.LogFileShortPath);

            LOG.WriteLine("Spawning process to compile xwfadm.sql and logging to {0} temporarily ...", scriptLog.LogFileShortPath);

            exitCode = UTIL.RunProcess(oraSqlAppPath,
                                       sqlPlusArguments,
                                       strSQLScriptDir,
                                       5,
                                       true,
                                       ProcessWindowStyle.Normal
                                     );

            // Update the DBInstall log with entries off the temporary log and then delete it.
            if (File.Exists(scriptLog.LogFileShortPath))
                LOG.MergeFile("CompileXWFAdm", scriptLog.LogFileShortPath, true);

            LOG.WriteLine("Script xwfadm.sql returned: " + exitCode.ToString(System.Globalization.CultureInfo.InvariantCulture));

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            if (exitCode != 0)
                return StatusCode.Failed;
            else
                return StatusCode.Success;
        }

        /// <summary>
        /// This runs xwfadm_drop.sql the same way as CompileOraPackage and returns 0 or 1620.
        /// </summary>
        private int DropOraPackage()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());


            int exitCode = 0;
            string oraSqlAppPath = System.IO.Path.Combine(OracleInstallDirectory, @"bin\SqlPlus.exe");

            string strSQLScriptDir = System.IO.Path.Combine(CalveLorInstallDirectory, @"Orant");

            // Create a log file to log this step
            DBInstallerLog scriptLog = new DBInstallerLog("UpgradeDropXWFAdm.SqlScript", LOG.NamePrefix);

            // start the process with the correct arguments to run the script, not connect to the database
            string sqlPlusArguments = string.Format(
                                                   "{0}/{1} as sysdba @\"{2}\\xwfadm_drop.sql\" \"{3}\" ", 
                                                   DATA.OracleSysAccountName,
                                                   DATA.OracleAdminAccountPassword,
                                                   strSQLScriptDir,
                                                   scriptLog.LogFileShortPath);

            LOG.WriteLine("Spawning process to drop xwfadm and logging to {0} temporarily ...", scriptLog.LogFileShortPath);

            exitCode = UTIL.RunProcess(oraSqlAppPath,
                                       sqlPlusArguments,
                                       strSQLScriptDir,
                                       5,
                                       true,
                                       ProcessWindowStyle.Normal
                                     );

            // Update the DBInstall log with entries off the temporary log and then delete it.
            if (File.Exists(scriptLog.LogFileShortPath))
                LOG.MergeFile("DropXWFAdm", scriptLog.LogFileShortPath, true);

            LOG.WriteLine("Script xwfadm_drop.sql returned: " + exitCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            if (exitCode != 0)
                return StatusCode.Failed;
            else
                return StatusCode.Success;
        }

        /// <summary>
        /// This returns 0 on success, 1620 when SQL*Plus reports failure, and -1 for a segment with
        /// no tablespace mapping. Sizes go to expandTBSpace.sql in KB and the increase in GB, after
        /// the log path, in this order: tablespace, initial KB, max KB, increase GB.
        /// </summary>
        public int ExpandOraSegment(OraSegment segment, int increaseGB)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            int exitCode = 0;
            string tblspc;
            int initialSizeKB, maxSizeKB;
            if (segment == OraSegment.LOBSegment)
            {
                tblspc = XWFLOBTblspc;               
                initialSizeKB = expandedXWFLOBInitialSizeKB;
                maxSizeKB = XWFLOBMaxFileSizeKB;
            }
            else if (segment == OraSegment.TABLESegment)
            {
                tblspc = XWFDATATblspc;
                initialSizeKB = XWFDATAInitialSizeKB;
                maxSizeKB = XWFDATAMaxFileSizeKB;
            }
            else if (segment == OraSegment.INDEXSegment)
            {
                tblspc = XWFINDXTblspc;
                initialSizeKB = XWFINDXInitialSizeKB;
                maxSizeKB = XWFINDXMaxFileSizeKB;
            }
            else
            {
                // LOBINDEXSegment lands here, so no SQL*Plus process is started for it.
                LOG.WriteLine("Unsupported segment/tablespace: {0}. Return -1.\n", segment);
                return -1;
            }

            string oraSqlAppPath = System.IO.Path.Combine(OracleInstallDirectory, @"bin\SqlPlus.exe");
            string strSQLScriptDir = System.IO.Path.Combine(CalveLorInstallDirectory, @"Orant");

            // Create a log object to log this step
            DBInstallerLog scriptLog = new DBInstallerLog("UpgradeExpandLOB.SqlScript", LOG.NamePrefix);

            // start the process with the correct arguments to run the script, not connect to the database
            string sqlPlusArguments = string.Format(
                                                   "{0}/{1} as sysdba @\"{2}\\expandTBSpace.sql\" \"{3}\" {4} {5} {6} {7}",
                                                   DATA.OracleSysAccountName,
                                                   DATA.OracleAdminAccountPassword,
                                                   strSQLScriptDir,
                                                   scriptLog.LogFileShortPath,
                                                   tblspc,
                                                   initialSizeKB,
                                                   maxSizeKB,
                                                   increaseGB
                                                   );

            LOG.WriteLine("Spawning process to run expandTBSpace.sql and logging to {0} temporarily ...",scriptLog.LogFileShortPath);            
            exitCode = UTIL.RunProcess(oraSqlAppPath,
                                       sqlPlusArguments,
                                       strSQLScriptDir,
                                       10,
                                       true,
                                       ProcessWindowStyle.Normal
                                     );

            // Update the DBInstall log with entries off the temporary log and then delete it.
            if (File.Exists(scriptLog.LogFileShortPath))
                 LOG.MergeFile("Expand" + segment, scriptLog.LogFileShortPath, true);

            LOG.WriteLine("Script expandTBSpace.sql returned: " + exitCode.ToString(System.Globalization.CultureInfo.InvariantCulture));

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            if (exitCode != 0)
                return StatusCode.Failed;
            else
                return StatusCode.Success;
        }

        private int UpdateDBSchema()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            int exitCode = 1620;
            
            // Create a log file to log this step
            DBInstallerLog scriptLog = new DBInstallerLog("UpgradeSchema.SqlScript", LOG.NamePrefix);
            // These values appear in plain text in the arguments, so they are masked when the
            // command line is logged. This step takes the account straight from DATA, not from
            // DocUserAccountName.
            string[] arrayToCensor = new string[] { DATA.OracleUserAccountName, DATA.OracleUserAccountPassword, DATA.OracleSysAccountName, DATA.OracleAdminAccountPassword };
            // This holds the full path of the script file, not a directory.
            string upgradeScriptPath = CalveLorInstallDirectory + "\\Orant\\wfupgrade80To90.sql";
            // The order here defines the upgrade script's variables: &1 log path, &2 sys account,
            // &3 admin password, &4 user account, &5 user password, &6 install directory. The
            // script path, log path and install directory are quoted because they may contain
            // spaces.
            string sqlPlusArguments = string.Format(" /NOLOG @\"{0}\" \"{1}\" {2} {3} {4} {5} \"{6}\"",
                                           UTIL.GetSpaceFreeSqlScriptPath(upgradeScriptPath),
                                           scriptLog.LogFileShortPath,
                                           DATA.OracleSysAccountName,
                                           DATA.OracleAdminAccountPassword,
                                           DATA.OracleUserAccountName,
                                           DATA.OracleUserAccountPassword,
                                           CalveLorInstallDirectory);


            using (Process proc = new Process())
            {
                bool processStarted = false;
                try
                {                    
                    proc.StartInfo.FileName = OracleInstallDirectory + "\\bin\\SqlPlus.exe";
                    proc.StartInfo.Arguments = sqlPlusArguments;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // UseShellExecute must be false for CreateNoWindow to take effect.
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.WorkingDirectory = System.IO.Path.Combine(CalveLorInstallDirectory, "Orant");

                    LOG.WriteLine("SQL Script log file: " + scriptLog);
                    LOG.WriteLineSecure(arrayToCensor, false, "Run script: {0} {1} from start up path {2}",
                                        proc.StartInfo.FileName,
                                        proc.StartInfo.Arguments,
                                        proc.StartInfo.WorkingDirectory);

                    proc.Start();
                    processStarted = true;

                    // A TimeoutException from this wait is caught below and logged as jobs needing
                    // to be deleted before upgrading.
                    this.UTIL.WaitForProcessExitShowElapsedTime(proc, UTIL.GetProcessTimeout(180));

                    exitCode = proc.ExitCode;

                    // Update the DBInstall log with entries off the temporary log and then delete it.
                    if (exitCode == 0 && File.Exists(scriptLog.LogFileShortPath))
                        LOG.MergeFile("UpgradeSchema", scriptLog.LogFileShortPath, true);

                    LOG.WriteLine("Script wfupgrade80To90.sql returned: " + exitCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (System.TimeoutException)
                {
                    LOG.WriteLine("\r\nERROR: Timed out upgrading schema, Jobs need to be deleted and job history purged before an upgrade!\r\n");

                    // -1 is later turned into 1620 by the check at the end of the method.
                    exitCode = -1;
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Error running upgrade sql script, " + upgradeScriptPath);
                    LOG.WriteLine("Exception: " + ex.ToString());

                    exitCode = -1;
                }
                finally
                {
                    // After a timeout or exception SQL*Plus may still be running, so it is killed
                    // rather than left alive past the installer.
                    if (processStarted && !proc.HasExited)
                    {
                        proc.Kill();
                    }
                    if (proc != null)
                    {
                        proc.Close();
                    }
                }

            }
            // Update the DBInstall log with entries off the temporary log and then delete it.
            if (exitCode == 0 && File.Exists(scriptLog.LogFileShortPath))
                LOG.MergeFile("Upgrade", scriptLog.LogFileShortPath, true);

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            if (exitCode != 0)
            {                
                return StatusCode.Failed;
            }
            else
                return StatusCode.Success;
        }


        #endregion
      
        #region RunDatabasePatchScripts

        /// <summary>
        /// Runs the patch scripts installed with the installer.
        /// </summary>
        /// <returns>0 if sucess or the error code 1620</returns>
        public int RunDatabasePatchScripts()
        {
            int exitCode = 0;


            ////create the log for the database creation script
            DBInstallerLog patchLog = new DBInstallerLog("Patch.SqlScript", LOG.NamePrefix);

            string patchRunnerScript = CalveLorInstallDirectory + @"\Orant\runFFPatch.sql";
            string patchScript = CalveLorInstallDirectory + @"\Orant\wfpatch.sql";
           
            //try to open the file for writing
            StreamWriter fileWriter;

            //don't check if it exists, always create a new file
            try
            {
                // runFFPatch.sql is rewritten on every run. If writing it throws, the exception is
                // only logged, and SQL*Plus below still runs whatever file is at that path.
                fileWriter = new StreamWriter(patchRunnerScript);

                //dont echo what the script does
                fileWriter.WriteLine("SET ECHO OFF;");

                // Only the OraHome branch refers to &3, &4 and &5. Those are filled only by the
                // longer argument list built for OraHome further down, so the two checks must stay
                // in step. In the other branch the script may use &1 and &2 only.
                if (DATA.OracleHomeName.Equals("OraHome"))
                    {
                        // VERIFY OFF keeps SQL*Plus from printing the substituted values, which
                        // include passwords. Spooling starts only after this block, so these
                        // sysdba statements are never written to the spool log.
                        fileWriter.WriteLine("SET VERIFY OFF;");
                        fileWriter.WriteLine("SPOOL OFF;");
                        fileWriter.WriteLine("CONNECT &3/&4 as sysdba;");
                        // This resets the document user's password to the value passed as &2. The
                        // CONNECT further down then logs in with that same &2.
                        fileWriter.WriteLine("ALTER USER &1 IDENTIFIED BY &2;");
                        // Create profile to remove password expiry limit
                        fileWriter.WriteLine("CREATE PROFILE &5 LIMIT PASSWORD_LIFE_TIME UNLIMITED;");
                        fileWriter.WriteLine("ALTER USER &1 PROFILE &5;");
                    }

                

                ////start spooling all of the output to a log file for collecting any errors
                fileWriter.WriteLine("SPOOL " + patchLog.LogFileShortPath + ";");
                // This echoes the SPOOL command into the spool log itself, so the log shows where
                // it was written.
                fileWriter.WriteLine("PROMPT \"SPOOL " + patchLog.LogFileShortPath + ";\"");

                ////set the line length to a best fit for the text being logged
                ////you cant see the log files very easily if the line length isn't set
                fileWriter.WriteLine("SET LINE 130;");
                fileWriter.WriteLine("SET PAGESIZE 160;");

                ////display a quick message about what the script below is doing for clearer output when viewing the logs
                fileWriter.WriteLine("PROMPT \"Connect to {0} account...", DocUserAccountName);

                // The password is referenced as &2 and not written out, so the generated file on
                // disk holds the account name but no password.
                fileWriter.WriteLine("CONNECT " + DocUserAccountName + "/&2;");
                fileWriter.WriteLine("PROMPT");


                ////run the patch sql file
                fileWriter.WriteLine("@\"" + 
                    UTIL.GetSpaceFreeSqlScriptPath(
                    patchScript) + "\"");
                
                ////exit SQL command is also requirec to insulate against lockups if there is an error during the
                ////running of the sql file above
                ////the script will continue to run until the environment is explicitly exited                
                fileWriter.WriteLine("PROMPT \"EXIT SQL.SQLCODE COMMIT;\"");
                // SQL*Plus exits with the SQLCODE of the last statement, so a failing last
                // statement gives a nonzero process exit code. Without an explicit EXIT the
                // session would wait for input and never return.
                fileWriter.WriteLine("EXIT SQL.SQLCODE COMMIT;");
                fileWriter.Flush();
                fileWriter.Close();
            }
            catch (Exception ex)
            {
                LOG.WriteLine(ex.ToString());
            }

            Process oraSqlPlus = new Process();
            try
            {
                //OS must set these properties so the batch script can run
                oraSqlPlus.StartInfo.FileName = OracleInstallDirectory + @"\bin\SqlPlus.exe";

                // Create Oracle session using either the OraHome or OraDbHome account
                if (DATA.OracleHomeName.Equals("OraHome"))
                {
                    // The order here defines the script variables: &1 doc user, &2 doc password,
                    // &3 sys account, &4 admin password, &5 profile name.
                    oraSqlPlus.StartInfo.Arguments = string.Format(
                                        " /NOLOG @\"{0}\" {1} {2} {3} {4} {5}",
                                        patchRunnerScript,
                                        DocUserAccountName,
                                        DocUserAccountPassword,
                                        DATA.OracleSysAccountName,
                                        DATA.OracleAdminAccountPassword,
                                        DATA.OracleUserProfileName
                                        );
                }
                else
                {
                    oraSqlPlus.StartInfo.Arguments = string.Format(
                                        " /NOLOG @\"{0}\" {1} {2}",
                                        patchRunnerScript,
                                        DocUserAccountName,
                                        DocUserAccountPassword
                                        );
                }

                oraSqlPlus.StartInfo.CreateNoWindow = true;
                oraSqlPlus.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                oraSqlPlus.StartInfo.UseShellExecute = false;
                //Oracle SQL * Plus MUST be run in the CalveLorDir\Orant you can not cd to it via a batch script.    
                oraSqlPlus.StartInfo.WorkingDirectory = System.IO.Path.Combine(CalveLorInstallDirectory, "Orant");

                LOG.WriteLine("SQL Script log file: " + patchLog);
                // Only the passwords are masked, so account names still appear in the log.
                LOG.WriteLineSecure(
                    new string[] { DocUserAccountPassword, DATA.OracleAdminAccountPassword }, 
                    false, 
                    "Run script: {0} {1} from start up path {2}",
                    oraSqlPlus.StartInfo.FileName,
                    oraSqlPlus.StartInfo.Arguments,
                    oraSqlPlus.StartInfo.WorkingDirectory);

                oraSqlPlus.Start();

                //wait for the sql to run
                UTIL.WaitForProcessExitShowElapsedTime(oraSqlPlus, 30);

                //read the exitCode after it is done
                exitCode = oraSqlPlus.ExitCode;

                LOG.WriteLine("Script returned: " + exitCode.ToString(System.Globalization.CultureInfo.InvariantCulture));

                // Any nonzero SQLCODE, whatever its value, becomes 1620.
                if (exitCode == 0)
                    {
                    exitCode = StatusCode.Success;
                }

                //if something went wrong, return the appropriate code
                else
                {
                    exitCode = StatusCode.Failed; //INST_E_SQL_SCRIPT
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Error running sql patch script");
                LOG.WriteLine("Exception: " + ex.ToString());
                exitCode = StatusCode.Failed;
            }
            finally
            {            
                if (oraSqlPlus != null)
                {
                    ////ok to close even if not started
                    oraSqlPlus.Close();
                }
            }

            // Update the DBInstall log with entries off the temporary log and then delete it.
            if (System.IO.File.Exists(patchLog.LogFileShortPath))
                LOG.MergeFile("FFPatch", patchLog.LogFileShortPath, true);

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return exitCode;
        }          
        #endregion
        
    }
}
