/*
 * Exercises the licence manager page, the licence queries and the licensing dialogs in-process.
 * Before each test the constructor clears the registry values and the licence file, so each test
 * writes only the FEATURE lines it needs, built by Feature and Date. Tests whose calls open modal
 * dialogs run them inside ClosingDialogs, whose timer records and closes each dialog so that the
 * call can return. The recorded texts are then matched against the expected strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Licensing;
using Xunit;

namespace Obrefen.CalveLor.Tests
{
    /// <summary>
    /// Licensing (InstallerWizard.dll) behind the licence server stand-in, which refuses every
    /// checkout: no test here is licensed, and none runs a trial.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>
        /// Registry path, under the local machine key, of the two expiry warning values that the
        /// constructor removes.
        /// </summary>
        private const string Installation = "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation";

        public LicensingTests()
        {
            // No trial marker and no silenced or already shown expiry warning.
            LicenseUtils.RegistryDeleteValue(LicenseUtils.HKey.ClassesRoot, ".xrxe\\PersistentHandler", string.Empty);
            LicenseUtils.RegistryDeleteValue(LicenseUtils.HKey.LocalMachine, Installation, "LicenseShowWarning");
            LicenseUtils.RegistryDeleteValue(LicenseUtils.HKey.LocalMachine, Installation, "LicenseWarningLast");
            // The licence file's folder must exist before a test writes the file into it.
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseUtils.LicenseFile));

            // Made with '/', as Mono makes one folder named with backslashes of a path it lacks.
            Directory.CreateDirectory(GlobalData.Instance.LogsDirectory.Replace('\\', '/'));
            // File.Delete does nothing when the file is absent, so a first run starts the same way
            // as later ones.
            File.Delete(LicenseUtils.LicenseFile);
        }

        private static string Date(DateTime day)
        {
            // Two-digit day, three-letter month and four-digit year, joined by hyphens and
            // lowercased; the invariant culture keeps the month names English on any machine.
            return day.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture).ToLowerInvariant();
        }

        private static string Feature(string name, string version, DateTime expiry)
        {
            // One licence line: the feature name, the vendor field obrefen, the version, the
            // expiry date, then uncounted and HOSTID=ANY.
            return "FEATURE " + name + " obrefen " + version + " " + Date(expiry) + " uncounted HOSTID=ANY";
        }

        /// <summary>
        /// Runs the action, closing each dialog it shows modally once it is up; returns what each
        /// showed: its type and title, then the texts of its controls and rows, one a line.
        /// </summary>
        private static List<string> ClosingDialogs(Action action)
        {
            var seen = new List<string>();
            using (var timer = new Timer { Interval = 200 })
            {
                // A Windows Forms timer ticks on the UI thread, so it still fires while the action
                // sits in a modal dialog's message loop.
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot, since closing a form changes OpenForms during the
                    // loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        seen.Add(form.GetType().Name + "\n" + form.Text + "\n" + string.Join("\n", Texts(form)));
                        // Closing ends that dialog's modal loop, so the action moves on to its
                        // next dialog or returns.
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }

            return seen;
        }

        private static IEnumerable<string> Texts(Control control)
        {
            // Rows of a ListView come first, each row's subitem texts trimmed and joined with " |
            // ". Then come each child's text and its descendants' texts, depth first, with empty
            // texts dropped. The control's own text is left out, so ClosingDialogs adds the form's
            // title itself.
            var list = control as ListView;
            return (list == null ? new string[0] : list.Items.Cast<ListViewItem>()
                    .Select(item => string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text.Trim()))))
                .Concat(control.Controls.Cast<Control>().SelectMany(child => new[] { child.Text }.Concat(Texts(child))))
                .Where(text => text.Length > 0);
        }

        [Fact]
        public void LicenseMgrMergesALicenseFileAndKeepsNextDisabledWhileTheServerRefuses()
        {
            // The two files give each feature different expiries: Set Labeling lasts longer in the
            // existing file, Unlimited Conversion in the added one, and Color Scanning appears
            // only in the added one, at version 10.0.
            DateTime year = DateTime.Today.AddYears(1);
            File.WriteAllLines(LicenseUtils.LicenseFile, new[]
            {
                Feature("UnlimitedConvertXX", "11.0", year), Feature("SetLabellingXX", "11.0", year.AddYears(2))
            });
            string added = Path.GetTempFileName();
            File.WriteAllLines(added, new[]
            {
                "# added", Feature("UnlimitedConvertXX", "11.0", year.AddYears(1)),
                Feature("SetLabellingXX", "11.0", year), Feature("ColorScanningXX", "10.0", year)
            });

            var log = new InstallerLog("LicensingTests");
            var page = new LicenseMgr(log, new InstallerUtils(log));
            using (var sheet = new WizardSheet())
            {
                sheet.Pages.Add(page);
                sheet.Show();
                page.MergeLicenseFile(added);
                sheet.SetActivePage(0);

                var rows = page.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(item => item.Text.Trim() + " | " + item.SubItems[1].Text + " | " + item.ImageIndex).ToList();
                // For each feature the expected rows carry the later expiry of the two files: year
                // plus two for Set Labeling, year plus one for Unlimited Conversion. The 10.0
                // feature shows as the wrong version instead of a date.
                Assert.Equal(new[]
                {
                    "Color Scanning 10.0 | Wrong version | 0",
                    "Set Labeling 11.0 | Invalid : " + Date(year.AddYears(2)) + " | 0",
                    "Unlimited Conversion 11.0 | Invalid : " + Date(year.AddYears(1)) + " | 0"
                }, rows);
                // With every checkout refused, Next must stay disabled even after a merge.
                Assert.False(sheet.NextButton.Enabled);
            }

            File.Delete(added);
        }

        [Fact]
        public void NothingIsLicensedWhileTheServerRefuses()
        {
            // A line that runs a year ahead; the queries below must still report no licence.
            File.WriteAllLines(LicenseUtils.LicenseFile, new[] { Feature("CopyrightManagementXX", "11.0", DateTime.Today.AddYears(1)) });

            Assert.False(License.IsFeatureLicensed(License.FeatureNameCopyrightManagement));
            // After the status that the last check left, the other queries report nothing
            // licensed: no days, no licence type and a single empty option.
            Assert.Equal(-3, LicenseUtils.LastLicenseStatus);
            Assert.False(License.IsConfigurationLicensed(IntPtr.Zero, 0));
            Assert.Equal(new[] { string.Empty }, License.GetLicensedEnabledOptions());
            Assert.Equal(0, License.DaysRemaining(License.ProductId.Express));
            Assert.Equal(License.LicenseType.None, License.Type(License.ProductId.PrintManagerApp));
        }

        [Fact]
        public void AnUnlicensedProductShowsTheNagAndThenTheCouponDialog()
        {
            using (var owner = new Form())
            {
                // Starts true, so Assert.False shows that the call itself returned false.
                bool valid = true;
                List<string> dialogs = ClosingDialogs(() => valid = License.IsProductLicenseValid(License.ProductId.Express, owner));

                Assert.False(valid);
                // Exactly two dialogs, in order: the nag first, then the coupon dialog showing no
                // licence and zero days.
                Assert.Equal(2, dialogs.Count);
                Assert.StartsWith("NagDialog\nExpress To Print Licensing\nThe trial period has expired.", dialogs[0]);
                Assert.StartsWith("CouponDialog\n", dialogs[1]);
                Assert.Contains("\nThis software is not licensed. To purchase a license, click Purchase.\n", dialogs[1]);
                Assert.Contains("\nNo license found\n", dialogs[1]);
                Assert.Contains("\n0 days\n", dialogs[1]);
            }
        }

        [Fact]
        public void TheNagDialogAnswersYesToActivate()
        {
            using (var dialog = new NagDialog(License.ProductId.PrintManagerApp))
            {
                dialog.Show();
                ((Button)dialog.Controls.Find("activate", true)[0]).PerformClick();
                Assert.Equal(DialogResult.Yes, dialog.DialogResult);
            }
        }

        [Fact]
        public void AConfigurationCheckWarnsOfAnExpiringLicenseThenTellsWhyItFailed()
        {
            // The expiry is ten days out, so the warning row's last column reads 10.
            File.WriteAllLines(LicenseUtils.LicenseFile, new[] { Feature("MakeReadyXX", "11.0", DateTime.Today.AddDays(10)) });

            // The assertion runs inside the action and checks the value returned after both
            // dialogs have closed.
            List<string> dialogs = ClosingDialogs(() => Assert.False(License.IsConfigurationLicensed(IntPtr.Zero, 1)));

            Assert.Equal(2, dialogs.Count);
            Assert.StartsWith("ExpireWarningDialog\n", dialogs[0]);
            Assert.Contains("CalveLor Server 11.0 | Invalid | 10", dialogs[0]);
            Assert.StartsWith("MessageBoxForm\nLicense Notice", dialogs[1]);
            Assert.Equal(-3, LicenseUtils.LastLicenseStatus);
        }
    }
}
