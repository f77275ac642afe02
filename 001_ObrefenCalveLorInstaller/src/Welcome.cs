/*
 * Fills the greeting page and guards its Cancel. On load it sets the attention text and a warning
 * icon. On each activation it enables Next and Cancel, picks the banner, message and next texts
 * from the shared installation mode, and logs that mode. In unattended mode it then presses Next
 * straight away. Cancel asks the utilities for confirmation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Properties;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// First page the user acts on: greets the install, reinstall, upgrade or removal that
    /// Initialization settled on and asks to close other programs first.
    /// </summary>
    public partial class Welcome : WizardBannerPage
    {
        /// <summary>
        /// The singleton's installation mode and unattended flag are read on every activation
        /// rather than cached.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="Welcome"/> class.
        /// </summary>
        public Welcome()
        {
            InitializeComponent();
        }

        private void WelcomeLoad(object sender, EventArgs e)
        {
            // The two resource texts are joined with a line break into the one attention label.
            labelAttention.Text = Resources.IDS_WELCOME_ATTENTION + Environment.NewLine + Resources.IDS_WELCOME_PROMPTWARN;

            Bitmap bm = Resources.warning_24;
            // Magenta pixels of the icon become transparent, so the page background shows through.
            bm.MakeTransparent(Color.Magenta);
            pictureBox1.Image = bm;
        }

        private void WelcomeQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // Whatever ConfirmCancelEvent returns becomes e.Cancel, so a true result keeps the
            // wizard open.
            e.Cancel = utils.ConfirmCancelEvent();
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The texts follow the installation mode, which Initialization may have changed since
        /// the page was built. An unattended run moves on by itself.
        /// </summary>
        private void WelcomeSetActive(object sender, CancelEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);
            EnableAllWizardButtons(true);

            switch (data.InstallationMode)
            {
                case GlobalData.InstallMode.Reinstall:
                    Banner.Title = Resources.IDS_WELCOME_REINSTALL_TITLE;
                    Banner.Subtitle = Resources.IDS_WELCOME_REINSTALL_SUBTITLE;
                    break;
                case GlobalData.InstallMode.Upgrade:
                    Banner.Title = Resources.IDS_WELCOME_UPGRADE_TITLE;
                    Banner.Subtitle = Resources.IDS_WELCOME_UPGRADE_SUBTITLE;
                    break;
                case GlobalData.InstallMode.Remove:
                    Banner.Title = Resources.IDS_WELCOME_REMOVE_TITLE;
                    Banner.Subtitle = Resources.IDS_WELCOME_REMOVE_SUBTITLE;
                    break;
                // Install and any other mode, such as None, fall through to the install texts.
                default:
                    Banner.Title = Resources.IDS_WELCOME_INSTALL_TITLE;
                    Banner.Subtitle = Resources.IDS_WELCOME_INSTALL_SUBTITLE;
                    break;
            }

            // Only Remove gets its own message and next texts; Reinstall and Upgrade share the
            // install ones.
            bool removing = data.InstallationMode == GlobalData.InstallMode.Remove;
            labelMessage.Text = removing ? Resources.IDS_WELCOME_REMOVE_MESSAGE : Resources.IDS_WELCOME_INSTALL_MESSAGE;
            labelNext.Text = removing ? Resources.IDS_WELCOME_REMOVE_NEXT : Resources.IDS_WELCOME_INSTALL_NEXT;
            log.WriteLine("Welcome page for installation mode {0}", data.InstallationMode);
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());

            // The check comes after the texts are set and the mode is logged, so an unattended run
            // still records which mode it greeted.
            if (data.UnattendedMode)
            {
                log.WriteLine("***** Skipping Welcome for Unattended Install");
                PressButton(WizardButtons.Next);
            }
        }
    }
}
