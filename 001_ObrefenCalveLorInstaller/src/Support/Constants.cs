/*
 * Holds fixed values shared across the installer: registry key paths, tool paths, Windows API flag
 * and state numbers, size figures and name lists. Everything is a compile-time constant except
 * four string arrays, which are exposed through getter-only properties.
 */
namespace Obrefen.CalveLor.Installer.Support
{
    internal static class Constants
    {
        /// <summary>
        /// This is a relative path with no drive or root, so it has to be combined with a base
        /// folder before it names a file.
        /// </summary>
        public const string AspNetRegIisExe = "Microsoft.Net\\Framework\\v2.0.50727\\aspnet_regiis.exe";
        public const string BootStrapBaseVersion = "9.0.0.0";
        public const string CmsGroupName = "Obrefen CalveLor Copyright Management Service Search Users";
        /// <summary>
        /// Equals CSIDL_COMMON_PROGRAMS, the all-users Start menu Programs folder.
        /// </summary>
        public const int CsidlCommonPrograms = 23;
        /// <summary>
        /// These are binary units: Kilobyte is 1024, Megabyte is 1024 × 1024 = 1048576 and Gigabyte
        /// is 1024 × 1024 × 1024 = 1073741824. The long type keeps a product such as 4000 ×
        /// Megabyte = 4194304000 from overflowing int.
        /// </summary>
        public const long Gigabyte = 1073741824L;
        /// <summary>
        /// These GUIDs are held as braced, uppercase text, so an ordinal comparison only matches
        /// strings in that exact form.
        /// </summary>
        public const string GuidExpressTrial = "{B3E7A258-B129-11D5-A264-4AB4F8C638FE}";
        public const string GuidFireStar = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}";
        public const string GuidQuickPrint = "{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}";

        /// <summary>
        /// These are the Windows Installer install levels: 0 is the default and valid levels run
        /// from 1 to 65535.
        /// </summary>
        public const int InstallLevelDefault = 0;
        public const int InstallLevelMaximum = 65535;
        public const int InstallLevelMinimum = 1;

        /// <summary>
        /// These match the Windows Installer INSTALLSTATE numbers. Negative values report errors or
        /// states that do not apply, and 0 to 5 are real states. Advertised and Removed share the
        /// value 1, so a state of 1 cannot be told apart by number.
        /// </summary>
        public const int InstallStateAbsent = 2;
        public const int InstallStateAdvertised = 1;
        public const int InstallStateBadConfig = -6;
        public const int InstallStateBroken = 0;
        public const int InstallStateDefault = 5;
        public const int InstallStateIncomplete = -5;
        public const int InstallStateInvalidArg = -2;
        public const int InstallStateLocal = 3;
        public const int InstallStateMoreData = -3;
        public const int InstallStateNotUsed = -7;
        public const int InstallStateRemoved = 1;
        public const int InstallStateSource = 4;
        public const int InstallStateSourceAbsent = -4;
        public const int InstallStateUnknown = -1;

        /// <summary>
        /// These are Windows Installer UI levels. Values 0 to 5 select a level, while 32, 64, 128
        /// and 256 are bit flags ORed onto a level; for example, Basic | HideCancel = 3 | 32 = 35.
        /// </summary>
        public const int InstallUiLevelBasic = 3;
        public const int InstallUiLevelDefault = 1;
        public const int InstallUiLevelEndDialog = 128;
        public const int InstallUiLevelFull = 5;
        public const int InstallUiLevelHideCancel = 32;
        public const int InstallUiLevelNochange = 0;
        public const int InstallUiLevelNone = 2;
        public const int InstallUiLevelProgressonly = 64;
        public const int InstallUiLevelReduced = 4;
        public const int InstallUiLevelSourceResOnly = 256;

        public const string InstallUtilExe = "Microsoft.Net\\Framework\\v2.0.50727\\InstallUtil.exe";

        public const string KeyCurrentVersion = "Software\\Obrefen\\Documents On Demand\\CurrentVersion";
        public const string KeyDirectoryUsage = "Software\\Obrefen\\CalveLor\\Workflow\\DirectoryUsage";
        public const string KeyInstallation = "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation";
        public const string KeyRunOnce = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
        public const string KeyWinLogon = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
        public const string KeyWorkflow = "Software\\Obrefen\\CalveLor\\Workflow";

        public const long Kilobyte = 1024L;

        /// <summary>
        /// These are the LOGON32 logon types and the default provider used with LogonUser.
        /// </summary>
        public const int Logon32LogonBatch = 4;
        public const int Logon32LogonInteractive = 2;
        public const int Logon32LogonNetwork = 3;
        public const int Logon32LogonNetworkCleartext = 8;
        public const int Logon32LogonNewCredentials = 9;
        public const int Logon32LogonService = 5;
        public const int Logon32LogonUnlock = 7;
        public const int Logon32ProviderDefault = 0;

        public const long Megabyte = 1048576L;

        /// <summary>
        /// These are MoveFileEx flags. Each is a power of two so they can be combined; for example,
        /// ReplaceExisting | DelayUntilReboot = 1 | 4 = 5.
        /// </summary>
        public const int MoveFileCopyAllowed = 2;
        public const int MoveFileDelayUntilReboot = 4;
        public const int MoveFileReplaceExisting = 1;
        public const int MoveFileWriteThrough = 8;

