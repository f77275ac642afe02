using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Properties;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// First page of a bootstrap retrofit: asks for the base install disk of the product chosen on
    /// StartupBootStrapMode and installs from it, at the base disk's version.
    /// </summary>
    public partial class WelcomeBootstrapMode : WizardBannerPage
    {
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomeBootstrapMode"/> class.
        /// </summary>
        public WelcomeBootstrapMode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base disk is the source directory or the root of a ready drive whose folder
        /// DiskFolder holds the marker file DiskMarker (Startup sets both per configuration).
        /// </summary>
        /// <returns>The base disk found, or null.</returns>
        private string FindBaseInstallDisk()
        {
            List<string> places = new List<string> { data.InstallationSourceDirectory };
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady) places.Add(drive.RootDirectory.FullName);
            }

            foreach (string place in places)
            {
                if (File.Exists(Path.Combine(place, data.DiskFolder, data.DiskMarker))) return place;
            }
            return null;
        }

        private void WelcomeBootstrapModeLoad(object sender, EventArgs e)
        {
            Banner.Title = Resources.IDS_INSTALLER_NAME;
            Banner.Subtitle = data.ProductName;
            message.Text = string.Format(CultureInfo.CurrentUICulture, Resources.IDS_WELCOME_INSERTPMDISK, data.ProductName);
            pictureBox1.Image = Resources.insertDisk;
        }

        private void WelcomeBootstrapModeQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());
            e.Cancel = utils.ConfirmCancelEvent();
            log.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void WelcomeBootstrapModeSetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);
            EnableAllWizardButtons(true);
        }

        /// <summary>
        /// Next stays on this page until the base disk is found.
        /// </summary>
        private void WelcomeBootstrapModeWizardNext(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodBase.GetCurrentMethod());
            string baseDisk = FindBaseInstallDisk();
            if (baseDisk == null)
            {
                log.WriteLine("Base install disk not found: {0} with {1}", data.DiskFolder, data.DiskMarker);
                MessageBox.Show(this, Resources.IDS_COPYFILES_LOCATEDISK, data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
            else
            {
                data.InstallationSourceDirectory = baseDisk;
                data.Version = string.Format(CultureInfo.InvariantCulture, "{0} [{0}]", Constants.BootStrapBaseVersion);
                log.WriteLine("Base install disk: {0}, version {1}", baseDisk, data.Version);
            }
            log.TraceExit(MethodBase.GetCurrentMethod());
        }
    }
}
