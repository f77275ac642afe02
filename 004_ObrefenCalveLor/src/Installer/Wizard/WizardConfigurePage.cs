using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A banner page for the steps that do the work: an animation, the step reached ("step x of
    /// y") with a progress bar, and what is being done now with its detail. The Show methods may
    /// be called from the page's worker thread.
    /// </summary>
    public class WizardConfigurePage : WizardBannerPage
    {
        private readonly PictureBox animation = new PictureBox();
        private readonly Label progressLabel = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Label statusLabel = new Label();
        private readonly Label statusDetailLabel = new Label();

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardConfigurePage"/> class.
        /// </summary>
        public WizardConfigurePage()
        {
            animation.SetBounds(15, 80, 64, 64);
            animation.SizeMode = PictureBoxSizeMode.Zoom;
            progressLabel.SetBounds(95, 80, 390, 20);
            progressBar.SetBounds(95, 102, 390, 20);
            statusLabel.SetBounds(95, 140, 390, 40);
            statusDetailLabel.SetBounds(95, 185, 390, 40);
            Controls.AddRange(new Control[] { animation, progressLabel, progressBar, statusLabel, statusDetailLabel });
        }

        /// <summary>
        /// Gets or sets the configure step reached, shared by all configure pages of the sheet.
        /// </summary>
        public int ConfigurePagesStep
        {
            get { return Sheet.ConfigurePagesStep; }
            set { Sheet.ConfigurePagesStep = value; }
        }

        /// <summary>
        /// Gets the number of configure steps of the sheet.
        /// </summary>
        public int ConfigurePagesCount
        {
            get { return Sheet.ConfigurePagesCount; }
        }

        /// <summary>
        /// Shows what is being done now, and clears the detail.
        /// </summary>
        /// <param name="status">The text.</param>
        public void ShowStatus(string status)
        {
            OnPage(() =>
            {
                statusLabel.Text = status;
                statusDetailLabel.Text = string.Empty;
            });
        }

        /// <summary>
        /// Shows a detail of what is being done now.
        /// </summary>
        /// <param name="detail">The text.</param>
        public void ShowStatusDetail(string detail)
        {
            OnPage(() => statusDetailLabel.Text = detail);
        }

        /// <summary>
        /// Shows the step reached, as text and on the progress bar.
        /// </summary>
        /// <param name="format">Format taking the step as {0} and the count as {1}.</param>
        /// <param name="step">The step reached.</param>
        /// <param name="count">The number of steps.</param>
        public void ShowProgress(string format, int step, int count)
        {
            OnPage(() =>
            {
                progressLabel.Text = string.Format(CultureInfo.CurrentCulture, format, step, count);
                progressBar.Maximum = Math.Max(count, 1);
                progressBar.Value = Math.Min(Math.Max(step, 0), progressBar.Maximum);
            });
        }

        /// <summary>
        /// Shows an animation (or picture) beside the progress.
        /// </summary>
        /// <param name="image">The image.</param>
        public void LoadAnimation(Image image)
        {
            animation.Image = image;
        }

        private void OnPage(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
