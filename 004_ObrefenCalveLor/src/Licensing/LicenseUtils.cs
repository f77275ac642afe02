using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32;
using Obrefen.CalveLor.Licensing.Properties;

namespace Obrefen.CalveLor.Licensing
{
    /// <summary>
    /// Reads the licence file and asks the licence server client (lmgr11, lt_checkout) whether a
    /// feature is licensed. A licence file holds FEATURE lines of the form
    /// "FEATURE name vendor version expiry ...", expiry being dd-mmm-yyyy, 01-jan-0000 meaning
    /// permanent. A trial is marked in HKCR\.xrxe by the installer.
    /// </summary>
    internal static class LicenseUtils
    {
        /// <summary>
        /// lt_checkout policy: the checkout must succeed for the feature to count as licensed.
        /// </summary>
        private const int RestrictivePolicy = 1;

        /// <summary>
        /// Days a trial lasts from the install date the installer records.
        /// </summary>
        private const int TrialDays = 30;

        /// <summary>
        /// Days before its expiry from which a licence is warned about.
        /// </summary>
        private const int WarningDays = 30;

        private const string TrialGuid = "{B3E7A258-B129-11D5-A264-4AB4F8C638FE}";
        private const string InstallationKey = "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation";
        private const string PermanentDate = "01-jan-0000";

        /// <summary>
        /// Mirrors the registry hives the licensing code uses.
        /// </summary>
        internal enum HKey
        {
            /// <summary>
            /// HKEY_CLASSES_ROOT.
            /// </summary>
            ClassesRoot,

            /// <summary>
            /// HKEY_LOCAL_MACHINE.
            /// </summary>
            LocalMachine
        }

        /// <summary>
        /// Gets the web page where a licence file is had for a purchase.
        /// </summary>
        internal static string ActivationPortalUrl
        {
            get { return "http://www.obrefen.com/calvelor/activation"; }
        }

        /// <summary>
        /// Gets the web store page where a licence is bought.
        /// </summary>
        internal static string WebStoreUrl
        {
            get { return "http://www.obrefen.com/calvelor/store"; }
        }

        /// <summary>
        /// Gets the known features: code, display name and type ("OPT" for an option, "CFG" for a
        /// configuration). Row 0 names the columns.
        /// </summary>
        internal static string[,] FeatureNames
        {
            get
            {
                return new[,]
                {
                    { "Feature", "Name", "Type" },
                    { "MakeReadyXX", Resources.IDS_LM_MR, "CFG" },
                    { "ExpressToPrintXX", Resources.IDS_LM_EXPRESS, "CFG" },
                    { "ExpressToPrintNfrXX", Resources.IDS_LM_EXPRESS_NFR, "CFG" },
                    { "PrintManagerProductXX", Resources.IDS_LM_FFPMAPP, "CFG" },
                    { "UnlimitedConvertXX", Resources.IDS_LM_UNLIM, "OPT" },
                    { "100UserConversionXX", Resources.IDS_LM_100CONVT, "OPT" },
                    { "CopyrightManagementXX", Resources.IDS_LM_CPYRIGHT, "OPT" },
                    { "SetLabellingXX", Resources.IDS_LM_SETLBL, "OPT" },
                    { "ColorScanningXX", Resources.IDS_LM_CLRSCAN, "OPT" }
                };
            }
        }

