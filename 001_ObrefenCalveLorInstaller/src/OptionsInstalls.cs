using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using Obrefen.CalveLor.Installer.Properties;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

using Obrefen.CalveLor.Licensing;

namespace Obrefen.CalveLor.Installer
{
    public partial class OptionsInstall : WizardBannerPage
    {
        /// <summary>
        /// Singleton shared with the rest of the installer; every handler here reads or writes it
        /// rather than keeping its own copy of the options.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        public OptionsInstall()
        {
            InitializeComponent();
			// Must run after InitializeComponent, because the text box only exists from then on;
			// it replaces the help string the designer loaded from resources.
			helpProvider1.SetHelpString(cmsServerAddress, Resources.IDS_OPT_HELP_CMS_IP);
        }

        private void CmsClientRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            // Restoring black subtitle text clears the yellow warning WizardNext shows for a blank
            // client address. CheckedChanged also fires on the button losing its check, so only
            // the newly checked button writes the configuration below.
            Banner.SubtitleColor = System.Drawing.SystemColors.ControlText;
            Banner.Subtitle = Resources.IDS_OPT_SUBTITLE;
            Banner.Refresh();

            if (cmsClientRadioButton.Checked)
            {
                data.CmsConfiguration = Support.GlobalData.CmsConfig.Client;
                // Client is the only role that takes a typed address, and WizardNext rejects it if
                // blank.
                cmsServerAddress.Enabled = true;
            }

        }

        private void CmsNoneRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            Banner.SubtitleColor = System.Drawing.SystemColors.ControlText;
            Banner.Subtitle = Resources.IDS_OPT_SUBTITLE;
            Banner.Refresh();

