/*
 * Runs the installer's first wizard page. When the page becomes active it disables the wizard
 * buttons and starts a background worker. The worker reads the controller INI file, takes the
 * package version from the assembly's BuildInfoAttribute, looks for earlier or conflicting
 * installations and picks between new install, reinstall and upgrade. It then runs the
 * prerequisite checks in a fixed order and stores their results in the GlobalData singleton.
 * Checks report through success lines in the page's list view and through records in the shared
 * StatusCode.Instance.StatusRecords list. When the worker ends, FinalizeWork sets
 * StatusCode.Instance.Code on the UI thread, restores the buttons and presses Next automatically.
 */
namespace Obrefen.CalveLor.Installer
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    using Microsoft.Win32;

    using Obrefen.CalveLor.Installer.Properties;
    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;

    /// <summary>
    /// Show welcome banner, verify prerequisites.
    /// </summary>
    public sealed class Initialization : WizardBannerPage
    {
        /// <summary>
        /// Lets ShowSuccessMessage call itself again on the UI thread when it is reached from the
        /// background worker.
        /// </summary>
        private delegate void ShowSuccessMessageCallback(string text);
        /// <summary>
        /// Lets InitializationWorkerRunWorkerCompleted post FinalizeWork to the UI thread with
        /// BeginInvoke when it is not already on it.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        /// <summary>
        /// Each value is a second index into the table in IsOptionRequired, so the numbers must
        /// stay in step with that table's column order.
        /// </summary>
        private enum OptionsIndex
        {
            InternetInformationService                  = 0,

            Acrobat                                     = 1,
        }

        /// <summary>
        /// GlobalData.Instance holds the results of this page's work: versions, install mode,
        /// install directory, INI values and the IIS, Acrobat and SharePoint findings.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Initialization"/> class.
        /// </summary>
        public Initialization()
        {
            // initialize all custom installer objects as well
            this.InitializeComponent();

            // The list is display-only: no column reordering, label editing, check boxes or
            // sorting. It takes the page's background colour so the entries read like plain text
            // on the page.
            this.listView1.AllowColumnReorder = false;
            this.listView1.BackColor = this.BackColor;
            this.listView1.CheckBoxes = false;
            this.listView1.FullRowSelect = false;
            this.listView1.GridLines = false;
            this.listView1.LabelEdit = false;
            this.listView1.Sorting = SortOrder.None;
            this.listView1.View = View.List;
            // ShowSuccessMessage adds every item with image index 3, which refers to this
            // StatusCode image list.
            this.listView1.SmallImageList = StatusCode.Instance.ImageList16;

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Looks up whether a configuration may be installed on a Windows product. The
        /// configuration gives the first index and the product the second. Example: StandaloneRms
        /// maps to 2 and Windows10 to 0, and table[2, 0] is false. PrintManagerApp maps to 3, and
        /// both entries of that row are true. Both mapping helpers throw InstallerException for
        /// values they do not list.
        /// </summary>
        internal bool IsPlatformSupported(GlobalData.Config config, GlobalData.WindowsProduct operatingSystem)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            int column = ConfigurationToColumnIndex(config);
            int row = PlatformToRowIndex(operatingSystem);
            this.log.WriteLine("Indices Config: {0},  operatingSystems {1}", column, row);

            // The first index follows ConfigurationToColumnIndex (MakeReady, Express,
            // StandaloneRms, PrintManagerApp). The second follows PlatformToRowIndex (Windows 8
            // and 10, then Server 2012 and 2016). So MakeReady and Express are allowed only on the
            // client products, StandaloneRms only on the servers, and PrintManagerApp on both.
            bool[,] table = new bool[4, 2] 
            { 
                { true,  false},
                { true,  false},
                { false, true },
                { true,  true},
            };

            bool result = table[column, row];
            this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Result = " + result);

            return result;
        }

        /// <summary>
        /// Maps a configuration to the first index of the tables in IsPlatformSupported and
        /// IsOptionRequired, so this order must match the rows of both tables. A configuration not
        /// listed throws InstallerException. Both callers run on the background worker, so that
        /// exception ends the worker with an error and the result Failed.
        /// </summary>
        private static int ConfigurationToColumnIndex(GlobalData.Config config)
        {
            int column;
            switch (config)
            {
                case GlobalData.Config.MakeReady:
                    column = 0;
                    break;
                case GlobalData.Config.Express:
                    column = 1;
                    break;
                case GlobalData.Config.StandaloneRms:
                    column = 2;
                    break;
                case GlobalData.Config.PrintManagerApp:
                    column = 3;
                    break;
                default:
                    throw new InstallerException("Unknown Configuration");
            }

            return column;
        }

        /// <summary>
        /// Groups the four listed Windows products into two indices: Windows8 and Windows10 share
        /// 0, Server2012 and Server2016 share 1. Any other product throws InstallerException.
        /// </summary>
        private static int PlatformToRowIndex(GlobalData.WindowsProduct platform)
        {
            int row;
            switch (platform)
            {
                case GlobalData.WindowsProduct.Windows8:
                case GlobalData.WindowsProduct.Windows10:
                    row = 0;
                    break;
                case GlobalData.WindowsProduct.Server2012:
                case GlobalData.WindowsProduct.Server2016:
                    row = 1;
                    break;
                default:
                    throw new InstallerException(MethodInfo.GetCurrentMethod() + " Unknown Operating System Product");
            }

            return row;
        }

        /// <summary>
        /// Checks for previous installations of the same software.
        /// </summary>
        /// <returns>Return true if another installation is already present which cannot be upgraded.</returns>
        private bool AnotherVersionAlreadyInstalledThatWeDoNotKnowHowToUpgrade()
        {
            // Returns true when any blocking condition is found: the installed version is newer
            // than this package, the saved configuration differs from the current one, the product
            // behind the QuickPrint code is installed, or an FFPM install path is in the registry.
            // Each condition adds its own Error record, so several can be listed together. The
            // method also stores PreviousVersion, which CheckChangeInstallationMode reads next on
            // the worker.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Check for CalveLor installation
            bool cannotUpgrade = false;
            this.log.WriteLine(@"Checking Registry: HKLM Software\Obrefen\Documents On Demand\CurrentVersion\Installation");
            // A value that is not a string becomes null through the 'as' cast. Null and empty both
            // skip every version and configuration test in the block below.
            this.data.PreviousVersion = this.utils.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "Version",
                string.Empty) as string;

            // A non-empty version marks an earlier installation of this product. The version
            // comparisons and the configuration match below run only in that case.
            if (!string.IsNullOrEmpty(this.data.PreviousVersion))
            {
                // CalveLor was installed 
                this.log.WriteLine("CalveLor Version Installed: " + this.data.PreviousVersion);

                // get the attribute value for version from this assembly
                BuildInfoAttribute bia =
                    (BuildInfoAttribute)Attribute.GetCustomAttribute(
                        Assembly.GetExecutingAssembly(), typeof(BuildInfoAttribute));

                // In bootstrap retrofit mode Version keeps the value already taken from the base
                // install disk. Otherwise it is refreshed from this assembly's BuildInfoAttribute,
                // the same source GetVersionFromBuildInfoAttribute uses.
                if (!GlobalData.Instance.BootstrapRetrofitMode)
                {
                    this.data.Version = bia.Identifier;
                }

                // Check if version is compatible
                int packageVersion = 0;
                // Only the first dot-separated part of each version is parsed here. A parse
                // failure is logged and leaves the number at 0, so the range test below simply
                // fails to match instead of failing the worker.
                int installedVersion = 0;

                try
                {
                    packageVersion = Convert.ToInt32(this.data.Version.Split('.')[0].Trim(), CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    this.log.WriteLine("INFO: Unable to obtain current version number.");
                    this.log.WriteLine("INFO: {0}", e.Message);
                }

                try
                {
                    if (null != this.data.PreviousVersion)
                    {
                        installedVersion = Convert.ToInt32(this.data.PreviousVersion.Split('.')[0].Trim(), CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("INFO: Unable to obtain previous version number.");
                    this.log.WriteLine("INFO: {0}", e.Message);
                }

                this.log.WriteLine("Installing CalveLor Version: " + this.data.Version);

                // The newer-version test uses the full strings and is the only version test here
                // that blocks. The major-number range test below only writes a log line.
                if (this.IsInstalledVersionNewer(this.data.PreviousVersion, this.data.Version))
                {
                    cannotUpgrade = true;
                    this.log.WriteLine("Can not upgrade. Installed version is newer.");
                    StatusCode.Instance.StatusRecords.Add(
                        new StatusCode.StatusRecord(StatusCode.Icon.Error,
                        Resources.IDS_INIT_INSTALLEDNEWER,
                        Resources.IDS_INIT_INSTALLEDNEWER_ACTION,
                        true));
                }
                else if ((installedVersion == packageVersion) ||
                         (installedVersion == packageVersion - 1) ||
                         (installedVersion == packageVersion - 2))
                {
                    // Reached when the installed major equals the package major or is one or two
                    // below it. For example, package major 8 accepts installed 8, 7 or 6. A wider
                    // gap falls through without a log line and without a record.
                    this.log.WriteLine("Found compatible version: " + this.data.PreviousVersion);
                }


                // Runs whenever a previous version exists, whatever the version outcome. A newer
                // installed version and a configuration mismatch can therefore both be reported.
                if (this.data.Configuration != this.data.PreviousConfiguration)
                {
                    cannotUpgrade = true;
                    this.log.WriteLine("Current and Previous configuration does not match! Can Not Upgrade");
                    StatusCode.Instance.StatusRecords.Add(
                        new StatusCode.StatusRecord(StatusCode.Icon.Error,
                        Resources.IDS_INIT_MISMATCH,
                        Resources.IDS_INIT_MISMATCH_ACTION,
                        true));
                }
            }

            // Check for QuickPrint installation
            const string QuickPrintProductUpgradeCode = "{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}";
            // Only a state equal to Constants.InstallStateDefault counts as installed here. Any
            // other returned state lets this check pass.
            int state = NativeMethods.MsiQueryProductState(QuickPrintProductUpgradeCode);
            if (state == Constants.InstallStateDefault)
            {
                this.log.WriteLine("QuickPrint Installed: Can not upgrade Quick print.");
                cannotUpgrade = true;
                StatusCode.Instance.StatusRecords.Add(
                    new StatusCode.StatusRecord(StatusCode.Icon.Error,
                    Resources.IDS_INIT_QUICKPRINTINSTALLED,
                    Resources.IDS_INIT_QUICKPRINTINSTALLED_ACTION,
                    true));

            }

            // check for previous installation of FFPM Lite
            string ffpmpath = this.utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\FFPM", @"InstallPath", string.Empty) as string;
            // Any non-empty InstallPath value under the FFPM key blocks the install. The path is
            // not checked on disk.
            if (!string.IsNullOrEmpty(ffpmpath))
            {
                this.log.WriteLine("Found FFPM Lite on this machine: {0}", ffpmpath);
                this.log.WriteLine("Cannot install because FFPM Lite was found.");
                cannotUpgrade = true;
                StatusCode.Instance.StatusRecords.Add(
                    new StatusCode.StatusRecord(StatusCode.Icon.Error,
                    Resources.IDS_INIT_FFMPLITEINSTALLED,
                    Resources.IDS_INIT_FFMPLITEINSTALLED_ACTION,
                    true));

            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            // Every branch above that adds an Error record also sets cannotUpgrade, so a true
            // result always comes with at least one record in StatusRecords.
            return cannotUpgrade;
        }

        private void CheckAcrobat()
        {
            // Stores in AcrobatRequired whether the configuration needs Acrobat, then checks for
            // it only when required. A missing Acrobat becomes a Warning record with false as the
            // last argument, while the blocking records elsewhere pass true.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.data.AcrobatRequired = this.IsOptionRequired(this.data.Configuration, OptionsIndex.Acrobat);
            if (this.data.AcrobatRequired)
            {
                if (!this.utils.IsAcrobatInstalled())
                {
                    this.log.WriteLine("Prerequisite Missing: Error: Acrobat not installed.");
                    // The fixed version text is passed into the resource string as a format
                    // argument. The success line below uses the same text, so both messages name
                    // the same version.
                    StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Warning, string.Format(CultureInfo.CurrentUICulture, Resources.IDS_INIT_ACROBAT_INFO, "9.3.2"), Resources.IDS_INIT_ACROBAT_INFO_ACTION, false));
                }
                else
                {
                    this.ShowSuccessMessage(string.Format(CultureInfo.CurrentUICulture, Resources.IDS_INIT_ACROBAT_OK, "9.3.2"));
                }
            }
            else
            {
                this.log.WriteLine("INFO: Skipping Acrobat installation check for configuration {0}.", this.data.Configuration);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CheckAdminstrativeUser()
        {
            // Adds an Error record when the current token is not in the Administrators role. Adds
            // a second Error record when the account name contains GlobalData's
            // XdlAdminAccountName. Both checks run, so both records can appear together.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // Without an identity the method returns early, with no record, no success line and no
            // trace exit entry.
            if (null == identity)
            {
                return;
            }

            // IsInRole tests the groups carried by the current token. Under UAC a non-elevated
            // administrator token does not carry the Administrators role, so that case also gets
            // the Error record.
            var principal = new WindowsPrincipal(identity);
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                this.log.WriteLine("Prerequisite Missing: No Administrative Rights");
                StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, Resources.IDS_INIT_ADMINISTRATOR_FAIL, Resources.IDS_INIT_LOGON_ADMIN, true));
            }
            else
            {
                this.ShowSuccessMessage(Resources.IDS_INIT_ADMINISTRATOR);
            }

            // if the current user is the account in GlobalData.XdlAdminAccountName disable the next button.
            if (identity.Name.ToUpperInvariant().Contains(this.data.XdlAdminAccountName.ToUpperInvariant()))
            {
                this.log.WriteLine("Prerequisite Missing: Logged on as XDL_ADMIN.");
                StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, Resources.IDS_INIT_XDLADMIN_LOGGEDON, Resources.IDS_INIT_LOGON_ADMIN, true));
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CheckChangeInstallationMode()
        {
            // Chooses Reinstall or Upgrade from the major and minor parts of the package and
            // installed versions, and leaves InstallationMode at Install when neither applies. The
            // worker calls it only while the mode is still Install, after PreviousVersion has been
            // filled in. Each parse or decision error is logged and rethrown, which ends the
            // worker with an error and the result Failed.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            int packageVersionMajor;
            int packageVersionMinor;

            try
            {
                // Both parts come from the normalized string. If that string has no dot, index [1]
                // throws IndexOutOfRangeException, which the catch logs and rethrows; 'throw;'
                // keeps the original stack trace.
                string normalizedPackageVersion = this.utils.NormalizeVersionString(this.data.Version);
                packageVersionMajor = Convert.ToInt32(normalizedPackageVersion.Split('.')[0].Trim(), CultureInfo.InvariantCulture);
                packageVersionMinor = Convert.ToInt32(normalizedPackageVersion.Split('.')[1].Trim(), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: Unable to obtain convert Version string to number.");
                this.log.WriteLine("ERROR: {0}", e.Message);
                this.log.WriteLine(e.ToString());
                throw;
            }

            int installedVersionMajor;
            int installedVersionMinor;

            try
            {
                // No previous version is treated as 0.0. Null is replaced by an empty string so
                // later readers of PreviousVersion get a non-null value.
                if (string.IsNullOrEmpty(this.data.PreviousVersion))
                {
                    this.data.PreviousVersion = string.Empty;
                    installedVersionMajor = 0;
                    installedVersionMinor = 0;
                }
                else
                {
                    string normalizedInstalledVersion = this.utils.NormalizeVersionString(this.data.PreviousVersion);
                    installedVersionMajor = Convert.ToInt32(normalizedInstalledVersion.Split('.')[0].Trim(), CultureInfo.InvariantCulture);
                    installedVersionMinor = Convert.ToInt32(normalizedInstalledVersion.Split('.')[1].Trim(), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: Unable to obtain convert Previous Version string to number.");
                this.log.WriteLine("ERROR: {0}", e.Message);
                this.log.WriteLine(e.ToString());
                throw;
            }

            try
            {
                // If same version, check if same configuration
                if ((installedVersionMajor == packageVersionMajor) && (installedVersionMinor == packageVersionMinor))
                {
                    // Matching major and minor counts as a reinstall regardless of any later
                    // version parts.
                    this.log.WriteLine("Reinstalling version: " + this.data.Version);
                    this.data.InstallationMode = GlobalData.InstallMode.Reinstall;
                }
                else if ((installedVersionMajor == packageVersionMajor) && (installedVersionMinor < packageVersionMinor))
                {
                    // Example: installed 6.1 and package 6.3 have the same major and a lower
                    // installed minor, so the mode is Upgrade. Installed 6.3 against package 6.1
                    // does not match here.
                    this.log.WriteLine("Minor version upgrade: " + this.data.PreviousVersion);
                    this.data.InstallationMode = GlobalData.InstallMode.Upgrade;
                }
                else if (((packageVersionMajor - installedVersionMajor) == 1) && (0 == packageVersionMinor))
                {
                    // A step of exactly one major is an upgrade only into a .0 release. Installed
                    // 5.4 to package 6.0 upgrades; installed 5.4 to 6.1, or installed 4.x to 6.0,
                    // does not match this branch.
                    this.log.WriteLine("Upgrade from version: " + this.data.PreviousVersion);
                    this.data.InstallationMode = GlobalData.InstallMode.Upgrade;
                }
                else if (this.data.InstallationMode == GlobalData.InstallMode.Install)
                {
                    // Cases not matched above end here while the mode is still Install. Example:
                    // no previous version (0.0) against package 6.2 matches none of the branches
                    // and only logs a new install. The mode stays unchanged.
                    this.log.WriteLine("Installing new.");
                }
                else
                {
                    // Reached only when the mode is no longer Install. GlobalData is dumped to the
                    // log before the InstallerException, which the surrounding catch logs again
                    // and rethrows.
                    this.log.WriteLine("Error determining InstallMode and product versions.");
                    this.data.DumpGlobalData(this.log);
                    throw new InstallerException("Unknown CalveLor Version or InstallMode");
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine(e.Message);
                this.log.WriteLine(e.ToString());
                throw;
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CheckDotNetFramework()
        {
            // Only adds the .NET success line; this method adds no record.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.ShowSuccessMessage(Resources.IDS_INIT_DOT_NET);
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CheckInternetInformationServices()
        {
            // Runs only when IsOptionRequired marks IIS as needed, which is true for MakeReady,
            // StandaloneRms and PrintManagerApp. When IIS is missing, make-ready configurations
            // that asked for IIS are switched to run without it and get a warning, and
            // PrintManagerApp gets a warning. Any other configuration gets a blocking Error
            // record.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            if (this.IsOptionRequired(this.data.Configuration, OptionsIndex.InternetInformationService))
            {
                if (this.utils.IsInternetInformationServerInstalled())
                {
                    this.log.WriteLine("IIS is installed and configured for CalveLor.");
                    this.ShowSuccessMessage(Resources.IDS_INIT_IIS_OK);
                }
                else
                {
                    // special case for FFPM express install path.
                    // This message should show when IIS is not installed 
                    if (this.data.IsAMakereadyConfig)
                    {
                        // MakereadyWithIis comes from the MakereadyWithIIS INI key read in
                        // ReadControllerIniSecondPass. When it is already false, a missing IIS
                        // produces neither a message box nor a record.
                        if (this.data.MakereadyWithIis)
                        {
                            // not installed but optional
                            this.data.MakereadyWithIis = false;

                            // The flag in GlobalData is cleared before the user is told. The
                            // record added next is a Warning with false as its last argument.
                            this.ShowMessageBox(Resources.IDS_INIT_NO_IIS_MR, this.data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Warning, Resources.IDS_INIT_IIS_NOTFOUND, Resources.IDS_INIT_IIS_NOTFOUND_ACTION, false));
                        }
                    }
                    else
                    {
                        if (this.data.Configuration == GlobalData.Config.PrintManagerApp)
                        {
                            this.ShowMessageBox(Resources.IDS_INIT_NO_IIS_FFPMAPP, this.data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Warning, Resources.IDS_INIT_IIS_NOTFOUND, Resources.IDS_INIT_IIS_NOTFOUND_ACTION, false));
                        }
                        else
                        {
                            // Passes true as the last argument, unlike the two warning branches
                            // above.
                            StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, Resources.IDS_INIT_IIS_NOTFOUND, Resources.IDS_INIT_IIS_NOTFOUND_ACTION, true));
                        }
                    }
                }
            }
            else
            {
                this.log.WriteLine("Iis is not required for CalveLor");
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private int CheckOperatingSystem()
        {
            // Rejects Home and Starter editions outright, logs the service pack, reports the
            // detected Windows product, then asks IsPlatformSupported about the configuration. The
            // Home/Starter path returns StatusCode.Failed, which makes the caller skip the
            // remaining checks. Otherwise the result is Success only if the platform is supported
            // and StatusRecords is empty. That list also holds records from the earlier
            // administrator and running-installer checks.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Early exit checking for a Windows Home edition OS
            if (this.data.OperatingSystemEdition.ToUpperInvariant().Contains("HOME")
                || this.data.OperatingSystemEdition.ToUpperInvariant().Contains("STARTER"))
            {
                this.log.WriteLine("ERROR: Windows Home and Starter editions are not supported.");
                // Clearing the list drops records from the earlier checks, so the edition error is
                // the only one listed.
                StatusCode.Instance.StatusRecords.Clear();
                StatusCode.Instance.StatusRecords.Add(
                    new StatusCode.StatusRecord(
                        StatusCode.Icon.Error,
                        Resources.IDS_INIT_NOHOMEEDITION,
                        Resources.IDS_INIT_NOHOMEEDITION_ACTION,
                        true));

                this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Exiting early, Home Edition Found");
                return StatusCode.Failed;
            }

            this.GetServicePackVersion();

            // Check if this platform is something we can install on.
            switch (this.data.OperatingSystem)
            {
                case GlobalData.WindowsProduct.Windows8:
                    this.ShowSuccessMessage(Resources.IDS_INIT_OSWIN8);
                    break;
                case GlobalData.WindowsProduct.Windows10:
                    this.ShowSuccessMessage(Resources.IDS_INIT_OSWIN10);
                    break;
                case GlobalData.WindowsProduct.Server2012:
                    this.ShowSuccessMessage(Resources.IDS_INIT_OS2012);
                    break;
                case GlobalData.WindowsProduct.Server2016:
                    this.ShowSuccessMessage(Resources.IDS_INIT_OS2016);
                    break;

                default:
                    // shouldn't get here but check for code completeness.
                    if (StatusCode.Instance.StatusRecords.Count > 0)
                    {
                        // Earlier records are cleared so the unsupported-OS error stands alone.
                        // Execution still continues to the 64-bit and platform-table checks below.
                        StatusCode.Instance.StatusRecords.Clear();
                    }

                    StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error,
                                                                                   Resources.IDS_INIT_OSNOTSUPPORTED,
                                                                                   Resources.IDS_INIT_OSNOTSUPPORTED_ACTION,
                                                                                   true));
                    this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Early Exit: Bad OS");
                    break;
            }

            // Only logged; nothing below depends on the result.
            if (this.utils.Is64BitSystem())
            {
                this.log.WriteLine("INFO: 64 bit Operating System Detected.");
            }

            bool supportedPlatform = this.IsPlatformSupported(this.data.Configuration, this.data.OperatingSystem);

            if (supportedPlatform)
            {
                this.log.WriteLine("Installing {0} config on {1}", this.data.Configuration, this.data.OperatingSystem);
            }
            else
            {
                this.log.WriteLine("WARN: Unsupported operating system: {0} config on {1}", this.data.Configuration, this.data.OperatingSystem);
                // An unsupported pairing adds a Warning record with false as the last argument,
                // like the other warning records in this class.
                StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Warning, Resources.IDS_INIT_OSNOTSUPPORTED, Resources.IDS_INIT_OSNOTSUPPORTED_WARN, false));
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());

            // Example: Express on Server2016 reads table[1, 1], which is false, so a warning is
            // added and the result is PrerequisitesMissing. PrintManagerApp on Windows10 with no
            // earlier records gives Success.
            return supportedPlatform && (StatusCode.Instance.StatusRecords.Count == 0)
                       ? StatusCode.Success
                       : StatusCode.PrerequisitesMissing;
        }

        private void CheckOtherInstallersRunning()
        {
            // Adds a blocking Error record when IsAnotherInstallerRunning finds an msiexec
            // process, otherwise lists the success line.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            if (this.IsAnotherInstallerRunning())
            {
                this.log.WriteLine("Prerequisite Missing: Another Installer is running.");
                StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, Resources.IDS_INIT_ANOTHERINSTALL_FAIL, Resources.IDS_INIT_ANOTHERINSTALL_ACTION, true));
            }
            else
            {
                this.ShowSuccessMessage(Resources.IDS_INIT_ANOTHERINSTALL);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Step through all install prerequisite checks and report status.
        /// </summary>
        private void CheckPrerequisites()
        {
            // Order matters here. The short-name check runs first; if it fails, the whole sequence
            // ends and its single record is all that is shown. The administrator and
            // running-installer checks come before the mode-dependent checks, so they also run in
            // Remove mode.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Check for approriate Windows support so we do not enable files incorrectly
            if (this.CheckShortFileName() != StatusCode.Success)
            {
                this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Short File Name not enabled.");
                return;
            }

            // The following checks are valid to perform even if the 
            // language pack has not been installed because none of 
            // the strings have placeholder values in them.
            this.CheckAdminstrativeUser();
            this.CheckOtherInstallersRunning();

            this.CheckPrerequisitesForInstallReinstallUpgrade();

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CheckPrerequisitesForInstallReinstallUpgrade()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // In Remove mode only the short-name, administrator and running-installer checks
            // apply. The operating system, .NET, IIS, Acrobat and SharePoint checks are skipped.
            if (this.data.InstallationMode == GlobalData.InstallMode.Remove)
            {
                this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Remove mode - Skipping Checks.");
                return;
            }

            // Only the Home/Starter result, Failed, stops the sequence here. PrerequisitesMissing
            // from an unsupported platform still lets the remaining checks run and add their own
            // lines.
            if (CheckOperatingSystem() == StatusCode.Failed)
            {
                this.log.TraceExit(MethodInfo.GetCurrentMethod(), "CheckOperatingSystem() == StatusCode.Failed");
                return;
            }

            this.CheckDotNetFramework();
            this.CheckInternetInformationServices();
            this.CheckAcrobat();
            this.CheckSharePoint();
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CheckSharePoint()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // IsSharePointInstalled returns 0, 2 or 3, and that number is stored in
            // SharePointFound as is, with 0 meaning none was found.
            int major = this.IsSharePointInstalled();
            if (major == 0)
            {
                this.log.WriteLine("SharePoint was not detected on this machine.");
                this.data.SharePointFound = 0;
            }
            else
            {
                this.log.WriteLine("SharePoint version {0} was detected on this machine.", major.ToString(CultureInfo.InvariantCulture));
                this.ShowSuccessMessage(Resources.IDS_INIT_SHAREPOINT_FOUND);
                this.data.SharePointFound = major;
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private int CheckShortFileName()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // NtfsDisable8dot3NameCreation is read with -1 as the default, so a missing value
            // falls into the default branch. Values 0 and 2 pass. Any other value rewrites the
            // setting to 0, clears every earlier record, puts the short-name error first, flags a
            // reboot and returns PrerequisitesMissing.
            int result = StatusCode.Success;
            switch ((int)this.utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Control\FileSystem", @"NtfsDisable8dot3NameCreation", -1))
            {
                case 0:
                case 2:
                    break;
                default:
                    this.log.WriteLine("ERROR: Short file names are not enabled.");
                    // The registry setting is written at once, and RebootRequired is set alongside
                    // it in GlobalData.
                    this.utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Control\FileSystem", @"NtfsDisable8dot3NameCreation", 0);
                    StatusCode.Instance.StatusRecords.Clear();
                    StatusCode.Instance.StatusRecords.Insert(0, new StatusCode.StatusRecord(StatusCode.Icon.Error, Resources.IDS_INIT_8DOT3, Resources.IDS_INIT_8DOT3_ACTION, true));
                    this.data.RebootRequired = true;
                    result = StatusCode.PrerequisitesMissing;
                    break;
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        private void CheckTerminalServices()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CreateInstallerFilesDirectory()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            // Creates InstallerFilesDirectory only when it is absent. Any failure is logged and
            // wrapped in InstallerException, which ends the background worker with an error and
            // the result Failed.
            try
            {
                if (!Directory.Exists(this.data.InstallerFilesDirectory))
                {
                    Directory.CreateDirectory(this.data.InstallerFilesDirectory);
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("ERROR: Exception creating Installation Files Directory: " + e);
                throw new InstallerException("Exception creating Installation Files Directory", e);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs on the UI thread. Canceled and Failed are stored in StatusCode.Instance.Code and
        /// the wizard is sent to the Finish page; any other value is stored as Success. In every
        /// case the page then waits two seconds, offers Next and Cancel again, enables the buttons,
        /// resets the cursor and presses Next.
        /// </summary>
        private void FinalizeWork(int result)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            switch (result)
            {
                case StatusCode.Canceled:
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    this.SetActivePage("Finish");
                    break;
                case StatusCode.Failed:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    this.SetActivePage("Finish");
                    break;
                default:
                    StatusCode.Instance.Code = StatusCode.Success;
                    break;
            }

            // The sleep blocks the UI thread for two seconds, which keeps the last status lines on
            // screen before the page moves on.
            System.Threading.Thread.Sleep(2000);

            this.SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);
            this.EnableAllWizardButtons(true);
            this.Cursor = Cursors.Default;

            this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Pressing NEXT Button");
            // Next is pressed without user input, including after SetActivePage("Finish") above.
            this.PressButton(WizardButtons.Next);
        }

        /// <summary>
        /// Gets service pack version for the Windows platform using WMI.
        /// </summary>
        /// <returns> Returns Service Pack Number.</returns>
        private int GetServicePackVersion()
        {
            // Queries WMI Win32_OperatingSystem and parses ServicePackMajorVersion and
            // ServicePackMinorVersion. If several objects are returned, the last one wins. The
            // bare catch resets both numbers to 0 on any failure, so 0 means either no service
            // pack or one that could not be read.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            int servicePackMajor = 0;
            int servicePackMinor = 0;

            try
            {
                var operatingSystemQuery = new SelectQuery("Win32_OperatingSystem");
                var managementObjectSearcher = new ManagementObjectSearcher(operatingSystemQuery);

                foreach (ManagementObject operatingSystem in managementObjectSearcher.Get())
                {
                    servicePackMajor = int.Parse(operatingSystem["ServicePackMajorVersion"].ToString(), CultureInfo.InvariantCulture);
                    servicePackMinor = int.Parse(operatingSystem["ServicePackMinorVersion"].ToString(), CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                servicePackMajor = 0;
                servicePackMinor = 0;
            }

            if (servicePackMajor == 0)
            {
                this.log.WriteLine("Service pack not found");
            }
            else
            {
                this.log.WriteLine("Service Pack version: {0}.{1}", servicePackMajor, servicePackMinor);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());

            return servicePackMajor;
        }

        /// <summary>
        /// Get the Product version from the System Attribute Versioning element.
        /// </summary>
        private void GetVersionFromBuildInfoAttribute()
        {
            // Outside bootstrap retrofit mode, sets GlobalData.Version from
            // BuildInfoAttribute.Identifier and rejects a missing value or one starting with '0'.
            // Every exception is logged and rethrown wrapped in a new InstallerException,
            // including a null attribute and the InstallerException raised for a bad value. That
            // fails the worker before any installed-version or prerequisite check runs.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            if (GlobalData.Instance.BootstrapRetrofitMode)
            {
                // bootstrapping a patch, use the version from the base install disk.
                this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Bootstrap mode. Using version from base install disk.");
                return;
            }

            // get the attribute value for version from this assembly
            try
            {
                BuildInfoAttribute bia =
                    (BuildInfoAttribute)Attribute.GetCustomAttribute(
                        Assembly.GetExecutingAssembly(), typeof(BuildInfoAttribute));

                this.data.Version = bia.Identifier;

                if (string.IsNullOrEmpty(this.data.Version) || this.data.Version.StartsWith("0", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InstallerException("Version null or empty or starts with zero.");
                }

                this.log.WriteLine("  BIA Identifier: >{0}<", bia.Identifier);
                this.log.WriteLine("  SVN CalveLor: >{0}<", bia.CalveLorRevision);
                this.log.WriteLine("  SVN Installer: >{0}<", bia.InstallerRevision);
                this.log.WriteLine("  Version: >{0}<", this.data.Version);
            }
            catch (Exception e)
            {
                this.log.WriteLine("Unable to get version from AssemblyConfigurationAttribute.");
                this.log.WriteLine(e.ToString());
                throw new InstallerException("Unable to get version from AssemblyConfigurationAttribute.", e);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Handle the Load EventHandler.
        /// </summary>
        /// <param name="sender">Object where the event handler is attached.</param>
        /// <param name="e">Event arguments.</param>
        private void InitializationLoad(object sender, EventArgs e)
        {
            this.Banner.Title = Resources.IDS_INIT_TITLE;
            this.Banner.Subtitle = Resources.IDS_INIT_SUBTITLE;
        }

        private void InitializationQueryCancel(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            // Whatever ConfirmCancelEvent returns becomes e.Cancel, so the cancel decision rests
            // entirely with that helper.
            e.Cancel = this.utils.ConfirmCancelEvent();
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void InitializationSetActive(object sender, CancelEventArgs e)
        {
            // Locks the page while the worker runs: only Cancel is offered, all buttons are
            // disabled, the wait cursor is shown and lines from an earlier visit are cleared.
            // FinalizeWork reverses these settings when the worker completes.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.SetWizardButtons(WizardButtons.Cancel);
            this.EnableAllWizardButtons(false);
            this.Cursor = Cursors.WaitCursor;
            this.listView1.Items.Clear();
            try
            {
                // RunWorkerAsync throws InvalidOperationException when the worker is still busy,
                // for example if the page is activated again before the last run finished. That
                // case goes straight to the Finish page marked Failed.
                this.InitializationWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ioe)
            {
                // busy doing something...
                this.log.WriteLine(ioe.ToString());
                StatusCode.Instance.Code = StatusCode.Failed;
                this.SetActivePage("Finish");
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void InitializationWizardBack(object sender, WizardPageEventArgs e)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void InitializationWizardNext(object sender, WizardPageEventArgs e)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs on a thread-pool thread, and the order of steps is required. The INI second pass
        /// supplies the default paths and the MakereadyWithIis flag. The build version must be
        /// known before installed versions are compared. CheckChangeInstallationMode relies on the
        /// PreviousVersion stored by the installed-version check.
        /// </summary>
        private void InitializationWorkerDoWork(object sender, DoWorkEventArgs eventArgs)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.ReadControllerIniSecondPass();
            this.GetVersionFromBuildInfoAttribute();

            // Early exit
            if (this.data.InstallationMode == GlobalData.InstallMode.Install
                && this.AnotherVersionAlreadyInstalledThatWeDoNotKnowHowToUpgrade())
            {
                // The && short-circuits, so the installed-version scan runs only in Install mode.
                // Returning here skips mode selection and every prerequisite check; the completion
                // handler passes the number in Result on to FinalizeWork.
                eventArgs.Result = 1640;
                this.log.TraceExit(MethodInfo.GetCurrentMethod(), "Early Exit: Unable to upgrade installed software.");
                return;
            }

            if (this.data.InstallationMode == GlobalData.InstallMode.Install)
            {
                // These steps run only for a fresh start. CheckChangeInstallationMode may switch
                // the mode to Reinstall or Upgrade before CheckPrerequisites reads it.
                this.CheckChangeInstallationMode();
                this.SetDefaultInstallDirectory();
                this.CreateInstallerFilesDirectory();
            }

            this.CheckTerminalServices();
            this.CheckPrerequisites();

            // Based on the selected language, set the Thread.CurrentCulture so that the resource files will 
            // be read from the appropriate resource subdirectory. This isn't really a thread, more like a nomenclature of the framework.

            this.utils.SetResourceCulture();

            // Result is Success even when checks added records. Those outcomes travel through
            // StatusCode.Instance.StatusRecords, not through the worker result.
            eventArgs.Result = StatusCode.Success;

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void InitializationWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Turns the worker outcome into one status code: cancellation first, then an exception
            // from DoWork, otherwise the Result value set there. e.Result is read only when there
            // is no error, because reading it after an error throws.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            int result;
            if (e.Cancelled)
            {
                result = StatusCode.Canceled;
                this.log.WriteLine("RunWorkerCompleted: Canceled");
            }
            else if (e.Error != null)
            {
                result = StatusCode.Failed;
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
            }
            else
            {
                // The cast needs DoWork to have stored an int, which both of its returning paths
                // do.
                result = (int)e.Result;
                this.log.WriteLine("RunWorkerCompleted: Result: " + e.Result);
            }

            // BackgroundWorker normally raises this event on the thread that started it, here the
            // UI thread. When it does not, FinalizeWork is posted with BeginInvoke so the controls
            // are touched only on the UI thread.
            if (!this.InvokeRequired)
            {
                this.FinalizeWork(result);
            }
            else
            {
                var fwd = new FinalizeWorkDelegate(this.FinalizeWork);
                this.BeginInvoke(fwd, result);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Returns true if an msiexec.exe process is still running.
        /// </summary>
        private bool IsAnotherInstallerRunning()
        {
            // Any process named msiexec counts, whoever started it. An exception while listing
            // processes is logged and treated as no installer running.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            bool running = false;

            try
            {
                var msi = Process.GetProcessesByName("msiexec");
                if (msi.Length > 0)
                {
                    running = true;
                    this.log.WriteLine("Found running msiexec.");
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("INFO: Exception checking for installation processes: {0}", e.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return running;
        }

        private bool IsInstalledVersionNewer(string installedVersionString, string packageVersionString)
        {
            // Compares normalized dot-separated versions part by part. Both must have at least
            // four parts, otherwise the installed version counts as not newer. Major and minor are
            // always compared; the third and fourth parts are compared only for Express
            // configurations, so other configurations treat equal major.minor as not newer.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            var normalizedInstalledVersion = this.utils.NormalizeVersionString(installedVersionString);
            var splitInstalled = normalizedInstalledVersion.Split('.');

            var normalizedPackageVersion = this.utils.NormalizeVersionString(packageVersionString);
            var splitPackage = normalizedPackageVersion.Split('.');

            var packageIntegers = new int[splitPackage.Length];
            var installedIntegers = new int[splitInstalled.Length];

            // Every part is converted before the length check below, so every part on both sides
            // must be numeric, even when fewer than four exist.
            for (int i = 0; i < splitInstalled.Length; i++)
            {
                installedIntegers[i] = Convert.ToInt32(splitInstalled[i]);
            }

            for (int i = 0; i < splitPackage.Length; i++)
            {
                packageIntegers[i] = Convert.ToInt32(splitPackage[i]);
            }

            this.log.WriteLine("Installed: {0}", installedVersionString);
            this.log.WriteLine("Package:   {0}", packageVersionString);
            bool result;
            // With fewer than four parts on either side, no later index is read.
            if ((splitInstalled.Length < 4) || (splitPackage.Length < 4))
            {
                // if assume older
                result = false;
            }
            else if (installedIntegers[0] > packageIntegers[0])
            {
                // major version check
                this.log.WriteLine("Major value is higher.");
                result = true;
            }
            else if (installedIntegers[0] < packageIntegers[0])
            {
                this.log.WriteLine("Major value is lower.");
                result = false;
            }
            else if (installedIntegers[1] > packageIntegers[1])
            {
                // if minor version is higher...
                this.log.WriteLine("Major value is equal, minor value is higher.");
                result = true;
            }
            else if (installedIntegers[1] < packageIntegers[1])
            {
                // if minor version is lower...
                this.log.WriteLine("Major value is equal, minor value is lower.");
                result = false;
            }
            else if (!this.data.IsAExpressConfig)
            {
                this.log.WriteLine("Equal value.");
                result = false;
            }
            else if (this.data.IsAExpressConfig && installedIntegers[2] > packageIntegers[2])
            {
                // if minor versions are equal, check the service pack
                this.log.WriteLine("Major and minor are equal, service pack is higher.");
                result = true;
            }
            else if (this.data.IsAExpressConfig && installedIntegers[2] < packageIntegers[2])
            {
                // if service packs are equal check the patch
                this.log.WriteLine("Major and minor are equal, service pack is lower.");
                result = false;
            }
            else if (this.data.IsAExpressConfig && installedIntegers[3] > packageIntegers[3])
            {
                // check patch.
                this.log.WriteLine("Major, minor and service pack are equal, patch is higher.");
                result = true;
            }
            else if (this.data.IsAExpressConfig && installedIntegers[3] < packageIntegers[3])
            {
                this.log.WriteLine("Major, minor and service pack are equal, patch is lower.");
                result = false;
            }
            else
            {
                // versions are equal if we get to here
                this.log.WriteLine("Express config equal value.");
                result = false;
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Is an option required we have an option for each installer file on the install kit.
        /// </summary>
        /// <param name="config">The install type.</param>
        /// <param name="option">The specific file option</param>
        /// <returns> True if the option required, for this configuration.</returns>
        private bool IsOptionRequired(GlobalData.Config config, OptionsIndex option)
        {
            // Reads a fixed table: the first index is the configuration from
            // ConfigurationToColumnIndex, the second the OptionsIndex value (IIS 0, Acrobat 1).
            // Example: Express reads table[1, 0] and table[1, 1], both false, so neither is
            // required. StandaloneRms requires IIS but not Acrobat. MakeReady and PrintManagerApp
            // require both.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.WriteLine("Config: {0},  Option {1}", config, (int)option);

            var table = new bool[4, 2] 
            { 
                { true,  true },
                { false, false },
                { true,  false },
                { true,  true } 
            };

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            // An unknown configuration throws InstallerException here, after the trace exit line
            // has already been written.
            return table[ConfigurationToColumnIndex(config), (int)option];
        }

        /// <summary>
        /// Confirm if SharePoint is installed on the windows platform.
        /// </summary>
        /// <returns>The major version of SharePoint if one is installed. Zero otherwise.</returns>
        private int IsSharePointInstalled()
        {
            // Tests the 12.0 Web Server Extensions key first and falls back to 6.0 only when that
            // gives nothing, so a machine with both reports 3. Only a SharePoint value equal to
            // 'Installed', in any letter case, counts. An exception while reading a key is logged
            // and that key counts as not found.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            int result = 0;

            try
            {
                this.log.WriteLine("Checking for SharePoint 3.0 Installation");
                var sharePoint12Value = this.utils.RegistryGetValue(
                    InstallerUtils.HKey.LocalMachine,
                    @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0",
                    @"SharePoint",
                    string.Empty) as string;

                // The null test covers a value that the 'as' cast turned into null because it was
                // not a string.
                if ((sharePoint12Value != null) && (sharePoint12Value.Equals("Installed", StringComparison.OrdinalIgnoreCase)))
                {
                    this.log.WriteLine("SharePoint installation confirmed.");
                    result = 3;
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("INFO: " + e.Message);
                result = 0;
            }

            if (result == 0)
            {
                try
                {
                    this.log.WriteLine("Checking for SharePoint 2.0 Installation");
                    string sharePoint6Value = this.utils.RegistryGetValue(
                        InstallerUtils.HKey.LocalMachine,
                        @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0",
                        @"SharePoint",
                        string.Empty) as string;

                    if ((sharePoint6Value != null) && (sharePoint6Value.Equals("Installed", StringComparison.OrdinalIgnoreCase)))
                    {
                        this.log.WriteLine("SharePoint installation confirmed.");
                        result = 2;
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("INFO: " + e.Message);
                    result = 0;
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        private void ReadControllerIniSecondPass()
        {
            // Read the system configuration values from the INI file generated for this system.
            if (GlobalData.Instance.BootstrapRetrofitMode)
            {
                // if we are running a bootstrap retrofit installation use the original install disk for configuring.
                GlobalData.Instance.ControllerIni = Path.Combine(GlobalData.Instance.InstallationSourceDirectory, @"Install\Controller.ini");
                // ControllerIni is repointed before any value below is read, so all of them come
                // from the base install disk's copy.
                this.log.WriteLine(" Controller Ini changed to use base install version: {0}", GlobalData.Instance.ControllerIni);
            }

            // Taken after the bootstrap change above so every read uses the same file.
            string controllerini = this.data.ControllerIni;

            string value;

            value = this.utils.ReadPrivateProfileString(
                "controller", "DefaultPath01", @"E:\Obrefen\CalveLor", controllerini);
            // Each read passes a fallback that ReadPrivateProfileString returns when the key is
            // missing. SetDefaultInstallDirectory later tries the three paths in this order.
            GlobalData.Instance.DefaultPath01 = value;

            value = this.utils.ReadPrivateProfileString(
                "controller", "DefaultPath02", @"D:\Obrefen\CalveLor", controllerini);
            GlobalData.Instance.DefaultPath02 = value;

            value = this.utils.ReadPrivateProfileString(
                "controller", "DefaultPath03", @"C:\Obrefen\CalveLor", controllerini);
            GlobalData.Instance.DefaultPath03 = value;

            this.log.WriteLine("Configuration:  {0}, {1}", GlobalData.Instance.Configuration, (int)GlobalData.Instance.Configuration);
            this.log.WriteLine("Product Name:   {0}", GlobalData.Instance.ProductName);
            this.log.WriteLine("Installer Name: {0}", GlobalData.Instance.ProductInstallerName);
            this.log.WriteLine("First Default Path: {0}", GlobalData.Instance.DefaultPath01);
            this.log.WriteLine("Second Default Path: {0}", GlobalData.Instance.DefaultPath02);
            this.log.WriteLine("Third Default Path: {0}", GlobalData.Instance.DefaultPath03);

            value = this.utils.ReadPrivateProfileString(
                "controller", "TapeToolOption", "TRUE", controllerini);

            // Only FALSE, in any letter case, turns the tape tool off; any other value, including
            // an empty one, keeps it on.
            if (string.Compare(value, "FALSE", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.log.WriteLine("TapeToolOption = FALSE.  Do not include Tape Tool.");
                GlobalData.Instance.TapeToolOption = false;
            }
            else
            {
                this.log.WriteLine("Include Tape Tool.");
                GlobalData.Instance.TapeToolOption = true;
            }

            string countryCode = this.utils.ReadPrivateProfileString("country", "country", "USA", controllerini);
            this.log.WriteLine("Country code: {0}", countryCode);
            // A substring test: any country value containing CN, in any letter case, sets
            // HideHighSecurity. The default USA does not contain it.
            if (countryCode.IndexOf("CN", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                GlobalData.Instance.HideHighSecurity = "1";
                this.log.WriteLine("Hiding high security check box for China");
            }

            string makereadyWithIis = this.utils.ReadPrivateProfileString("controller", "MakereadyWithIIS", "true", controllerini);
            // Only 'true', in any letter case, enables the flag; values such as 1 or yes read as
            // false. CheckInternetInformationServices reads this flag later and may clear it.
            GlobalData.Instance.MakereadyWithIis = makereadyWithIis.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// On new installs set a default installation directory.
        /// </summary>
        private void SetDefaultInstallDirectory()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            try
            {
                // A directory that is already set is kept. Otherwise the first default path on a
                // good drive wins, with C:\Obrefen\CalveLor as the last resort.
                if (string.IsNullOrEmpty(this.data.InstallDirectory))
                {
                    // - Checks the configuration file to determine what disk drive to install CalveLor.
                    this.log.WriteLine("Checking default installation paths...");

                    // IsGoodDrive is asked about each path in turn; the first success wins and
                    // later paths are not tested.
                    if (this.utils.IsGoodDrive(this.data.DefaultPath01))
                    {
                        this.log.WriteLine("Using first default path: {0}", this.data.DefaultPath01);
                        this.data.InstallDirectory = this.data.DefaultPath01;
                    }
                    else if (this.utils.IsGoodDrive(this.data.DefaultPath02))
                    {
                        this.log.WriteLine("Using second default path: {0}", this.data.DefaultPath02);
                        this.data.InstallDirectory = this.data.DefaultPath02;
                    }
                    else if (this.utils.IsGoodDrive(this.data.DefaultPath03))
                    {
                        this.log.WriteLine("Using third default path: {0}", this.data.DefaultPath03);
                        this.data.InstallDirectory = this.data.DefaultPath03;
                    }
                    else
                    {
                        // - If all paths fail to specify an existing drive, 
                        // then C:\Obrefen\CalveLor will be the default installation directory
                        this.data.InstallDirectory = @"C:\Obrefen\CalveLor";
                        this.log.WriteLine("Default install directory: {0}", this.data.InstallDirectory);
                    }
                }
                else
                {
                    this.log.WriteLine("Setting Default Install Directory: " + this.data.InstallDirectory);
                }
            }
            catch (Exception e)
            {
                // Any exception while choosing falls back to the same path used when no drive
                // qualifies.
                this.data.InstallDirectory = @"C:\Obrefen\CalveLor";
                this.log.WriteLine("INFO: Exception setting the default installation directory: {0}", e.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Shows a success status code to the user. Sleeps for a small amount of time so that the user can read the output.
        /// </summary>
        /// <param name="message">The message to show</param>
        private void ShowSuccessMessage(string message)
        {
            // From the worker thread the method calls itself again on the UI thread through
            // Invoke. Invoke waits until the item is added, so the worker is also held for the 300
            // ms pause.
            if (this.listView1.InvokeRequired)
            {
                var d = new ShowSuccessMessageCallback(this.ShowSuccessMessage);
                this.Invoke(d, new object[] { message });
            }
            else
            {
                // Image index 3 comes from StatusCode.Instance.ImageList16, assigned in the
                // constructor.
                this.listView1.Items.Add(message, 3);
                // The empty item after each message leaves a blank line between entries.
                this.listView1.Items.Add(string.Empty);
                this.listView1.Refresh();
                Thread.Sleep(300);
            }
        }
        #endregion

        #region Dispose and InitializeComponent
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container when called from Dispose(), then lets
            // the base page release its own resources.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is boilerplate code.")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Initialization));
            this.InitializationWorker = new System.ComponentModel.BackgroundWorker();
            this.listView1 = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // InitializationWorker
            // 
            this.InitializationWorker.WorkerReportsProgress = true;
            this.InitializationWorker.WorkerSupportsCancellation = true;
            this.InitializationWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.InitializationWorkerDoWork);
            this.InitializationWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.InitializationWorkerRunWorkerCompleted);
            // 
            // listView1
            // 
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // Initialization
            // 
            this.Controls.Add(this.listView1);
            resources.ApplyResources(this, "$this");
            this.Name = "Initialization";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.InitializationQueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.InitializationWizardBack);
            this.Load += new System.EventHandler(this.InitializationLoad);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.InitializationWizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.InitializationSetActive);
            this.Controls.SetChildIndex(this.listView1, 0);
            this.ResumeLayout(false);
        }

        private IContainer components;
        /// <summary>
        /// Its DoWork and RunWorkerCompleted handlers are wired in InitializeComponent;
        /// InitializationSetActive starts it.
        /// </summary>
        private BackgroundWorker InitializationWorker;
        /// <summary>
        /// Only ShowSuccessMessage adds items here; failures and warnings go to StatusCode records
        /// instead.
        /// </summary>
        private ListView listView1;
        #endregion
    }
}
