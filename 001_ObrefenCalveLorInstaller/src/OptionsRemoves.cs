using System;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Properties;
using System.Drawing;
using System.ComponentModel;

namespace Obrefen.CalveLor.Installer
{
    public partial class OptionsRemove : WizardBannerPage
    {
        /// <summary>
        /// Shared singleton; this page reads CmsConfiguration and UnattendedMode and writes
        /// CmsRemoveDatabase.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;
        private readonly InstallerLog log = Program.ApplicationLog;
        private readonly InstallerUtils utils = Program.ApplicationUtilities;

        public OptionsRemove()
        {
            InitializeComponent();
        }

        private void OptionsRemoveLoad(object sender, EventArgs e)
        {

            Banner.Title = Resources.IDS_OPT_REMOVE_TITLE;
            Banner.Subtitle = Resources.IDS_OPT_REMOVE_SUBTITLE;

            groupBox1.Text = Resources.IDS_OPT_REMOVE_GROUPBOX;
            checkBoxRemoveDatabase.Text = Resources.IDS_OPT_CMS_REMOVE_DATABASE;
            label1.Text = Resources.IDS_OPT_REMOVE_DATABASE_WARNING;

            // The box always starts unchecked, so removal needs an explicit choice by the user.
            checkBoxRemoveDatabase.Checked = false;
            checkBoxRemoveDatabase.Enabled = true;
            
            Bitmap bm = Resources.warning_24;
            // Magenta pixels of the icon become transparent so it blends with the page background.
            bm.MakeTransparent(Color.Magenta);

            this.pictureBox1.Image = bm;

            
        }

        private void OptionsRemoveQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            e.Cancel = utils.ConfirmCancelEvent();
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OptionsRemoveSetActive(object sender, CancelEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);

            bool skipPage = false;

            // The window stays topmost while this page is active; WizardNext turns this off once
            // the choice is committed.
            SetTopmostWindow(true);

            if (data.UnattendedMode == true)
            {
                log.WriteLine("***** Skipping OptionsRemove for Unattended Install");
                skipPage = true;
            }
            else
            {
                if (data.CmsConfiguration == GlobalData.CmsConfig.Server)
                    EnableWizardButton(WizardButtons.Next, true);
                else
                {
                    log.WriteLine("***** Skipping OptionsRemove");
                    skipPage = true;
                }
            }

            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            
            // Skipping happens after the exit trace: all buttons are enabled so the simulated Next
            // press is not blocked.
            if (skipPage == true)
            {
                EnableAllWizardButtons(true);
                PressButton(WizardButtons.Next);
            }
        }

        private void OptionsRemoveWizardNext(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            if (data.UnattendedMode== true) 
            { 
                data.CmsRemoveDatabase = true;
                log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod(), "Unattended mode, Remove Everything.");
            }
            else
            { 
                // The database is removed only when the box is checked and the removal confirmed.
                data.CmsRemoveDatabase = false;
                if (data.CmsConfiguration == GlobalData.CmsConfig.Server && checkBoxRemoveDatabase.Checked)
                {
                    // Button2 makes No the default, so pressing Enter does not delete data.
                    if (MessageBox.Show(this, Resources.IDS_REMOVE_DATABASECONFIRM_CMS, data.ProductInstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        log.WriteLine("Database Removal: User confirmed Copyright Management Service data removal.");
                        data.CmsRemoveDatabase = true;
                    }
                    else
                    {
                        log.WriteLine("Database Removal: Copyright Management Service removal not confirmed.");
                        data.CmsRemoveDatabase = false;
                        // Declining cancels the move and returns early, so the page stays up with
                        // the box still checked and the window still topmost.
                        e.Cancel = true;
                        log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                        return;
                    }

                }
                log.WriteLine("Remove CMS database remove set to: " + data.CmsRemoveDatabase);
            }
           

            SetTopmostWindow(false);
            log.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
