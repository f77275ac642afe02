/*
 * Shows the license agreement page of the installer wizard. On load it finds and displays a
 * localized RTF license. When the page is activated it may skip itself if the controller ini says
 * so, and its agree handler moves the wizard forward. The print handler copies the displayed text
 * into stringToPrint, which the PrintPage handler uses up one page at a time until nothing is
 * left. If no license file can be found, the page throws an InstallerException. If a file is found
 * but cannot be loaded, the install is marked failed and the wizard jumps to the Finish page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Properties;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public class Eula : WizardBannerPage
    {
        private IContainer components;
        private RichTextBox eulaTextBox;
        private Label eulaMessage;
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        /// <summary>
        /// One PrintDocument is reused for every print request made from this page.
        /// </summary>
        private readonly PrintDocument printDocument1 = new PrintDocument();
        private readonly InstallerUtils utils = Program.ApplicationUtilities;
        /// <summary>
        /// Text still waiting to be printed. It is set on each print request and shortened by
        /// PrintDocument1PrintPage as each page is produced.
        /// </summary>
        private string stringToPrint = string.Empty;

        /// <summary>
        ///     Constructor
        /// </summary>
        public Eula() { InitializeComponent(); }

        /// <summary>
        ///     WizardPage.OnLoad
        ///     Sets the banner text and button labels and loads the localized EULA file.
        /// </summary>
        private void EulaLoad(object sender, EventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            Banner.Title = Resources.IDS_EULA_TITLE;
            Banner.Subtitle = string.Empty;
            var message = new StringBuilder();
            // The message is formatted with the agree label, so its wording names the same text
            // shown on Button5.
            message.AppendFormat(Resources.IDS_EULA_MESSAGE, Resources.IDS_EULA_AGREE);
            eulaMessage.Text = message.ToString();

            // set wizard button labels
            SetWizardButtonLabel(WizardButtons.Button4, Resources.IDS_BUTTON_PRINT);
            SetWizardButtonLabel(WizardButtons.Button5, Resources.IDS_EULA_AGREE);

            eulaTextBox.ReadOnly = true;
            string eulaFile;

            try
            {
                // First choice is a file matching eula* in Resources\<ResourceCulture> under the
                // installation source. A missing directory and an empty match list both throw
                // inside the try and leave an empty path. With several matches, only the first
                // element returned is used.
                var di = new DirectoryInfo(Path.Combine(data.InstallationSourceDirectory,
                                                             "Resources\\" + data.ResourceCulture));
                FileInfo[] fileInfo = di.GetFiles("eula*", SearchOption.TopDirectoryOnly);
                eulaFile = fileInfo[0].FullName;
            }
            catch
            {
                eulaFile = string.Empty;
            }

            if (string.IsNullOrEmpty(eulaFile))
            {
                try
                {
                    // Fallback repeats the eula* search in the folder holding the running
                    // assembly, or in the current directory if that folder cannot be determined.
                    // Failing here is fatal for the page.
                    var di = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".");
                    FileInfo[] fileInfo = di.GetFiles("eula*", SearchOption.TopDirectoryOnly);
                    eulaFile = fileInfo[0].FullName;
                }
                catch (Exception ex)
                {
                    log.WriteLine("ERROR: Default EULA file not found!");
                    throw new InstallerException(@"EULA File not found.", ex);
                }
            }

            log.WriteLine("EulaFile: {0}", eulaFile);

            // The file is parsed as RTF, so content that is not valid RTF throws and takes the
            // failure path below.
            try { eulaTextBox.LoadFile(eulaFile, RichTextBoxStreamType.RichText); }
            catch (Exception ex)
            {
                log.WriteLine("ERROR: Unable to load EULA file");
                log.WriteLine(ex.ToString());

                log.AddWarning(Resources.IDS_EULA_FILEERROR);
                // On load failure the status is set to Failed and the wizard jumps to the page
                // named Finish, bypassing the agreement entirely.
                StatusCode.Instance.Code = StatusCode.Failed;
                EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                SetActivePage("Finish");
            }
            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        ///     WizardPage.QueryCancel
        ///     Handles querying the user interface for cancellation requests.
        /// </summary>
        private void EulaQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            // Display a confirmation prompt.
            e.Cancel = utils.ConfirmCancelEvent();

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        ///     WizardPage.SetActive
        /// </summary>
        private void EulaSetActive(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            SetWizardButtons(WizardButtons.Next | WizardButtons.Back | WizardButtons.Print);
            EnableAllWizardButtons(true);

            // ShowEula in the controller section defaults to "true". Only the value false, in any
            // case, skips the page.
            string showEula = utils.ReadPrivateProfileString("controller",
                                                                  "ShowEula", "true",
                                                                  GlobalData.Instance.ControllerIni);
            
            if (showEula.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                log.WriteLine("***** Skipping EULA.");
                // Skipping keeps the user's direction of travel. Arriving via Back passes the user
                // further back; otherwise Button5 is pressed as if they had agreed.
                PressButton((LastButtonPressed == WizardButtons.Back) ? WizardButtons.Back : WizardButtons.Button5);
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        ///     WizardPage.ButtonClick
        /// </summary>
        private void EulaWizardAgree(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            // Next is made the only shown button before it is pressed, so the wizard moves forward
            // from the agreement.
            SetWizardButtons(WizardButtons.Next);
            EnableAllWizardButtons(true);
            PressButton(WizardButtons.Next);

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        ///     WizardPage.WizardBack
        /// </summary>
        private void EulaWizardBack(object sender, WizardPageEventArgs e)
        { SetWizardButtonLabel(WizardButtons.Next, Resources.IDS_BUTTON_NEXT); }

        /// <summary>
        ///     WizardPage.WizardNext
        /// </summary>
        private void EulaWizardNext(object sender, WizardPageEventArgs e)
        {
            // this function intentional left blank for trace purposes.
        }

        /// <summary>
        ///     WizardPage.ButtonClick
        ///     Prints the EULA text.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
        SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"),
        SuppressMessage("Microsoft.Reliability", "CA2202:Do not dispose objects multiple times")]
        private void EulaWizardPrint(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            // Nothing is printed unless the print dialog returns OK.
            var printDialog1 = new PrintDialog { Document = printDocument1 };
            if (printDialog1.ShowDialog() == DialogResult.OK)
            {
                // Select text to print
                eulaTextBox.SelectAll();
                // Selecting all text first makes SelectedText the full agreement, which becomes
                // the print buffer.
                stringToPrint = eulaTextBox.SelectedText;

                printDocument1.DocumentName = "CalveLor EULA";
                // Removing the handler before adding it keeps exactly one PrintPage subscription
                // on the shared document. Without this, each repeated print would run the handler
                // once more per page.
                printDocument1.PrintPage -= PrintDocument1PrintPage;
                printDocument1.PrintPage += PrintDocument1PrintPage;
                // Printing errors are only logged, so the page stays usable afterwards.
                try { printDocument1.Print(); }
                catch (Exception ex)
                {
                    log.WriteLine("Error printing EULA.");
                    log.WriteLine(ex.ToString());
                }
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void PrintDocument1PrintPage(object sender, PrintPageEventArgs e)
        {
            // Any exception is logged as INFO and leaves HasMorePages at false, which ends the
            // print job.
            try
            {
                int charactersOnPage;
                int linesPerPage;
                var printFont = new Font(FontFamily.GenericSansSerif, 10);

                // MeasureString counts how many characters fit inside the margin rectangle.
                // DrawString then draws the remaining text clipped to that same rectangle, so the
                // counted characters are the ones that appear on this page.
                e.Graphics.MeasureString(stringToPrint, printFont, e.MarginBounds.Size,
                                         StringFormat.GenericTypographic, out charactersOnPage,
                                         out linesPerPage);

                e.Graphics.DrawString(stringToPrint, printFont, Brushes.Black,
                                      e.MarginBounds, StringFormat.GenericTypographic);

                // Dropping the printed characters drives pagination. Example: 5000 characters with
                // 1800 fitting leaves 3200, so another page is requested. An empty remainder stops
                // printing.
                stringToPrint = stringToPrint.Substring(charactersOnPage);
                e.HasMorePages = stringToPrint.Length > 0;
            }
            catch (Exception ex) { log.WriteLine("INFO: {0}", ex); }
        }

        /// <summary>
        ///     WizardPage.Dispose
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Designer generated method
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling"),
        SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void InitializeComponent()
        {
            eulaTextBox = new RichTextBox();
            eulaMessage = new Label();
            SuspendLayout();
            // 
            // eulaTextBox
            // 
            eulaTextBox.BorderStyle = BorderStyle.FixedSingle;
            eulaTextBox.Location = new Point(15, 72);
            eulaTextBox.Name = "eulaTextBox";
            eulaTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            eulaTextBox.Size = new Size(470, 144);
            eulaTextBox.TabIndex = 3;
            eulaTextBox.Text = "";
            // 
            // eulaMessage
            // 
            eulaMessage.AutoSize = true;
            eulaMessage.Location = new Point(15, 227);
            eulaMessage.MaximumSize = new Size(470, 78);
            eulaMessage.MinimumSize = new Size(470, 78);
            eulaMessage.Name = "eulaMessage";
            eulaMessage.Size = new Size(470, 78);
            eulaMessage.TabIndex = 4;
            eulaMessage.Text = "EULA Message";
            // 
            // Eula
            // 
            Controls.Add(eulaMessage);
            Controls.Add(eulaTextBox);
            Name = "Eula";
            WizardButton1 += EulaWizardPrint;
            WizardButton2 += EulaWizardAgree;
            QueryCancel += EulaQueryCancel;
            Load += EulaLoad;
            SetActive += EulaSetActive;
            WizardNext += EulaWizardNext;
            WizardBack += EulaWizardBack;
            Controls.SetChildIndex(eulaTextBox, 0);
            Controls.SetChildIndex(eulaMessage, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