        public const string OracleGlobalDbName = "DOCDBS";
        public const string OracleHomeName = "OraHome";
        public const string OracleSid = "ORCL";
        public const string RepositoryHomepage = "RepositoryServiceHome.aspx";

        /// <summary>
        /// These are service start types: 2 starts automatically, 3 on demand and 4 not at all.
        /// </summary>
        public const int ServiceStartAutomatic = 2;
        public const int ServiceStartDisabled = 4;
        public const int ServiceStartManual = 3;

        /// <summary>
        /// These two keys differ only in the Web Server Extensions subkey, 12.0 versus 6.0.
        /// </summary>
        public const string SharePointThreeRegistry = "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0";
        public const string SharePointTwoRegistry = "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0";
        /// <summary>
        /// Equals SHGFP_TYPE_CURRENT, which asks SHGetFolderPath for a folder's current location
        /// rather than its default one.
        /// </summary>
        public const int ShgfpTypeCurrent = 0;

        /// <summary>
        /// No unit is attached to these size figures here.
        /// </summary>
        public const long SizeCpaCps = 50L;
        public const long SizeExpress = 600L;
        public const long SizeInstaller = 10L;
        public const long SizeInstallerStaging = 100L;
        public const long SizeMakeReady = 600L;
        public const long SizeOracleData = 4000L;
        public const long SizeOracleDataUpgrade = 4100L;
        public const long SizeOracleInstall = 1200L;
        public const long SizePrintManagerApp = 250L;
        public const long SizeProcessManager = 700L;
        public const long SizeRemoteClients = 250L;
        public const long SizeRmsServer = 100L;
        public const long SizeSqlExpresStaging = 600L;
        public const long SizeSqlExpress = 325L;

        public const string ValueAcrobatGuid = "PMAppGuidA";
        public const string ValueLicenseLastShown = "LicenseWarningLast";
        public const string ValueLicenseShowWarning = "LicenseShowWarning";
        public const string ValueLocalSupportDir = "LocalSupportDir";
        public const string ValueRunOnceFixedFiles = "RemoveInstallerFixedFiles";
        public const string ValueRunOnceCalveLorDir = "RemoveCalveLorDir";
        public const string ValueRunOnceInstallerTemp = "RemoveInstallerTemp";
        public const string ValueRunOnceRemoveProfile = "RemoveUserProfile";
        public const string ValueRunOnceSourceDirectory = "RemoveInstallerSource";
        public const string ValueRunOnceStaging = "RemoveInstallerStaging";
        public const string ValueUninstall = "Uninstall";

        /// <summary>
        /// These are process base names without an .exe extension.
        /// </summary>
        private static readonly string[] CalveLorApplicationNames =
        {
            "BtSysTray", "NetAgtSt", "WFJobManager", "PrintAdminApp", "WFBuilder", "WFSubmissionClient",
            "NaAdmin", "SecurityCert", "PAdmin", "DPFileManager", "DSMR", "DoMgr", "FFAdminTool", "LibAdmin",
            "LibSearch", "ScanAndPrint", "ServerManager", "XDODDITT", "diag", "fsdiag", "JobManager",
            "TemplateCreationTool", "TemplateUtil", "netagt", "acrotray", "XITE"
        };

        /// <summary>
        /// Short service names are mixed with one display-style name that contains spaces.
        /// </summary>
        private static readonly string[] CalveLorServiceNames =
        {
            "AuthService", "AuthorizationService", "PrinterAdmin", "PAServer", "JMFServer", "WfTaskMgr",
            "WfFolderMonitor", "WfDBServer", "UserManagementService", "Obrefen On-Demand Conversion Service",
            "CalveLorDirectoryServices", "remoteodc", "EZTemplateMgr"
        };

        /// <summary>
        /// These are Windows privilege and logon-right names as used by the LSA account-rights
        /// functions.
        /// </summary>
        private static readonly string[] ServiceAccountRights =
        {
            "SeAssignPrimaryTokenPrivilege", "SeServiceLogonRight", "SeBatchLogonRight",
            "SeNetworkLogonRight", "SeTcbPrivilege"
        };

        /// <summary>
        /// These are the service names of ASP.NET state, SMTP, FTP and IIS components.
        /// </summary>
        private static readonly string[] WindowsServiceNames =
        {
            "aspnetstate", "SMTPSVC", "MSFtpsvc", "ftpsvc", "W3SVC", "IISADMIN"
        };

        /// <summary>
        /// Each property returns the stored array itself, not a copy, so an element changed through
        /// it is seen by every later caller.
        /// </summary>
        public static string[] CalveLorApplications
        {
            get { return CalveLorApplicationNames; }
        }

        public static string[] CalveLorServices
        {
            get { return CalveLorServiceNames; }
        }

        public static string[] WindowsServices
        {
            get { return WindowsServiceNames; }
        }

        public static string[] XdlAdminRights
        {
            get { return ServiceAccountRights; }
        }
    }
}
