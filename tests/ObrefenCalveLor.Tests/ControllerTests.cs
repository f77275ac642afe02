using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer;
using Obrefen.CalveLor.Installer.Support;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// The setup wizard (controller.exe), its sheet built as Program.Main builds it, run on the
    /// stand-ins with the README's start command line.
    /// </summary>
    public class ControllerTests
    {
        // Mono's embedding call that sets what Environment.GetCommandLineArgs returns, which the
        // wizard parses.
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        private static readonly string Source = Path.Combine(Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(typeof(ControllerTests).Assembly.Location), "..", "..", "..", "..", "..")), "stubs", "install-source");

        /// <summary>
        /// Runs the wizard the way controller.exe /INSTALL /SD:&lt;source&gt; /TD:&lt;temp&gt;
        /// runs, until it leaves the page named in <paramref name="from"/> or the time runs out.
        /// </summary>
        private static ControllerSheet RunSheet(string from)
        {
            string[] args =
            {
                typeof(Program).Assembly.Location, "/INSTALL",
                "/SD:" + Source, "/TD:" + Path.GetTempPath()
            };
            string[] saved = Environment.GetCommandLineArgs();
            mono_runtime_set_main_args(args.Length, args);
            try
            {
                // Whichever tests ran before, it starts as a new controller.exe process does.
                RemoveFlowTests.Reset(GlobalData.InstallMode.Install);

                var sheet = new ControllerSheet();
                sheet.Show();
                RunWhile(sheet, from);
                return sheet;
            }
            finally
            {
                mono_runtime_set_main_args(saved.Length, saved);
            }
        }

        /// <summary>
        /// Lets the wizard run while the page named <paramref name="from"/> is active, for 60
        /// seconds at most, the message box it may show (the one for no IIS) answered OK.
        /// </summary>
        private static void RunWhile(ControllerSheet sheet, string from)
        {
            using (RemoveFlowTests.Answer(DialogResult.OK))
            {
                DateTime end = DateTime.Now.AddSeconds(60);
                while ((sheet.ActivePage == null || sheet.ActivePage.Name == from) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
        }

        [Fact]
        public void StartupChecksAndMovesOnToInitialization()
        {
            using (ControllerSheet sheet = RunSheet("Startup"))
            {
                Assert.Equal(0, StatusCode.Instance.Code);
                Assert.IsType<Initialization>(sheet.ActivePage);
                // Its worker ends first, so that no later test finds the status records it adds.
                RunWhile(sheet, "Initialization");
            }
        }
    }
}
