/*
 * Pages through the StatusCode singleton's status records three at a time, showing an icon, a
 * message and an action text for each. SetActive sorts the records and shows the first screen, or
 * skips the page when the list is empty. While records remain unseen, each Next press is cancelled
 * and the next group is shown in its place. Any record with ExitOnError sets a flag. The flag
 * gives the banner a yellow error subtitle, swaps the buttons for Finish and makes WizardFinish
 * delete the temp directories. Developer mode clears the flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public partial class StatusDisplay : WizardBannerPage
    {
        #region Private Fields

        /// <summary>
        /// Index of the last record drawn on screen; WizardNext starts the next group at
        /// lastRecordShown + 1.
        /// </summary>
        private int lastRecordShown;
        /// <summary>
        /// Only ever set to true while records are shown; only the developer-mode handler sets it
        /// back to false, so one fatal record affects every later screen.
        /// </summary>
        private bool unrecoverableErrorOccured;

        #endregion

        #region Private Members

        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;
        #endregion Private Members

        #region Public Constructors

        public StatusDisplay()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills up to three slots with records firstIndex, firstIndex+1 and firstIndex+2. Slots 1 and 2 are hidden
        /// past the end of the list, but slot 0 is never hidden. Example: with 5 records, the first
        /// screen shows 0–2 (lastRecordShown 2). The next shows 3–4 with slot 2 hidden
        /// (lastRecordShown 4).
        /// </summary>
        private void ShowInitializationMessages(int firstIndex)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());
            Bitmap bitmap;
            // When no record exists at firstIndex, slot 0 keeps whatever it showed before.
            if (StatusCode.Instance.StatusRecords.Count > firstIndex)
            {
                // IconId is cast to int and used as an index into ImageList32; if the image is not
                // a Bitmap, the picture box keeps its previous image.
                bitmap = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Instance.StatusRecords[firstIndex].IconId] as Bitmap;

                if (bitmap != null)
                {
                    // Magenta pixels in the list image become transparent before the image is
                    // shown.
                    bitmap.MakeTransparent(Color.Magenta);
                    pictureBox0.Image = bitmap;
                }

                message0.Text = StatusCode.Instance.StatusRecords[firstIndex].Message;
                action0.Text = Properties.Resources.IDS_INIT_ACTION;
                actionMessage0.Text = StatusCode.Instance.StatusRecords[firstIndex].ActionMessage;
                {
                    StatusCode.StatusRecord record = StatusCode.Instance.StatusRecords[firstIndex];
                    if (record.ExitOnError)
                    {
                        unrecoverableErrorOccured = true;
                    }
                    lastRecordShown = firstIndex;
                }

                log.WriteLine(StatusCode.Instance.StatusRecords[firstIndex].Message);
            }

            if (StatusCode.Instance.StatusRecords.Count > firstIndex + 1)
            {
                panel1.Visible = true;

                bitmap = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Instance.StatusRecords[firstIndex + 1].IconId] as Bitmap;

                if (bitmap != null)
                {
                    bitmap.MakeTransparent(Color.Magenta);
                    pictureBox1.Image = bitmap;
                }

                message1.Text = StatusCode.Instance.StatusRecords[firstIndex + 1].Message;
                action1.Text = Properties.Resources.IDS_INIT_ACTION;
                actionMessage1.Text = StatusCode.Instance.StatusRecords[firstIndex + 1].ActionMessage;
                {
                    StatusCode.StatusRecord record = StatusCode.Instance.StatusRecords[firstIndex + 1];
                    if (record.ExitOnError)
                    {
                        unrecoverableErrorOccured = true;
                    }
                    lastRecordShown = firstIndex + 1;
                }

                log.WriteLine(StatusCode.Instance.StatusRecords[firstIndex + 1].Message);
            }
            else
            {
                panel1.Visible = false;
            }

            if (StatusCode.Instance.StatusRecords.Count > firstIndex + 2)
            {
                panel2.Visible = true;

                bitmap = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Instance.StatusRecords[firstIndex + 2].IconId] as Bitmap;

                if (bitmap != null)
                {
                    bitmap.MakeTransparent(Color.Magenta);
                    pictureBox2.Image = bitmap;
                }

                message2.Text = StatusCode.Instance.StatusRecords[firstIndex + 2].Message;
                action2.Text = Properties.Resources.IDS_INIT_ACTION;
                actionMessage2.Text = StatusCode.Instance.StatusRecords[firstIndex + 2].ActionMessage;
                {
                    StatusCode.StatusRecord record = StatusCode.Instance.StatusRecords[firstIndex + 2];
                    if (record.ExitOnError)
                    {
                        unrecoverableErrorOccured = true;
                    }
                    lastRecordShown = firstIndex + 2;
                }

                log.WriteLine(StatusCode.Instance.StatusRecords[firstIndex + 2].Message);
            }
            else
            {
                panel2.Visible = false;
            }

            // This check runs after all three slots are filled, and because the flag is sticky an
            // error found on an earlier screen keeps the error banner on later screens too.
            if (unrecoverableErrorOccured)
            {
                log.WriteLine("Unrecoverable error was detected.");
                Banner.SubtitleColor = Color.Yellow;
                Banner.Subtitle = Properties.Resources.IDS_INIT_STATUS_ERROR;
                Banner.Refresh();
                Console.Beep();
                Console.Beep();
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void StatusDisplayEnableDeveloperMode(object sender, WizardEnableEventArgs e)
        {
            // Restores Back and Next, which the error paths replaced with Finish, and enables them
            // so the user can move past the errors.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            EnableAllWizardButtons(true);
            MessageBox.Show(this, "Error Condition Being Ignored. Proceed at your own risk. This is not a supported Installation.", data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            log.WriteLine("Developer Override: Error Condition Being Ignored. Proceed at your own risk. This is not a supported Installation.");
            // With the flag cleared, later screens no longer switch to Finish, and WizardFinish no
            // longer deletes the temp directories.
            unrecoverableErrorOccured = false;
        }

        private void StatusDisplayLoad(object sender, EventArgs e)
        {
            Banner.Title = Properties.Resources.IDS_INIT_STATUS_TITLE;
            Banner.Subtitle = Properties.Resources.IDS_INIT_STATUS_WARNING;
        }

        private void StatusDisplayQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());
            // Cancel set to true blocks the cancel; the outcome rests on ConfirmCancelEvent.
            e.Cancel = utils.ConfirmCancelEvent();
            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void StatusDisplaySetActive(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            SetTopmostWindow(true);
            // The subtitle goes back to white and the warning text on every activation, because an
            // earlier fatal record may have left it yellow.
            Banner.SubtitleColor = Color.White;
            Banner.Subtitle = Properties.Resources.IDS_INIT_STATUS_WARNING;
            Banner.Refresh();
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            Cursor = Cursors.WaitCursor;

            if (StatusCode.Instance.StatusRecords.Count > 0)
            {
                // Records are sorted before the first screen, so the screens follow the order
                // SortRecords produces.
                StatusCode.Instance.SortRecords();
                ShowInitializationMessages(0);

                // Finish replaces Back and Next here only when every record fits on the first
                // screen. With 3 records all are shown, 3 < 4, and the buttons become Finish. With
                // 4 records, index 3 is still unseen, so Next stays to page on.
                if (unrecoverableErrorOccured && StatusCode.Instance.StatusRecords.Count < 4)
                {
                    SetWizardButtons(WizardButtons.Finish);
                }
            }
            else
            {
                // With no records the page sets the cursor back and presses Next itself, so the
                // user never sees it.
                log.WriteLine("***** Skipping StatusDisplay");
                EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                PressButton(WizardButtons.Next);
            }

            Cursor = Cursors.Default;
            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void StatusDisplayWizardFinish(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            // Temp directories are deleted only after a fatal record has been shown and the temp
            // directory still exists.
            if (unrecoverableErrorOccured && Directory.Exists(data.InstallationTempDirectory))
            {
                log.WriteLine("Removing temp directory with time delay.");
                utils.DeleteTempDirectories();
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void StatusDisplayWizardNext(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());

            // With 7 records the screens show 0–2, then 3–5, then 6. On the last screen
            // lastRecordShown is 6, 7 > 7 is false, and the page is allowed to advance.
            if (StatusCode.Instance.StatusRecords.Count > lastRecordShown + 1)
            {
                // Cancelling the move keeps this page in place, so the Next button pages through
                // the records instead of leaving.
                e.Cancel = true;
                ShowInitializationMessages(lastRecordShown + 1);

                if (unrecoverableErrorOccured)
                {
                    SetWizardButtons(WizardButtons.Finish);
                }
            }

            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        #endregion
    }
}
