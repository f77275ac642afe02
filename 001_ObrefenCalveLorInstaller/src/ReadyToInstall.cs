/*
 * Two wizard pages of an installer share state through the GlobalData singleton and log through
 * Program.ApplicationLog. ReadyToInstall rebuilds a read-only summary list from GlobalData each
 * time it becomes active, relabels Next as Install, and on Next dumps that list, the global data
 * and the registry to the log before installation begins. TemplateSelection turns four check boxes
 * into bits of GlobalData.TemplateSelections and keeps Next enabled only while at least one bit is
 * set. ReadyToInstall shows those bits only in Express configuration, and only as they stand when
 * it is next activated. Both pages pass a cancel request to the same confirmation helper.
 */
namespace Obrefen.CalveLor.Installer {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;

    using Obrefen.CalveLor.Installer.Properties;
    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;
    using Obrefen.CalveLor.Licensing;

    /// <summary>
    /// ReadyToInstall class.
    /// </summary>
    public class ReadyToInstall : WizardBannerPage {
        /// <summary>
        /// Six-space prefix that nests item lines under their section heading; the license-option
        /// and CMS server-address lines use a twelve-space literal instead, to sit one level
        /// deeper.
        /// </summary>
        private const string Tab = "      ";
        private IContainer components;
        private Label label1;
        private ListBox listBox1;
        /// <summary>
        /// Taken from shared instances when the page is built, so this page reads the same
        /// GlobalData that earlier pages wrote into.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>Initializes a new instance of the <see cref="ReadyToInstall" /> class.</summary>
        public ReadyToInstall() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The accounts section appears only when at least one of the two passwords is non-empty.
        /// Each account line depends on its password, not its name, so a named account with an
        /// empty password is not listed. Only user names are shown, never the passwords.
        /// </summary>
        private void ListAccounts() {
            if (!string.IsNullOrEmpty(this.data.XdlAdminAccountPassword) || !string.IsNullOrEmpty(this.data.CmsDbPassword)) {
                this.listBox1.Items.Add(Resources.IDS_READY_ACCOUNTS_TITLE);

                if (!string.IsNullOrEmpty(this.data.XdlAdminAccountPassword)) {
                    this.listBox1.Items.Add(Tab + Resources.IDS_READY_USER_XDLADMIN + "  " + this.data.XdlAdminAccountName);
                }

                if (!string.IsNullOrEmpty(this.data.CmsDbPassword)) {
                    this.listBox1.Items.Add(Tab + Resources.IDS_READY_USER_CMS + "  " + this.data.CmsDbUserName);
                }

                // A blank entry ends each section; every List method relies on this to space the
                // summary.
                this.listBox1.Items.Add(string.Empty);
            }
        }

        /// <summary>
        /// Shows product and version, then a license status chosen by configuration. MakeReady and
        /// PrintManagerApp always show licensed. Express asks the licensing library at run time and
        /// falls back to the trial text. Every other configuration shows the site-license text.
        /// </summary>
        private void ListConfigurationAndLicense() {
            this.listBox1.Items.Add(Resources.IDS_READY_INSTALL_CONFIG);
            this.listBox1.Items.Add(Tab + this.data.ProductName + "  v" + this.data.Version);
            this.listBox1.Items.Add(string.Empty);

            this.listBox1.Items.Add(Resources.IDS_READY_LICENSESTATUS);
            if (this.data.Configuration == GlobalData.Config.MakeReady || this.data.Configuration == GlobalData.Config.PrintManagerApp) {
                this.listBox1.Items.Add(Tab + Resources.IDS_READY_LICENSED);
            }
            else if (this.data.Configuration == GlobalData.Config.Express) {
                // Either of the two features is enough to count as licensed; with neither, the
                // trial text is shown.
                if (Licensing.License.IsFeatureLicensed("ExpressToPrintXX") || Licensing.License.IsFeatureLicensed("ExpressToPrintNfrXX")) {
                    this.listBox1.Items.Add(Tab + Resources.IDS_READY_LICENSED);
                }
                else {
                    this.listBox1.Items.Add(Tab + Resources.IDS_READY_TRIALLICENSE);
                }
            }
            else {
                this.listBox1.Items.Add(Tab + Resources.IDS_READY_LICENSESITE);
            }

            this.listBox1.Items.Add(string.Empty);
        }

