using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Linq;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Provides C# access to Windows 32-bit API methods.
    /// </summary>
    public static class DBInstallerFileIO
    {
        /// <summary>
        /// Returns the 8.3 short form of a path. The path must already exist, because Windows looks
        /// the short name up on the file system. On failure this throws Win32Exception rather than
        /// returning an empty or partial string.
        /// </summary>
        public static string GetShortPathName(string longPath)
        {
            // 260 characters is the classic MAX_PATH limit. The capacity is passed as the buffer
            // size, so the API knows how many characters it may write, including the terminating
            // null.
            StringBuilder shortPath = new StringBuilder(260);
            // A zero return is the only failure signal. Any nonzero value is a length in
            // characters, not counting the terminating null.
            if (NativeMethods.GetShortPathName(longPath, shortPath, shortPath.Capacity) == 0)
            {
                 // The parameterless Win32Exception reads the last Win32 error, which survives
                 // only because the import declares SetLastError=true. Any other native call
                 // placed between the call and this line could replace that error.
                 throw new Win32Exception();
            }
            // The marshaled buffer ends at the first null, so the string holds only the characters
            // the API wrote.
            return shortPath.ToString();
        }
    }

    /// <summary>
    /// Provides interoperability with Win32 API.
    /// </summary>
    public sealed class NativeMethods
    {
        /// <summary>
        /// Represents a license that is not used.
        /// </summary>
        public const int InstallStateNotUsed = -7;

        /// <summary>
        /// Represents a license whose configuration data is corrupt. This value level of install error, typically a missing or corrupt key or file.
        /// </summary>
        public const int InstallStateBadConfig = -6;

        /// <summary>
        /// Represents an incomplete installation of a license.
        /// </summary>
        public const int InstallStateIncomplete = -5;

        /// <summary>
        /// Represents a license whose source is not available.
        /// </summary>
        public const int InstallStateSourceAbsent = -4;

        /// <summary>
        /// Represents a license that requires more data to install.
        /// </summary>
        public const int InstallStateMoreData = -3;

        /// <summary>
        /// Represents an invalid argument to one of the API functions.
        /// </summary>
        public const int InstallStateInvalidArg = -2;

        /// <summary>
        /// Represents a license that is unknown.
        /// </summary>
        public const int InstallStateUnknown = -1;

        /// <summary>
        /// Represents a license whose state is broken.
        /// </summary>
        public const int InstallStateBroken = 0;

        /// <summary>
        /// Represents a license that is advertised.
        /// </summary>
        public const int InstallStateAdvertised = 1;

        /// <summary>
        /// Represents a license that is removed.
        /// </summary>
        public const int InstallStateRemoved = 1;

        /// <summary>
        /// Represents a license that is absent. This would be an uninstalled license.
        /// </summary> 
        public const int InstallStateAbsent = 2;

        /// <summary>
        /// Represents a license that is installed locally.
        /// </summary>
        public const int InstallStateLocal = 3;

        /// <summary>
        /// Represents a license that is run from the source.
        /// </summary>
        public const int InstallStateSource = 4;

        /// <summary>
        /// Represents the default level that is used if no MsiSetInternalUI call occurs. This will set in product install mode as a visibility level of the install.
        /// </summary>
        public const int InstallStateDefault = 5;

        /// <summary>
        /// Returns the product state of the specified product.
        /// </summary>
        /// <param name="szProduct">The specified product code for which to return data in the form of a GUID.</param>
        /// <returns>The method returns InstallStateLocal(3) if the product is installed and the feature is set to run locally.</returns>

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiQueryProductState(string szProduct);

        /// <summary>
        /// The GetShortPathName function retrieves the short path form of the specified path.
        /// </summary>
        /// <param name="path">Null terminated string that contains a path and or file name.</param>
        /// <param name="shortPath">Short (8.3 form) path.</param>
        /// <param name="shortPathLength">Size of the buffer to receive the null-terminated string for the short path.</param>
        /// <returns>If the function succeeds, the return value is the length, in TCHARs, of the string copied to the buffer, not including the terminating null character.</returns>
        [DllImport("Kernel32", CharSet=CharSet.Unicode, SetLastError=true)]
        internal static extern uint GetShortPathName(
            [MarshalAs(UnmanagedType.LPWStr)]string path,
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder shortPath,
            int shortPathLength);

        /// <summary>
        /// The WritePrivateProfileString function copies a string into the specified section of an initialization file.
        /// </summary>
        /// <param name="section">Name of the section to which the string will be copied.</param>
        /// <param name="key">Name of the entry to be associated with the string.</param>
        /// <param name="val">String to be added.</param>
        /// <param name="filePath">Path of the initialization file.</param>
        /// <returns>If the function successfully copies the string to the initialization file, the return value is nonzero.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// The SetEnvironmentVariable function sets the contents of the specified environment variable for the current process.
        /// </summary>
        /// <param name="lpName">Pointer to a null-terminated string specifying the name of the environment variable.</param>
        /// <param name="lpValue">Pointer to a null-terminated string specifying the new value of the environment variable.</param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int SetEnvironmentVariable(string lpName, string lpValue);

        #region Constructors

        /// <summary>
        /// Private Constructor
        /// </summary>
        private NativeMethods()
        {
            // private constructor
        }

        #endregion
    }
}
