/*
 * Runs DBInstaller.exe under mono as its own process and checks its exit code, console output, log
 * and the files it leaves. Each test instance owns a fresh folder under the temp path, which
 * serves as the process's working directory, its TMPDIR and the home of its Mono registry, so no
 * run sees another test's state. Seed fills that registry and folder through scripts from the
 * repository's stubs folder before the installer runs. Several tests run the installer more than
 * once, each later run working on what the earlier one left.
 */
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
    /// </summary>
    public class DBInstallerTests : IDisposable
    {
        /// <summary>
        /// Found once by walking up from the output folder to the first folder that holds
        /// stubs/oracle.
        /// </summary>
        private static readonly string Repo = FindRepo(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// A new name per instance; xUnit builds a new instance for each test, so every test and
        /// every theory row gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DBInstallerTests." + Guid.NewGuid().ToString("N"));

        public DBInstallerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Removes the folder and everything the runs wrote into it, the registry included.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void HelpPrintsUsageAndCancels()
        {
            string output;
            // The expected constant is masked the same way the exit code is truncated. A missing
            // Obrefen folder shows that the help run wrote no log, since Log reads from
            // dir/Obrefen/CalveLor/Logs.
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
        [InlineData("NewInstall", "NewCreateDatabase")]
        [InlineData("Recreate", "RecreateCreateDatabase")]
        [InlineData("CreateScript", null)]
        [InlineData("Rerun", "RerunCreateDatabase")]
        [InlineData("RunScript", "NewCreateDatabase")]
        public void ConfigureBuildsTheDatabaseInTheRegisteredHome(string mode, string script)
        {
            string oracleBase = Seed();
            // Rerun works on a database an earlier run built, RunScript runs the scripts CreateScript wrote.
            if (mode == "Rerun") Assert.Equal(0, Run("-configure=NewInstall", "-fi=" + dir));
            if (mode == "RunScript") Assert.Equal(0, Run("-configure=CreateScript", "-fi=" + dir));

            // The log is named Install for every configuration mode, Rerun and RunScript included.
            Assert.Equal(0, Run("-configure=" + mode, "-fi=" + dir));
            string log = Log("Install");
            Assert.Contains("Database Config Mode: " + mode, log);
            // The data files go under the registered home's ORACLE_BASE, which Seed returned, in a
            // DOCDBS folder.
            Assert.Contains("DB_CREATE_FILE_DEST: " + Path.Combine(oracleBase, "oradata", "DOCDBS"), log);
            Assert.Contains("SQLNET.AUTHENTICATION_SERVICES= (NONE)", File.ReadAllText(Path.Combine(oracleBase, "OraHome", "NETWORK", "ADMIN", "sqlnet.ora")));
            // A null script marks the mode that only writes scripts: CreateScript leaves
            // InstNewCreateDatabase.sql under dir/Orant and logs no script result.
            if (script == null)
            {
                // The written script installs the application schema when RunScript runs it.
                Assert.Contains("wfinstall.sql", File.ReadAllText(Path.Combine(dir, "Orant", "InstNewCreateDatabase.sql")));
                Assert.DoesNotContain("Script returned", log);
            }
            else
            {
                // The pattern wants the script's name and a closing quote, the rest of that line,
                // then two further lines and a zero result. This ties the result to the run of
                // that script rather than to any line in the log.
                Assert.Matches("Inst" + script + @"\.sql""[^\n]*\s+(.*\s+){2}Script returned: 0", log);
            }
        }

        [Fact]
        public void InstallRunsTheXESetupThenConfiguresTheDatabaseInIt()
        {
            string setup = Path.Combine(dir, "OracleXE");
            Directory.CreateDirectory(setup);
            File.Copy(Path.Combine(Repo, "stubs", "oracle", "OracleXE", "setup.exe"), Path.Combine(setup, "setup.exe"));
            // No Oracle home is registered, so the run has to install one with the setup.exe
            // copied into the OracleXE folder under the path passed as -ts.
            Seed(false);

            Assert.Equal(0, Run("-im=1000", "-ts=" + dir, "-od=" + dir, "-fi=" + dir));
            string log = Log("Install");
            Assert.Contains("Action Type = InstallAndConfigure, configuration mode  = NewInstall", log);
            // The response file is written beside setup.exe and carries the password handed to the
            // XE setup.
            Assert.Contains("szPwd=change_on_install", File.ReadAllText(Path.Combine(setup, "OracleXE-install.iss")));
            Assert.Contains("Oracle XE setup returned: 0", log);
            Assert.True(File.Exists(Path.Combine(dir, "Orant", "10gXE", "app", "oracle", "oradata", "DOCDBS", "DgpInitOrcl.ora")));
        }

        [Theory]
        [InlineData("-patch", "Patch", "runFFPatch.sql")]
        [InlineData("-im=1020", "Upgrade", "wfupgrade80To90.sql")]
        public void PatchAndUpgradeRunTheirScriptsBetweenTheServiceSteps(string option, string action, string script)
        {
            Seed();
            Assert.Equal(0, Run(option, "-fi=" + dir));
            string log = Log(action);
            Assert.Contains("DBInstall Action Type = " + action, log);
            // The script's quoted name must fall between the first entry into
            // StopProcessManagerServerServices and the last entry into StartService. A missing
            // script name or StartService entry gives -1 and fails the check.
            Assert.InRange(log.IndexOf(script + "\""), log.IndexOf("Enter: DBInstallerUtils.StopProcessManagerServerServices()"), log.LastIndexOf("Enter: DBInstallerUtils.StartService()"));
        }

        [Fact]
        public void UpgradeTakesTheLowerCaseHomeForAnotherAndDisablesItsServices()
        {
            Seed();
            Assert.Equal(0, Run("-im=1020", "-fi=" + dir));
            Assert.Contains("INFO: Message: Cannot start service OracleServiceORCL on computer '.': the service is disabled.", Log("Upgrade"));
        }

        [Theory]
        [InlineData("-remove")]
        [InlineData("-im=1040")]
        public void RemoveStopsTheOracleServices(string option)
        {
            Seed();
            // Remove takes no -fi folder; both spellings of the option must log the same Remove
            // action.
            Assert.Equal(0, Run(option));
            string log = Log("Remove");
            Assert.Contains("DBInstall Action Type = Remove", log);
            // Service names appear in lower case in this log; the unescaped dots in the pattern
            // match any character.
            Assert.Matches(@"Stopping oracleserviceorcl service.\s+Service was stopped.", log);
        }

        [Fact]
        public void ReinstallRerunsTheConfiguration()
        {
            Seed();
            Assert.Equal(0, Run("-configure=NewInstall", "-fi=" + dir));
            // The first run built a database, so mode 1100 finds it and configures it again in
            // Rerun mode, logging under Install.
            Assert.Equal(0, Run("-im=1100", "-fi=" + dir));
            Assert.Contains("DBInstall Action Type = Configure, configuration mode  = Rerun", Log("Install"));
        }

        [Fact]
        public void ExportCopiesTheDataFilesAndImportTakesThemBack()
        {
            string oracleBase = Seed(), data = Path.Combine(oracleBase, "oradata", "DOCDBS"), export = Path.Combine(dir, "export");
            Assert.Equal(0, Run("-configure=NewInstall", "-fi=" + dir));
            Assert.Equal(0, Run("-export=" + export));
            Assert.True(File.Exists(Path.Combine(export, "DgpInitOrcl.ora")));
            // The data folder is deleted after the export, so only the import can bring
            // DgpInitOrcl.ora back.
            Directory.Delete(data, true);

            Assert.Equal(0, Run("-import=" + export));
            Assert.Contains("DBInstall Action Type = Import, configuration mode  = Upgrade", Log("Import"));
            Assert.True(File.Exists(Path.Combine(data, "DgpInitOrcl.ora")));
        }

        /// <summary>
        /// A fresh Windows Server's services, then, with <paramref name="home"/>, an Oracle home
        /// as an Oracle installation leaves it and the product's files in the test's folder.
        /// Returns the home's ORACLE_BASE.
        /// </summary>
        private string Seed(bool home = true)
        {
            string output, oracleBase = Path.Combine(dir, "oracle");
            // The scripts' exit codes and output are discarded.
            Start(Path.Combine(Repo, "stubs", "seed-registry"), "", out output);
            Start(Path.Combine(Repo, "stubs", "oracle", "product-folder"), Quote(dir), out output);
            // register-home gets the home's name, its ORACLE_BASE and the home folder inside it,
            // each quoted.
            if (home) Start(Path.Combine(Repo, "stubs", "bin", "register-home"), "OraHome " + Quote(oracleBase) + " " + Quote(Path.Combine(oracleBase, "OraHome")), out output);
            // The path is returned even when no home was registered.
            return oracleBase;
        }

        private int Run(params string[] args)
        {
            string output;
            return Run(out output, args);
        }

        private int Run(out string output, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBInstaller.exe");
            // -lt=t goes before the test's own arguments in every run; the log files Log reads
            // start with the same t.
            return Start("mono", Quote(exe) + " -lt=t " + string.Join(" ", Array.ConvertAll(args, Quote)), out output);
        }

        private int Start(string file, string arguments, out string output)
        {
            var start = new ProcessStartInfo(file, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = dir;
            // Lets Mono resolve Windows-style paths, with backslashes and any letter case, on the
            // Linux file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Seed's scripts and the installer share this registry, and it is kept apart from
            // other tests.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            start.EnvironmentVariables["TMPDIR"] = dir;
            // stubs/bin is searched before the usual PATH, so commands started by name resolve
            // there first.
            start.EnvironmentVariables["PATH"] = Path.Combine(Repo, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a child that fills the pipe from
                // blocking for ever.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Quote(string text)
        {
            // Keeps a path with spaces as one argument.
            return "\"" + text + "\"";
        }

        private string Log(string feature)
        {
            // Log("Upgrade"), for example, reads t.Database.Upgrade.log.
            return File.ReadAllText(Path.Combine(dir, "Obrefen", "CalveLor", "Logs", "t.Database." + feature + ".log"));
        }

        private static string FindRepo(string path)
        {
            // TrimEnd drops the trailing slash that BaseDirectory ends with; without it,
            // GetDirectoryName of "/x/bin/" is "/x/bin" and the walk would test the same folder
            // again.
            return Directory.Exists(Path.Combine(path, "stubs", "oracle")) ? path : FindRepo(Path.GetDirectoryName(path.TrimEnd('/')));
        }
    }
}
