using System;
using System.Diagnostics;
using System.IO;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Removes the database: stops Oracle, uninstalls the Express edition if Windows Installer reports
    /// it, and deletes the database files below ORACLE_BASE. Runs for -remove and for the Remove and
    /// Abort modes.
    /// </summary>
    public sealed class DatabaseRemove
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

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor for the class
        /// </summary>
        /// <param name="log">The log location used to write to </param>
        /// <param name="utilities">The utility dll</param>
        public DatabaseRemove(DBInstallerLog log, DBInstallerUtils utilities)
        {
            this.LOG = log;
            this.UTIL = utilities;
        }
        #endregion

        #region DoWork

        /// <summary>
        /// Returns 0 if sucessful, 1620 if the uninstall failed or a folder could not be deleted.
        /// </summary>
        /// <returns>0 for sucess and 1620 if not sucessful</returns>
        public int DoWork()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int exitCode = 0;

            // Read before the uninstall, which removes the home's registry key.
            string oracleBase;
            bool baseFound = UTIL.FindOracleBase(out oracleBase) == StatusCode.Success;

            // Nothing may hold the Oracle files open while they are removed.
            UTIL.StopOracleServices();
            UTIL.StopDllhost();

            if (NativeMethods.MsiQueryProductState(DATA.OracleXEProductCode) == NativeMethods.InstallStateDefault)
            {
                LOG.WriteLine("Uninstalling Oracle XE...");
                exitCode = UTIL.RunProcess("msiexec.exe", "/x " + DATA.OracleXEProductCode + " /qn", null, 60, true,
                                           ProcessWindowStyle.Hidden);
                LOG.WriteLine("Oracle XE uninstall returned: {0}", exitCode);
            }

            if (baseFound)
            {
                string dataDirectory = Path.Combine(Path.Combine(oracleBase, DATA.OracleOraData), DATA.GlobalDBName);
                if (!UTIL.RemoveDirectoryTree(dataDirectory))
                {
                    exitCode = StatusCode.Failed;
                }
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            if (exitCode != 0)
                return StatusCode.Failed;
            else
                return StatusCode.Success;
        }
        #endregion
    }
}
