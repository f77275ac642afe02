using System;
using System.IO;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Copies the database files that DatabaseExport wrote (-import=) back below ORACLE_BASE while
    /// Oracle is stopped.
    /// </summary>
    public sealed class DatabaseImport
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
        public DatabaseImport(DBInstallerLog log, DBInstallerUtils utilities)
        {
            this.LOG = log;
            this.UTIL = utilities;
        }
        #endregion

        #region DoWork

        /// <summary>
        /// Returns 0 if sucessful. Returns 1610 without the export folder or ORACLE_BASE, since the
        /// database was not touched, and 1620 if a file could not be copied, after which Main
        /// builds the database again.
        /// </summary>
        /// <returns>0 for sucess, 1610 or 1620 if not sucessful</returns>
        public int DoWork()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int exitCode = StatusCode.Success;

            string oracleBase;
            if (!Directory.Exists(DATA.TempExportDir) || UTIL.FindOracleBase(out oracleBase) != StatusCode.Success)
            {
                LOG.WriteLine("ERROR: Import needs the export folder and ORACLE_BASE: {0}", DATA.TempExportDir);
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                return StatusCode.Canceled;
            }

            string dataDirectory = Path.Combine(Path.Combine(oracleBase, DATA.OracleOraData), DATA.GlobalDBName);
            LOG.WriteLine("Importing {0} to {1}", DATA.TempExportDir, dataDirectory);

            UTIL.StopOracleServices();
            if (!UTIL.CopyDirectoryTree(DATA.TempExportDir, dataDirectory))
            {
                exitCode = StatusCode.Failed;
            }
            UTIL.StartOracleServices();

            LOG.WriteLine("Import returned: {0}", exitCode);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return exitCode;
        }
        #endregion
    }
}
