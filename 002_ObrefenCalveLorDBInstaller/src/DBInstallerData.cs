using System;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Holds the parsed command line and the Oracle names, accounts and folders every part of the
    /// database installer reads.
    /// </summary>
    public sealed class DBInstallerData
    {
        #region Enums

        /// <summary>
        /// The installation mode passed with -im=, by number or by name.
        /// </summary>
        public enum InstallMode
        {
            None = 0,
            Install = 1000,
            Upgrade = 1020,
            Remove = 1040,
            Abort = 1080,
            Reinstall = 1100
        }

        /// <summary>
        /// The action Main runs. None means no option or mode chose one.
        /// </summary>
        public enum DatabaseActionType
        {
            None,
            Install,
            Configure,
            Remove,
            Upgrade,
            Patch,
            InstallAndConfigure,
            Export,
            Import
        }

        /// <summary>
        /// Selects which SQL scripts DatabaseConfigure writes and runs. -configure= takes the name or
        /// the number.
        /// </summary>
        public enum DatabaseConfigMode
        {
            None,
            NewInstall,
            Upgrade,
            Recreate,
            Rerun,
            CreateScript,
            RunScript
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Volatile for the same reason as in StatusCode: no thread sees a partly built instance.
        /// </summary>
        private static volatile DBInstallerData instance;

        private static object syncRoot = new Object();

        private InstallMode _installationMode = InstallMode.None;
        private DatabaseActionType _dbInstallAction = DatabaseActionType.None;
        private DatabaseConfigMode _databaseConfigurationMode = DatabaseConfigMode.None;
        private string _installDirectory = string.Empty;
        private string _tempSourceDirectory = string.Empty;
        private string _tempExportDir = string.Empty;
        private string _oracleInstallDrv = string.Empty;
        private string _previousVersion = string.Empty;
        private bool _noComReg;
        private string _oracleHomeName = "OraHome";

        #endregion

        #region Constructors

        /// <summary>
        /// Private Constructor
        /// </summary>
        private DBInstallerData()
        {
            // private constructor
        }

        #endregion

        /// <summary>
        /// Gets the one instance of the <see cref="DBInstallerData"/>.
        /// </summary>
        public static DBInstallerData Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new DBInstallerData();
                    }
                }
                return instance;
            }
        }

        #region Command line

        public InstallMode InstallationMode
        {
            get { return _installationMode; }
            set { _installationMode = value; }
        }

        public DatabaseActionType DBInstallAction
        {
            get { return _dbInstallAction; }
            set { _dbInstallAction = value; }
        }

        public DatabaseConfigMode DatabaseConfigurationMode
        {
            get { return _databaseConfigurationMode; }
            set { _databaseConfigurationMode = value; }
        }

        /// <summary>
        /// The CalveLor installation folder (-fi=). Empty when not given.
        /// </summary>
        public string InstallDirectory
        {
            get { return _installDirectory; }
            set { _installDirectory = value; }
        }

        /// <summary>
        /// The installer's temporary copy of its source (-ts=), which holds the Oracle setup.
        /// </summary>
        public string TempSourceDirectory
        {
            get { return _tempSourceDirectory; }
            set { _tempSourceDirectory = value; }
        }

        /// <summary>
        /// The folder -export= writes the database to and -import= reads it from.
        /// </summary>
        public string TempExportDir
        {
            get { return _tempExportDir; }
            set { _tempExportDir = value; }
        }

        /// <summary>
        /// The drive or folder Oracle is installed on (-od=). Empty when not given.
        /// </summary>
        public string OracleInstallDrv
        {
            get { return _oracleInstallDrv; }
            set { _oracleInstallDrv = value; }
        }

        /// <summary>
        /// Never null, because DatabaseConfigure searches it.
        /// </summary>
        public string PreviousVersion
        {
            get { return _previousVersion; }
            set { _previousVersion = value; }
        }

        public bool NoComReg
        {
            get { return _noComReg; }
            set { _noComReg = value; }
        }

        #endregion

        #region Oracle

        /// <summary>
        /// The Oracle home the run works on, as in HKLM\SOFTWARE\ORACLE\KEY_&lt;name&gt;.
        /// CheckOracleDB sets it, and StopAndDisableOracleServices changes it for a while.
        /// </summary>
        public string OracleHomeName
        {
            get { return _oracleHomeName; }
            set { _oracleHomeName = value; }
        }

        public string OracleSid
        {
            get { return "ORCL"; }
        }

        public string GlobalDBName
        {
            get { return "DOCDBS"; }
        }

        /// <summary>
        /// The Oracle folder below OracleInstallDrv: the Express setup installs there, and
        /// DatabaseConfigure puts the data files there when the registry has no ORACLE_BASE.
        /// </summary>
        public string DatabaseInstallDir
        {
            get { return @"Orant\10gXE"; }
        }

        public string OracleOraData
        {
            get { return "oradata"; }
        }

        /// <summary>
        /// The Windows Installer product code of Oracle Database 10g Express Edition.
        /// </summary>
        public string OracleXEProductCode
        {
            get { return "{F0BC0F9E-C4A8-485C-93ED-424DB9EA3F75}"; }
        }

        /// <summary>
        /// Built on each read, because StopAndDisableOracleServices changes OracleHomeName to
        /// reach another home's services.
        /// </summary>
        public string OracleServiceServiceName
        {
            get { return "OracleService" + OracleSid; }
        }

        public string OracleTNSListenerServiceName
        {
            get { return "Oracle" + OracleHomeName + "TNSListener"; }
        }

        public string OracleSysAccountName
        {
            get { return "sys"; }
        }

        public string OracleSystemAccountName
        {
            get { return "system"; }
        }

        /// <summary>
        /// The password of SYS and SYSTEM. Must not be empty, because EncodePassword throws on it.
        /// </summary>
        public string OracleAdminAccountPassword
        {
            get { return "change_on_install"; }
        }

        /// <summary>
        /// Lower case, because GetAccountRegistryInformation looks for it in a lower-cased key name.
        /// </summary>
        public string OracleUserAccountName
        {
            get { return "docuser"; }
        }

        public string OracleUserAccountPassword
        {
            get { return "docuser"; }
        }

        public string OracleUserProfileName
        {
            get { return "DOCPROFILE"; }
        }

        /// <summary>
        /// Service start types as written to the Start value: 2 automatic, 4 disabled.
        /// </summary>
        public int ServiceStartAutomatic
        {
            get { return 0x2; }
        }

        public int ServiceStartDisabled
        {
            get { return 0x4; }
        }

        #endregion
    }
}