        /// <summary>
        /// Gets the licence file of the installed product, in the product's folder under Program Files.
        /// </summary>
        internal static string InstalledLicenseFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                    "Obrefen", "CalveLor", "Licenses", "license.dat");
            }
        }

        /// <summary>
        /// Gets the licence file the licensing pages and dialogs work on: the installed one.
        /// </summary>
        internal static string LicenseFile
        {
            get { return InstalledLicenseFile; }
        }

        /// <summary>
        /// Gets the licence version this release accepts in FEATURE lines.
        /// </summary>
        internal static string LicenseVersion
        {
            get { return "11.0"; }
        }

        /// <summary>
        /// Gets the status of the last checkout: 0 for licensed, else the licence server's
        /// (negative) error code.
        /// </summary>
        internal static int LastLicenseStatus { get; private set; }

        /// <summary>
        /// Deactivates the software with a deactivation file: its lines go into the licence file.
        /// </summary>
        /// <param name="file">The deactivation file.</param>
        /// <param name="title">Title for any error message.</param>
        /// <returns>True if the licence is now deactivated.</returns>
        internal static bool DeactivateSoftware(string file, string title)
        {
            InstallLicenseFile(License.ProductId.None, file, title);
            return IsDeactivatedLicense();
        }

        /// <summary>
        /// The deactivation key is stored encoded; this release has no decoder for it, so nothing
        /// is decoded and the key is never shown.
        /// </summary>
        /// <param name="value">The encoded value.</param>
        /// <returns>Always an empty string.</returns>
        internal static string DecodeValue(string value)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the expiry date of a FEATURE line; DateTime.MaxValue if permanent, MinValue if unreadable.
        /// </summary>
        /// <param name="line">The FEATURE line.</param>
        /// <returns>The expiry date.</returns>
        internal static DateTime ExtractExpirationDate(string line)
        {
            string date = ExtractExpirationDateString(line);
            if (date.Equals(PermanentDate, StringComparison.OrdinalIgnoreCase) ||
                date.Equals("permanent", StringComparison.OrdinalIgnoreCase))
            {
                return DateTime.MaxValue;
            }

            DateTime expiry;
            return DateTime.TryParseExact(date, "d-MMM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry)
                ? expiry
                : DateTime.MinValue;
        }

        /// <summary>
        /// Gets the expiry field of a FEATURE line as written.
        /// </summary>
        /// <param name="line">The FEATURE line.</param>
        /// <returns>The expiry, e.g. "31-dec-2030", or empty.</returns>
        internal static string ExtractExpirationDateString(string line)
        {
            return Field(line, 4);
        }

        /// <summary>
        /// Gets the feature name of a FEATURE line.
        /// </summary>
        /// <param name="line">The FEATURE line.</param>
        /// <returns>The name, or empty.</returns>
        internal static string ExtractFeatureName(string line)
        {
            return Field(line, 1);
        }

        /// <summary>
        /// Gets the version of a FEATURE line.
        /// </summary>
        /// <param name="line">The FEATURE line.</param>
        /// <returns>The version, or empty.</returns>
        internal static string ExtractLicenseVersion(string line)
        {
            return Field(line, 3);
        }

        /// <summary>
        /// Gets the hardware (MAC) address of the first Ethernet adapter, which licences are tied to.
        /// </summary>
        /// <param name="separated">True for pairs separated by dashes, false for bare hex digits.</param>
        /// <returns>The address, or empty if there is no Ethernet adapter.</returns>
        internal static string GetEthernetMacAddress(bool separated)
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            if (adapter == null)
            {
                return string.Empty;
            }

            string[] bytes = adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2", CultureInfo.InvariantCulture)).ToArray();
            return string.Join(separated ? "-" : string.Empty, bytes);
        }

        /// <summary>
        /// Gets the days the product may still run: until its licence expires if licensed
        /// (short.MaxValue if permanent), else what is left of a trial, else 0.
        /// </summary>
        /// <param name="productId">The product.</param>
        /// <returns>The days remaining.</returns>
        internal static int GetRemainingDays(License.ProductId productId)
        {
            if (IsFeatureLicenseValid(productId))
            {
                DateTime expiry = ReadFeatureLines(LicenseFile)
                    .Where(line => ProductFeatures(productId).Contains(ExtractFeatureName(line)))
                    .Select(ExtractExpirationDate)
                    .DefaultIfEmpty(DateTime.MaxValue)
                    .Max();
                return expiry == DateTime.MaxValue ? short.MaxValue : (expiry - DateTime.Today).Days;
            }

            return TrialDaysRemaining();
        }

        /// <summary>
        /// Adds the FEATURE lines of a file to the licence file; a line replaces one of the same
        /// feature and version only if it expires later.
        /// </summary>
        /// <param name="productId">The product the file is for.</param>
        /// <param name="file">The licence file to add.</param>
        /// <param name="title">Title for the error message.</param>
        internal static void InstallLicenseFile(License.ProductId productId, string file, string title)
        {
            try
            {
                List<string> lines = ReadFeatureLines(LicenseFile).ToList();
                foreach (string line in ReadFeatureLines(file))
                {
                    int match = lines.FindIndex(old =>
                        ExtractFeatureName(old).Equals(ExtractFeatureName(line), StringComparison.OrdinalIgnoreCase) &&
                        ExtractLicenseVersion(old).Equals(ExtractLicenseVersion(line), StringComparison.OrdinalIgnoreCase));
                    if (match < 0)
                    {
                        lines.Add(line);
                    }
                    else if (IsLaterExpireDate(line, lines[match]))
                    {
                        lines[match] = line;
                    }
                }

                Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
                File.WriteAllLines(LicenseFile, lines);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.ErrorCreatingLicenseFile + Environment.NewLine + ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Tells whether the installed licence file licenses a configuration.
        /// </summary>
        /// <returns>True if licensed.</returns>
        internal static bool IsConfigurationLicenseValid()
        {
            return IsConfigurationLicenseValid(LicenseFile);
        }

        /// <summary>
        /// Tells whether a licence file licenses a configuration (a "CFG" feature).
        /// </summary>
        /// <param name="file">The licence file.</param>
        /// <returns>True if licensed.</returns>
        internal static bool IsConfigurationLicenseValid(string file)
        {
            for (int row = 1; row <= FeatureNames.GetUpperBound(0); row++)
            {
                if (FeatureNames[row, 2] == "CFG" && IsFeatureLicenseValid(FeatureNames[row, 0], file))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tells whether the installed licence has been deactivated: it holds a deactivated line
        /// of this version.
        /// </summary>
        /// <returns>True if deactivated.</returns>
        internal static bool IsDeactivatedLicense()
        {
            return ReadFeatureLines(LicenseFile).Any(line => IsFeatureLineDeativated(line) &&
                ExtractLicenseVersion(line).Equals(LicenseVersion, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Tells whether a file is a deactivation file: it holds a deactivated FEATURE line.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>True if it is a deactivation file.</returns>
        internal static bool IsDeactivationFile(string file)
        {
            return ReadFeatureLines(file).Any(IsFeatureLineDeativated);
        }

        /// <summary>
        /// Tells whether a feature is licensed by the installed licence file.
        /// </summary>
        /// <param name="feature">The feature code.</param>
        /// <returns>True if licensed.</returns>
        internal static bool IsFeatureLicenseValid(string feature)
        {
            return IsFeatureLicenseValid(feature, LicenseFile);
        }

        /// <summary>
        /// Tells whether a product is licensed by the installed licence file.
        /// </summary>
        /// <param name="productId">The product.</param>
        /// <returns>True if licensed.</returns>
        internal static bool IsFeatureLicenseValid(License.ProductId productId)
        {
            return ProductFeatures(productId).Any(feature => IsFeatureLicenseValid(feature));
        }

        /// <summary>
        /// Asks the licence server client to check out a feature of this version from a licence file.
        /// </summary>
        /// <param name="feature">The feature code.</param>
        /// <param name="file">The licence file.</param>
        /// <returns>True if the checkout succeeded.</returns>
        internal static bool IsFeatureLicenseValid(string feature, string file)
        {
            LastLicenseStatus = NativeMethods.lt_checkout(RestrictivePolicy, feature, LicenseVersion, file);
            return LastLicenseStatus == 0;
        }

        /// <summary>
        /// Tells whether a FEATURE line is a deactivated one (marked DEACTIVATED).
        /// </summary>
        /// <param name="line">The FEATURE line.</param>
        /// <returns>True if deactivated.</returns>
        internal static bool IsFeatureLineDeativated(string line)
        {
            return line.IndexOf("DEACTIVATED", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Tells whether one FEATURE line expires later than another.
        /// </summary>
        /// <param name="newLine">The new line.</param>
        /// <param name="oldLine">The line it would replace.</param>
        /// <returns>True if the new line expires later.</returns>
        internal static bool IsLaterExpireDate(string newLine, string oldLine)
        {
            return ExtractExpirationDate(newLine) > ExtractExpirationDate(oldLine);
        }

        /// <summary>
        /// Tells whether the product runs on a trial the installer recorded that has days left.
        /// </summary>
        /// <returns>True on a running trial.</returns>
        internal static bool IsTrialLicense()
        {
            return TrialDaysRemaining() > 0;
        }

        /// <summary>
        /// Tells the user why the licence check failed, from the licence server's status.
        /// </summary>
        /// <param name="status">The status of the checkout.</param>
        /// <param name="window">Handle of the owner window, or IntPtr.Zero.</param>
        internal static void ShowLicenseErrorMessage(int status, IntPtr window)
        {
            string message = Resources.ResourceManager.GetString(
                "LEM" + Math.Abs(status).ToString("000", CultureInfo.InvariantCulture), Resources.Culture) ?? Resources.LEM999;
            MessageBox.Show(Control.FromHandle(window), message, Resources.LicenseNotice, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the expiry warning once a day while a licence of this version expires within
        /// 30 days, unless the user chose not to see it.
        /// </summary>
        internal static void ShowLicenseExpirationWarning()
        {
            string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            bool expiring = ReadFeatureLines(LicenseFile).Any(line =>
                ExtractLicenseVersion(line).Equals(LicenseVersion, StringComparison.OrdinalIgnoreCase) &&
                (ExtractExpirationDate(line) - DateTime.Today).TotalDays < WarningDays);
            if (!expiring ||
                bool.FalseString.Equals(RegistryGetValue(HKey.LocalMachine, InstallationKey, "LicenseShowWarning", bool.TrueString) as string, StringComparison.OrdinalIgnoreCase) ||
                today.Equals(RegistryGetValue(HKey.LocalMachine, InstallationKey, "LicenseWarningLast", string.Empty)))
            {
                return;
            }

            RegistrySetValue(HKey.LocalMachine, InstallationKey, "LicenseWarningLast", today);
            using (ExpireWarningDialog dialog = new ExpireWarningDialog())
            {
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Opens a web page in the default browser.
        /// </summary>
        /// <param name="owner">Owner of the error message.</param>
        /// <param name="url">The page.</param>
        internal static void OpenWebBrowser(IWin32Window owner, string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
                MessageBox.Show(owner, Resources.ErrorNoBrowser + Environment.NewLine + url, Resources.LicenseNotice, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Reads a registry value.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="key">The key under the hive.</param>
        /// <param name="name">The value name (empty for the default value).</param>
        /// <param name="defaultValue">Returned if the key or value is missing.</param>
        /// <returns>The value.</returns>
        internal static object RegistryGetValue(HKey hive, string key, string name, object defaultValue)
        {
            using (RegistryKey subKey = Hive(hive).OpenSubKey(key))
            {
                return subKey == null ? defaultValue : subKey.GetValue(name, defaultValue);
            }
        }

        /// <summary>
        /// Writes a registry value, creating the key if needed.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="key">The key under the hive.</param>
        /// <param name="name">The value name (empty for the default value).</param>
        /// <param name="value">The value.</param>
        internal static void RegistrySetValue(HKey hive, string key, string name, object value)
        {
            using (RegistryKey subKey = Hive(hive).CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
        }

        /// <summary>
        /// Deletes a registry value if it is there.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="key">The key under the hive.</param>
        /// <param name="name">The value name.</param>
        internal static void RegistryDeleteValue(HKey hive, string key, string name)
        {
            using (RegistryKey subKey = Hive(hive).OpenSubKey(key, true))
            {
                if (subKey != null)
                {
                    subKey.DeleteValue(name, false);
                }
            }
        }

        private static RegistryKey Hive(HKey hive)
        {
            return hive == HKey.ClassesRoot ? Registry.ClassesRoot : Registry.LocalMachine;
        }

        private static string Field(string line, int index)
        {
            string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return fields.Length > index ? fields[index] : string.Empty;
        }

        private static IEnumerable<string> ReadFeatureLines(string file)
        {
            return File.Exists(file)
                ? File.ReadAllLines(file).Where(line => line.Trim().StartsWith("FEATURE", StringComparison.OrdinalIgnoreCase))
                : Enumerable.Empty<string>();
        }

        private static string[] ProductFeatures(License.ProductId productId)
        {
            switch (productId)
            {
                case License.ProductId.Express:
                    return new[] { "ExpressToPrintXX", "ExpressToPrintNfrXX" };
                case License.ProductId.PrintManagerApp:
                    return new[] { "PrintManagerProductXX", "PrintManagerProductNOAH" };
                default:
                    return new string[0];
            }
        }

        /// <summary>
        /// Days left of the trial the installer recorded (its GUID in HKCR\.xrxe\PersistentHandler,
        /// the install date as ticks in HKCR\.xrxe\OpensWithProgIds), 0 if there is none.
        /// </summary>
        private static int TrialDaysRemaining()
        {
            long ticks;
            if (!TrialGuid.Equals(RegistryGetValue(HKey.ClassesRoot, ".xrxe\\PersistentHandler", string.Empty, string.Empty)) ||
                !long.TryParse(RegistryGetValue(HKey.ClassesRoot, ".xrxe\\OpensWithProgIds", "XRXViewer.Document", string.Empty) as string,
                               NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
            {
                return 0;
            }

            return Math.Max(0, TrialDays - (DateTime.Today - new DateTime(ticks)).Days);
        }
    }
}
