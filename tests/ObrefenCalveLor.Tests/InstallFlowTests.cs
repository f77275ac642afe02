using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Obrefen.CalveLor.Installer;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Licensing;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// The wizard's install flows, one per Configuration value controller.ini may hold, run as
    /// controller.exe /INSTALL /SD:&lt;source&gt; /TD:&lt;temp&gt; runs them, the pages clicked as a
    /// user clicks them and every message box answered Yes (or OK).
    /// </summary>
    public sealed class InstallFlowTests : IDisposable
    {
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        private static readonly string Source = Path.Combine(Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(InstallFlowTests).Assembly.Location), "..", "..", "..", "..", "..")), "stubs", "install-source");

        // The IIS features InstallerUtils.IsInternetInformationServerInstalled looks for.
        private const string IisFeatures = "ADSICompatibility ASP ASPBinaries ASPNET AnonymousAuthentication " +
            "AnonymousAuthenticationBinaries BasicAuthentication BasicAuthenticationBinaries Caching CachingBase " +
            "CachingBaseBinaries CompressionBinaries CoreWebEngine DefaultDocument DefaultDocumentBinaries DirectoryBrowse " +
            "DirectoryBrowseBinaries FTPSvc HttpCache HttpCacheBinaries HttpCompressionStatic HttpCompressionStaticBinaries " +
            "HttpErrors HttpErrorsBinaries HttpLogging HttpLoggingBinaries HttpProtocol HttpProtocolBinaries ISAPIExtensions " +
            "ISAPIExtensionsBinaries ISAPIFilter ISAPIFilterBinaries LegacyScripts LegacySnapin ManagementConsole Metabase " +
            "NetFxEnvironment NetFxExtensibility ProcessModel ProcessModelLibraries RequestFiltering RequestFilteringBinaries " +
            "RequestMonitor RequestMonitorBinaries ServerSideInclude ServerSideIncludeBinaries SharedLibraries StaticContent " +
            "StaticContentBinaries W3SVC WASConfigurationAPI WMICompatibility WindowsAuthentication WindowsAuthenticationBinaries";

        // The pages that wait for the user; the driver presses Next (Agree on the EULA) on them.
        private static readonly string[] UserPages =
        {
            "StartupBootStrapMode", "WelcomeBootstrapMode", "StatusDisplay", "Welcome", "Eula", "TemplateSelection",
            "DestinationFolder", "ReadyToInstall"
        };

        private readonly string[] savedArgs = Environment.GetCommandLineArgs();
        private readonly string savedDirectory = Environment.CurrentDirectory;
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 200 };
        private int answered;
        private ControllerSheet sheet;

        public InstallFlowTests()
        {
            Reset();
            Environment.CurrentDirectory = work;
            answerer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != sheet).ToArray())
                {
                    answered++;
                    box.DialogResult = DialogResult.Yes;
                }
            };
        }

        public void Dispose()
        {
            answerer.Dispose();
            if (sheet != null) sheet.Dispose();
            mono_runtime_set_main_args(savedArgs.Length, savedArgs);
            Environment.CurrentDirectory = savedDirectory;
            Reset();
        }

        private static void Reset()
        {
            foreach (Type singleton in new[] { typeof(GlobalData), typeof(StatusCode) })
                singleton.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Builds the sheet as Program.Main does for the given Configuration, on a machine with short
        /// file names on, IIS present and no earlier install, and shows it.
        /// </summary>
        private void Start(string configuration)
        {
            string ini = Path.Combine(work, "controller.ini");
            File.WriteAllText(ini, "[controller]\nConfiguration=" + configuration + "\nShowEula=true\n");
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem").SetValue("NtfsDisable8dot3NameCreation", 0);
            using (RegistryKey iis = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
                foreach (string feature in IisFeatures.Split(' ')) iis.SetValue(feature, 1);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Obrefen", false);

            string[] args = { typeof(Program).Assembly.Location, "/INSTALL", "/SD:" + Source, "/TD:" + work };
            mono_runtime_set_main_args(args.Length, args);
            var log = new InstallerLog("Install");
            var utils = new InstallerUtils(log);
            typeof(Program).GetProperty("ApplicationLog").SetValue(null, log);
            typeof(Program).GetProperty("ApplicationUtilities").SetValue(null, utils);
            typeof(Program).GetProperty("UserGroupSupport").SetValue(null, new UserGroup(log, utils));
            GlobalData.Instance.ControllerIni = ini;
            GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Install;
            sheet = new ControllerSheet();
            sheet.Show();
            answerer.Start();
        }

        /// <summary>
        /// Lets the wizard run, clicking on through the pages that wait for the user, until the
        /// page named <paramref name="stop"/> or Finish is active or the time runs out.
        /// </summary>
        private WizardPage RunTo(string stop, int seconds)
        {
            WizardPage pressed = null;
            DateTime again = DateTime.MinValue, end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Pump(0.02);
                WizardPage page = sheet.ActivePage;
                if (page == null) continue;
                if (page.Name == stop || page is Finish) return page;
                if (page is StartupBootStrapMode) Set(page, "radioButtonRemoteManagementServer=True");
                if (UserPages.Contains(page.Name) && sheet.NextButton.Enabled && (page != pressed || DateTime.Now > again))
                {
                    pressed = page;
                    again = DateTime.Now.AddSeconds(2);
                    page.PressButton(page is Eula ? WizardButtons.Button5 : WizardButtons.Next);
                }
            }
            return sheet.ActivePage;
        }

        private static void Pump(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            } while (DateTime.Now < end);
        }

        /// <summary>Types or ticks "name=value" into the page's control of that name.</summary>
        private static void Set(Control page, string entry)
        {
            string[] pair = entry.Split('=');
            Control control = page.Controls.Find(pair[0], true).Single();
            if (control is ButtonBase) control.GetType().GetProperty("Checked").SetValue(control, bool.Parse(pair[1]));
            else control.Text = pair[1];
        }

        [Theory]
        [InlineData("MAKEREADY")]
        [InlineData("FFPMAPP")]
        public void LicensedConfigurationStopsAtTheRefusingLicenceManager(string configuration)
        {
            Start(configuration);
            Assert.IsType<LicenseMgr>(RunTo("LicenseMgr", 90));
            Pump(2);
            Assert.IsType<LicenseMgr>(sheet.ActivePage);
            Assert.False(sheet.NextButton.Enabled);
            Assert.Equal(0, StatusCode.Instance.Code);
        }

        /// <summary>
        /// Mono's ServiceController throws in ProductInstall (the message queue service's status):
        /// its error handling switches to Remove and runs ProductRemove, which stops at the same
        /// call, so Finish shows the failure and the exit code is 1620.
        /// </summary>
        [Theory]
        [InlineData("EXPRESS")]
        [InlineData("SARMS")]
        [InlineData("BootStrap")]
        public void InstallRunsItsStepsToFinishWithTheCodeTheyCompute(string configuration)
        {
            Start(configuration);
            Assert.IsType<Finish>(RunTo("Finish", 300));
            Assert.Equal(1620, StatusCode.Instance.Code);
            Assert.Equal(GlobalData.InstallMode.Remove, GlobalData.Instance.InstallationMode);
        }

        [Theory]
        [InlineData("Options", "cmsClientRadioButton=True|cmsServerAddress= ")]
        [InlineData("CopyrightManagement", "cmsServerRadioButton=True|>|dbUserNameTextBox=cmsuser|dbUserPasswordTextBox1=one|dbUserPasswordTextBox2=two")]
        public void CmsMistakeKeepsThePageWithAWarning(string page, string input)
        {
            // Begins behind the licence check: from LicenseMgr straight on to the options.
            Start("MAKEREADY");
            RunTo("LicenseMgr", 90).SetActivePage("Options");
            foreach (string entry in input.Split('|'))
            {
                if (entry == ">") sheet.ActivePage.PressButton(WizardButtons.Next);
                else Set(sheet.ActivePage, entry);
            }
            sheet.ActivePage.PressButton(WizardButtons.Next);
            Pump(1);
            Assert.Equal(page, sheet.ActivePage.Name);
            Assert.Equal(Color.Yellow, ((WizardBannerPage)sheet.ActivePage).Banner.SubtitleColor);
        }

        [Fact]
        public void NoTemplateTickedLeavesNextDisabled()
        {
            Start("EXPRESS");
            Set(RunTo("TemplateSelection", 90), "checkBoxGeneric=False");
            Assert.False(sheet.NextButton.Enabled);
        }

        [Fact]
        public void EqualDestinationFoldersAreRejected()
        {
            Start("EXPRESS");
            WizardPage page = RunTo("DestinationFolder", 90);
            // What the folder browser stores when the user picks the CPA folder for CalveLor too.
            GlobalData.Instance.InstallDirectory = GlobalData.Instance.CpaInstallDirectory;
            int before = answered;
            page.PressButton(WizardButtons.Next);
            Pump(1);
            Assert.Same(page, sheet.ActivePage);
            Assert.Equal(before + 1, answered);
        }
    }
}
