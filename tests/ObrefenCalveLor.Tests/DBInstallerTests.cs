using System;
using System.Diagnostics;
using System.IO;
using Obrefen.CalveLor.DBInstaller;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// DBInstaller.exe started as the README says, each run in its own folder with its own Mono
    /// registry. Linux keeps only the low 8 bits of an exit code, so 1610 arrives as 74 and 1620 as 84.
    /// Mono's ServiceController throws NotImplementedException, which ends every action that reaches it.
    /// </summary>
    public class DBInstallerTests : IDisposable
    {
        private static readonly string Repo = FindRepo(AppDomain.CurrentDomain.BaseDirectory);
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DBInstallerTests." + Guid.NewGuid().ToString("N"));

        public DBInstallerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void HelpPrintsUsageAndCancels()
        {
            string output;
            Assert.Equal(StatusCode.Canceled & 0xFF, Run(out output, "-help"));
            Assert.Contains("1000 (install) | 1020 (upgrade) | 1040 (remove)", output);
            Assert.False(Directory.Exists(Path.Combine(dir, "Obrefen")));
        }

        [Fact]
        public void BadModeValueFails()
        {
            string output;
            Assert.Equal(StatusCode.Failed & 0xFF, Run(out output, "-im=bogus"));
        }

        [Theory]
        [InlineData("NewInstall")]
        [InlineData("Recreate")]
        [InlineData("Rerun")]
        [InlineData("CreateScript")]
        [InlineData("RunScript")]
        public void ConfigureFindsTheHomeAndStopsAtMsdtc(string mode)
        {
            string output, oracleBase = Path.Combine(dir, "oracle");
            Start(Path.Combine(Repo, "stubs", "oracle", "register-home"), "OraHome " + Quote(oracleBase) + " " + Quote(Path.Combine(oracleBase, "OraHome")), out output);

            Assert.Equal(StatusCode.Failed & 0xFF, Run("-configure=" + mode, "-fi=" + dir));
            string log = Log("Install");
            Assert.Contains("Database Config Mode: " + mode, log);
            Assert.Contains("DB_CREATE_FILE_DEST: " + Path.Combine(oracleBase, "oradata", "DOCDBS"), log);
            Assert.True(Directory.Exists(Path.Combine(oracleBase, "oradata", "DOCDBS")));
            Assert.Matches(@"Service name: MSDTC\s+ERROR: Exiting with exception!\s+System.NotImplementedException", log);
        }

        [Fact]
        public void InstallRunsTheXESetupThenConfigures()
        {
            string setup = Path.Combine(dir, "OracleXE");
            Directory.CreateDirectory(setup);
            File.Copy(Path.Combine(Repo, "stubs", "oracle", "OracleXE", "setup.exe"), Path.Combine(setup, "setup.exe"));

            Assert.Equal(StatusCode.Failed & 0xFF, Run("-im=1000", "-ts=" + dir, "-od=" + dir, "-fi=" + dir));
            string log = Log("Install");
            Assert.Contains("Action Type = InstallAndConfigure, configuration mode  = NewInstall", log);
            Assert.Contains("szPwd=change_on_install", File.ReadAllText(Path.Combine(setup, "OracleXE-install.iss")));
            Assert.Contains("Oracle XE setup returned: 0", log);
            Assert.True(Directory.Exists(Path.Combine(dir, "Orant", "10gXE", "app", "oracle", "oradata", "DOCDBS")));
            Assert.Matches(@"Service name: MSDTC\s+ERROR: Exiting with exception!\s+System.NotImplementedException", log);
        }

        [Theory]
        [InlineData("-patch", "Patch", "StartOracleServices()")]
        [InlineData("-im=1020", "Upgrade", "StartOracleServices()")]
        [InlineData("-remove", "Remove", "StopOracleServices()")]
        [InlineData("-im=1040", "Remove", "StopOracleServices()")]
        public void ActionStopsAtTheOracleServices(string option, string action, string step)
        {
            Assert.Equal(StatusCode.Failed & 0xFF, Run(option));
            string log = Log(action);
            Assert.Contains("DBInstall Action Type = " + action, log);
            Assert.InRange(log.IndexOf(">>> Enter: DBInstallerUtils." + step), 0, log.IndexOf("System.NotImplementedException"));
        }

        [Theory]
        [InlineData("-export=", "Export")]
        [InlineData("-import=", "Import")]
        public void ExportAndImportNeedOracleBase(string option, string action)
        {
            Assert.Equal(StatusCode.Failed & 0xFF, Run(option + dir));
            string log = Log(action);
            Assert.Contains("DBInstall Action Type = " + action + ", configuration mode  = Upgrade", log);
            Assert.Contains("ERROR: " + action + " needs", log);
        }

        private int Run(params string[] args)
        {
            string output;
            return Run(out output, args);
        }

        private int Run(out string output, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBInstaller.exe");
            return Start("mono", Quote(exe) + " -lt=t " + string.Join(" ", Array.ConvertAll(args, Quote)), out output);
        }

        private int Start(string file, string arguments, out string output)
        {
            var start = new ProcessStartInfo(file, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = dir;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            start.EnvironmentVariables["TMPDIR"] = dir;
            start.EnvironmentVariables["PATH"] = Path.Combine(Repo, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Quote(string text)
        {
            return "\"" + text + "\"";
        }

        private string Log(string feature)
        {
            return File.ReadAllText(Path.Combine(dir, "Obrefen", "CalveLor", "Logs", "t.Database." + feature + ".log"));
        }

        private static string FindRepo(string path)
        {
            return Directory.Exists(Path.Combine(path, "stubs", "oracle")) ? path : FindRepo(Path.GetDirectoryName(path.TrimEnd('/')));
        }
    }
}
