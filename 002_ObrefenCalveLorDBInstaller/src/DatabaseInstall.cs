using System;
using System.Diagnostics;
using System.IO;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Installs Oracle Database 10g Express Edition silently from the installer's temporary source,
    /// unless Windows Installer already reports it installed. DatabaseConfigure then builds the
    /// database in it.
    /// </summary>
    public sealed class DatabaseInstall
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
        /// The Express setup and its response file, in this folder of the temporary source.
        /// </summary>
        private const string OracleXESetupFolder = "OracleXE";
        private const string OracleXESetupFile = "setup.exe";
        private const string OracleXERespFile = "OracleXE-install.iss";

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor for the class
        /// </summary>
        /// <param name="log">The log location used to write to </param>
        /// <param name="utilities">The utility dll</param>
        public DatabaseInstall(DBInstallerLog log, DBInstallerUtils utilities)
        {
            this.LOG = log;
            this.UTIL = utilities;
        }
        #endregion

        #region DoWork

        /// <summary>
        /// Runs the Express setup with its response file and returns 0 if sucessful, 1620 if the
        /// setup returned an error.
        /// </summary>
        /// <returns>0 for sucess and 1620 if not sucessful</returns>
        public int DoWork()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int exitCode = 0;

            // Windows Installer answers INSTALLSTATE_DEFAULT for a product installed on this machine.
            int productState = NativeMethods.MsiQueryProductState(DATA.OracleXEProductCode);
            LOG.WriteLine("Oracle XE product state: {0}", productState);
            if (productState == NativeMethods.InstallStateDefault)
            {
                LOG.WriteLine("Oracle XE is already installed.");
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                return StatusCode.Success;
            }

            string setupDir = Path.Combine(DATA.TempSourceDirectory, OracleXESetupFolder);
            string respFile;
            UTIL.CopyRespFileToTempDirectory(Path.Combine(setupDir, OracleXERespFile), out respFile);

            // The response file gives the setup the install folder and the SYS and SYSTEM password,
            // which DatabaseConfigure logs in with afterwards.
            string dialogPrefix = DATA.OracleXEProductCode + "-";
            if (!string.IsNullOrEmpty(DATA.OracleInstallDrv))
            {
                NativeMethods.WritePrivateProfileString(dialogPrefix + "SdAskDestPath-0", "szDir",
                    Path.Combine(DATA.OracleInstallDrv, DATA.DatabaseInstallDir), respFile);
            }
            NativeMethods.WritePrivateProfileString(dialogPrefix + "DlgOrclPassword-0", "szPwd", DATA.OracleAdminAccountPassword, respFile);
            NativeMethods.WritePrivateProfileString(dialogPrefix + "DlgOrclPassword-0", "szConfirmPwd", DATA.OracleAdminAccountPassword, respFile);

            // Create a log file to log this step
            DBInstallerLog setupLog = new DBInstallerLog("OracleXESetup", LOG.NamePrefix);

            // /s runs silently, /f1 names the response file and /f2 the setup's own log.
            string arguments = string.Format("/s /f1\"{0}\" /f2\"{1}\"", respFile, setupLog.LogFileShortPath);
            LOG.WriteLine("Running Oracle XE setup: {0} {1}", Path.Combine(setupDir, OracleXESetupFile), arguments);
            exitCode = UTIL.RunProcess(Path.Combine(setupDir, OracleXESetupFile), arguments, setupDir, 60, true,
                                       ProcessWindowStyle.Hidden);

            // Update the DBInstall log with entries off the temporary log and then delete it.
            if (File.Exists(setupLog.LogFileShortPath))
                LOG.MergeFile("OracleXESetup", setupLog.LogFileShortPath, true);

            LOG.WriteLine("Oracle XE setup returned: {0}", exitCode);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            if (exitCode != 0)
                return StatusCode.Failed;
            else
                return StatusCode.Success;
        }
        #endregion
    }
}
