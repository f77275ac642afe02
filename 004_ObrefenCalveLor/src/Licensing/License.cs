using System;
using System.Text;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Licensing
{
    /// <summary>
    /// Provides Express server license functionality.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "From original Licensing.cs.")]
    public static class License
    {
        /// <summary>
        /// Provides a list of available products covered by Express server licensing.
        /// </summary>
        public enum ProductId
        {
            /// <summary>
            /// No product has been specified.
            /// </summary>
            None = 0,

            /// <summary>
            /// Express Server.
            /// </summary>
            Express = 400,

            /// <summary>
            /// Print Manager.
            /// </summary>
            PrintManagerApp = 401
        }

        /// <summary>
        /// Provides the type of license found when checked against the license file.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = "From original Licensing.cs.")]
        public enum LicenseType
        {
            /// <summary>
            /// No license has been provided.
            /// </summary>
            None = 0,

            /// <summary>
            /// The product is fully licensed.
            /// </summary>
            Full = 200,

            /// <summary>
            /// The product is licensed for evaluation purposes only.
            /// </summary>
            NotForResale = 202,

            /// <summary>
            /// The product is presently on a trial license.
            /// </summary>
            Trial = 204,

            /// <summary>
            /// The product has been deactivated by failing to maintain its license.
            /// </summary>
            Deactivated = 206
        }

        /// <summary>
        /// Gets the feature name used to identify the unlimited conversion option.
        /// </summary>
        public static string FeatureNameUnlimitedConversion
        {
            get { return "UnlimitedConvertXX"; }
        }

        /// <summary>
        /// Gets the feature name used to identify the 100 user conversion option.
        /// </summary>
        public static string FeatureName100UserConversion
        {
            get { return "100UserConversionXX"; }
        }

        /// <summary>
        /// Gets the feature name used to identify the copyright management option.
        /// </summary>
        public static string FeatureNameCopyrightManagement
        {
            get { return "CopyrightManagementXX"; }
        }

        /// <summary>
        /// Gets the feature name used to identify the set labeling option.
        /// </summary>
        public static string FeatureNameSetLabeling
        {
            get { return "SetLabellingXX"; }
        }

        /// <summary>
        /// Gets the file used for Express server licensing.
        /// </summary>
        public static string LicenseFile
        {
            get
            {
                return LicenseUtils.InstalledLicenseFile;
            }
        }

        /// <summary>
        /// Gets the current Express server license version.
        /// </summary>
        public static string Version
        {
            get { return LicenseUtils.LicenseVersion; }
        }

        /// <summary>
        /// Adds purchased coupon to license.
        /// </summary>
        /// <param name="productId">Current product id.</param>
        /// <param name="owner">Owner window.</param>
        /// <returns>Always true.</returns>
        public static bool AddRemoveCouponLicense(
            ProductId productId,
            IWin32Window owner)
        {
            // The owner is required so the coupon dialog is modal to a real window.
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            CouponDialog dialog = new CouponDialog(productId);
            dialog.ShowDialog(owner);

            // The dialog result is ignored, so callers cannot learn from this whether a coupon was
            // entered.
            return true;
        }

        /// <summary>
        /// Determines if the current Express server installation has a valid license
        /// for the color scanning portion of the server.
        /// </summary>
        /// <returns>True if the color scanning is licensed, false otherwise.</returns>
        public static bool ColorScanningLicensed()
        {
            return License.IsFeatureLicensed("ColorScanningXX");
        }

        /// <summary>
        /// Gets the number of days remaining before the license expires.
        /// </summary>
        /// <param name="productId">Current product id.</param>
        /// <returns>Number of days before the license expires.</returns>
        public static int DaysRemaining(ProductId productId)
        {
            return LicenseUtils.GetRemainingDays(productId);
        }

        /// <summary>
        /// The function returns an array of the licensed features that can be enabled/disabled. Items do not
        /// have to have the feature enabled.
        /// </summary>
        /// <returns>New string[] containing list of licensed options.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity", Justification = "Was this way in original")]
        public static string[] GetLicensedEnabledOptions()
        {
            // Collects the display names of licensed features whose type column is "OPT". Rows
            // with an empty display name are left out.
            StringBuilder list = new StringBuilder(String.Empty);

            int upperBount = LicenseUtils.FeatureNames.GetUpperBound(0) + 1;
            for (int i = 1; i < upperBount; i++)
            {
                if (LicenseUtils.FeatureNames[i, 2].Equals("OPT", StringComparison.OrdinalIgnoreCase) &&
                    LicenseUtils.IsFeatureLicenseValid(LicenseUtils.FeatureNames[i, 0]) &&
                    !String.IsNullOrEmpty(LicenseUtils.FeatureNames[i, 1]))
                {
                    list.Append(LicenseUtils.FeatureNames[i, 1] + ",");
                }
            }

            // Example: "Scan,Label," becomes ["Scan", "Label"]. With no matches the result is a
            // one-element array holding an empty string, not an empty array. A display name
            // containing a comma would be split in two.
            return list.ToString().TrimEnd(',').Split(',');
        }

        /// <summary>
        /// Determines if the Express server instance has a valid configuration license.
        /// </summary>
        /// <param name="window">Parent used to dialog stacking.</param>
        /// <param name="showDialog">0 do no show dialog, 1 show dialog.</param>
        /// <returns>True if the configuration is licensed, false otherwise.</returns>
        public static bool IsConfigurationLicensed(IntPtr window, int showDialog)
        {
            // A trial license counts as licensed even without a valid configuration license.
            bool isLicensed = LicenseUtils.IsConfigurationLicenseValid() || LicenseUtils.IsTrialLicense();

            // Only the value 1 shows anything. The expiry warning shows whenever it is requested,
            // even when licensed.
            if (showDialog == 1)
            {
                LicenseUtils.ShowLicenseExpirationWarning();
            }

            // The error message appears only when unlicensed and dialogs were requested.
            if (!isLicensed && showDialog == 1)
            {
                LicenseUtils.ShowLicenseErrorMessage(
                    LicenseUtils.LastLicenseStatus,
                    window);
            }

            return isLicensed;
        }

        /// <summary>
        /// Determines if the specified functionality has been enabled.
        /// </summary>
        /// <param name="feature">Feature being checked.</param>
        /// <returns>True if the feature has been enabled, false otherwise.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1062:ValidateArgumentsOfPublicMethods",
            MessageId = "1",
            Justification = "from original license.cs.")]
        public static bool IsFeatureEnabled(string feature)
        {
            bool disabled = false;

            if (feature.Equals("CopyrightManagementXX"))
            {
                // A missing or non-string registry value is treated as "false".
                string copyrightManagement =
                LicenseUtils.RegistryGetValue(
                  LicenseUtils.HKey.LocalMachine,
                  "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                  "CmsEnabled",
                  string.Empty) as string ?? "false";

                // True only for a stored "true" in any case.
                disabled = copyrightManagement.Equals("true", StringComparison.OrdinalIgnoreCase);
            }

            return disabled;
        }

        /// <summary>
        /// Determines if the specified functionality has been licensed.
        /// </summary>
        /// <param name="feature">Feature being checked.</param>
        /// <returns>True if the feature is licensed, false otherwise.</returns>
        public static bool IsFeatureLicensed(string feature)
        {
            return LicenseUtils.IsFeatureLicenseValid(feature);
        }

        /// <summary>
        /// Determines if the specified product has a valid license.
        /// </summary>
        /// <param name="productId">Current product id.</param>
        /// <param name="owner">Owner window.</param>
        /// <returns>True if license is valid, false otherwise.</returns>
        public static bool IsProductLicenseValid(
            ProductId productId,
            IWin32Window owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            // A trial license still goes through the nag dialog, and its outcome replaces the
            // result found here.
            bool isLicensed = LicenseUtils.IsFeatureLicenseValid(productId);

            if (isLicensed == false || LicenseUtils.IsTrialLicense() == true)
            {
                isLicensed = License.ShowNagDialog(productId);
            }

            return isLicensed;
        }

        /// <summary>
        /// Determines if the specified product has a valid license.
        /// </summary>
        /// <param name="productId">Current product id.</param>
        /// <returns>True if license is valid, false otherwise.</returns>
        public static bool IsProductLicensed(ProductId productId)
        {
            return LicenseUtils.IsFeatureLicenseValid(productId);
        }

        /// <summary>
        /// Gets the license type for the specified product.
        /// </summary>
        /// <param name="productId">Current product id.</param>
        /// <returns>The license type for the specified product.</returns>
        public static LicenseType Type(ProductId productId)
        {
            LicenseType type = LicenseType.None;

            // Order sets precedence. Full or trial licensing is checked first, then NotForResale,
            // then deactivated, then a bare trial. Print Manager accepts either of two feature
            // names.
            if ((License.IsFeatureLicensed("ExpressToPrintXX") &&
                ProductId.Express == productId) ||
                ((License.IsFeatureLicensed("PrintManagerProductXX") ||
                License.IsFeatureLicensed("PrintManagerProductNOAH")) &&
                ProductId.PrintManagerApp == productId))
            {
                // A trial flag overrides Full, and at 579 it overrides NotForResale.
                type = LicenseUtils.IsTrialLicense() ? LicenseType.Trial : LicenseType.Full;
            }
            else if (License.IsFeatureLicensed("ExpressToPrintNfrXX") &&
                ProductId.Express == productId)
            {
                type = LicenseUtils.IsTrialLicense() ? LicenseType.Trial : LicenseType.NotForResale;
            }
            else if (LicenseUtils.IsDeactivatedLicense())
            {
                type = LicenseType.Deactivated;
            }
            else if (LicenseUtils.IsTrialLicense())
            {
                type = LicenseType.Trial;
            }

            return type;
        }

        /// <summary>
        /// Determines whether to show the license warning and coupon dialogs.
        /// </summary>
        /// <param name="productId">Current product id.</param>
        /// <returns>True if license is valid, false otherwise.</returns>
        private static bool ShowNagDialog(ProductId productId)
        {
            // Shown without an owner window, unlike AddRemoveCouponLicense.
            NagDialog dialog = new NagDialog(productId);
            DialogResult result = dialog.ShowDialog();

            // Example: zero days remaining and no valid feature license forces the coupon dialog
            // even if the user declined.
            bool isLicensed = License.DaysRemaining(productId) > 0 ||
                LicenseUtils.IsFeatureLicenseValid(productId);

            // The license is checked again after the coupon dialog, so a coupon entered there can
            // change the result.
            if (result == DialogResult.Yes || !isLicensed)
            {
                CouponDialog licenseDialog = new CouponDialog(productId);
                {
                    licenseDialog.TopMost = true;
                    licenseDialog.StartPosition = FormStartPosition.CenterScreen;
                }

                licenseDialog.ShowDialog();
            }

            isLicensed = License.DaysRemaining(productId) > 0 ||
                LicenseUtils.IsFeatureLicenseValid(productId);

            return isLicensed;
        }
    }
}