            if (cmsNoneRadioButton.Checked)
            {
                data.CmsConfiguration = Support.GlobalData.CmsConfig.None;
                // Also reached when ShowHideCmsOption or SetActive force None, provided that
                // changes the check state, so forcing None also resets CmsConfiguration to None.
                cmsServerAddress.Text = "127.0.0.1";
                cmsServerAddress.Enabled = false;
            }
        }

        private void CmsServerRadioButtonCheckedChanged(object sender, System.EventArgs e)
        {
            Banner.SubtitleColor = System.Drawing.SystemColors.ControlText;
            Banner.Subtitle = Resources.IDS_OPT_SUBTITLE;
            Banner.Refresh();

            if (cmsServerRadioButton.Checked)
            {
                data.CmsConfiguration = Support.GlobalData.CmsConfig.Server;
                cmsServerAddress.Enabled = false;
            }
        }

        /// <summary>
        /// Copies GlobalData back into the controls on Load; the radio part runs only if
        /// ShowHideCmsOption left the group visible, otherwise None stays checked.
        /// </summary>
        private void LoadPreviousOptionsSettings()
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            remoteSubmissionClientCheckBox.Checked = data.RemoteSubmissionClientRequested;
            remoteJobManagerClientCheckBox.Checked = data.RemoteJobManagerClientRequested;

            if (cmsGroupBox.Visible == true)
            {
                switch (data.CmsConfiguration)
                {
                    case Support.GlobalData.CmsConfig.Server:
                        // Setting Checked raises the matching handler, which writes the same role
                        // back to CmsConfiguration and sets the address box state.
                        cmsServerRadioButton.Checked = true;
                        break;
                    case Support.GlobalData.CmsConfig.Client:
                        cmsClientRadioButton.Checked = true;
                        cmsServerAddress.Enabled = true;
                        cmsServerAddress.Text = data.CmsServerAddress;
                        break;
                    default:
                        cmsNoneRadioButton.Checked = true;
                        break;
                }
            }
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OptionsInstallLoad(object sender, System.EventArgs e)
        {

            Banner.Title = Resources.IDS_OPT_TITLE;
            Banner.Subtitle = Resources.IDS_OPT_SUBTITLE;

            optionsGroupBox.Text = Resources.IDS_OPT_GROUPBOX_CLIENTS;

            remoteJobManagerClientCheckBox.Text = Resources.IDS_OPT_RSCMGR;
            remoteSubmissionClientCheckBox.Text = Resources.IDS_OPT_RSCSUB;

            // Shown by default here; ShowHideCmsOption just below may hide it again.
            cmsGroupBox.Enabled = true;
            cmsGroupBox.Visible = true;

            cmsGroupBox.Text = Resources.IDS_OPT_GROUPBOX_CMS;
            cmsServerRadioButton.Text = Resources.IDS_OPT_CMS_SERVER;
            cmsClientRadioButton.Text = Resources.IDS_OPT_CMS_CLIENT;
            cmsNoneRadioButton.Text = Resources.IDS_OPT_CMS_NONE;
            cmsServerAddrLbl.Text = Resources.IDS_OPT_CMS_SEVERLABEL;
            cmsServerAddress.Enabled = false;
            // These defaults are set before LoadPreviousOptionsSettings so that a stored Client
            // address can overwrite them.
            cmsServerAddress.Text = "127.0.0.1";

            ShowHideCmsOption();

            LoadPreviousOptionsSettings();
        }

        private void OptionsInstallQueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // The outcome of the user's cancel confirmation is handed back through e.Cancel.
            e.Cancel = utils.ConfirmCancelEvent();
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OptionsInstallSetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            
            Banner.SubtitleColor = System.Drawing.SystemColors.ControlText;
            Banner.Subtitle = Resources.IDS_OPT_SUBTITLE;
            Banner.Refresh();

            // Visibility is rechecked on every activation, since GlobalData values such as
            // MakereadyWithIis may have changed since Load.
            ShowHideCmsOption();
            remoteJobManagerClientCheckBox.Checked = data.RemoteJobManagerClientRequested;
            remoteSubmissionClientCheckBox.Checked = data.RemoteSubmissionClientRequested;

            if (data.IsAMakereadyConfig && cmsGroupBox.Visible == true)
            {
                cmsGroupBox.Enabled = true;
                cmsServerRadioButton.Enabled = Licensing.License.IsFeatureLicensed(Licensing.License.FeatureNameCopyrightManagement);

                //Set CMS radio buttons
                switch (data.CmsConfiguration)
                {
                    
                    case Support.GlobalData.CmsConfig.Server:
                        // Checked follows the license: if Server was stored but is unlicensed, the
                        // server button ends up unchecked.
                        cmsServerRadioButton.Checked = cmsServerRadioButton.Enabled;
                        break;
                    
                    case Support.GlobalData.CmsConfig.Client:
                        cmsClientRadioButton.Checked = true;
                        break;
                    
                    default:
                        cmsNoneRadioButton.Checked = true;
                        break;
                
                }
            }
            else
            { 
                // Without a Makeready configuration, or with the group hidden, the role is forced
                // to None.
                cmsGroupBox.Enabled = false;
                cmsNoneRadioButton.Checked = true;
            }
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OptionsInstallWizardBack(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OptionsInstallWizardNext(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // CmsConfiguration, not the radio buttons, picks the branch; the radio handlers keep
            // the two in step.
            if (data.CmsConfiguration == GlobalData.CmsConfig.Client)
            {
                // Example: an address of two spaces trims to length 0, so the user stays on this
                // page with a yellow prompt and two beeps; " server1 " is stored as "server1".
                if (cmsServerAddress.Text.Trim().Length < 1)
                {
                    Banner.SubtitleColor = System.Drawing.Color.Yellow;
                    Banner.Subtitle = Resources.IDS_OPT_CMS_ENTERADDRESS;
                    Banner.Refresh();
                    System.Console.Beep();
                    System.Console.Beep();
                    e.Cancel = true;
                }
                else
                {
                    data.CmsServerAddress = cmsServerAddress.Text.Trim();
                }
            }
            else
            {
                // Server and None always record the loopback address.
                data.CmsServerAddress = "127.0.0.1";
            }

            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void RemoteJobManagerClientCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            // Written on every toggle, so GlobalData matches the box even before Next is pressed.
            data.RemoteJobManagerClientRequested = remoteJobManagerClientCheckBox.Checked;
        }

        private void RemoteSubmissionClientCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            data.RemoteSubmissionClientRequested = remoteSubmissionClientCheckBox.Checked;
        }

        private void ShowHideCmsOption() {
                // Example: a current region whose three-letter ISO name is "USA" or "CAN" (any
                // case), with MakereadyWithIis set, shows the group; any other region, or no IIS,
                // checks None, then disables and hides it.
                if ((RegionInfo.CurrentRegion.ThreeLetterISORegionName).Equals("USA", StringComparison.OrdinalIgnoreCase) ||
                    (RegionInfo.CurrentRegion.ThreeLetterISORegionName).Equals("CAN", StringComparison.OrdinalIgnoreCase)) 
                {
                    if (data.MakereadyWithIis)
                    {
                            cmsGroupBox.Enabled = true;
                            cmsGroupBox.Visible = true;
                    }
                    else
                    {
                        cmsNoneRadioButton.Checked = true;
                        cmsGroupBox.Enabled = false;
                        cmsGroupBox.Visible = false;
                    }
                }
                else
                {
                        cmsNoneRadioButton.Checked = true;
                        cmsGroupBox.Enabled = false;
                        cmsGroupBox.Visible = false;
                }
       
        }
    }
}
