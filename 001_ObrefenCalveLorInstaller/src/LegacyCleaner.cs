/*
 * Runs the legacy cleanup as a configure step that the user cannot leave. On activation the page
 * locks the wizard buttons, advances the shared configure step counter and starts a background
 * worker. The worker removes legacy GAC files and then the local Support folders. Its completion
 * handler logs any error, restores the cursor and buttons, and presses Next, so the wizard
 * continues either way.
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
    /// First configure step: removes what early installations left behind (our assemblies in the
    /// GAC and the blank local Support folders), then moves on by itself.
    /// </summary>
    public class LegacyCleaner : WizardConfigurePage
    {
        private IContainer components;
        private BackgroundWorker legacyCleanerWorker;

        /// <summary>
        /// Both fields come from Program's static members, so this page writes to the same log and
        /// uses the same utilities as the other pages.
        /// </summary>
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyCleaner"/> class.
        /// </summary>
        public LegacyCleaner()
        {
            this.InitializeComponent();
        }

        private void LegacyCleanerLoad(object sender, EventArgs e)
        {
            this.Banner.Title = Resources.IDS_LEGACYCLEANER_TITLE;
            this.Banner.Subtitle = Resources.IDS_LEGACYCLEANER_SUBTITLE;
            this.LoadAnimation(Resources.defaultAnimation);
        }

        /// <summary>
        /// Cancel is refused while the cleanup runs.
        /// </summary>
        private void LegacyCleanerQueryCancel(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void LegacyCleanerSetActive(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.SetWizardButtons(WizardButtons.Cancel);
            this.EnableAllWizardButtons(false);
            Cursor = Cursors.WaitCursor;

            // Each configure page's activation adds one to the shared counter. For example, after
            // one earlier configure page has run, this page shows step 2 of ConfigurePagesCount.
            this.ConfigurePagesStep += 1;
            this.ShowProgress(Resources.IDS_STEP_OF_COUNT, this.ConfigurePagesStep, this.ConfigurePagesCount);
            // RunWorkerAsync throws InvalidOperationException while the worker is still busy. It
            // returns at once and the work continues on a pool thread, which is why the buttons
            // were locked first.
            this.legacyCleanerWorker.RunWorkerAsync();
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void LegacyCleanerWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.ShowStatus(Resources.IDS_STATUS_REMOVE_GACFILES);
            this.utils.RemoveLegacyGacFiles();
            // This call runs after the GAC removal, so an exception there ends DoWork before this
            // line and arrives in the completion handler as e.Error.
            this.utils.RemoveLegacyLocalSupportFolders();
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The cleanup is best effort, like the per-file removals it runs: an error is logged and
        /// the installation goes on.
        /// </summary>
        private void LegacyCleanerWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this handler through the UI thread's synchronization context
            // captured by RunWorkerAsync, so the cursor and buttons can be set directly.
            if (e.Error != null)
            {
                this.log.WriteLine("INFO: Legacy cleanup incomplete: " + e.Error);
            }

            Cursor = Cursors.Default;
            this.EnableAllWizardButtons(true);
            // Next is pressed on both paths, after the buttons are enabled again.
            this.PressButton(WizardButtons.Next);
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
            this.legacyCleanerWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // legacyCleanerWorker
            // 
            this.legacyCleanerWorker.DoWork += new DoWorkEventHandler(this.LegacyCleanerWorkerDoWork);
            this.legacyCleanerWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.LegacyCleanerWorkerRunWorkerCompleted);
            // 
            // LegacyCleaner
            // 
            this.Name = "LegacyCleaner";
            this.QueryCancel += new CancelEventHandler(this.LegacyCleanerQueryCancel);
            this.Load += new EventHandler(this.LegacyCleanerLoad);
            this.SetActive += new CancelEventHandler(this.LegacyCleanerSetActive);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
