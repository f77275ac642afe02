/*
 * Prepares the machine as a configure step that the user cannot cancel. Activation locks the
 * buttons, advances the shared configure step counter and starts a background worker. The worker
 * makes four setup calls in order and posts a status text before each one. The completion handler
 * restores the cursor and buttons, then either presses Next or stores the failed status and jumps
 * to the page named Finish.
 */
namespace Obrefen.CalveLor.Installer
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Forms;

    using Obrefen.CalveLor.Installer.Properties;
    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;

    /// <summary>
    /// Prepares the machine before the product is removed or installed: the Add/Remove Programs
    /// entry that uninstalls through controller.exe, MSMQ, the authorization service and the PDF
    /// print association with domgr.exe. Then it moves on by itself.
    /// </summary>
    public class Preparation : WizardConfigurePage
    {
        private IContainer components;
        private BackgroundWorker preparationWorker;

        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="Preparation"/> class.
        /// </summary>
        public Preparation()
        {
            this.InitializeComponent();
        }

        private void PreparationLoad(object sender, EventArgs e)
        {
            this.Banner.Title = Resources.IDS_PREPARATION_TITLE;
            this.Banner.Subtitle = Resources.IDS_PREPARATION_SUBTITLE;
            this.LoadAnimation(Resources.defaultAnimation);
        }

        /// <summary>
        /// Cancel is refused while the preparation runs.
        /// </summary>
        private void PreparationQueryCancel(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void PreparationSetActive(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.SetWizardButtons(WizardButtons.Cancel);
            this.EnableAllWizardButtons(false);
            Cursor = Cursors.WaitCursor;

            // This is the same counter the other configure pages advance; each activation adds one
            // before the step-of-count text is shown.
            this.ConfigurePagesStep += 1;
            this.ShowProgress(Resources.IDS_STEP_OF_COUNT, this.ConfigurePagesStep, this.ConfigurePagesCount);
            // The buttons are disabled and the cursor set before this call, because it returns
            // immediately while the work runs on a pool thread.
            this.preparationWorker.RunWorkerAsync();
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void PreparationWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            // Each status is posted before its call, so after a failure the last status shown
            // names the step that was running.
            this.ShowStatus(Resources.IDS_PREPARATION_ARP);
            // An exception from any of these calls ends DoWork there, so the later steps do not
            // run, and it reaches the completion handler as e.Error.
            this.utils.CreateArpRegistryEntry();
            this.ShowStatus(Resources.IDS_PREPARATION_MSMQ);
            this.utils.InstallMsmq();
            this.ShowStatus(Resources.IDS_INSTALL_AUTHORIZATIONSERVICE);
            this.utils.InstallAuthorizationService(false);
            this.ShowStatus(Resources.IDS_PREPARATION_FINALIZE);
            this.utils.AssociatePdfPrintingWithDoMgrExe();
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// An error ends the installation on the Finish page with 1620; otherwise Next is pressed.
        /// </summary>
        private void PreparationWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The cursor and buttons are restored before the branch, so the UI is usable whichever
            // page comes next.
            Cursor = Cursors.Default;
            this.EnableAllWizardButtons(true);
            if (e.Error != null)
            {
                this.log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
                // The failed status is stored before the page change, so it is already in place
                // when Finish becomes active.
                StatusCode.Instance.Code = StatusCode.Failed;
                this.SetActivePage("Finish");
            }
            else
            {
                this.PressButton(WizardButtons.Next);
            }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.preparationWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // preparationWorker
            // 
            this.preparationWorker.DoWork += new DoWorkEventHandler(this.PreparationWorkerDoWork);
            this.preparationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.PreparationWorkerRunWorkerCompleted);
            // 
            // Preparation
            // 
            this.Name = "Preparation";
            this.QueryCancel += new CancelEventHandler(this.PreparationQueryCancel);
            this.Load += new EventHandler(this.PreparationLoad);
            this.SetActive += new CancelEventHandler(this.PreparationSetActive);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
