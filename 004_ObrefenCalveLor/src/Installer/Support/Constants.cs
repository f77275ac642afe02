namespace Obrefen.CalveLor.Installer.Support
{
   /// <summary>
   /// Module Constants
   /// </summary>
   internal static class Constants
   {
      /// <summary>
      /// The asp net reg iis exe
      /// </summary>
      public const string AspNetRegIisExe =
         "Microsoft.Net\\Framework\\v2.0.50727\\aspnet_regiis.exe";
      /// <summary>
      /// The boot strap base version
      /// </summary>
      public const string BootStrapBaseVersion = "9.0.0.0";
      /// <summary>
      /// The CMS group name
      /// </summary>
      public const string CmsGroupName = "Obrefen CalveLor Copyright Management Service Search Users";
      /// <summary>
      /// The csidl common programs
      /// </summary>
      public const int CsidlCommonPrograms = 23;
      /// <summary>
      /// The gigabyte
      /// </summary>
      public const long Gigabyte = 1024 * 1024 * 1024;
      /// <summary>
      /// The GUID express trial
      /// </summary>
      public const string GuidExpressTrial = "{B3E7A258-B129-11D5-A264-4AB4F8C638FE}";
      /// <summary>
      /// The GUID fire star
      /// </summary>
      public const string GuidFireStar = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}";
      /// <summary>
      /// The GUID quick print
      /// </summary>
      public const string GuidQuickPrint = "{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}";
      /// <summary>
      /// The install level default
      /// </summary>
      public const int InstallLevelDefault = 0;
      /// <summary>
      /// The install level maximum
      /// </summary>
      public const int InstallLevelMaximum = 65535;
      /// <summary>
      /// The install level minimum
      /// </summary>
      public const int InstallLevelMinimum = 1;
      /// <summary>
      /// The install state absent
      /// </summary>
      public const int InstallStateAbsent = 2;
      /// <summary>
      /// The install state advertised
      /// </summary>
      public const int InstallStateAdvertised = 1;
      /// <summary>
      /// The install state bad config
      /// </summary>
      public const int InstallStateBadConfig = -6;
      /// <summary>
      /// The install state broken
      /// </summary>
      public const int InstallStateBroken = 0;
      /// <summary>
      /// The install state default
      /// </summary>
      public const int InstallStateDefault = 5;
      /// <summary>
      /// The install state incomplete
      /// </summary>
      public const int InstallStateIncomplete = -5;
      /// <summary>
      /// The install state invalid argument
      /// </summary>
      public const int InstallStateInvalidArg = -2;
      /// <summary>
      /// The install state local
      /// </summary>
      public const int InstallStateLocal = 3;
      /// <summary>
      /// The install state more data
      /// </summary>
      public const int InstallStateMoreData = -3;
      /// <summary>
      /// The install state not used
      /// </summary>
      public const int InstallStateNotUsed = -7;
      /// <summary>
      /// The install state removed
      /// </summary>
      public const int InstallStateRemoved = 1;
      /// <summary>
      /// The install state source
      /// </summary>
      public const int InstallStateSource = 4;
      /// <summary>
      /// The install state source absent
      /// </summary>
      public const int InstallStateSourceAbsent = -4;
      /// <summary>
      /// The install state unknown
      /// </summary>
      public const int InstallStateUnknown = -1;
      /// <summary>
      /// The install UI level basic
      /// </summary>
      public const int InstallUiLevelBasic = 3;
      /// <summary>
      /// The install UI level default
      /// </summary>
      public const int InstallUiLevelDefault = 1;
      /// <summary>
      /// The install UI level end dialog
      /// </summary>
      public const int InstallUiLevelEndDialog = 128;
      /// <summary>
      /// The install UI level full
      /// </summary>
      public const int InstallUiLevelFull = 5;
      /// <summary>
      /// The install UI level hide cancel
      /// </summary>
      public const int InstallUiLevelHideCancel = 32;
      /// <summary>
      /// The install UI level nochange
      /// </summary>
      public const int InstallUiLevelNochange = 0;
      /// <summary>
      /// The install UI level none
      /// </summary>
      public const int InstallUiLevelNone = 2;
      /// <summary>
      /// The install UI level progressonly
      /// </summary>
      public const int InstallUiLevelProgressonly = 64;
      /// <summary>
      /// The install UI level reduced
      /// </summary>
      public const int InstallUiLevelReduced = 4;
      /// <summary>
      /// The install UI level source resource only
      /// </summary>
      public const int InstallUiLevelSourceResOnly = 256;
      /// <summary>
      /// The install util exe
      /// </summary>
      public const string InstallUtilExe =
         "Microsoft.Net\\Framework\\v2.0.50727\\InstallUtil.exe";
      /// <summary>
      /// The key current version
      /// </summary>
      public const string KeyCurrentVersion =
         "Software\\Obrefen\\Documents On Demand\\CurrentVersion";
      /// <summary>
      /// The key directory usage
      /// </summary>
      public const string KeyDirectoryUsage =
         "Software\\Obrefen\\CalveLor\\Workflow\\DirectoryUsage";
      /// <summary>
      /// The key installation
      /// </summary>
      public const string KeyInstallation =
         "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation";
      /// <summary>
      /// The key run once
      /// </summary>
      public const string KeyRunOnce =
         "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
      /// <summary>
      /// The key win logon
      /// </summary>
      public const string KeyWinLogon =
         "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
      /// <summary>
      /// The key workflow
      /// </summary>
      public const string KeyWorkflow =
         "Software\\Obrefen\\CalveLor\\Workflow";
      /// <summary>
      /// The kilobyte
      /// </summary>
      public const long Kilobyte = 1024;
      /// <summary>
      /// The logon32 logon batch
      /// </summary>
      public const int Logon32LogonBatch = 4;
      /// <summary>
      /// The logon32 logon interactive
      /// </summary>
      public const int Logon32LogonInteractive = 2;
      /// <summary>
      /// The logon32 logon network
      /// </summary>
      public const int Logon32LogonNetwork = 3;
      /// <summary>
      /// The logon32 logon network cleartext
      /// </summary>
      public const int Logon32LogonNetworkCleartext = 8;
      /// <summary>
      /// The logon32 logon new credentials
      /// </summary>
      public const int Logon32LogonNewCredentials = 9;
      /// <summary>
      /// The logon32 logon service
      /// </summary>
      public const int Logon32LogonService = 5;
      /// <summary>
      /// The logon32 logon unlock
      /// </summary>
      public const int Logon32LogonUnlock = 7;
      /// <summary>
      /// The logon32 provider default
      /// </summary>
      public const int Logon32ProviderDefault = 0;
      /// <summary>
      /// The megabyte
      /// </summary>
      public const long Megabyte = 1024 * 1024;
      /// <summary>
      /// The move file copy allowed
      /// </summary>
      public const int MoveFileCopyAllowed = 0x2;
      /// <summary>
      /// The move file delay until reboot
      /// </summary>
      public const int MoveFileDelayUntilReboot = 0x4;
      /// <summary>
      /// The move file replace existing
      /// </summary>
      public const int MoveFileReplaceExisting = 0x1;
      /// <summary>
      /// The move file write through
      /// </summary>
      public const int MoveFileWriteThrough = 0x8;
      /// <summary>
      /// The oracle global database name
      /// </summary>
      public const string OracleGlobalDbName = "DOCDBS";
      /// <summary>
      /// The oracle home name
      /// </summary>
      public const string OracleHomeName = "OraHome";
      /// <summary>
      /// The oracle sid
      /// </summary>
      public const string OracleSid = "ORCL";
      /// <summary>
      /// The repository homepage
      /// </summary>
      public const string RepositoryHomepage = "RepositoryServiceHome.aspx";
      /// <summary>
      /// The service start automatic
      /// </summary>
      public const int ServiceStartAutomatic = 2;
      /// <summary>
      /// The service start disabled
      /// </summary>
      public const int ServiceStartDisabled = 4;
      /// <summary>
      /// The service start manual
      /// </summary>
      public const int ServiceStartManual = 3;
      /// <summary>
      /// The share point three registry
      /// </summary>
      public const string SharePointThreeRegistry =
         @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0";
      /// <summary>
      /// The share point two registry
      /// </summary>
      public const string SharePointTwoRegistry =
         @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0";
      /// <summary>
      /// The shgfp type current
      /// </summary>
      public const int ShgfpTypeCurrent = 0;
      /// <summary>
      /// The size CPA CPS
      /// </summary>
      public const long SizeCpaCps = 50;
      /// <summary>
      /// The size express
      /// </summary>
      public const long SizeExpress = 600;
      /// <summary>
      /// The size installer
      /// </summary>
      public const long SizeInstaller = 10;
      /// <summary>
      /// The size installer staging
      /// </summary>
      public const long SizeInstallerStaging = 100;
      /// <summary>
      /// The size make ready
      /// </summary>
      public const long SizeMakeReady = 600;
      /// <summary>
      /// The size oracle data
      /// </summary>
      public const long SizeOracleData = 4000;
      /// <summary>
      /// The size oracle data upgrade
      /// </summary>
      public const long SizeOracleDataUpgrade = 4100;
      /// <summary>
      /// The size oracle install
      /// </summary>
      public const long SizeOracleInstall = 1200;
      /// <summary>
      /// The size print manager application
      /// </summary>
      public const long SizePrintManagerApp = 250;
      /// <summary>
      /// The size process manager
      /// </summary>
      public const long SizeProcessManager = 700;
      /// <summary>
      /// The size remote clients
      /// </summary>
      public const long SizeRemoteClients = 250;
      /// <summary>
      /// The size RMS server
      /// </summary>
      public const long SizeRmsServer = 100;
      /// <summary>
      /// The size SQL expres staging
      /// </summary>
      public const long SizeSqlExpresStaging = 600;
      /// <summary>
      /// The size SQL express
      /// </summary>
      public const long SizeSqlExpress = 325;
      /// <summary>
      /// The value acrobat GUID
      /// </summary>
      public const string ValueAcrobatGuid = "PMAppGuidA";
      /// <summary>
      /// The value license last shown
      /// </summary>
      public const string ValueLicenseLastShown = "LicenseWarningLast";
      /// <summary>
      /// The value license show warning
      /// </summary>
      public const string ValueLicenseShowWarning = "LicenseShowWarning";
      /// <summary>
      /// The value local support dir
      /// </summary>
      public const string ValueLocalSupportDir = "LocalSupportDir";
      /// <summary>
      /// The value run once fixed files
      /// </summary>
      public const string ValueRunOnceFixedFiles = "RemoveInstallerFixedFiles";
      /// <summary>
      /// The value run once calvelor dir
      /// </summary>
      public const string ValueRunOnceCalveLorDir = "RemoveCalveLorDir";
      /// <summary>
      /// The value run once installer temporary
      /// </summary>
      public const string ValueRunOnceInstallerTemp = "RemoveInstallerTemp";
      /// <summary>
      /// The value run once remove profile
      /// </summary>
      public const string ValueRunOnceRemoveProfile = "RemoveUserProfile";
      /// <summary>
      /// The value run once source directory
      /// </summary>
      public const string ValueRunOnceSourceDirectory = "RemoveInstallerSource";
      /// <summary>
      /// The value run once staging
      /// </summary>
      public const string ValueRunOnceStaging = "RemoveInstallerStaging";
      /// <summary>
      /// The value uninstall
      /// </summary>
      public const string ValueUninstall = "Uninstall";

      /// <summary>
      /// The calvelor applications
      /// </summary>
      private static readonly string[] CalveLorApplicationNames = {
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
      /// The calvelor services
      /// </summary>
      private static readonly string[] CalveLorServiceNames = {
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
      /// The service account rights
      /// </summary>
      private static readonly string[] ServiceAccountRights = {
         "SeAssignPrimaryTokenPrivilege",
         "SeServiceLogonRight",
         "SeBatchLogonRight",
         "SeNetworkLogonRight",
         "SeTcbPrivilege"
      };

      /// <summary>
      /// The windows services
      /// </summary>
      private static readonly string[] WindowsServiceNames = {
         "aspnetstate",
         "SMTPSVC",
         "MSFtpsvc",
         "ftpsvc",
         "W3SVC",
         "IISADMIN"
      };

      /// <summary>
      /// Gets the calvelor applications.
      /// </summary>
      /// <value>The calvelor applications.</value>
      public static string[] CalveLorApplications
      {
         // This returns the one shared array of 26 application names, so callers must not write
         // into it. The entries have no file extension and no path. Their casing is mixed (for
         // example "netagt" next to "NetAgtSt"), so any comparison against them needs to decide on
         // case sensitivity deliberately. The order carries no meaning that this class relies on,
         // but a caller that loops over the list in order will act on the entries in that order.
         get { return CalveLorApplicationNames; }
      }

      /// <summary>
      /// Gets the calvelor services.
      /// </summary>
      /// <value>The calvelor services.</value>
      public static string[] CalveLorServices
      {
         // This returns the shared array of 13 service names, not a copy. One entry contains
         // spaces and a hyphen, so any code that puts these names on a command line must quote
         // them. Adding or removing a name here affects every caller at once, because nothing else
         // in this class lists the suite's services.
         get { return CalveLorServiceNames; }
      }

      /// <summary>
      /// Gets the windows services.
      /// </summary>
      /// <value>The windows services.</value>
      public static string[] WindowsServices
      {
         // This returns the shared array of related Windows service names, not a copy. These are
         // standard Windows service names: aspnetstate is the ASP.NET state service, and the other
         // five belong to IIS (web, admin, SMTP, and the two FTP service names). Both "MSFtpsvc"
         // and "ftpsvc" are listed because different IIS versions register FTP under different
         // names, so on a given machine usually only one of them exists. Code that looks up each
         // name must therefore handle a service that is not installed without treating it as an
         // error.
         get { return WindowsServiceNames; }
      }

      /// <summary>
      /// Gets the XDL admin rights.
      /// </summary>
      /// <value>The XDL admin rights.</value>
      public static string[] XdlAdminRights
      {
         // The property name and the backing field name differ, but both refer to the same array.
         // The five entries are Windows account right and privilege names: SeServiceLogonRight,
         // SeBatchLogonRight and SeNetworkLogonRight are logon rights, and the other two are
         // privileges. They must keep the exact spelling and casing Windows defines, because an
         // unknown name does not match any right. Every call returns the same array instance, not
         // a copy, so a caller that writes into it changes the list for every later caller in the
         // process. Treat the result as read-only.
         get { return ServiceAccountRights; }
      }
   }
}
