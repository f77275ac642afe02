using System.Reflection;
using System.Runtime.InteropServices;
using Obrefen.CalveLor.Installer.Support;

[assembly: AssemblyTitle("controller")]
[assembly: AssemblyProduct("CalveLor")]
[assembly: AssemblyVersion("9.0.0.0")]
[assembly: ComVisible(false)]
[assembly: BuildInfo("9.0.0.0 [9.0.0.0 000 000]", "000", "000")]
