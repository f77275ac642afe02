/*
 * Runs a wizard of up to twelve screens for licensing one of two products. The constructor sets
 * the title and whether a web store option appears, then ShowScreen sends a screen number to its
 * handler. Screens 1 to 8 call ClearScreen, which hides both labels, both buttons and Next and
 * refreshes the license box. Each then shows only the controls it needs and records in nextScreen,
 * buttonOneScreen and buttonTwoScreen which screen each button leads to. Screens 9 to 12 open a
 * web page or run LoadFile without clearing the page, and the deativated flag that LoadFile sets
 * decides on close whether an uninstaller is launched.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Licensing
{
    internal sealed class CouponDialog : Form
    {
        /// <summary>
        /// Fixed at construction; the constructor throws for any product other than Express and
        /// PrintManagerApp.
        /// </summary>
        private readonly License.ProductId productId;
        /// <summary>
        /// True only for Express when the current region's three-letter ISO name is USA; screens 2
        /// and 5 read it to decide whether to offer the store button.
        /// </summary>
        private readonly bool webStoreEnable;

        /// <summary>
        /// Destination of the Next button. Zero means none, and screens that set 0 also leave Next
        /// hidden, because ShowScreen rejects 0.
        /// </summary>
        private int nextScreen = 1;
        /// <summary>
        /// Destinations of button1 and button2; ClearScreen zeroes them and
        /// ShowButtonOne/ShowButtonTwo set them together with the button text.
        /// </summary>
        private int buttonOneScreen;
        private int buttonTwoScreen;

        /// <summary>
        /// Reset to false each time a deactivation file is accepted, then set to
        /// DeactivateSoftware's result if the user agrees; read by CouponDialogFormClosed.
        /// </summary>
        private bool deativated;

        private IContainer components;
        private Label typeLabel;
        private Label daysLabel;
        private Label macLabel;
        private Label confirmationLabel;
        private Label typeData;
        private TextBox confirmationData;
        private TextBox macData;
        private Label daysData;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private Button button1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label1;
        private Label label2;
        private Button buttonClose;
        private TableLayoutPanel tableLayoutPanel3;
        private Button buttonNext;
        private Button button2;
        private FlowLayoutPanel flowLayoutPanel1;

        internal CouponDialog(License.ProductId productId)
        {
            // Must run first, because the switch and ShowScreen below write to controls it
            // creates.
            InitializeComponent();
            this.productId = productId;
            switch (productId)
            {
                case License.ProductId.Express:
                    Text = Properties.Resources.TitleExpressToPrint;
                    // The comparison is ordinal and ignores case, so a region name of "usa" also
                    // enables the store.
                    webStoreEnable = RegionInfo.CurrentRegion.ThreeLetterISORegionName.Equals("USA", StringComparison.OrdinalIgnoreCase);
                    break;

                case License.ProductId.PrintManagerApp:
                    Text = Properties.Resources.TitlePrintManagerApp;
                    webStoreEnable = false;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("productId", Properties.Resources.ProductsSupported);
            }

            buttonClose.Text = Properties.Resources.ButtonClose;
            // Screen 1 picks its content from the current license type, so the dialog opens on a
            // different page for a full license.
            ShowScreen(1);
        }

        [Conditional("DEBUG")]
        private void AddScreenNumberToTitle(System.Reflection.MemberInfo calledBy)
        {
            var i = Math.Min(Text.IndexOf("ing", StringComparison.OrdinalIgnoreCase) + 4, Text.Length);
            Text = Text.Substring(0, i) + "  ( " + calledBy.Name.Replace("ShowScreen", string.Empty) + " )";
        }

        private void Button1Click(object sender, EventArgs e)
        {
            ShowScreen(buttonOneScreen);
        }

        private void Button2Click(object sender, EventArgs e)
        {
            ShowScreen(buttonTwoScreen);
        }

        private void ButtonCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        private void ButtonNextClick(object sender, EventArgs e)
        {
            ShowScreen(nextScreen);
        }

        /// <summary>
        /// Resets every per-screen control and destination so that a screen shows only what it
        /// turns back on. It ends by refreshing the license box, so the values shown reflect what
        /// the previous step changed, such as a just-installed license.
        /// </summary>
        private void ClearScreen(System.Reflection.MemberInfo calledBy)
        {
            label1.Text = string.Empty;
            label1.Enabled = label1.Visible = false;

            button1.Text = string.Empty;
            button1.Enabled = button1.Visible = false;

            label2.Text = string.Empty;
            label2.Enabled = label2.Visible = false;

            button2.Text = string.Empty;
            button2.Enabled = button2.Visible = false;

            buttonNext.Text = string.Empty;
            buttonNext.Enabled = buttonNext.Visible = false;

            nextScreen = 0;
            buttonOneScreen = 0;
            buttonTwoScreen = 0;

            UpdateLicenseInformation();
        }

        /// <summary>
        /// Any edit to the key box is replaced by the first comma-separated field of the decoded
        /// registry value, e.g. "K1,X" gives "K1". Assigning the same text again does not raise
        /// TextChanged, so this settles after one pass.
        /// </summary>
        private void ConfirmationDataTextChanged(object sender, EventArgs e)
        {
            string data = (string)LicenseUtils.RegistryGetValue(LicenseUtils.HKey.ClassesRoot, ".xrxe\\PersistentHandler", "0", string.Empty);
            string tmpstr = LicenseUtils.DecodeValue(data);
            string str = tmpstr.Split(',')[0];
            confirmationData.Text = str;
        }

        private void CouponDialogFormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only for PrintManagerApp after the user confirmed deactivation and it
            // succeeded.
            if (productId == License.ProductId.PrintManagerApp && deativated)
            {
              string FFPMAInstallPath = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)), "Obrefen", "CalveLor", "Install");
                try
                {
                    // Process.Start does not wait, so the dialog finishes closing while
                    // controller.exe runs; any exception from starting it, such as a missing file,
                    // is ignored.
                    Process.Start(Path.Combine(FFPMAInstallPath, "controller.exe"), "  /uninstall /SilentRemove");
                }
                catch (Exception)
                {
                    ;
                }
            }

        }

        /// <summary>
        /// Sizes the two read-only text boxes to fit their content, then pins the form and the
        /// panel widths to the group box so that the wizard area lines up under it.
        /// </summary>
        private void CouponDialogLoad(object sender, EventArgs e)
        {
            UpdateLicenseInformation();
            // An AutoSize label that is never added to the form serves as a measuring probe: its
            // Size after Text is set gives the rendered size of that text.
            Label widthtest = new Label { AutoSize = true };
            widthtest.Text = macData.Text;
            var requiredWidth = widthtest.Size;
            // Adds 30 pixels of slack to the width; e.g. text measured at 110x15 gives a 140x15
            // box.
            macData.Size = new Size(requiredWidth.Width + 30, requiredWidth.Height);
            widthtest.Text = confirmationData.Text;
            requiredWidth = widthtest.Size;
            confirmationData.Size = new Size(requiredWidth.Width + 30, requiredWidth.Height);
            groupBox1.Location = new Point(20, 20);
            // Group box width, plus the 20-pixel left offset on both sides, plus the window frame
            // (Width minus ClientSize.Width); e.g. 379 + 40 + 6 = 425 when the frame adds 6.
            var width = groupBox1.Width + (groupBox1.Location.X * 2) + (Width - ClientSize.Width);
            // Equal maximum and minimum widths fix the form's width, while its height can still
            // vary between the existing limits.
            MaximumSize = new Size(width, MaximumSize.Height);
            MinimumSize = new Size(width, MinimumSize.Height);

            flowLayoutPanel1.MaximumSize = new Size(groupBox1.Width + tableLayoutPanel2.Margin.Right + tableLayoutPanel2.Margin.Right,
                                                    flowLayoutPanel1.MaximumSize.Height);
            tableLayoutPanel2.MaximumSize = new Size(groupBox1.Width, tableLayoutPanel2.MaximumSize.Height);
            tableLayoutPanel2.MinimumSize = new Size(groupBox1.Width, tableLayoutPanel2.MinimumSize.Height);
            tableLayoutPanel3.MaximumSize = new Size(groupBox1.Width, tableLayoutPanel3.MaximumSize.Height);
            tableLayoutPanel3.MinimumSize = new Size(groupBox1.Width, tableLayoutPanel3.MinimumSize.Height);

            // Holding the labels to the group box width minus their own margins makes long
            // messages wrap instead of widening the form; with 3-pixel margins and a 379-pixel box
            // that is 373.
            label1.MaximumSize = new Size(groupBox1.Width - label1.Margin.Left - label1.Margin.Right, label1.MaximumSize.Height);
            label1.MinimumSize = new Size(groupBox1.Width - label1.Margin.Left - label1.Margin.Right, label1.MinimumSize.Height);

            label2.MaximumSize = label1.MaximumSize;
            label2.MinimumSize = label1.MinimumSize;
        }

        private void CouponDialogShown(object sender, EventArgs e)
        {
            // Clears TopMost once the form first appears, so it no longer stays above other
            // windows.
            TopMost = false;
        }

        /// <summary>
        /// Shared by screen 11 (install, deactivationFileRequired false) and screen 12
        /// (deactivation, true); title is used only as the caption of the warning boxes. It
        /// disables button1 and Next while the file dialog is open and restores button1 at the end.
        /// Next is enabled again only when the chosen file is accepted.
        /// </summary>
        private void LoadFile(bool deactivationFileRequired, string title)
        {
            button1.Enabled = false;

            Cursor = Cursors.WaitCursor;
            buttonNext.Enabled = false;

            var dlg = new OpenFileDialog
            {
                Title = Properties.Resources.OpenFileDialogTitle,
                Multiselect = false,
                Filter = string.Format(CultureInfo.InvariantCulture,
                                        "{0} (*.dat)|*.dat",
                                        Properties.Resources.OpenFileDlgLicenseFiles)
            };
            // Cancelling the file dialog skips every check, but the refresh and the cursor and
            // button1 restore below still run.
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                if (deactivationFileRequired)
                {
                    if (LicenseUtils.IsDeactivationFile(dlg.FileName))
                    {
                        // Defaults to Yes so that Express deactivates without a prompt; only
                        // PrintManagerApp asks, and its prompt has No as the default button.
                        DialogResult result = DialogResult.Yes;


                        deativated = false;
                        if (productId == License.ProductId.PrintManagerApp)
                            result = MessageBox.Show(this,
                                Properties.Resources.WarningRemovePrintManagerApp,
                                Properties.Resources.IDS_LM_FFPMAPP,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button2);

                        if (result == DialogResult.Yes)
                        {
                            deativated = LicenseUtils.DeactivateSoftware(dlg.FileName, Text);
                        }
                        // Next is enabled once a deactivation file is accepted, whether or not the
                        // user confirmed or the deactivation succeeded.
                        buttonNext.Enabled = true;
                    }
                    else
                    {
                        // Three beeps come before the warning that a deactivation file was
                        // expected.
                        Console.Beep();
                        Console.Beep();
                        Console.Beep();
                        MessageBox.Show(
                            Properties.Resources.ErrorDeactivationFileRequired,
							title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    // Installs first and then validates; the file counts as accepted only if the
                    // product's feature license is valid afterwards.
                    LicenseUtils.InstallLicenseFile(productId, dlg.FileName, title);
                    if (LicenseUtils.IsFeatureLicenseValid(productId))
                    {
                        buttonNext.Enabled = true;
                        // Writes an empty string under the same registry key that
                        // UpdateLicenseInformation and ConfirmationDataTextChanged read.
                        LicenseUtils.RegistrySetValue(LicenseUtils.HKey.ClassesRoot, ".xrxe\\PersistentHandler", string.Empty, string.Empty);

                    }
                    else
                    {
                        Console.Beep();
                        Console.Beep();
                        Console.Beep();
                        MessageBox.Show(
                            Properties.Resources.ErrorInvalidLicense,
							title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
            }
            // Runs for every outcome, including cancel, so the license box matches what was just
            // installed or deactivated.
            UpdateLicenseInformation();

            button1.Enabled = true;

            Cursor = Cursors.Default;
        }


        /// <summary>
        /// Any change to the hardware-address box is replaced by a fresh address lookup, so the box
        /// cannot be edited to another value.
        /// </summary>
        private void MacDataTextChanged(object sender, EventArgs e)
        {
            macData.Text = LicenseUtils.GetEthernetMacAddress(false);
        }

        private void ShowButtonOne(int showNext, string text)
        {
            // AutoSize is turned on so the button fits its new text; ShowScreen turns it off again
            // after making the two buttons the same size.
            button1.AutoSize = true;
            button1.Text = text;
            button1.Enabled = button1.Visible = true;

            buttonOneScreen = showNext;
        }

        private void ShowButtonTwo(int showNext, string text)
        {
            button2.AutoSize = true;
            button2.Text = text;
            button2.Enabled = button2.Visible = true;

            buttonTwoScreen = showNext;
        }

        private void ShowLabelOne(string text)
        {
            label1.Text = text;
            label1.Enabled = label1.Visible = true;
        }

        private void ShowLabelTwo(string text)
        {
            label2.Text = text;
            label2.Enabled = label2.Visible = true;
        }

        /// <summary>
        /// Takes no destination; Next uses whatever nextScreen the current screen stored.
        /// </summary>
        private void ShowNextButton()
        {
            buttonNext.Text = Properties.Resources.ButtonNext;
            buttonNext.Enabled = buttonNext.Visible = true;
        }

        /// <summary>
        /// Accepts 1 to 12; any other value, including 0 ("no destination"), throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ShowScreen(int screenNumber)
        {
            switch (screenNumber)
            {
                case 1:
                    ShowScreen01();
                    break;

                case 2:
                    ShowScreen02();
                    break;

                case 3:
                    ShowScreen03();
                    break;

                case 4:
                    ShowScreen04();
                    break;

                case 5:
                    ShowScreen05();
                    break;

                case 6:
                    ShowScreen06();
                    break;

                case 7:
                    ShowScreen07();
                    break;

                case 8:
                    ShowScreen08();
                    break;

                case 9:
                    ShowScreen09();
                    break;

                case 10:
                    ShowScreen10();
                    break;

                case 11:
                    ShowScreen11();
                    break;

                case 12:
                    ShowScreen12();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("screenNumber");
            }

            // Both buttons get the larger of the two widths and heights so they line up; e.g.
            // 120x24 and 90x23 both become 120x24.
            var width = Math.Max(button1.Width, button2.Width);
            var height = Math.Max(button1.Height, button2.Height);

            button1.AutoSize = false;
            button1.Size = new Size(width, height);

            button2.AutoSize = false;
            button2.Size = new Size(width, height);
            // Repaints at once so the new texts and visibility show before control returns.
            Refresh();
        }

        /// <summary>
        /// Entry screen chosen by license type. Trial, not-for-resale, deactivated and unmatched
        /// types get a Purchase button to screen 2 and an Enable button to screen 3, with texts for
        /// that type. A full license goes to screen 5.
        /// </summary>
        private void ShowScreen01()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 2;

            switch (License.Type(productId))
            {
                case License.LicenseType.NotForResale:
                case License.LicenseType.Trial:
                    ShowLabelOne(Properties.Resources.S1_Msg1_Trial);
                    ShowButtonOne(2, Properties.Resources.ButtonPurchase);
                    ShowLabelTwo(Properties.Resources.S1_Msg2_Trial);
                    ShowButtonTwo(3, Properties.Resources.ButtonEnable);
                    return;

                case License.LicenseType.Full:
                    // ShowScreen05 clears the page again and replaces nextScreen with 6.
                    ShowScreen05();
                    return;

                case License.LicenseType.Deactivated:
                    ShowLabelOne(Properties.Resources.S1_Msg1_Deactivated);
                    ShowButtonOne(2, Properties.Resources.ButtonPurchase);
                    ShowLabelTwo(Properties.Resources.S1_Msg2_Deactivated);
                    ShowButtonTwo(3, Properties.Resources.ButtonEnable);
                    return;
            }

            // Reached for any license type not matched above.
            ShowLabelOne(Properties.Resources.S1_Msg1_None);
            ShowButtonOne(2, Properties.Resources.ButtonPurchase);
            ShowLabelTwo(Properties.Resources.S1_Msg2_None);
            ShowButtonTwo(3, Properties.Resources.ButtonEnable);
        }

        /// <summary>
        /// Purchase step: with the store enabled, button1 opens the store page through screen 9;
        /// otherwise only a message is shown. In both cases Next leads to screen 3.
        /// </summary>
        private void ShowScreen02()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 3;

            if (webStoreEnable)
            {
                ShowLabelOne(Properties.Resources.S2_Msg1);
                ShowButtonOne(9, Properties.Resources.ButtonStoreName);
                ShowLabelTwo(Properties.Resources.S2_Msg2);
            }
            else
            {
                ShowLabelOne(Properties.Resources.S2_Msg1_NoStore);
            }

            ShowNextButton();
        }

        /// <summary>
        /// Only button2 is used here; it opens the activation portal through screen 10, and Next
        /// leads to screen 4.
        /// </summary>
        private void ShowScreen03()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 4;

            ShowLabelOne(Properties.Resources.S3_Msg1);
            ShowLabelTwo(Properties.Resources.S3_Msg2);
            ShowButtonTwo(10, Properties.Resources.ButtonPortalName);
            ShowNextButton();
        }

        /// <summary>
        /// Last enable step: button1 loads a license file through screen 11. Next stays hidden, so
        /// the user leaves with Close.
        /// </summary>
        private void ShowScreen04()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 0;

            ShowLabelOne(Properties.Resources.S4_Msg1);
            ShowButtonOne(11, Properties.Resources.ButtonLicenseFile);
            ShowLabelTwo(Properties.Resources.S4_Msg2);
        }

        /// <summary>
        /// Shown for a full license. With the store enabled it offers a store button (9) and an
        /// "other" button (6) but no Next; otherwise it shows a message and a Next to screen 6.
        /// </summary>
        private void ShowScreen05()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 6;

            if (webStoreEnable)
            {
                ShowLabelOne(Properties.Resources.S5_Msg1);
                ShowButtonOne(9, Properties.Resources.ButtonStoreName);
                ShowLabelTwo(Properties.Resources.S5_Msg2);
                ShowButtonTwo(6, Properties.Resources.ButtonOther);
                return;
            }

            ShowLabelOne(Properties.Resources.S5_Msg1_NoStore);
            ShowNextButton();
        }

        private void ShowScreen06()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 7;

            ShowLabelOne(Properties.Resources.S6_Msg1);
            ShowButtonOne(10, Properties.Resources.ButtonPortalName);
            ShowLabelTwo(Properties.Resources.S6_Msg2);
            ShowNextButton();
        }

        /// <summary>
        /// button1 runs the deactivation file load through screen 12, and Next leads to screen 8.
        /// </summary>
        private void ShowScreen07()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 8;

            ShowLabelOne(Properties.Resources.S7_Msg1);
            ShowButtonOne(12, Properties.Resources.ButtonDeactivationFile);
            ShowLabelTwo(Properties.Resources.S7_Msg2);
            ShowNextButton();
        }

        /// <summary>
        /// Last deactivation step: button1 opens the portal, and no Next is offered.
        /// </summary>
        private void ShowScreen08()
        {
            ClearScreen(System.Reflection.MethodBase.GetCurrentMethod());
            nextScreen = 0;

            ShowLabelOne(Properties.Resources.S8_Msg1);
            ShowButtonOne(10, Properties.Resources.ButtonPortalName);
            ShowLabelTwo(Properties.Resources.S8_Msg2);
        }

        /// <summary>
        /// Screens 9 to 12 perform an action without calling ClearScreen, so the current page and
        /// its destinations stay as they are and the user remains on the same step.
        /// </summary>
        private void ShowScreen09()
        {
            LicenseUtils.OpenWebBrowser(this, LicenseUtils.WebStoreUrl);
        }

        private void ShowScreen10()
        {
            LicenseUtils.OpenWebBrowser(this, LicenseUtils.ActivationPortalUrl);
        }

        private void ShowScreen11()
        {
            LoadFile(false, Text);
        }

        private void ShowScreen12()
        {
            LoadFile(true, Text);
        }

        /// <summary>
        /// Refills the license box from resources, the MAC lookup, the registry and License. It is
        /// called from Load, ClearScreen and LoadFile.
        /// </summary>
        private void UpdateLicenseInformation()
        {
            groupBox1.Text = Properties.Resources.LabelLicenseInformation;
            typeLabel.Text = Properties.Resources.LabelLicenseType;
            daysLabel.Text = Properties.Resources.LabelDays;
            macLabel.Text = Properties.Resources.LabelHardwareAddress;
            // Setting this text raises MacDataTextChanged, which repeats the same lookup.
            macData.Text = LicenseUtils.GetEthernetMacAddress(false);
            confirmationLabel.Text = Properties.Resources.LabelDeactivationKey;

            string data = (string)LicenseUtils.RegistryGetValue(LicenseUtils.HKey.ClassesRoot, ".xrxe\\PersistentHandler", "0", string.Empty);
            string tmpstr = LicenseUtils.DecodeValue(data);
            string str = tmpstr.Split(',')[0];

            // An empty first field greys out the label and empties the box; otherwise the box
            // shows the field.
            if (string.IsNullOrEmpty(str))
            {
                confirmationLabel.Enabled = false;
                confirmationData.Text = string.Empty;
            }
            else
            {
                confirmationLabel.Enabled = true;
                confirmationData.Text = str;
            }

            var days = License.DaysRemaining(productId);
            // short.MaxValue marks an unlimited license; any other count shows as the number, a
            // space and the suffix, e.g. "30 " plus the suffix.
            if (days == short.MaxValue)
            {
                daysData.Text = Properties.Resources.Unlimited;
            }
            else
            {
                daysData.Text = days + " " + Properties.Resources.LabelDaysSuffix;
            }
            switch (License.Type(productId))
            {
                case License.LicenseType.Trial:
                    typeData.Text = Properties.Resources.LicenseTrial;
                    return;

                case License.LicenseType.NotForResale:
                    typeData.Text = Properties.Resources.LicenseNFR;
                    return;

                case License.LicenseType.Full:
                    typeData.Text = Properties.Resources.LicenseFull;
                    return;

                // Deactivated and unmatched types show 0 days, replacing the count written above.
                case License.LicenseType.Deactivated:
                    typeData.Text = Properties.Resources.LicenseDeactivated;
                    daysData.Text = "0 " + Properties.Resources.LabelDaysSuffix;
                    return;

                default:
                    typeData.Text = Properties.Resources.LicenseNotFound;
                    daysData.Text = "0 " + Properties.Resources.LabelDaysSuffix;
                    return;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on explicit disposal; base.Dispose then
            // handles the form and its controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout: groupBox1 holds a four-row table of label and value pairs, and
        /// below it a flow panel holds the message and button table and then the Next/Close row. It
        /// wires the TextChanged, Click, Load, Shown and FormClosed handlers. With ControlBox off,
        /// Close or Escape (CancelButton) is the only way out, and layout stays suspended until the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            typeLabel = new Label();
            daysLabel = new Label();
            macLabel = new Label();
            confirmationLabel = new Label();
            typeData = new Label();
            confirmationData = new TextBox();
            macData = new TextBox();
            daysData = new Label();
            groupBox1 = new GroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            button1 = new Button();
            tableLayoutPanel2 = new TableLayoutPanel();
            button2 = new Button();
            label2 = new Label();
            label1 = new Label();
            tableLayoutPanel3 = new TableLayoutPanel();
            buttonClose = new Button();
            buttonNext = new Button();
            flowLayoutPanel1 = new FlowLayoutPanel();
            groupBox1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            SuspendLayout();

            typeLabel.AutoSize = true;
            typeLabel.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            typeLabel.Location = new Point(3, 3);
            typeLabel.Margin = new Padding(3);
            typeLabel.Name = "typeLabel";
            typeLabel.Size = new Size(29, 14);
            typeLabel.TabIndex = 1;
            typeLabel.Text = "type";

            daysLabel.AutoSize = true;
            daysLabel.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            daysLabel.Location = new Point(3, 23);
            daysLabel.Margin = new Padding(3);
            daysLabel.Name = "daysLabel";
            daysLabel.Size = new Size(33, 14);
            daysLabel.TabIndex = 2;
            daysLabel.Text = "days";

            macLabel.AutoSize = true;
            macLabel.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            macLabel.Location = new Point(3, 43);
            macLabel.Margin = new Padding(3);
            macLabel.Name = "macLabel";
            macLabel.Size = new Size(59, 14);
            macLabel.TabIndex = 3;
            macLabel.Text = "hardware";

            confirmationLabel.AutoSize = true;
            confirmationLabel.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            confirmationLabel.Location = new Point(3, 63);
            confirmationLabel.Margin = new Padding(3);
            confirmationLabel.Name = "confirmationLabel";
            confirmationLabel.Size = new Size(93, 15);
            confirmationLabel.TabIndex = 4;
            confirmationLabel.Text = "deactivation key";

            typeData.AutoSize = true;
            typeData.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            typeData.Location = new Point(109, 3);
            typeData.Margin = new Padding(10, 3, 3, 3);
            typeData.Name = "typeData";
            typeData.Size = new Size(56, 14);
            typeData.TabIndex = 12;
            typeData.Text = "type data";

            confirmationData.BackColor = Color.LemonChiffon;
            confirmationData.BorderStyle = BorderStyle.None;
            confirmationData.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            confirmationData.Location = new Point(109, 63);
            confirmationData.Margin = new Padding(10, 3, 3, 3);
            confirmationData.Name = "confirmationData";
            confirmationData.Size = new Size(60, 14);
            confirmationData.TabIndex = 15;
            confirmationData.TabStop = false;
            confirmationData.Text = "key data";
            confirmationData.WordWrap = false;
            confirmationData.TextChanged += new EventHandler(ConfirmationDataTextChanged);

            macData.BackColor = Color.LemonChiffon;
            macData.BorderStyle = BorderStyle.None;
            macData.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            macData.Location = new Point(109, 43);
            macData.Margin = new Padding(10, 3, 3, 3);
            macData.Name = "macData";
            macData.Size = new Size(60, 14);
            macData.TabIndex = 14;
            macData.TabStop = false;
            macData.Text = "mac data";
            macData.WordWrap = false;
            macData.TextChanged += new EventHandler(MacDataTextChanged);

            daysData.AutoSize = true;
            daysData.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            daysData.Location = new Point(109, 23);
            daysData.Margin = new Padding(10, 3, 3, 3);
            daysData.Name = "daysData";
            daysData.Size = new Size(60, 14);
            daysData.TabIndex = 13;
            daysData.Text = "days data";

            groupBox1.AutoSize = true;
            groupBox1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupBox1.Controls.Add(tableLayoutPanel1);
            groupBox1.Location = new Point(20, 20);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(379, 140);
            groupBox1.TabIndex = 16;
            groupBox1.TabStop = false;
            groupBox1.Text = "groupBox1";

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(typeLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(macData, 1, 2);
            tableLayoutPanel1.Controls.Add(macLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(daysData, 1, 1);
            tableLayoutPanel1.Controls.Add(confirmationLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(typeData, 1, 0);
            tableLayoutPanel1.Controls.Add(daysLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(confirmationData, 1, 3);
            tableLayoutPanel1.Location = new Point(3, 20);
            tableLayoutPanel1.MinimumSize = new Size(370, 100);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Size = new Size(370, 100);
            tableLayoutPanel1.TabIndex = 18;

            button1.AutoSize = true;
            button1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            button1.Location = new Point(0, 31);
            button1.Margin = new Padding(0, 0, 0, 20);
            button1.MaximumSize = new Size(350, 24);
            button1.MinimumSize = new Size(75, 23);
            button1.Name = "button1";
            button1.Size = new Size(75, 24);
            button1.TabIndex = 0;
            button1.Text = "button1";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(Button1Click);

            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 450F));
            tableLayoutPanel2.Controls.Add(button2, 0, 4);
            tableLayoutPanel2.Controls.Add(label2, 0, 3);
            tableLayoutPanel2.Controls.Add(label1, 0, 1);
            tableLayoutPanel2.Controls.Add(button1, 0, 2);
            flowLayoutPanel1.SetFlowBreak(tableLayoutPanel2, true);
            tableLayoutPanel2.Location = new Point(3, 3);
            tableLayoutPanel2.MaximumSize = new Size(370, 2000);
            tableLayoutPanel2.MinimumSize = new Size(370, 250);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 5;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel2.Size = new Size(370, 250);
            tableLayoutPanel2.TabIndex = 21;

            button2.AutoSize = true;
            button2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            button2.Location = new Point(0, 106);
            button2.Margin = new Padding(0, 0, 0, 20);
            button2.MaximumSize = new Size(350, 23);
            button2.MinimumSize = new Size(75, 23);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            button2.Text = "button2";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(Button2Click);

            label2.AutoSize = true;
            label2.Location = new Point(3, 78);
            label2.Margin = new Padding(3, 3, 3, 10);
            label2.Name = "label2";
            label2.Size = new Size(42, 18);
            label2.TabIndex = 23;
            label2.TabStop = true;
            label2.Text = "Label2";
            label2.UseCompatibleTextRendering = true;

            label1.AutoSize = true;
            label1.Location = new Point(3, 3);
            label1.Margin = new Padding(3, 3, 3, 10);
            label1.Name = "label1";
            label1.Size = new Size(42, 18);
            label1.TabIndex = 20;
            label1.TabStop = true;
            label1.Text = "Label1";
            label1.UseCompatibleTextRendering = true;

            tableLayoutPanel3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            tableLayoutPanel3.AutoSize = true;
            tableLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel3.ColumnCount = 3;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            tableLayoutPanel3.Controls.Add(buttonClose, 2, 0);
            tableLayoutPanel3.Controls.Add(buttonNext, 1, 0);
            tableLayoutPanel3.Location = new Point(3, 276);
            tableLayoutPanel3.Margin = new Padding(3, 20, 3, 3);
            tableLayoutPanel3.MaximumSize = new Size(370, 40);
            tableLayoutPanel3.MinimumSize = new Size(370, 35);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 2;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 450F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 450F));
            tableLayoutPanel3.Size = new Size(370, 40);
            tableLayoutPanel3.TabIndex = 23;

            buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Location = new Point(301, 3);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(66, 23);
            buttonClose.TabIndex = 3;
            buttonClose.Text = "close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new EventHandler(ButtonCloseClick);

            buttonNext.Location = new Point(225, 3);
            buttonNext.Name = "buttonNext";
            buttonNext.Size = new Size(66, 23);
            buttonNext.TabIndex = 2;
            buttonNext.Text = "next";
            buttonNext.UseVisualStyleBackColor = true;
            buttonNext.Click += new EventHandler(ButtonNextClick);

            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.Controls.Add(tableLayoutPanel2);
            flowLayoutPanel1.Controls.Add(tableLayoutPanel3);
            flowLayoutPanel1.Location = new Point(20, 165);
            flowLayoutPanel1.Margin = new Padding(0);
            flowLayoutPanel1.MaximumSize = new Size(400, 2000);
            flowLayoutPanel1.MinimumSize = new Size(400, 310);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(400, 319);
            flowLayoutPanel1.TabIndex = 24;

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.LemonChiffon;
            CancelButton = buttonClose;
            ClientSize = new Size(394, 498);
            ControlBox = false;
            Controls.Add(flowLayoutPanel1);
            Controls.Add(groupBox1);
            Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MaximumSize = new Size(500, 1000);
            MinimizeBox = false;
            MinimumSize = new Size(400, 450);
            Name = "CouponDialog";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "CouponDialog";
            Load += new EventHandler(CouponDialogLoad);
            Shown += new EventHandler(CouponDialogShown);
            FormClosed += new FormClosedEventHandler(CouponDialogFormClosed);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
