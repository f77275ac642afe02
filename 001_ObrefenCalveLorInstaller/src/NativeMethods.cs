/*
 * Declares the native entry points the installer calls: user32 window message registration,
 * msi.dll package and product queries, mscms color profile handling, and one decrypt function from
 * InstSup.dll. The msi package calls go in order: open a handle, read properties through it, then
 * close it.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Obrefen.CalveLor.Installer {
    /// <summary>
    /// The Win32 functions and the maker's native function the setup wizard calls.
    /// </summary>
    internal static class NativeMethods {
        /// <summary>
        /// MsiOpenPackageEx: open the package without checking it against the machine state.
        /// </summary>
        internal const int MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE = 1;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint RegisterWindowMessage(string message);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiQueryProductState(string product);

        /// <summary>
        /// Returns 0 on success and writes the new handle to product, which needs a later
        /// MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiOpenPackageEx(string packagePath, int options, ref int product);

        /// <summary>
        /// valueSize is in characters, in and out: it gives the buffer's capacity and receives the
        /// value's length without the terminating null.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiGetProductProperty(int product, string property, StringBuilder value, ref int valueSize);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiCloseHandle(int handle);

        /// <summary>
        /// size is in bytes, in and out; a null machineName means the local machine.
        /// </summary>
        [DllImport("mscms.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetColorDirectory(string machineName, StringBuilder directory, ref uint size);

        [DllImport("mscms.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool InstallColorProfile(string machineName, string profileName);

        /// <summary>
        /// With delete set, the profile file is also removed from the color directory.
        /// </summary>
        [DllImport("mscms.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UninstallColorProfile(string machineName, string profileName, [MarshalAs(UnmanagedType.Bool)] bool delete);

        /// <summary>
        /// Decrypts a password the CMS server stored in its ini file.
        /// </summary>
        [DllImport("InstSup.dll", CharSet = CharSet.Ansi)]
        internal static extern string getDecryptedString(string encrypted);
    }
}
