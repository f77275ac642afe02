/*
 * Checks the support library's profile-string calls and the operating system details GlobalData
 * reports. The ini test writes to an existing section under a different case, adds a new section,
 * reads keys back in other cases and compares the exact file text.
 */
using System.IO;
using Obrefen.CalveLor.Installer.Support;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// The support library's Win32 calls, answered here by the stand-ins in stubs/win32.
    /// </summary>
    public class StubbedWindowsTests
    {
        [Fact]
        public void PrivateProfileStringsRoundTripThroughTheIniFile()
        {
            var log = new InstallerLog("StubTest", "2026.01.02.03.04");
            var utils = new InstallerUtils(log);
            string ini = Path.Combine(Path.GetTempPath(), "StubbedWindowsTests.ini");
            // The existing entry has spaces around the equals sign, and the write under
            // "SETUP"/"mode" must replace it rather than add a second section.
            File.WriteAllText(ini, "[Setup]\r\nMode = Old\r\n");

            utils.WritePrivateProfileString("SETUP", "mode", "New", ini);
            utils.WritePrivateProfileString("Paths", "Target", @"D:\Obrefen", ini);

            Assert.Equal("New", utils.ReadPrivateProfileString("Setup", "Mode", "none", ini));
            Assert.Equal(@"D:\Obrefen", utils.ReadPrivateProfileString("paths", "target", "none", ini));
            // A key missing from a section that is present yields the default passed in.
            Assert.Equal("none", utils.ReadPrivateProfileString("Setup", "Missing", "none", ini));
            // The exact text shows that lookup ignores case, that the section keeps its "[Setup]"
            // spelling while the key takes the written "mode" spelling without spaces, and that
            // the new section is appended.
            Assert.Equal("[Setup]\r\nmode=New\r\n[Paths]\r\nTarget=D:\\Obrefen\r\n", File.ReadAllText(ini));
            File.Delete(ini);
            File.Delete(log.LogFilePath);
        }

        [Fact]
        public void GlobalDataReportsTheStandInWindows()
        {
            var data = GlobalData.Instance;

            Assert.Equal(GlobalData.WindowsProduct.Server2012, data.OperatingSystem);
            Assert.Equal("Windows Server 2012 R2", data.OperatingSystemName);
            Assert.Equal("Server Standard", data.OperatingSystemEdition);
        }
    }
}
