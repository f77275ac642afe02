using System;
using System.Diagnostics;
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
    /// user clicks them and every message box answered Yes (or OK), and the flows that follow an
    /// install: the uninstall and the restart after a reboot.
    /// </summary>
    public sealed class InstallFlowTests : IDisposable
    {
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        private static readonly string Stubs = Path.Combine(Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(InstallFlowTests).Assembly.Location), "..", "..", "..", "..", "..")), "stubs");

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
            "DestinationFolder", "ReadyToInstall", "OptionsRemove"
        };

        private readonly string[] savedArgs = Environment.GetCommandLineArgs();
        private readonly string savedDirectory = Environment.CurrentDirectory;
        private readonly string work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string source;
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 200 };
        private int answered;
        private ControllerSheet sheet;

        public InstallFlowTests()
        {
            Reset();
            Environment.CurrentDirectory = work;
            // The stand-ins' record and the installed products of this test alone; a copy of the
            // install source whose Install\Controller.ini (read in bootstrap mode) installs here too.
            Environment.SetEnvironmentVariable("STUB_LOG", Path.Combine(work, "stubs.log"));
            Environment.SetEnvironmentVariable("OBREFEN_MSI_STATE", Path.Combine(work, "msi-products"));
            source = Path.Combine(work, "source");
            Process.Start("cp", "-a \"" + Path.Combine(Stubs, "install-source") + "\" \"" + source + "\"").WaitForExit();
            File.AppendAllText(Path.Combine(source, "Install", "Controller.ini"), "DefaultPath01=" + Path.Combine(work, "CalveLor") + "\n");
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
            Environment.SetEnvironmentVariable("STUB_LOG", null);
            Environment.SetEnvironmentVariable("OBREFEN_MSI_STATE", null);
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
            File.WriteAllText(ini, "[controller]\nConfiguration=" + configuration + "\nShowEula=true\nDefaultPath01=" + Path.Combine(work, "CalveLor") + "\n");
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem").SetValue("NtfsDisable8dot3NameCreation", 0);
            using (RegistryKey iis = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
                foreach (string feature in IisFeatures.Split(' ')) iis.SetValue(feature, 1);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Obrefen", false);
            File.Delete(GlobalData.Instance.ControllerXmlFile);

            Open(GlobalData.InstallMode.Install, "Install", "/INSTALL", "/SD:" + source, "/TD:" + work);
        }

        /// <summary>
        /// Builds and shows the sheet as Program.Main does for "controller.exe arguments" in the
        /// given mode, with the log of that mode's feature.
        /// </summary>
        private void Open(GlobalData.InstallMode mode, string feature, params string[] arguments)
        {
            string[] args = new[] { typeof(Program).Assembly.Location }.Concat(arguments).ToArray();
            mono_runtime_set_main_args(args.Length, args);
            var log = new InstallerLog(feature);
            var utils = new InstallerUtils(log);
            typeof(Program).GetProperty("ApplicationLog").SetValue(null, log);
            typeof(Program).GetProperty("ApplicationUtilities").SetValue(null, utils);
            typeof(Program).GetProperty("UserGroupSupport").SetValue(null, new UserGroup(log, utils));
            GlobalData.Instance.ControllerIni = Path.Combine(work, "controller.ini");
            GlobalData.Instance.InstallationMode = mode;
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
        /// ProductInstall and ProductConfigure run to their end on the stand-ins and the package is
        /// installed; ProductFinalize stops where Mono has no NTFS access lists
        /// (Directory.GetAccessControl), so Finish shows 1620. The message queue install asked for
        /// a restart, which Finish starts through the shutdown stand-in.
        /// </summary>
        [Theory]
        [InlineData("EXPRESS", "Express")]
        [InlineData("SARMS", "StandaloneRMS")]
        [InlineData("BootStrap", "StandaloneRMS")]
        public void InstallRunsToTheAccessListStepOfProductFinalize(string configuration, string package)
        {
            Start(configuration);
            Assert.IsType<Finish>(RunTo("Finish", 300));
            Assert.Equal(1620, StatusCode.Instance.Code);
            Assert.Contains(ProductCode(package), File.ReadAllText(Path.Combine(work, "msi-products")));
            string log = File.ReadAllText(Program.ApplicationLog.LogFilePath);
            // A log of the same name that an earlier test began in the same minute is added to;
            // this run's part starts at its own header.
            log = log.Substring(log.LastIndexOf("Begin log: " + Path.GetFileName(Program.ApplicationLog.LogFilePath) + Environment.NewLine));
            int error = log.IndexOf("RunWorkerCompleted: Error: ");
            Assert.InRange(log.IndexOf("Enter: ProductConfigure.ProductConfigureSetActive()"), 0, error);
            Assert.InRange(log.IndexOf("Enter: ProductFinalize.ProductFinalizeSetActive()"), 0, error);
            Assert.Contains("at Obrefen.CalveLor.Installer.ProductFinalize.ConfigureDirectoryAccess", log.Substring(error));

            // Finish starts shutdown without waiting for it.
            sheet.FinishButton.PerformClick();
            string stubs = Path.Combine(work, "stubs.log");
            for (int i = 0; i < 50 && !File.ReadAllText(stubs).Contains("shutdown -r -f -t 11"); i++) Thread.Sleep(200);
            Assert.Contains("shutdown -r -f -t 11", File.ReadAllText(stubs));
        }

        /// <summary>
        /// After an install, the uninstall (asking, or unattended) runs ProductRemove to its end:
        /// the package is removed and Finish shows success.
        /// </summary>
        [Theory]
        [InlineData("/UNINSTALL")]
        [InlineData("/SilentRemove")]
        public void UninstallAfterAnInstallRemovesThePackage(string argument)
        {
            Start("EXPRESS");
            RunTo("Finish", 300);
            string installed = File.ReadAllText(Path.Combine(work, "msi-products"));
            sheet.Dispose();
            Reset();

            Open(GlobalData.InstallMode.Remove, "Remove", argument);
            Assert.IsType<Finish>(RunTo("Finish", 300));
            Assert.Equal(0, StatusCode.Instance.Code);
            Assert.Contains(ProductCode("Express"), installed);
            Assert.DoesNotContain(ProductCode("Express"), File.ReadAllText(Path.Combine(work, "msi-products")));
        }

        /// <summary>
        /// A run that reboots in the Rebooting mode (which nothing in the code enters by itself)
        /// leaves its log and settings beside controller.exe with a RunOnce entry; "controller.exe
        /// restart" then resumes that run through ProductInstall and ProductConfigure.
        /// </summary>
        [Fact]
        public void RestartResumesTheRunThatRebooted()
        {
            Start("EXPRESS");
            RunTo("Finish", 300);
            GlobalData.Instance.ControllerMode = GlobalData.ControlMode.Rebooting;
            sheet.FinishButton.PerformClick();
            Assert.Equal("\"" + typeof(Program).Assembly.Location + "\" restart",
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce").GetValue("RestartInstaller"));

            string dir = Directory.CreateDirectory(Path.Combine(work, "restart")).FullName, log = Program.ApplicationLog.LogFilePath;
            foreach (string bin in new[] { "LogFile.bin", "GlobalData.bin" })
                File.Move(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), bin), Path.Combine(dir, bin));
            int resumed = File.ReadAllText(log).Length;
            // The same machine after the reboot: the restarted copy shares this run's registry.
            using (Process p = RemoveFlowTests.StartCopy(dir, "restart", null, Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
            {
                DateTime end = DateTime.Now.AddSeconds(240);
                while (!File.ReadAllText(log).Substring(resumed).Contains("Enter: ProductFinalize.ProductFinalizeSetActive()") && DateTime.Now < end)
                    Thread.Sleep(500);
                p.Kill();
            }
            string restarted = File.ReadAllText(log).Substring(resumed);
            Assert.False(File.Exists(Path.Combine(dir, "GlobalData.bin")));
            Assert.InRange(restarted.IndexOf("Enter: ProductInstall.ProductInstallSetActive()"), 0, restarted.IndexOf("Enter: ProductConfigure.ProductConfigureSetActive()"));
            Assert.Contains("Enter: ProductFinalize.ProductFinalizeSetActive()", restarted);
        }

        private string ProductCode(string package)
        {
            return File.ReadAllLines(Path.Combine(source, package, package + ".msi")).Single(line => line.StartsWith("ProductCode=")).Substring(12);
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
        public void EnterGoesOnAsNextDoes()
        {
            Start("EXPRESS");
            RunTo("Welcome", 90);
            // What the form does when Enter is pressed on a page.
            sheet.AcceptButton.PerformClick();
            Pump(1);
            Assert.IsType<Eula>(sheet.ActivePage);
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
