/*
 * Collects the installer's fixed values in one internal static class: registry key and value
 * names, relative tool paths, numeric codes and flags, size figures and lists of names. Every
 * member is a compile-time const except four private string arrays, which are read through static
 * properties. Nothing changes at run time and no call order is needed. Because the class is
 * internal, only code in the same assembly reads these members.
 */
namespace Obrefen.CalveLor.Installer.Support
{
    internal static class Constants
    {
        /// <summary>
        /// A relative path with no drive or root, as is InstallUtilExe, so a caller must join it to
        /// a base directory before use.
        /// </summary>
        public const string AspNetRegIisExe = @"Microsoft.Net\Framework\v2.0.50727\aspnet_regiis.exe";

        public const string BootStrapBaseVersion = "9.0.0.0";

        public const string CmsGroupName = "Obrefen CalveLor Copyright Management Service Search Users";

        /// <summary>
        /// 0x0017 is 23 in decimal.
        /// </summary>
        public const int CsidlCommonPrograms = 0x0017;

        /// <summary>
        /// Built from Kilobyte and Megabyte, which are declared further down; the order of const
        /// declarations in a class does not matter, so this evaluates to 1024 × 1,048,576 =
        /// 1,073,741,824.
        /// </summary>
        public const long Gigabyte = Kilobyte * Megabyte;

        public const string GuidExpressTrial = "{B3E7A258-B129-11D5-A264-4AB4F8C638FE}";

        public const string GuidFireStar = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}";

        public const string GuidQuickPrint = "{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}";

        /// <summary>
        /// InstallLevelDefault is 0, which is below InstallLevelMinimum (1), so it lies outside the
        /// Minimum..Maximum range of 1 to 65535.
        /// </summary>
        public const int InstallLevelDefault = 0;

        public const int InstallLevelMaximum = 0xFFFF;

        public const int InstallLevelMinimum = 0x01;

        /// <summary>
        /// Advertised and Removed share the value 1, so a check against one also matches the other;
        /// the negative states run from -1 to -7 without gaps.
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
        /// Values 0 through 5 are base levels, while HideCancel, ProgressOnly, EndDialog and
        /// SourceResOnly are single bits above them, so one can be ORed onto a level without
        /// clashing, e.g. Basic | HideCancel = 0x03 | 0x20 = 0x23.
        /// </summary>
        public const int InstallUiLevelBasic = 0x00000003;

        public const int InstallUiLevelDefault = 0x0000001;

        public const int InstallUiLevelEndDialog = 0x00000080;

        public const int InstallUiLevelFull = 0x00000005;

        public const int InstallUiLevelHideCancel = 0x00000020;

        public const int InstallUiLevelNochange = 0x00000000;

        public const int InstallUiLevelNone = 0x00000002;

        public const int InstallUiLevelProgressonly = 0x00000040;

        public const int InstallUiLevelReduced = 0x00000004;

        public const int InstallUiLevelSourceResOnly = 0x00000100;

        public const string InstallUtilExe = @"Microsoft.Net\Framework\v2.0.50727\InstallUtil.exe";

        /// <summary>
        /// KeyInstallation is this key plus one more segment, and KeyDirectoryUsage extends
        /// KeyWorkflow the same way, so the full string and the parent plus its last segment name
        /// the same key.
        /// </summary>
        public const string KeyCurrentVersion = @"Software\Obrefen\Documents On Demand\CurrentVersion";

        public const string KeyDirectoryUsage = @"Software\Obrefen\CalveLor\Workflow\DirectoryUsage";

        public const string KeyInstallation = @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation";

        public const string KeyRunOnce = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        public const string KeyWinLogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        public const string KeyWorkflow = @"Software\Obrefen\CalveLor\Workflow";

        public const long Kilobyte = 1024;

        // ReSharper disable InconsistentNaming

        public const int Logon32LogonBatch = 4;

        /// <summary>
        /// The logon type codes in this group take the values 2, 3, 4, 5, 7, 8 and 9; no name here
        /// uses 6.
        /// </summary>
        public const int Logon32LogonInteractive = 2;

        public const int Logon32LogonNetwork = 3;

        public const int Logon32LogonNetworkCleartext = 8;

        public const int Logon32LogonNewCredentials = 9;

        public const int Logon32LogonService = 5;

        public const int Logon32LogonUnlock = 7;

        public const int Logon32ProviderDefault = 0;

        // ReSharper restore InconsistentNaming

        public const long Megabyte = Kilobyte * Kilobyte;

        /// <summary>
        /// Each MoveFile value is a distinct bit, so they combine with OR, e.g. ReplaceExisting |
        /// DelayUntilReboot = 0x01 | 0x04 = 0x05.
        /// </summary>
        public const int MoveFileCopyAllowed = 0x02;

