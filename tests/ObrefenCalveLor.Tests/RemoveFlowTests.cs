using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Obrefen.CalveLor.Installer;
using Obrefen.CalveLor.Installer.Support;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// The setup wizard's flows other than install that need no install before them: the
    /// uninstall through its options, cancel, a bad argument and a missing controller.ini.
    /// </summary>
    public class RemoveFlowTests
    {
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        private static readonly string ExeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);

        /// <summary>
        /// Fresh singletons and program objects, as a new controller.exe process has them, with
        /// short file names on so Initialization lets the wizard on.
        /// </summary>
        internal static InstallerLog Reset(GlobalData.InstallMode mode)
        {
            typeof(GlobalData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(StatusCode).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem").SetValue("NtfsDisable8dot3NameCreation", 0);
            var log = new InstallerLog(mode == GlobalData.InstallMode.Remove ? "Remove" : "Install");
            var utils = new InstallerUtils(log);
            typeof(Program).GetProperty("ApplicationLog").SetValue(null, log);
            typeof(Program).GetProperty("ApplicationUtilities").SetValue(null, utils);
            typeof(Program).GetProperty("UserGroupSupport").SetValue(null, new UserGroup(log, utils));
            GlobalData.Instance.InstallationMode = mode;
            File.Delete(GlobalData.Instance.ControllerXmlFile);
            return log;
        }

        /// <summary>
        /// Runs the sheet Program.Main builds for "controller.exe args" until it shows the page
        /// named <paramref name="until"/> or closes, answering message boxes in turn.
        /// </summary>
        private static ControllerSheet Run(string args, string until, params DialogResult[] answers)
        {
            string[] argv = new[] { typeof(Program).Assembly.Location }.Concat(args.Split(' ')).ToArray();
            string[] saved = Environment.GetCommandLineArgs();
            mono_runtime_set_main_args(argv.Length, argv);
            var sheet = new ControllerSheet();
            using (Answer(answers))
            {
                sheet.Show();
                Wait(sheet, until, 120);
            }
            mono_runtime_set_main_args(saved.Length, saved);
            return sheet;
        }

        /// <summary>
        /// Answers the message boxes that come up, one answer each, in turn: a message box is a
        /// modal form of its own, and setting its result closes it.
        /// </summary>
        internal static IDisposable Answer(params DialogResult[] answers)
        {
            var queue = new Queue<DialogResult>(answers);
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && queue.Count > 0 && answered.Add(f)).ToList())
                    f.DialogResult = queue.Dequeue();
            };
            timer.Start();
            return timer;
        }

        private static void Wait(ControllerSheet sheet, string until, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!sheet.IsDisposed && (sheet.ActivePage == null || sheet.ActivePage.Name != until) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Clicks a button of the sheet, answering message boxes, until the page named shows.</summary>
        private static void Click(ControllerSheet sheet, Button button, string until, params DialogResult[] answers)
        {
            using (Answer(answers))
            {
                button.PerformClick();
                Wait(sheet, until, 300);
            }
        }

        [Fact]
        public void UninstallAsksOptionsThenRemovesTheCmsDatabaseAndEndsWith0()
        {
            InstallerLog log = Reset(GlobalData.InstallMode.Remove);
            // What an installed CMS server left for the uninstall to read.
            GlobalData.Instance.CmsConfiguration = GlobalData.CmsConfig.Server;
            GlobalData.Instance.SaveToXml(log, Program.ApplicationUtilities);
            using (ControllerSheet sheet = Run("/UNINSTALL", "Welcome"))
            {
                Click(sheet, sheet.NextButton, "OptionsRemove");
                ((CheckBox)sheet.ActivePage.Controls.Find("checkBoxRemoveDatabase", true)[0]).Checked = true;
                Click(sheet, sheet.NextButton, "Finish", DialogResult.Yes, DialogResult.Yes);
                Assert.True(GlobalData.Instance.CmsRemoveDatabase);
                Assert.IsType<Finish>(sheet.ActivePage);
                Assert.Equal(0, StatusCode.Instance.Code);
                Assert.Contains("Enter: ProductRemove.ProductRemoveWorkerDoWork()", File.ReadAllText(log.LogFilePath));
            }
        }

        [Fact]
        public void CancelAsksAndEndsOnFinishWith1610()
        {
            Reset(GlobalData.InstallMode.Remove);
            using (ControllerSheet sheet = Run("/UNINSTALL", "Welcome"))
            {
                Click(sheet, sheet.CancelButton, "Finish", DialogResult.Yes);
                Assert.IsType<Finish>(sheet.ActivePage);
                Assert.Equal(1610, StatusCode.Instance.Code);
                sheet.FinishButton.PerformClick();
                Assert.True(sheet.IsDisposed || !sheet.Visible);
            }
        }

        [Fact]
        public void AnInvalidArgumentShowsTheCodesMessageAndEndsOnFinishWith1620()
        {
            InstallerLog log = Reset(GlobalData.InstallMode.Install);
            using (ControllerSheet sheet = Run("/BOGUS", "Finish", DialogResult.OK))
            {
                Assert.IsType<Finish>(sheet.ActivePage);
                Assert.Equal(1620, StatusCode.Instance.Code);
                Assert.Contains("Invalid command line parameter: /BOGUS", File.ReadAllText(log.LogFilePath));
            }
        }

        /// <summary>
        /// Starts controller.exe from a copy of its folder, less one file, in a working folder of
        /// its own, with the test's environment and, unless one is named, a registry of its own.
        /// </summary>
        internal static Process StartCopy(string dir, string args, string without = null, string registry = null)
        {
            foreach (string f in Directory.GetFiles(ExeDir))
                if (Path.GetFileName(f) != without)
                    File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "controller.exe") + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry ?? Path.Combine(dir, "registry");
            return Process.Start(psi);
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void AMissingControllerIniEndsWithTheFatalInitMessageAnd1620()
        {
            string dir = TempDir();
            Assert.Equal(1620 & 0xFF, ExitCodeAfterTheFatalMessage(StartCopy(dir, "/UNINSTALL", "controller.ini")));
            string log = Directory.GetFiles(Path.Combine(dir, "Obrefen", "CalveLor", "Logs"), "*.Remove.log").Single();
            Assert.Contains("Error during startup." + Environment.NewLine + "Setup could not start. Its configuration is missing or not valid.", File.ReadAllText(log));
        }

        [Fact]
        public void AFailureBeforeTheFirstLogShowsTheFatalErrorAndEndsWith1620()
        {
            string dir = TempDir();
            // A file where the logs folder goes stops the first log from being made.
            File.WriteAllText(Path.Combine(dir, "Obrefen"), string.Empty);
            Assert.Equal(1620 & 0xFF, ExitCodeAfterTheFatalMessage(StartCopy(dir, "/UNINSTALL")));
        }

        /// <summary>Answers the fatal message box with Return and returns the program's exit code.</summary>
        private static int ExitCodeAfterTheFatalMessage(Process p)
        {
            using (p)
            {
                Process.Start("sh", "-c \"xdotool search --sync --onlyvisible --name '^CalveLor Setup$' sleep 2 key --window %@ Return\"").WaitForExit(30000);
                if (!p.WaitForExit(30000))
                    p.Kill();
                return p.ExitCode;
            }
        }
    }
}
