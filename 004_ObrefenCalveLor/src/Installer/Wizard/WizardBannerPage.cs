using System.Drawing;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A wizard page with a banner across its top naming the step.
    /// </summary>
    public class WizardBannerPage : WizardPage
    {
        private readonly WizardBanner banner = new WizardBanner();

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardBannerPage"/> class.
        /// </summary>
        public WizardBannerPage()
        {
            Controls.Add(banner);
        }

        /// <summary>
        /// Gets the banner at the top of the page.
        /// </summary>
        public WizardBanner Banner
        {
            get { return banner; }
        }
    }

    /// <summary>
    /// The band at the top of a banner page: a bold title and a subtitle under it.
    /// </summary>
    public class WizardBanner : Panel
    {
        private readonly Label titleLabel = new Label();
        private readonly Label subtitleLabel = new Label();

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardBanner"/> class.
        /// </summary>
        public WizardBanner()
        {
            Dock = DockStyle.Top;
            Height = 60;
            BackColor = Color.SteelBlue;
            titleLabel.SetBounds(12, 8, 476, 20);
            titleLabel.Font = new Font("Arial", 9.75F, FontStyle.Bold);
            titleLabel.ForeColor = Color.White;
            subtitleLabel.SetBounds(24, 28, 464, 30);
            subtitleLabel.ForeColor = Color.White;
            Controls.Add(titleLabel);
            Controls.Add(subtitleLabel);
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        /// <summary>
        /// Gets or sets the subtitle.
        /// </summary>
        public string Subtitle
        {
            get { return subtitleLabel.Text; }
            set { subtitleLabel.Text = value; }
        }

        /// <summary>
        /// Gets or sets the colour of the subtitle (yellow for an error, for instance).
        /// </summary>
        public Color SubtitleColor
        {
            get { return subtitleLabel.ForeColor; }
            set { subtitleLabel.ForeColor = value; }
        }
    }
}