        public const int MoveFileDelayUntilReboot = 0x04;

        public const int MoveFileReplaceExisting = 0x01;

        public const int MoveFileWriteThrough = 0x08;

        public const string OracleGlobalDbName = "DOCDBS";

        public const string OracleHomeName = "OraHome";

        public const string OracleSid = "ORCL";

        public const string RepositoryHomepage = "RepositoryServiceHome.aspx";

        /// <summary>
        /// Automatic, Manual and Disabled are 2, 3 and 4, which are not separate bits: ORing them
        /// gives another code or an unnamed one (2 | 3 = 3, 2 | 4 = 6), so one is picked rather
        /// than combined.
        /// </summary>
        public const int ServiceStartAutomatic = 0x2;

        public const int ServiceStartDisabled = 0x4;

        public const int ServiceStartManual = 0x3;

        /// <summary>
        /// Holds 26 names in mixed case (for example diag and netagt), so any code that looks names
        /// up here must decide how it treats case.
        /// </summary>
        private static readonly string[] CalveLorApplicationNames = new[]
        {
            "BtSysTray",
            "NetAgtSt",
            "WFJobManager",
            "PrintAdminApp",
            "WFBuilder",
            "WFSubmissionClient",
            "NaAdmin",
            "SecurityCert",
            "PAdmin",
            "DPFileManager",
            "DSMR",
            "DoMgr",
            "FFAdminTool",
            "LibAdmin",
            "LibSearch",
            "ScanAndPrint",
            "ServerManager",
            "XDODDITT",
            "diag",
            "fsdiag",
            "JobManager",
            "TemplateCreationTool",
            "TemplateUtil",
            "netagt",
            "acrotray",
            "XITE"
        };

        /// <summary>
        /// One entry contains spaces, so these names cannot be split or joined on whitespace.
        /// </summary>
        private static readonly string[] CalveLorServiceNames = new[]
        {
            "AuthService",
            "AuthorizationService",
            "PrinterAdmin",
            "PAServer",
            "JMFServer",
            "WfTaskMgr",
            "WfFolderMonitor",
            "WfDBServer",
            "UserManagementService",
            "Obrefen On-Demand Conversion Service",
            "CalveLorDirectoryServices",
            "remoteodc",
            "EZTemplateMgr"
        };

        /// <summary>
        /// This list is exposed through the XdlAdminRights property, not through a property named
        /// after the field.
        /// </summary>
        private static readonly string[] ServiceAccountRights = new[]
        {
            "SeAssignPrimaryTokenPrivilege",
            "SeServiceLogonRight",
            "SeBatchLogonRight",
            "SeNetworkLogonRight",
            "SeTcbPrivilege"
        };

        private static readonly string[] WindowsServiceNames = new[]
        {
            "aspnetstate",
            "SMTPSVC",
            "MSFtpsvc",
            "ftpsvc",
            "W3SVC",
            "IISADMIN"
        };

        public const int ShgfpTypeCurrent = 0;

        /// <summary>
        /// The size figures carry no unit in this code; SizeOracleDataUpgrade is SizeOracleData
        /// plus 100.
        /// </summary>
        public const long SizeCpaCps = 50;

        public const long SizeExpress = 600;

        public const long SizeInstaller = 10;

        public const long SizeInstallerStaging = 100;

        public const long SizeMakeReady = 600;

        public const long SizeOracleData = 4000;

        public const long SizeOracleDataUpgrade = 4100;

        public const long SizeOracleInstall = 1200;

        public const long SizePrintManagerApp = 250;

        public const long SizeProcessManager = 700;

        public const long SizeRemoteClients = 250;

        public const long SizeRmsServer = 100;

        public const long SizeSqlExpresStaging = 600;

        public const long SizeSqlExpress = 325;

        /// <summary>
        /// The two SharePoint keys differ only in their last path segment, 12.0 against 6.0.
        /// </summary>
        public const string SharePointThreeRegistry = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0";

        public const string SharePointTwoRegistry = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0";

        // ReSharper disable InconsistentNaming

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

        // ReSharper restore InconsistentNaming

        public static string[] CalveLorApplications
        {
            // Each of these properties returns the same array instance on every call, not a copy,
            // so an element a caller overwrites stays changed for every later reader; callers must
            // treat these arrays as read-only.
            get { return Constants.CalveLorApplicationNames; }
        }

        public static string[] CalveLorServices
        {
            get { return Constants.CalveLorServiceNames; }
        }

        public static string[] WindowsServices
        {
            get { return Constants.WindowsServiceNames; }
        }

        public static string[] XdlAdminRights
        {
            get { return Constants.ServiceAccountRights; }
        }
    }
}
