namespace Obrefen.CalveLor.Installer
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using Obrefen.CalveLor.Installer.Properties;
    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;

    /// <summary>
    /// This class displays the final dialog box.
    /// </summary>
    public class Finish : WizardFullPage
    {
        /// <summary>
        /// The heading label.
        /// </summary>
        private Label label1;

        /// <summary>
        /// The message box text.
        /// </summary>
        private RichTextBox richTextBox1;

        /// <summary>
        /// The designer components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The status picture.
        /// </summary>
        private PictureBox pictureBox1;

        /// <summary>
        /// The global data object.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly InstallerLog log = Program.ApplicationLog;

        /// <summary>
        /// The utilities instance.
        /// </summary>
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="Finish"/> class.
        /// </summary>
        public Finish()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Releases the resources used by the page.
        /// </summary>
        /// <param name="disposing">True to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so this is null unless something else
            // sets it.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel the shutdown process so that we can see logging results.
        /// </summary>
        [Conditional("DEBUG")]
        private void CancelShutdown()
        {
            // Runs only in DEBUG builds. The wait gives the scheduled reboot time to register,
            // because "shutdown /a" can only abort a shutdown that is already pending.
            Thread.Sleep(2000);  // sleep 2 second
            this.utils.RunCommand("shutdown", "/a");
        }

        /// <summary>
        /// Handles the Finish event of the FinishPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void FinishFinish(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            // The wait cursor is never restored here, because the page is closing. The rich text
            // box has its own default cursor, so it is set separately.
            this.Cursor = Cursors.WaitCursor;
            this.label1.Cursor = Cursors.WaitCursor;
            this.richTextBox1.Cursor = Cursors.WaitCursor;

            //// If a remove operation was successful then flag
            //// the registry that we are no longer installed.
            //// We do this because the uninstall program is not
            //// deleted and can be executed by the user.
            if (this.data.InstallationMode == GlobalData.InstallMode.Remove || this.data.InstallationMode == GlobalData.InstallMode.Abort)
            {
                // A cancelled removal leaves the product installed, so the installation key must
                // stay.
                if (StatusCode.Instance.Code != StatusCode.Canceled)
                {
                    // This handler also runs on QueryCancel, so this point is reached when the
                    // user cancels as well as when the wizard finishes. The whole subtree under
                    // the key is removed.
                    this.utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation");
                }
            }

            // checked for deferred reboot situation: software reboot
            if (this.data.RebootRequired)
            {
                // Vista and Windows7 specific message for admin reboot
                if (Environment.OSVersion.Version.Major == 6 &&
                        (Obrefen.CalveLor.Installer.Support.GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Normal) &&
                        !data.UnattendedMode)
                {
                    // The prompt appears only for OS major version 6. It is skipped for
                    // NoRebootForInstall and in unattended mode, so no dialog blocks the reboot.
                    MessageBox.Show(this, Obrefen.CalveLor.Installer.Properties.Resources.IDS_FINISH_REBOOT_LOGON, data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                // A reboot in the middle of the installation leaves the log and the settings beside
                // controller.exe, where "controller.exe restart" reads them at the next logon.
                if (this.data.ControllerMode == GlobalData.ControlMode.Rebooting)
                {
                    string exePath = Assembly.GetExecutingAssembly().Location;
                    BinaryFormatter f = new BinaryFormatter();
                    using (Stream stream = File.Create(Path.Combine(Path.GetDirectoryName(exePath), "LogFile.bin")))
                        f.Serialize(stream, this.log);
                    using (Stream stream = File.Create(Path.Combine(Path.GetDirectoryName(exePath), "GlobalData.bin")))
                        f.Serialize(stream, this.data);
                    this.utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RestartInstaller", "\"" + exePath + "\" restart");
                }

                // Any failure in building or starting the command falls through to asking the user
                // to reboot by hand.
                try
                {
                    //// shutdown /t secs = time before shutdown
                    //// shutdown /f = forcibly close active apps

                    using (Process rebootProcess = new Process())
                    {
                        System.Text.StringBuilder sb = new StringBuilder(string.Empty);

                        //// reboot and force apps to close
                        sb.AppendFormat("-r -f -t 11 -c \"{0}\" ", Obrefen.CalveLor.Installer.Properties.Resources.IDS_REBOOTMESSAGE);

                        // The arguments restart the machine (-r), force open applications to close
                        // (-f) and wait 11 seconds (-t 11) while showing the message (-c).
                        // Disposing the Process afterwards releases only its handle and does not
                        // cancel the scheduled reboot.
                        rebootProcess.StartInfo.FileName = "shutdown";
                        rebootProcess.StartInfo.Arguments = sb.ToString();
                        // CreateNoWindow only takes effect when UseShellExecute is false.
                        rebootProcess.StartInfo.UseShellExecute = false;
                        rebootProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        rebootProcess.StartInfo.CreateNoWindow = true;

                        // The command is logged before Start, so it appears in the log even if
                        // Start throws.
                        this.log.WriteLine("Shutdown command: {0} {1}", rebootProcess.StartInfo.FileName, rebootProcess.StartInfo.Arguments);

                        //// Force a reboot. Fix for Windows Embedded Standard, SendTo requires one.
                        rebootProcess.Start();
                    }
                }    // try shutdown
                catch
                {
                    MessageBox.Show(this, Obrefen.CalveLor.Installer.Properties.Resources.IDS_REBOOTBYUSER, data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.log.WriteLine("INFO: Problem with shutdown command. Requested user reboot.");
                }
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Handles the SetActive event of the Finish control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void FinishSetActive(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // The buttons stay disabled while state and diagnostics are written, so the user
            // cannot leave the page partway through.
            this.EnableAllWizardButtons(false);
            this.SetTopmostWindow(true);

            //// If the user has the reboot only constant elected
            //// simply press the Next button to execute the
            //// finish event which causes the machine to reboot.
            //// Otherwise display some helpful information.
            if (Obrefen.CalveLor.Installer.Support.GlobalData.Instance.ControllerMode == GlobalData.ControlMode.Rebooting)
            {
                this.label1.Text = Resources.IDS_FINISH_REBOOT_INPROCESS;
                this.richTextBox1.Clear();
                this.richTextBox1.Refresh();
                this.EnableAllWizardButtons(true);  //// supporting the next line.
                this.PressButton(WizardButtons.Next);
            }
            else
            {
                //// Save our information, before the reboot.
                //// Record system information prior to reboot;
                //// especially the Enviroment variables.
                if (this.data.InstallationMode != GlobalData.InstallMode.Remove && StatusCode.Instance.Code != StatusCode.Canceled)
                {
                    //// Save Global Data information to the registry.
                    this.data.SaveToXml(this.log, this.utils);
                }

                // On a cancel the diagnostics are skipped as well as the saved state. Only plain
                // Remove skips the state save above; ForceRemove still saves.
                if (StatusCode.Instance.Code != StatusCode.Canceled)
                {
                    this.log.RecordDriveInfo();
                    this.log.RecordEnvironmentVariables();
                    this.log.DumpRegistry();
                    this.data.DumpGlobalData(this.log);
                }

                // After Clear the caret is at 0. Each SelectedText assignment inserts at the caret
                // and moves it past the new text, so the messages below appear in the order they
                // are assigned.
                this.richTextBox1.Clear();

                //// Load success_32.ico icon. Should be 32x32 and 16bit color.
                //// Can't use alpha channel (32 bit) as it then displays background grey.
                if (StatusCode.Instance.Code == StatusCode.Success)
                {
                    this.log.WriteLine("****************************************");
                    this.log.WriteLine("***   Installation successful.");
                    this.log.WriteLine("****************************************");

                    // Only plain Remove gets the removal text. ForceRemove takes the install path
                    // and shows warnings.
                    if (this.data.InstallationMode == GlobalData.InstallMode.Remove)
                    {
                        this.label1.Text = Resources.IDS_FINISH_REMOVE_SUCCESS;

                        Bitmap infoBitmap = Resources.ok_32;
                        // Magenta pixels become transparent, so the icon blends with the window
                        // background.
                        infoBitmap.MakeTransparent(System.Drawing.Color.Magenta);
                        this.pictureBox1.Image = infoBitmap;
                    }
                    else
                    {
                        this.label1.Text = Resources.IDS_FINISH_SUCCESS;
                        // ShowWarnings writes the warnings into the text box as it checks for
                        // them. With no warnings, the label keeps the success text and the picture
                        // keeps its designer image.
                        if (this.ShowWarnings())
                        {
                            this.label1.ForeColor = Color.Red;
                            this.label1.Text = Resources.IDS_FINISH_WARNINGS;
                            this.label1.Refresh();
                            Bitmap warningBitmap = Resources.warning_32;
                            warningBitmap.MakeTransparent(System.Drawing.Color.Magenta);
                            this.pictureBox1.Image = warningBitmap;
                        }
                    }

                    this.richTextBox1.Refresh();
                }
                else if (StatusCode.Instance.Code == StatusCode.Canceled)
                {
                    this.log.WriteLine("****************************************");
                    this.log.WriteLine("***   Installation Canceled by user");
                    this.log.WriteLine("****************************************");

                    Bitmap infoBitmap = Resources.info_32;
                    infoBitmap.MakeTransparent(System.Drawing.Color.Magenta);
                    this.pictureBox1.Image = infoBitmap;

                    if (this.data.InstallationMode == GlobalData.InstallMode.Remove)
                    {
                        this.label1.Text = Resources.IDS_FINISH_USEREXIT_REMOVE;
                        this.richTextBox1.SelectedText = Resources.IDS_FINISH_USEREXIT_MESSAGE_REMOVE + "\n\n";
                        this.richTextBox1.SelectedText = StatusCode.Instance.Message;
                    }
                    else
                    {
                        this.label1.Text = Resources.IDS_FINISH_USEREXIT;
                        this.richTextBox1.SelectedText = Resources.IDS_FINISH_USEREXIT_MESSAGE + "\n\n";
                        this.richTextBox1.SelectedText = StatusCode.Instance.Message;
                    }

                    this.richTextBox1.Refresh();
                    // Clearing this after a cancel suppresses the reboot text below and the reboot
                    // in FinishFinish.
                    this.data.RebootRequired = false;
                }
                else
                {
                    this.log.WriteLine("****************************************");
                    this.log.WriteLine("***   Installation failed: " + StatusCode.Instance.Code);
                    this.log.WriteLine("****************************************");

                    Bitmap errorBitmap = Resources.error_32;
                    errorBitmap.MakeTransparent(System.Drawing.Color.Magenta);
                    this.pictureBox1.Image = errorBitmap;
                    this.label1.ForeColor = Color.Red;
                    this.label1.Text = Resources.IDS_FINISH_FAILURE;
                    this.label1.Refresh();
                    this.richTextBox1.SelectedText = Resources.IDS_FINISH_FAILURE_MESSAGE + "\n\n";
                    // The return value is not needed here. The warnings land between the failure
                    // message and the log location.
                    this.ShowWarnings();
                    this.richTextBox1.SelectedText = Resources.IDS_FINISH_FAILURE_LOG + "  ";
                    this.richTextBox1.SelectedText = this.data.LogsDirectory + "\n\n";
                    this.richTextBox1.SelectedText = StatusCode.Instance.Message;
                    this.richTextBox1.Refresh();
                }

                // This is always false after a cancel, because that branch clears it.
                if (this.data.RebootRequired)
                {
                    this.log.WriteLine("Reboot is required.");
                    this.richTextBox1.SelectedText = Resources.IDS_FINISH_REBOOT + "\n";
                    this.richTextBox1.Refresh();
                }

                //// Capture and record, processing time.
                this.log.ProcessTimeEnd = System.DateTime.Now;

                //// Finished, so enable the finish button.
                this.EnableWizardButton(WizardButtons.DisabledFinish, true);
                this.SetWizardButtons(WizardButtons.Finish);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());

            // automatically push finish button to exit.
            if (this.data.UnattendedMode)
            {
                // Only a zero status finishes unattended. On failure the page stays open, and the
                // reboot flag is cleared so that finishing later does not restart the machine.
                if (Obrefen.CalveLor.Installer.Support.StatusCode.Instance.Code == StatusCode.Success)
                {
                    // Pressing Finish runs FinishFinish, which reboots if RebootRequired is still
                    // set.
                    this.PressButton(WizardButtons.Finish);
                }
                else
                {
                    // Fix for reboot on error : Command line with /r not constructed correctly
                    // Disable reboot on error.
                    this.data.RebootRequired = false;
                }
            }
        }

        /// <summary>
        /// Displays warning messages in Finish screen.
        /// </summary>
        /// <returns>Returns true if warnings were present.</returns>
        private bool ShowWarnings()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            Collection<string> warningsList = this.log.WarningsList;
            bool showWarning = false;

            // A null or empty list writes nothing and returns false.
            if (warningsList != null && warningsList.Count > 0)
            {
                this.richTextBox1.SelectedText = Resources.IDS_FINISH_WARNINGS_MESSAGE + "  ";
                // The log path follows the message on the same line, separated by two spaces.
                this.richTextBox1.SelectedText = this.log.WarningsLogFilePath + "\n\n";

                foreach (string warning in warningsList)
                {
                    this.richTextBox1.SelectedText = warning + "\n\n";
                }

                showWarning = true;
                this.richTextBox1.Refresh();
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
            return showWarning;
        }

        /// <summary>
        /// Creates and lays out the page's controls.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Finish));
            this.label1 = new Label();
            this.richTextBox1 = new RichTextBox();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();

            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = SystemColors.Window;
            this.label1.Name = "label1";

            // richTextBox1
            this.richTextBox1.BackColor = SystemColors.Window;
            this.richTextBox1.BorderStyle = BorderStyle.None;
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;

            // pictureBox1
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;

            // Finish
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.label1);
            resources.ApplyResources(this, "$this");
            this.Name = "Finish";
            this.QueryCancel += new CancelEventHandler(this.FinishFinish);
            this.WizardFinish += new CancelEventHandler(this.FinishFinish);
            this.SetActive += new CancelEventHandler(this.FinishSetActive);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.richTextBox1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
