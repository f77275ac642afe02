/*
 * Shows a topmost dialog that lists the installed license features and their expiry, and lets the
 * user opt out of the warning through a registry value. On Load, the dialog reads that value to
 * set the checkbox, fills in the localized texts, and then builds the list from the license file.
 * Only lines that start with FEATURE and carry the current license version become rows. Each such
 * feature is matched against the FeatureNames table to get its display name, days remaining and a
 * status image. Shown beeps three times once the window appears.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Licensing
{
    /// <summary>
    /// Provides the Express server license expiration warning dialog. 
    /// </summary>
    internal class ExpireWarningDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private CheckBox noShowCheckbox;
        private Button closeButton;
        private ListView listView1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpireWarningDialog"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "From original Main.cs")]
        internal ExpireWarningDialog()
        {
            this.InitializeComponent();

            // Details view with three columns, which LoadLicenseListbox adds. Sorting is ascending
            // on the item text, so rows appear by display name, not in file order.
            listView1.View = View.Details;
            listView1.LabelEdit = false;
            listView1.AllowColumnReorder = false;
            listView1.CheckBoxes = false;
            listView1.FullRowSelect = false;
            listView1.GridLines = true;
            listView1.Scrollable = true;
            listView1.Sorting = SortOrder.Ascending;
            // Rows pick their icon by index from these lists. The indexes used here are 0, 1 and
            // 3.
            listView1.SmallImageList = StatusCode.Instance.ImageList16;
            listView1.LargeImageList = StatusCode.Instance.ImageList32;
        }

        /// <summary>
        /// Releases the resources used by the dialog.
        /// </summary>
        /// <param name="disposing">True to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed when it was created. InitializeComponent shown here
            // never assigns it, so it can be null.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void CloseButtonClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ExpireWarningDialogLoad(object sender, EventArgs e)
        {
            // When the value is missing, TrueString is the default, so the warning counts as
            // enabled.
            string showWarning =
              (string)LicenseUtils.RegistryGetValue(
                LicenseUtils.HKey.LocalMachine,
                "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                "LicenseShowWarning",
                Boolean.TrueString);

            this.Text = Properties.Resources.LicenseNotice;
            this.label1.Text = Properties.Resources.LicenseWillExpireSoon;
            this.noShowCheckbox.Text = Properties.Resources.DoNotShowMessage;
            // The box is checked only when the stored value is "False", in any case. Checking it
            // here also raises CheckedChanged, which writes the same "False" again.
            this.noShowCheckbox.Checked = showWarning.Equals(Boolean.FalseString, StringComparison.OrdinalIgnoreCase);
            this.closeButton.Text = Properties.Resources.ButtonClose;

            // Runs after the texts are set, so the column headers and rows use the localized
            // strings.
            LoadLicenseListbox();
        }

        private void ExpireWarningDialogShown(object sender, EventArgs e)
        {
            Console.Beep();
            Console.Beep();
            Console.Beep();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The stream is disposed at the end of the method.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch XmlException later.")]
        private void LoadLicenseListbox()
        {
            StreamReader reader = null;

            try
            {
                this.listView1.Columns.Add(Properties.Resources.IDS_LM_PRODUCT, 300, HorizontalAlignment.Left);
                this.listView1.Columns.Add(Properties.Resources.IDS_LM_EXPIRE, 75, HorizontalAlignment.Left);
                // A width of -2 makes WinForms size this last column automatically instead of
                // using a fixed width.
                this.listView1.Columns.Add(Properties.Resources.Remaining, -2, HorizontalAlignment.Left);
                listView1.Items.Clear();

                // Any failure from here on, such as a missing file or a parse error in the
                // LicenseUtils extractors, is handled by the catch below.
                reader = File.OpenText(LicenseUtils.LicenseFile);
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().StartsWith("FEATURE", StringComparison.OrdinalIgnoreCase))
                    {
                        string licVersion = LicenseUtils.ExtractLicenseVersion(line);

                        // Lines for other license versions are skipped entirely.
                        if (LicenseUtils.LicenseVersion.Equals(licVersion, StringComparison.OrdinalIgnoreCase))
                        {
                            string licFeatureName = LicenseUtils.ExtractFeatureName(line);
                            string licDate = LicenseUtils.ExtractExpirationDateString(line);
                            // Default icon index 3. It changes to 1 when fewer than 30 days
                            // remain, or to 0 for an invalid feature.
                            int imageNum = 3;

                            // Row 0 of FeatureNames is skipped. Column 0 holds the feature name
                            // matched against the file, and column 1 holds the display name.
                            int upperBount = LicenseUtils.FeatureNames.GetUpperBound(0) + 1;

                            for (int i = 1; i < upperBount; i++)
                            {
                                if (licFeatureName.Equals(LicenseUtils.FeatureNames[i, 0]))
                                {
                                    string expDay;
                                    string isRem;

                                    // This sentinel date marks a permanent license. It shows the
                                    // permanent text and "---" instead of a day count.
                                    if (licDate.Equals("01-jan-0000", StringComparison.OrdinalIgnoreCase))
                                    {
                                        expDay = Properties.Resources.IDS_LM_PERMLIC;
                                        isRem = "---";
                                    }
                                    else
                                    {
                                        expDay = licDate;

                                        // For example, an expiry 10 days after today gives "10"
                                        // and icon 1. A past date gives a negative count, which
                                        // also selects icon 1.
                                        TimeSpan difdate = LicenseUtils.ExtractExpirationDate(line) - DateTime.Today;
                                        isRem = difdate.Days.ToString(CultureInfo.InvariantCulture);

                                        if (difdate.Days < 30)
                                        {
                                            imageNum = 1;
                                        }
                                    }

                                    if (licVersion.Equals(LicenseUtils.LicenseVersion, StringComparison.OrdinalIgnoreCase) == false)
                                    {
                                        imageNum = 0;
                                        expDay = Properties.Resources.IDS_LM_VERSION_ERROR;
                                    }
                                    else if (LicenseUtils.IsFeatureLicenseValid(licFeatureName) == false)
                                    {
                                        imageNum = 0;
                                        expDay = Properties.Resources.IDS_LM_INVALID;
                                    }

                                    // The item text is three spaces, then the display name, then
                                    // the version, for example "   Name 5.0". Its subitems fill
                                    // the Expire and Remaining columns.
                                    ListViewItem lineOp = new ListViewItem("   " + LicenseUtils.FeatureNames[i, 1] + " " + licVersion, imageNum);
                                    lineOp.SubItems.Add(expDay);
                                    lineOp.SubItems.Add(isRem);

                                    this.listView1.Items.Add(lineOp);
                                }
                            }
                        }
                    }
                }

                this.listView1.Refresh();
            }
            catch
            {
                // The rows built so far are discarded, but the columns stay. One file-error row
                // with icon 0 is shown in their place.
                this.listView1.Items.Clear();

                ListViewItem lineOp = new ListViewItem("   " + Properties.Resources.IDS_LM_FILEERROR, 0);
                this.listView1.Items.Add(lineOp);
                this.listView1.Refresh();
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed on both the success path and the error path.
                    reader.Close();
                }
            }
        }

        private void NoShowCheckboxCheckedChanged(object sender, EventArgs e)
        {
            // Only checking the box writes to the registry. Unchecking it leaves the stored
            // "False" in place, so the opt-out persists.
            if (this.noShowCheckbox.Checked)
            {
                LicenseUtils.RegistrySetValue(
                  LicenseUtils.HKey.LocalMachine,
                  "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                  "LicenseShowWarning",
                  Boolean.FalseString);
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.noShowCheckbox = new CheckBox();
            this.closeButton = new Button();
            this.listView1 = new ListView();
            this.SuspendLayout();

            // label1
            this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(15, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(460, 30);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;

            // noShowCheckbox
            this.noShowCheckbox.AutoSize = true;
            this.noShowCheckbox.Location = new Point(18, 262);
            this.noShowCheckbox.Name = "noShowCheckbox";
            this.noShowCheckbox.Size = new Size(113, 17);
            this.noShowCheckbox.TabIndex = 1;
            this.noShowCheckbox.Text = "noShowCheckbox";
            this.noShowCheckbox.UseVisualStyleBackColor = true;
            this.noShowCheckbox.CheckedChanged += new EventHandler(this.NoShowCheckboxCheckedChanged);

            // closeButton
            this.closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.closeButton.AutoSize = true;
            this.closeButton.Location = new Point(376, 251);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(103, 28);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.CloseButtonClick);

            // listView1
            this.listView1.BackColor = SystemColors.Info;
            this.listView1.Location = new Point(16, 56);
            this.listView1.MaximumSize = new Size(460, 180);
            this.listView1.MinimumSize = new Size(460, 180);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(460, 180);
            this.listView1.TabIndex = 3;
            this.listView1.UseCompatibleStateImageBehavior = false;

            // ExpireWarningDialog
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = SystemColors.Info;
            this.ClientSize = new Size(490, 298);
            this.ControlBox = false;
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.noShowCheckbox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(500, 330);
            this.Name = "ExpireWarningDialog";
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ExpireWarningDialog";
            this.TopMost = true;
            this.Load += new EventHandler(this.ExpireWarningDialogLoad);
            this.Shown += new EventHandler(this.ExpireWarningDialogShown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
