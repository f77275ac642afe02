using System;
using System.IO;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Copies the database files below ORACLE_BASE to the export folder (-export=) while Oracle is
    /// stopped, so DatabaseImport can put them back.
    /// </summary>
    public sealed class DatabaseExport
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
        public DatabaseExport(DBInstallerLog log, DBInstallerUtils utilities)
        {
            this.LOG = log;
            this.UTIL = utilities;
        }
        #endregion

        #region DoWork

        /// <summary>
        /// Returns 0 if sucessful, 1620 without an export folder or ORACLE_BASE, or if a file could
        /// not be copied.
        /// </summary>
        /// <returns>0 for sucess and 1620 if not sucessful</returns>
        public int DoWork()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int exitCode = StatusCode.Success;

            string oracleBase;
            if (string.IsNullOrEmpty(DATA.TempExportDir) || UTIL.FindOracleBase(out oracleBase) != StatusCode.Success)
            {
                LOG.WriteLine("ERROR: Export needs an export folder and ORACLE_BASE.");
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                return StatusCode.Failed;
            }

            string dataDirectory = Path.Combine(Path.Combine(oracleBase, DATA.OracleOraData), DATA.GlobalDBName);
            LOG.WriteLine("Exporting {0} to {1}", dataDirectory, DATA.TempExportDir);

            // The files are copied only while the database is down, so they agree with each other.
            UTIL.StopOracleServices();
            if (!UTIL.CopyDirectoryTree(dataDirectory, DATA.TempExportDir))
            {
                exitCode = StatusCode.Failed;
            }
            UTIL.StartOracleServices();

            LOG.WriteLine("Export returned: {0}", exitCode);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return exitCode;
        }
        #endregion
    }
}