        /// <summary>
        /// The main install folder is always listed. The two CPA/CPS folders are listed only when
        /// the setup is not standalone RMS. The database location is listed only when CMS is
        /// configured as a server.
        /// </summary>
        private void ListDestinationFolders() {
            this.listBox1.Items.Add(Resources.IDS_READY_DESTINATION_FOLDER);
            this.listBox1.Items.Add(Tab + this.data.InstallDirectory);
            this.listBox1.Items.Add(string.Empty);

            if (!this.data.IsAStandaloneRmsConfig) {
                this.listBox1.Items.Add(Resources.IDS_READY_DESTINATION_CPA);
                this.listBox1.Items.Add(Tab + this.data.CpaInstallDirectory);
                this.listBox1.Items.Add(Tab + this.data.CpsInstallDirectory);
                this.listBox1.Items.Add(string.Empty);
            }

            if (this.data.CmsConfiguration == GlobalData.CmsConfig.Server) {
                this.listBox1.Items.Add(Resources.IDS_READY_DESTINATION_DATABASE);
                this.listBox1.Items.Add(Tab + Environment.SpecialFolder.CommonProgramFiles + @"\...");
                this.listBox1.Items.Add(string.Empty);
            }
        }

        /// <summary>
        /// Nothing at all is added for standalone RMS or Express, not even the blank separator. For
        /// other configurations the heading and note still appear when the library returns no
        /// options.
        /// </summary>
        private void ListLicenseEnabledOptions() {
            if (this.data.IsAStandaloneRmsConfig || this.data.IsAExpressConfig) {
                return;
            }

            this.listBox1.Items.Add(Resources.IDS_READY_INSTALL_LICENSEOPTIONS);
            this.listBox1.Items.Add(Tab + Resources.IDS_READY_INSTALL_LICENSEOPTIONSINSTALLl_NOTE);
            string[] options = Licensing.License.GetLicensedEnabledOptions();
            foreach (string option in options) {
                this.listBox1.Items.Add("            " + option);
            }

            this.listBox1.Items.Add(string.Empty);
        }

        /// <summary>
        /// The options heading is always added, even when no option line follows it.
        /// </summary>
        private void ListOptionsSelected() {
            this.listBox1.Items.Add(Resources.IDS_READY_INSTALL_OPTIONS);
            if (this.data.RemoteSubmissionClientRequested)
                this.listBox1.Items.Add(Tab + Resources.IDS_OPT_RSCSUB);
            if (this.data.RemoteJobManagerClientRequested)
                this.listBox1.Items.Add(Tab + Resources.IDS_OPT_RSCMGR);
            // A CMS value other than Server or Client adds no CMS line. Client also shows the
            // server address one level deeper.
            if (this.data.CmsConfiguration == GlobalData.CmsConfig.Server) {
                this.listBox1.Items.Add(Tab + Resources.IDS_OPT_CMS_SERVER);
            }
            else if (this.data.CmsConfiguration == GlobalData.CmsConfig.Client) {
                this.listBox1.Items.Add(Tab + Resources.IDS_OPT_CMS_CLIENT);
                this.listBox1.Items.Add("            " + Resources.IDS_OPT_CMS_SEVERLABEL + " " + this.data.CmsServerAddress);
            }

            // Express only: builds a single line by appending " name," for each set flag in a
            // fixed order. For example, Generic and Legal set gives the label followed by "
            // Generic-text, Legal-text" once the trailing comma is trimmed.
            if (this.data.IsAExpressConfig) {
                StringBuilder selections = new StringBuilder(Resources.IDS_READY_TEMPLATESELECTION);
                if ((this.data.TemplateSelections & GlobalData.IndustrySelections.Generic) == GlobalData.IndustrySelections.Generic) {
                    selections.Append(" " + Resources.IDS_TEMPLATE_GENERIC + ",");
                }

                if ((this.data.TemplateSelections & GlobalData.IndustrySelections.PreK12) == GlobalData.IndustrySelections.PreK12) {
                    selections.Append(" " + Resources.IDS_TEMPLATE_PREK12 + ",");
                }

                if ((this.data.TemplateSelections & GlobalData.IndustrySelections.Legal) == GlobalData.IndustrySelections.Legal) {
                    selections.Append(" " + Resources.IDS_TEMPLATE_LEGAL + ",");
                }

                if ((this.data.TemplateSelections & GlobalData.IndustrySelections.QuickPrinter) == GlobalData.IndustrySelections.QuickPrinter) {
                    selections.Append(" " + Resources.IDS_TEMPLATE_QUICKPRINTER + ",");
                }

                // TrimEnd removes only trailing commas, so a selection with no flags set leaves
                // just the label text.
                this.listBox1.Items.Add(Tab + selections.ToString().TrimEnd(new [] { ',' }));
            }

            this.listBox1.Items.Add(string.Empty);
        }

