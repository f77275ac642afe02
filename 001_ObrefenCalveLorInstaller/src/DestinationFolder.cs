namespace Obrefen.CalveLor.Installer
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using Obrefen.CalveLor.Installer.Properties;
    using Obrefen.CalveLor.Installer.Support;
    using Obrefen.CalveLor.Installer.Wizard;

    #endregion

    public partial class DestinationFolder : WizardBannerPage
    {
        #region Private Structures

        /// <summary>
        /// Both values are in MB: Available comes from the drive, and Required sums every target
        /// assigned to that drive.
        /// </summary>
        private struct SpaceInfo
        {
            public double Available;
            public double Required;
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Disk space required for the configuration, in MB
        /// </summary>
        private long diskSpaceConfiguration;

        /// <summary>
        /// Disk space required in the fixed directory, in MB
        /// </summary>
        private long diskSpaceFixed;

        /// <summary>
        /// Disk space required on the Oracle drive, in MB
        /// </summary>
        private long diskSpaceOracle;

        /// <summary>
        /// Disk space required for temporary files, in MB
        /// </summary>
        private long diskSpaceTemp;

        /// <summary>
        /// Global settings and variables
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;

        /// <summary>
        /// Log file for the installer
        /// </summary>
        private readonly InstallerLog log = Program.ApplicationLog;

        /// <summary>
        /// To format the numbers for the input edit boxes
        /// </summary>
        private readonly NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;

        /// <summary>
        /// Utilities used by the installer
        /// </summary>
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationFolder"/> class.
        /// </summary>
        public DestinationFolder()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Handles the Click event of the changeButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", MessageId = "System.Windows.Forms.FileDialog.ShowDialog", Justification = "Allow user to choose where to install.")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", MessageId = "System.Windows.Forms.FileDialog.ShowDialog(System.Windows.Forms.IWin32Window)", Justification = "Allow user to choose where to install.")]
        private void ChangeButtonClick(object sender, EventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Destination Directory: {0}", this.data.InstallDirectory);
            try
            {
                // Browsing starts at the root of the current folder rather than at the folder
                // itself.
                this.folderBrowserDialog1.SelectedPath = Path.GetPathRoot(this.data.InstallDirectory);
                this.folderBrowserDialog1.Description = Resources.IDS_DESTINATION_BROWSE;
                bool loopCondition = true;
                // The dialog reopens after a rejected drive and closes only on Cancel or on an
                // accepted folder. On Cancel, the stored folder stays as it was.
                while (loopCondition && 
                    this.folderBrowserDialog1.ShowDialog(this) != DialogResult.Cancel)
                {
                    string selectedDirectory = this.folderBrowserDialog1.SelectedPath;
                    if (!this.utils.IsGoodDrive(selectedDirectory))
                    {
                        MessageBox.Show(
                            this,
                            Resources.IDS_DESTINATION_NOT_VALID,
                            this.data.ProductInstallerName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    }
                    else if ((Path.GetPathRoot(selectedDirectory) ??
                        "c:\\").Equals(selectedDirectory))
                    {
                        // A bare drive root gets the default subpath moved onto it. Substring(3)
                        // drops a three-character root such as "C:\\", so "D:\\" with a default of
                        // "C:\\A\\B" becomes "D:\\A\\B". A default shorter than three characters
                        // throws, which lands in the reset below.
                        selectedDirectory = Path.Combine(
                            selectedDirectory,
                            this.data.DefaultPath01.Substring(3));
                        loopCondition = false;
                        this.data.InstallDirectory = selectedDirectory;
                        this.selectedInstallDirectory.Text = this.data.InstallDirectory;
                    }
                    else
                    {
                        loopCondition = false;
                        this.data.InstallDirectory = selectedDirectory;
                        this.selectedInstallDirectory.Text = this.data.InstallDirectory;
                        this.log.WriteLine("New Directory: {0}", this.data.InstallDirectory);
                    }
                }
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception changing the destination folder: {0}", x.ToString());
                // Any failure resets the product folder to the default path. The CPA handler, by
                // contrast, keeps its previous folder.
                this.data.InstallDirectory = this.data.DefaultPath01;
                this.selectedInstallDirectory.Text = this.data.InstallDirectory;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Handles the Click event of the changeButtonCpa control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", MessageId = "System.Windows.Forms.FileDialog.ShowDialog", Justification = "Allow user to choose where to install.")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", MessageId = "System.Windows.Forms.FileDialog.ShowDialog(System.Windows.Forms.IWin32Window)", Justification = "Allow user to choose where to install.")]
        private void ChangeButtonCpaClick(object sender, EventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            this.log.WriteLine("Destination Directory: {0}", this.data.CpaInstallDirectory);
            try
            {
                this.folderBrowserDialog1.SelectedPath =
                    Path.GetPathRoot(this.data.CpaInstallDirectory);
                this.folderBrowserDialog1.Description = Resources.IDS_DESTINATION_BROWSE;
                bool loopCondition = true;
                while (loopCondition && 
                    this.folderBrowserDialog1.ShowDialog(this) != DialogResult.Cancel)
                {
                    string selectedDirectory = this.folderBrowserDialog1.SelectedPath;
                    if (!this.utils.IsGoodDrive(selectedDirectory))
                    {
                        MessageBox.Show(
                            this,
                            Resources.IDS_DESTINATION_NOT_VALID,
                            this.data.ProductInstallerName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    }
                    else if (string.Compare(
                        Path.GetPathRoot(selectedDirectory),
                        selectedDirectory,
                        StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        loopCondition = false;
                        // When a bare root is picked, a fixed subfolder is appended, so the CPA
                        // tool never lands directly in a drive root.
                        selectedDirectory = Path.Combine(
                            selectedDirectory, "Obrefen\\Common Printer Administration");
                        this.data.CpaInstallDirectory = selectedDirectory;
                        this.cpaInstallDirectory.Text = this.data.CpaInstallDirectory;
                    }
                    else
                    {
                        loopCondition = false;
                        this.data.CpaInstallDirectory = selectedDirectory;
                        this.cpaInstallDirectory.Text = this.data.CpaInstallDirectory;
                        this.log.WriteLine("New Directory: {0}", 
                            this.data.CpaInstallDirectory);
                    }
                }
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception changing the destination folder: {0}", x.ToString());
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Computes the disk space requirements.
        /// </summary>
        private void ComputeDiskSpaceRequirements()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            // Every field is reset here, so repeated presses of Next recompute the values rather
            // than adding to them.
            this.diskSpaceFixed = 0;
            this.diskSpaceTemp = 0;
            this.diskSpaceConfiguration = 0;
            this.diskSpaceOracle = 0;

            this.diskSpaceFixed = 110;       // base amount for backend services
            this.diskSpaceTemp = 250;		// Space for temp files during installation

            // here we compute the space required by the configuration
            switch (this.data.InstallationMode)
            {
                // Only InstallConfigure adds configuration space, and the first matching config
                // type wins. Every other mode leaves it at 0.
                case GlobalData.InstallMode.Install:
                    if (this.data.IsAMakereadyConfig)
                    {
                        this.diskSpaceConfiguration += 600;
                    }
                    else if (data.IsAExpressConfig)
                    {
                        this.diskSpaceConfiguration += 600;
                    }
                    else if (data.IsAPrintManagerAppConfig)
                    {
                        this.diskSpaceConfiguration += 250;
                    }
                    else if (data.IsAStandaloneRmsConfig)
                    {
                        this.diskSpaceConfiguration += 100;
                    }

                    break;
            }

            if (this.data.CmsConfiguration == GlobalData.CmsConfig.Client)
            {
                // A Client CMS adds 925 MB in total, taking the fixed requirement from 110 to 1035
                // MB.
                this.diskSpaceFixed += 325;
                this.diskSpaceFixed += 600;
                // This only ever raises the temp requirement, to at least 400 MB; the base 250
                // becomes 400.
                this.diskSpaceTemp = Math.Max(this.diskSpaceTemp, 400);
            }

            // With "N" and en-US, 1035 is written as "1,035.00", right-aligned in nine characters.
            this.log.WriteLine(
                "Required Fixed:  {0,9} MB", this.diskSpaceFixed.ToString("N", this.nfi));
            this.log.WriteLine(
                "Required Temp:   {0,9} MB", this.diskSpaceTemp.ToString("N", this.nfi));
            this.log.WriteLine(
                "Required Config: {0,9} MB", this.diskSpaceConfiguration.ToString("N", this.nfi));
            this.log.WriteLine(
                "Required Oracle: {0,9} MB", this.diskSpaceOracle.ToString("N", this.nfi));
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the texts of the page when it is loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DestinationFolderLoad(object sender, EventArgs e)
        {
            this.Banner.Title = Resources.IDS_DESTINATION_TITLE;
            this.Banner.Subtitle = Resources.IDS_DESTINATION_SUBTITLE;
            this.groupBox1.Text = Resources.IDS_DESTINATION_GB_FOLDER;
            this.changeButton.Text = Resources.IDS_BUTTON_CHANGE;
            this.groupBox2.Text = Resources.IDS_DESTINATION_GB_CPA;
            this.changeButtonCpa.Text = Resources.IDS_BUTTON_CHANGE_CPA;

            // Hiding the CPA box does not remove CPA from Next: its folder is still compared with
            // the product folder and still counted at 50 MB.
            this.groupBox2.Enabled = !this.data.IsAStandaloneRmsConfig;
            this.groupBox2.Visible = !this.data.IsAStandaloneRmsConfig;
        }

        /// <summary>
        /// Asks the user to confirm cancelling the installation.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void DestinationFolderQueryCancel(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());
            e.Cancel = this.utils.ConfirmCancelEvent();
            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Shows the current folders when the page becomes active.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void DestinationFolderSetActive(object sender, CancelEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            this.selectedInstallDirectory.Text = this.data.InstallDirectory;
            this.cpaInstallDirectory.Text = this.data.CpaInstallDirectory;

            // In InstallOnly and Update modes, the folders are shown but cannot be changed.
            if (this.data.InstallationMode == GlobalData.InstallMode.Reinstall || 
                this.data.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                this.groupBox1.Enabled = false;
                this.groupBox2.Enabled = false;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Validates the chosen folders before moving to the next page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="WizardPageEventArgs"/> instance containing the event data.</param>
        private void DestinationFolderWizardNext(object sender, WizardPageEventArgs e)
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // The same-folder check runs first, so the space check and its messages are skipped
            // when both folders match. Paths that differ only in a trailing separator count as
            // different.
            if (data.InstallDirectory.Equals(data.CpaInstallDirectory, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(this,
                   Resources.IDS_CPA_CALVELOR_SAME,
                   data.ProductInstallerName,
                   MessageBoxButtons.OK,
                   MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }
            else if (this.EnoughFreeSpace())
            {
                this.log.WriteLine("Install Directory: " + this.data.InstallDirectory);
            }
            else
            { // not enough space
                e.Cancel = true;
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Checks whether there is enough free space on the destination drives.
        /// </summary>
        /// <returns><c>true</c> if there is enough free space; otherwise, <c>false</c>.</returns>
        private bool EnoughFreeSpace()
        {
            this.log.TraceEnter(MethodBase.GetCurrentMethod());

            // Only the install-drive check clears this flag. Each try block below logs its own
            // failure and lets the later steps run.
            bool result = true;
            this.ComputeDiskSpaceRequirements();

            // First get all the local drives
            // to compute the available free space for each drive
            string driveRoot;
            // This is reused for each target below; after a miss, TryGetValue leaves it zeroed.
            SpaceInfo spaceInfo;
            DriveInfo[] drives = DriveInfo.GetDrives();
            Dictionary<string, SpaceInfo> freeSpaceDictionary = new Dictionary<string, SpaceInfo>();
            // If GetDrives itself fails, the dictionary stays empty, every lookup misses, and the
            // method returns true.
            try
            {
                foreach (var drive in drives)
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        // The root comes out in the form "C:\\", matching what Path.GetPathRoot
                        // returns for a local path.
                        driveRoot = drive.RootDirectory.Root.ToString();
                        spaceInfo = default(SpaceInfo);   // set initial values to zero
                        // Converts bytes to MB as a double; for example, 5,368,709,120 bytes
                        // becomes 5120.0 MB.
                        spaceInfo.Available = drive.AvailableFreeSpace/(1024.0*1024.0);
                        // Add throws on a duplicate root. The catch below then ends the loop, so
                        // any later drives are left out.
                        freeSpaceDictionary.Add(driveRoot, spaceInfo);
                        this.log.WriteLine(
                            "Drive: {0} Available: {1,14} MB", 
                            driveRoot, 
                            spaceInfo.Available.ToString("N", this.nfi));
                    }
                }

                this.log.WriteLine();
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception gathering all the disk space available on local fixed disks\n:" + x.Message);
            }

            // if the proposed drive is a local drive 
            // the adjust its available space representing its current requirement
            try
            {
                driveRoot = Path.GetPathRoot(this.data.FixedDirectory) ?? "c:\\";
                // The lookup uses the dictionary's default comparer, which is ordinal and
                // case-sensitive, so the root must match the form that DriveInfo gave. When no
                // entry matches, nothing is added, and spaceInfo is left zeroed for the log line.
                if (freeSpaceDictionary.TryGetValue(driveRoot, out spaceInfo))
                {
                    spaceInfo.Required = spaceInfo.Required + this.diskSpaceFixed;
                    // SpaceInfo is a struct, so TryGetValue hands back a copy; without writing it
                    // back, the added requirement would never reach the dictionary.
                    freeSpaceDictionary[driveRoot] = spaceInfo;
                }

                this.log.WriteLine(
                    "FixedDirectory: {0} Available:{1,12} Required:{2,12} Remaining{3,12} MB", driveRoot, spaceInfo.Available, spaceInfo.Required, (spaceInfo.Available - spaceInfo.Required));
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception deducting each of the fixed space type from their proposed drives\n:" + x.Message);
            }

            // if the proposed drive is a local drive 
            // the adjust its available space representing its current requirement
            try
            {
                driveRoot = Path.GetPathRoot(this.data.CpaInstallDirectory) ?? "c:\\";
                if (freeSpaceDictionary.TryGetValue(driveRoot, out spaceInfo))
                {
                    // The CPA tool is counted at a flat 50 MB on its drive.
                    spaceInfo.Required = spaceInfo.Required + 50;
                    freeSpaceDictionary[driveRoot] = spaceInfo;
                }

                this.log.WriteLine(
                    "CpaInstallDirectory: {0} Available:{1,12} Required:{2,12} Remaining{3,12} MB", driveRoot, spaceInfo.Available, spaceInfo.Required, (spaceInfo.Available - spaceInfo.Required));
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception deducting space based on the destination of CPA/CPS\n:" + x.Message);
            }

            // if the proposed drive is a local drive 
            // the adjust its available space representing its current requirement
            try
            {
                // GetPathRoot returns null for a null path, so a missing temp variable falls back
                // to "c:\\".
                driveRoot = Path.GetPathRoot(Environment.GetEnvironmentVariable("temp")) ?? "c:\\";
                if (freeSpaceDictionary.TryGetValue(driveRoot, out spaceInfo))
                {
                    spaceInfo.Required = spaceInfo.Required + this.diskSpaceTemp;
                    freeSpaceDictionary[driveRoot] = spaceInfo;
                }

                // The staging area is set on every Next, at the root of the temp drive, whether or
                // not the space check passes and whether or not that drive is fixed.
                this.data.StagingArea = Path.Combine(driveRoot, "InstallerTempStaging");
                this.log.WriteLine(
                    "temp: {0} Available:{1,12} Required:{2,12} Remaining{3,12} MB", driveRoot, spaceInfo.Available, spaceInfo.Required, (spaceInfo.Available - spaceInfo.Required));
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception deducting temp directory\n:" + x.Message);
            }

            // if the proposed drive is a local drive 
            // the adjust its available space representing its current requirement
            try
            {
                // This block and the four before it must all run before the check below, because
                // several targets on the same drive add up in one Required value.
                driveRoot = Path.GetPathRoot(this.data.InstallDirectory) ?? "c:\\";
                if (freeSpaceDictionary.TryGetValue(driveRoot, out spaceInfo))
                {
                    spaceInfo.Required = spaceInfo.Required + this.diskSpaceConfiguration;
                    freeSpaceDictionary[driveRoot] = spaceInfo;
                }

                this.log.WriteLine(
                    "InstallDirectory: {0} Available:{1,12} Required:{2,12} Remaining{3,12} MB", driveRoot, spaceInfo.Available, spaceInfo.Required, (spaceInfo.Available - spaceInfo.Required));
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception deducting Install directory\n:" + x.Message);
            }

            // if the proposed drive is a local drive 
            // the adjust its available space representing its current requirement
            try
            {
                driveRoot = Path.GetPathRoot(this.data.OracleDrive) ?? "c:\\";
                if (freeSpaceDictionary.TryGetValue(driveRoot, out spaceInfo))
                {
                    spaceInfo.Required = spaceInfo.Required + this.diskSpaceOracle;
                    freeSpaceDictionary[driveRoot] = spaceInfo;
                }

                this.log.WriteLine(
                    "OracleDrive: {0} Available:{1,12} Required:{2,12} Remaining{3,12} MB", driveRoot, spaceInfo.Available, spaceInfo.Required, (spaceInfo.Available - spaceInfo.Required));
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception deducting Oracle drive space\n:" + x.Message);
            }

            // if the proposed drive is a local drive 
            // explicitly check and see if there is enough space
            // put up a specific message for this otherwise it will show up as a generic
            try
            {
                driveRoot = Path.GetPathRoot(this.data.InstallDirectory) ?? "c:\\";
                if (freeSpaceDictionary.TryGetValue(driveRoot, out spaceInfo))
                {
                    // The drive holding InstallDirectory must keep at least 200 MB beyond the sum
                    // of every requirement placed on it. For example, if everything sits on one
                    // drive with a Client CMS and a Makeready configuration, the required total is
                    // 1035 + 50 + 400 + 600 = 2085 MB, so 2285 MB must be available. The other
                    // drives' totals are only logged.
                    if ((spaceInfo.Available - spaceInfo.Required) < 200)
                    {
                        MessageBox.Show(
                            this,
                            Resources.IDS_DISK_FULL_DESTINATION,
                            this.data.ProductInstallerName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        result = false;
                        this.log.WriteLine(
                            "InstallDirectory: Message Box Shown, IDS_DISK_FULL_DESTINATION");
                        this.log.WriteLine(
                        "InstallDirectory: {0} Available:{1,12} Required:{2,12} Remaining{3,12} MB", driveRoot, spaceInfo.Available, spaceInfo.Required, (spaceInfo.Available - spaceInfo.Required));
                    }
                }
            }
            catch (Exception x)
            {
                this.log.WriteLine(
                    "INFO: Exception explicit check and see if destination drive has enough space\n:" + x.Message);
            }

            // if there is not enough space put up the general dialog
            if (!result)
            {
                // This general message follows the specific one above, so the user sees two boxes
                // in a row.
                var message = new StringBuilder(Resources.IDS_DISK_FULL_GENERAL);
                message.Append("\n\n");
                MessageBox.Show(
                    this,
                    message.ToString(),
                    this.data.ProductInstallerName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }

            this.log.TraceExit(MethodBase.GetCurrentMethod());

            return result;
        }

        #endregion
    }
}
