/*
 * Tests the installer's support classes one at a time: how status records sort, the status image
 * lists, log file naming and masking, a command run that fills a pipe, a tree copy with one failed
 * file, and the GlobalData round trip through controller.xml. The GlobalData and StatusCode
 * singletons are shared across tests, so tests that change them clear or restore that state when
 * they end. Each test deletes the log files it made.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obrefen.CalveLor.Installer.Support;
using Xunit;

// The installer's state lives in singletons (GlobalData, StatusCode) and WinForms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrefen.CalveLor.Tests
{
    public class SupportTests
    {
        [Fact]
        public void StatusRecordsSortErrorsFirstAndKeepTheOrderOfEqualIcons()
        {
            var status = StatusCode.Instance;
            // Clearing first keeps records left by other tests out of the expected order.
            status.StatusRecords.Clear();
            status.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Info, "A", string.Empty, false));
            status.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, "B", string.Empty, true));
            status.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Info, "C", string.Empty, false));
            status.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, "D", string.Empty, true));

            // Expected "BDAC": the two Error records move ahead of the two Info ones, and within
            // each icon the order of adding stays, so B before D and A before C.
            status.SortRecords();

            Assert.Equal("BDAC", string.Concat(status.StatusRecords.Select(r => r.Message)));
            // Each icon is the image at its own index in the lists the status pages show.
            Assert.Equal(4, status.ImageList16.Images.Count);
            Assert.Equal(4, status.ImageList32.Images.Count);
            status.StatusRecords.Clear();
        }

        [Fact]
        public void LogIsNamedByPrefixAndFeatureAndMasksSecrets()
        {
            string feature = "SupportTest" + System.Guid.NewGuid().ToString("N");
            // The second argument is the name prefix; the expected file name is that prefix, then
            // ".Install.", then the feature, then ".log".
            var log = new InstallerLog(feature, "2026.01.02.03.04");
            // The first argument is the secret; the test expects every place it shows up in the
            // formatted line to read as five asterisks.
            log.WriteLineSecure("s3cret", "password is {0}", "s3cret");
            // A second log of the same name takes a newer prefix rather than overwriting the first.
            var again = new InstallerLog(feature, "2026.01.02.03.04");
            again.WriteLine("kept");
            // A third within the same minute takes that newer name too, and adds to its log.
            var third = new InstallerLog(feature, "2026.01.02.03.04");

            Assert.Equal("2026.01.02.03.04.Install." + feature + ".log", Path.GetFileName(log.LogFilePath));
            Assert.NotEqual(log.LogFilePath, again.LogFilePath);
            Assert.NotEqual("2026.01.02.03.04", again.NamePrefix);
            string text = File.ReadAllText(log.LogFilePath);
            Assert.Contains("password is *****", text);
            Assert.DoesNotContain("s3cret", text);
            Assert.Contains("kept", File.ReadAllText(again.LogFilePath));
            File.Delete(log.LogFilePath);
            File.Delete(again.LogFilePath);
            // The third log's file is deleted as well, in case its name differs from the other
            // two.
            File.Delete(third.LogFilePath);
        }

        [Fact]
        public void RunCommandReadsBothStreamsToTheEndAndReturnsTheExitCode()
        {
            var log = new InstallerLog("SupportTest");
            // More standard error than a pipe holds, while standard output is still open.
            var run = Task.Run(() => new InstallerUtils(log).RunCommand("sh", "-c \"yes e | head -c 200000 >&2; echo done; exit 3\""));

            // The time limit turns a hang into a failure: if RunCommand read one stream to its end
            // before the other, the child could block writing 200000 bytes to a full error pipe
            // and never exit.
            Assert.True(run.Wait(60000), "RunCommand did not return");
            // 3 is the status the shell script exits with.
            Assert.Equal(3, run.Result);
            // "done" goes to standard output after the flood of standard error, so finding it
            // shows both streams were read.
            Assert.Contains("done", File.ReadAllText(log.LogFilePath));
            File.Delete(log.LogFilePath);
        }

        [Fact]
        public void CopyDirectoryTreeReportsAFailedFileThatASubfolderFollows()
        {
            var log = new InstallerLog("SupportTest");
            string source = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), destination = source + ".copy";
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            Directory.CreateDirectory(destination);

            // a.txt in use where it goes stops that file's copy.
            using (new FileStream(Path.Combine(destination, "a.txt"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                Assert.False(new InstallerUtils(log).CopyDirectoryTree(source, destination));
            // b.txt is still copied into the subfolder, even though the method returned false,
            // which shows the copy went on past the failed a.txt.
            Assert.True(File.Exists(Path.Combine(destination, "sub", "b.txt")));
            File.Delete(log.LogFilePath);
        }

        [Fact]
        public void GlobalDataRoundTripsThroughControllerXml()
        {
            var data = GlobalData.Instance;
            var log = new InstallerLog("SupportTest");
            string saved = data.InstallDirectory;
            // The path has a drive letter and a space, so the round trip has to keep both.
            data.InstallDirectory = @"D:\Obrefen\Round Trip";
            data.SaveToXml(log, new InstallerUtils(log));

            // The value changes before the restore, so the assertion can only pass if
            // RestoreFromXml reads the saved value back.
            data.InstallDirectory = @"C:\elsewhere";
            data.RestoreFromXml(log);

            Assert.Equal(@"D:\Obrefen\Round Trip", data.InstallDirectory);
            // Puts the singleton's value back, so later tests see the install directory they
            // started with.
            data.InstallDirectory = saved;
            File.Delete(log.LogFilePath);
        }
    }
}