        /// <summary>
        /// Sets the localized banner and prompt once, when the page first loads.
        /// </summary>
        private void ReadyToInstallLoad(object sender, EventArgs e) {
            this.Banner.Title = Resources.IDS_READY_TITLE;
            this.Banner.Subtitle = Resources.IDS_READY_SUBTITLE;
            this.label1.Text = Resources.IDS_READY_CLICKNEXT;
        }

        /// <summary>
        /// e.Cancel is set straight from the helper's result, so the helper alone decides whether
        /// the cancel request goes ahead.
        /// </summary>
        private void ReadyToInstallQueryCancel(object sender, CancelEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            e.Cancel = this.utils.ConfirmCancelEvent();

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Rebuilds the summary on every activation, so changes made after going Back to earlier
        /// pages show up. Buttons stay disabled while the list is rebuilt and are re-enabled
        /// afterward.
        /// </summary>
        private void ReadyToInstallSetActive(object sender, CancelEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.SetWizardButtons(WizardButtons.Cancel | WizardButtons.Back | WizardButtons.Next);
            this.SetWizardButtonLabel(WizardButtons.Next, Resources.IDS_BUTTON_INSTALL);
            this.EnableAllWizardButtons(false);

            // Without clearing, each return to this page would append another copy of every
            // section.
            this.listBox1.Items.Clear();
            // The call order fixes the order of sections both on screen and in the log dump
            // written by the Next handler.
            this.ListConfigurationAndLicense();
            this.ListOptionsSelected();
            this.ListAccounts();
            this.ListDestinationFolders();
            this.ListLicenseEnabledOptions();
            this.listBox1.Refresh();

            this.EnableAllWizardButtons(true);

            this.log.TraceExit(MethodBase.GetCurrentMethod());

            // ===========================================================
            // Support UNATTENDED installation
            if (this.data.UnattendedMode) {
                // In unattended mode the page advances by itself. This happens only after the list
                // is complete, so the Next handler still dumps the full summary to the log.
                this.log.WriteLine("*****  UNATTENDED INSTALL  *****");
                this.log.WriteLine("*****  UNATTENDED INSTALL  *****");
                this.PressButton(WizardButtons.Next);
            }

            // ===========================================================
        }

        /// <summary>
        /// Restores the Next label, because SetActive renamed it to Install, and disables the
        /// buttons while the wizard moves back.
        /// </summary>
        private void ReadyToInstallWizardBack(object sender, WizardPageEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.Cursor = Cursors.WaitCursor;
            this.SetWizardButtonLabel(WizardButtons.Next, Resources.IDS_BUTTON_NEXT);
            this.EnableAllWizardButtons(false);

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Stamps the start time of the install process, restores the Next label and locks the
        /// buttons. It then writes every summary line into an 80-column framed block in the log,
        /// followed by the global data and the registry dump.
        /// </summary>
        private void ReadyToInstallWizardNext(object sender, WizardPageEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.Cursor = Cursors.WaitCursor;
            this.log.ProcessTimeStart = DateTime.Now;

            this.SetWizardButtonLabel(WizardButtons.Next, Resources.IDS_BUTTON_NEXT);
            this.EnableAllWizardButtons(false);

            this.log.WriteLine();
            this.log.SeparatorLine();
            this.log.WriteLine("Begin Dump: Ready-To-Install List Box");
            // {0,-80} left-aligns into 80 characters; a longer item is not cut off and widens its
            // own row of the frame.
            this.log.WriteLine("  | {0,-80}|", " ");

            foreach (object item in this.listBox1.Items) {
                this.log.WriteLine("  | {0,-80}|", item.ToString());
            }

            this.log.WriteLine("  | {0,-80}|", " ");
            this.log.WriteLine("End Dump: Ready-To-Install List Box");
            this.log.SeparatorLine();
            this.log.WriteLine();

            this.data.DumpGlobalData(this.log);
            this.log.DumpRegistry();
            this.SetTopmostWindow(false);

            this.log.TraceExit(MethodBase.GetCurrentMethod());

            this.log.WriteLine("*******************************************************************");
            this.log.WriteLine("********** END USER INTERVIEW  *****  BEGIN INSTALLATION **********");
            this.log.WriteLine("*******************************************************************");
        }

        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // The null check covers the case where no component container was created, so Dispose
            // does not throw.
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Label and list box layout come from the page's resource file via ApplyResources.
        /// SelectionMode.None makes the list display-only, and the wizard events are wired to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReadyToInstall));
            this.label1 = new Label();
            this.listBox1 = new ListBox();
            this.SuspendLayout();

            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";

            this.listBox1.BackColor = SystemColors.Control;
            this.listBox1.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = SelectionMode.None;

            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox1);
            this.Name = "ReadyToInstall";
            this.Load += new EventHandler(this.ReadyToInstallLoad);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.ReadyToInstallWizardBack);
            this.QueryCancel += new CancelEventHandler(this.ReadyToInstallQueryCancel);
            this.SetActive += new CancelEventHandler(this.ReadyToInstallSetActive);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.ReadyToInstallWizardNext);
            this.Controls.SetChildIndex(this.listBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// TemplateSelection class.
    /// </summary>
    public class TemplateSelection : WizardBannerPage {
        private IContainer components;
        private GroupBox groupBox1;
        private PictureBox pictureBox1;
        private Label label1;
        private CheckBox checkBoxLegal;
        private CheckBox checkBoxPreK_12;
        private CheckBox checkBoxGeneric;
        private CheckBox checkboxQuickPrinter;
        /// <summary>
        /// The same GlobalData instance that ReadyToInstall reads, so flag changes here reach its
        /// template line.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary> Initializes a new instance of the <see cref="TemplateSelection" /> class. </summary>
        public TemplateSelection() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets or clears only the Generic bit with OR or AND-NOT, leaving the other bits
        /// unchanged. Next is then enabled only while any bit remains. For example, with Generic
        /// and Legal set, unchecking Legal leaves Generic and Next stays enabled; unchecking
        /// Generic as well gives None and disables Next.
        /// </summary>
        private void CheckBoxGenericCheckedChanged(object sender, EventArgs e) {
            if (this.checkBoxGeneric.Checked) {
                this.data.TemplateSelections |= GlobalData.IndustrySelections.Generic;
            }
            else {
                this.data.TemplateSelections &= ~GlobalData.IndustrySelections.Generic;
            }

            this.EnableWizardButton(WizardButtons.Next, this.data.TemplateSelections != GlobalData.IndustrySelections.None);
        }

        /// <summary>
        /// Same pattern as the Generic handler, for the Legal bit.
        /// </summary>
        private void CheckBoxLegalCheckedChanged(object sender, EventArgs e) {
            if (this.checkBoxLegal.Checked) {
                this.data.TemplateSelections |= GlobalData.IndustrySelections.Legal;
            }
            else {
                this.data.TemplateSelections &= ~GlobalData.IndustrySelections.Legal;
            }

            this.EnableWizardButton(WizardButtons.Next, this.data.TemplateSelections != GlobalData.IndustrySelections.None);
        }

        /// <summary>
        /// Same pattern as the Generic handler, for the PreK12 bit.
        /// </summary>
        private void CheckBoxPreK12CheckedChanged(object sender, EventArgs e) {
            if (this.checkBoxPreK_12.Checked) {
                this.data.TemplateSelections |= GlobalData.IndustrySelections.PreK12;
            }
            else {
                this.data.TemplateSelections &= ~GlobalData.IndustrySelections.PreK12;
            }

            this.EnableWizardButton(WizardButtons.Next, this.data.TemplateSelections != GlobalData.IndustrySelections.None);
        }
        
        /// <summary>
        /// Same pattern as the Generic handler, for the QuickPrinter bit.
        /// </summary>
        private void QuickPrinterCheckedChanged(object sender, EventArgs e) {
            if (this.checkboxQuickPrinter.Checked) {
                this.data.TemplateSelections |= GlobalData.IndustrySelections.QuickPrinter;
            }
            else {
                this.data.TemplateSelections &= ~GlobalData.IndustrySelections.QuickPrinter;
            }

            this.EnableWizardButton(WizardButtons.Next, this.data.TemplateSelections != GlobalData.IndustrySelections.None);
        }

        /// <summary>
        /// Applies localized texts, checks Generic as the default, and shows the info icon with
        /// magenta pixels made transparent.
        /// </summary>
        private void TemplateSelectionLoad(object sender, EventArgs e) {
            this.Banner.Title = Resources.IDS_TEMPLATE_TITLE;
            this.Banner.Subtitle = Resources.IDS_TEMPLATE_SUBTITLE;

            this.groupBox1.Text = Resources.IDS_TEMPLATE_GROUPBOX;
            this.checkBoxGeneric.Text = Resources.IDS_TEMPLATE_GENERIC;
            this.checkBoxPreK_12.Text = Resources.IDS_TEMPLATE_PREK12;
            this.checkBoxLegal.Text = Resources.IDS_TEMPLATE_LEGAL;
            this.checkboxQuickPrinter.Text = Resources.IDS_TEMPLATE_QUICKPRINTER;
            // Setting Checked raises CheckedChanged only when the state actually changes, so the
            // Generic bit reaches GlobalData through its handler rather than being written here.
            this.checkBoxGeneric.Checked = true;

            this.label1.Text = Resources.IDS_TEMPLATE_MESSAGE;

            Bitmap image = Resources.info_24;
            image.MakeTransparent(Color.Magenta);
            this.pictureBox1.Image = image;
        }

        private void TemplateSelectionQueryCancel(object sender, CancelEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            e.Cancel = this.utils.ConfirmCancelEvent();

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// When no bit is set, checking Generic through its handler restores a default selection
        /// and re-enables Next.
        /// </summary>
        private void TemplateSelectionSetActive(object sender, CancelEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.SetWizardButtons(WizardButtons.Cancel | WizardButtons.Back | WizardButtons.Next);

            if (this.data.TemplateSelections == GlobalData.IndustrySelections.None) {
                this.checkBoxGeneric.Checked = true;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void TemplateSelectionWizardNext(object sender, WizardPageEventArgs e) {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Logs the flags three ways: hex from ToString("X"), which is zero-padded to the width
            // of the enum's underlying type, the plain integer, and the enum's own text form.
            this.log.WriteLine("TemplateSelection: 0x{0} {1} ({2})", this.data.TemplateSelections.ToString("X"), (int)this.data.TemplateSelections, this.data.TemplateSelections);

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // The null check covers the case where no component container was created.
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixed pixel layout: the four check boxes are stacked inside the group box with tab order
        /// Generic, PreK12, Legal, QuickPrinter, and each one's CheckedChanged is wired to its own
        /// handler.
        /// </summary>
        private void InitializeComponent() {
            this.groupBox1 = new GroupBox();
            this.checkboxQuickPrinter = new CheckBox();
            this.checkBoxLegal = new CheckBox();
            this.checkBoxPreK_12 = new CheckBox();
            this.checkBoxGeneric = new CheckBox();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();

            this.groupBox1.Controls.Add(this.checkboxQuickPrinter);
            this.groupBox1.Controls.Add(this.checkBoxLegal);
            this.groupBox1.Controls.Add(this.checkBoxPreK_12);
            this.groupBox1.Controls.Add(this.checkBoxGeneric);
            this.groupBox1.Location = new Point(20, 72);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(460, 114);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";

            this.checkboxQuickPrinter.AutoSize = true;
            this.checkboxQuickPrinter.Location = new Point(19, 89);
            this.checkboxQuickPrinter.Name = "checkboxQuickPrinter";
            this.checkboxQuickPrinter.Size = new Size(82, 18);
            this.checkboxQuickPrinter.TabIndex = 3;
            this.checkboxQuickPrinter.Text = "quickPrinter";
            this.checkboxQuickPrinter.UseVisualStyleBackColor = true;
            this.checkboxQuickPrinter.CheckedChanged += new EventHandler(this.QuickPrinterCheckedChanged);

            this.checkBoxLegal.AutoSize = true;
            this.checkBoxLegal.Location = new Point(19, 65);
            this.checkBoxLegal.Name = "checkBoxLegal";
            this.checkBoxLegal.Size = new Size(48, 18);
            this.checkBoxLegal.TabIndex = 2;
            this.checkBoxLegal.Text = "legal";
            this.checkBoxLegal.UseVisualStyleBackColor = true;
            this.checkBoxLegal.CheckedChanged += new EventHandler(this.CheckBoxLegalCheckedChanged);

            this.checkBoxPreK_12.AutoSize = true;
            this.checkBoxPreK_12.Location = new Point(19, 41);
            this.checkBoxPreK_12.Name = "checkBoxPreK_12";
            this.checkBoxPreK_12.Size = new Size(67, 18);
            this.checkBoxPreK_12.TabIndex = 1;
            this.checkBoxPreK_12.Text = "preK_12";
            this.checkBoxPreK_12.UseVisualStyleBackColor = true;
            this.checkBoxPreK_12.CheckedChanged += new EventHandler(this.CheckBoxPreK12CheckedChanged);

            this.checkBoxGeneric.AutoSize = true;
            this.checkBoxGeneric.Location = new Point(19, 18);
            this.checkBoxGeneric.Name = "checkBoxGeneric";
            this.checkBoxGeneric.Size = new Size(62, 18);
            this.checkBoxGeneric.TabIndex = 0;
            this.checkBoxGeneric.Text = "generic";
            this.checkBoxGeneric.UseVisualStyleBackColor = true;
            this.checkBoxGeneric.CheckedChanged += new EventHandler(this.CheckBoxGenericCheckedChanged);

            this.pictureBox1.Location = new Point(26, 194);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(27, 24);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;

            this.label1.Location = new Point(66, 194);
            this.label1.Name = "label1";
            this.label1.Size = new Size(410, 105);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";

            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox1);
            this.Name = "TemplateSelection";
            this.Load += new EventHandler(this.TemplateSelectionLoad);
            this.QueryCancel += new CancelEventHandler(this.TemplateSelectionQueryCancel);
            this.SetActive += new CancelEventHandler(this.TemplateSelectionSetActive);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.TemplateSelectionWizardNext);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
