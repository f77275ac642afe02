/*
 * Runs a wizard page that lets the user pick a license file, merges its FEATURE lines with the
 * installed license file, and lists the result before anything is committed. All edits go to a
 * temporary work copy named by workInProgressFile. PopulateLicenseListbox creates that copy from
 * the installed file when it is missing, MergeLicenseFile replaces it with a freshly written
 * merge, and LicenseMgrWizardNext copies it over LicenseUtils.LicenseFile after backing up the old
 * file. Back and a confirmed Cancel delete the work copy, so within this page the installed file
 * is written only on Next. Next stays disabled until LicenseUtils.IsConfigurationLicenseValid
 * accepts the work copy, and both SetActive and AddButtonClick recheck this after refreshing the
 * list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Licensing.Properties;

namespace Obrefen.CalveLor.Licensing
{
    /// <summary>
    /// Wizard page that shows license features and merges new license files into a temporary copy
    /// before installing it.
    /// </summary>
    public class LicenseMgr : WizardBannerPage
    {
        private readonly InstallerLog log;
        private readonly InstallerUtils utilities;
        /// <summary>
        /// Path of the temporary work copy; null until PopulateLicenseListbox or MergeLicenseFile
        /// sets it. File.Exists returns false for null, so the handlers that test it treat "not yet
        /// created" the same as "deleted".
        /// </summary>
        private string workInProgressFile;
        /// <summary>
        /// Shared installer singleton, used here for the product name in the error message box.
        /// </summary>
        private readonly GlobalData data = GlobalData.Instance;

        // Init 
        public LicenseMgr(InstallerLog applicationLog, InstallerUtils applicationUtilities)
        {
            // Controls must exist before the Load and wizard event handlers wired in
            // InitializeComponent can run.
            InitializeComponent();
            log = applicationLog;
            utilities = applicationUtilities;
        }

        // Merge 
        internal void MergeLicenseFile(string newLicenseDat)
        {
            log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Read in the current licenses and parse the file into an arraylist.
            ArrayList arylicenses = new ArrayList();
            string buf;

            // GetDirectoryName returns null for a root path; the empty fallback makes
            // Directory.Exists false, and the resulting CreateDirectory failure is caught below.
            string licenseFileDirectory = Path.GetDirectoryName(LicenseUtils.LicenseFile) ?? string.Empty;
            if (!Directory.Exists(licenseFileDirectory))
            {
                // A failure to create the directory only logs a warning; the merge goes on,
                // because it writes to a temp file rather than to this directory.
                try
                {
                    Directory.CreateDirectory(licenseFileDirectory);
                }
                catch (Exception ex)
                {
                    log.AddWarning(Resources.IDS_LM_LICENSEDIRECTORY_ERROR + "  " + Path.GetDirectoryName(LicenseUtils.LicenseFile));

                    log.WriteLine("Error creating license directory.");
                    log.WriteLine(ex.ToString());
                }
            }

            // if license.dat already exists, read it in.
            if (File.Exists(LicenseUtils.LicenseFile))
            {
                // Read in the current license.dat file
                try
                {
                    log.WriteLine("Loading existing license file.");
                    using (StreamReader streamReader = new StreamReader(LicenseUtils.LicenseFile))
                    {
                        // Existing lines are kept if "FEATURE" appears anywhere in them, a looser
                        // test than the leading-keyword test used for the new file below.
                        while ((buf = streamReader.ReadLine()) != null)
                        {
                            if (buf.IndexOf("FEATURE", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                arylicenses.Add(buf);
                            }
                        }
                        streamReader.Close();
                    }
                }
                catch (Exception ex)
                {
                    log.WriteLine(ex.ToString());
                    // A read failure stops the merge before the work file is touched, so the
                    // previous work copy and the list stay as they were.
                    throw new IOException("[ERROR reading license lines.]", ex);
                }
            }

            // Now parse the new file and do a comparison with the existing license lines.
            try
            {
                // Open the StreamReader, then begin reading license lines.
                using (StreamReader streamReader = new StreamReader(newLicenseDat))
                {
                    // The merge base is the installed license file, not the current work copy.
                    while ((buf = streamReader.ReadLine()) != null)
                    {
                        // May have lines with no interest, and avoid blank lines.
                        if (buf.Trim().StartsWith("FEATURE", StringComparison.OrdinalIgnoreCase))
                        {
                            // Lines match on feature name plus version. A second line for the same
                            // pair in the new file matches the entry added for the first one, so
                            // the merged list holds at most one line per pair.
                            int matchingLine = FindMatchingFeatureLine(buf, arylicenses);

                            // FindMatchingFeatureLine returns -1 when nothing matches, which falls
                            // to the add branch; the upper bound guards the indexer.
                            if (matchingLine >= 0 && matchingLine < arylicenses.Count)
                            {
                                // A matched line is replaced only when
                                // LicenseUtils.IsLaterExpireDate(new, existing) is true; otherwise
                                // the existing line is kept and the new one is dropped.
                                if (LicenseUtils.IsLaterExpireDate(buf, arylicenses[matchingLine].ToString()))
                                {
                                    log.WriteLine("Replacing: {0}\n with {1}", arylicenses[matchingLine].ToString(), buf);
                                    arylicenses[matchingLine] = buf;
                                }
                            }
                            else
                            {
                                log.WriteLine("Adding: {0}", buf);
                                arylicenses.Add(buf);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteLine(ex.ToString());
                throw new IOException("[ERROR merging license lines.]", ex);
            }

            // GetTempFileName creates an empty file, so the work path exists even when
            // WriteLicenseFile has no lines to write and leaves it empty.
            this.workInProgressFile = Path.GetTempFileName();
            WriteLicenseFile(arylicenses, this.workInProgressFile);

            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Find A Matching Feature Line 
        private static int FindMatchingFeatureLine(string line, IList existingLines)
        {
            // Linear scan that returns the first index whose feature name and version both equal
            // the new line's, ignoring case. For example, if the new line's pair matches entry 2,
            // it returns 2. With no match, or an empty list, it returns -1.
            for (int loop = 0; loop < existingLines.Count; loop++)
            {
                string existingLine = (string)existingLines[loop];

                // The new line's feature and version are extracted again on each pass; the values
                // do not change between iterations.
                string existingFeature = LicenseUtils.ExtractFeatureName(existingLine);
                string newFeature = LicenseUtils.ExtractFeatureName(line);

                string existingVersion = LicenseUtils.ExtractLicenseVersion(existingLine);
                string newVersion = LicenseUtils.ExtractLicenseVersion(line);

                if (existingFeature.Equals(newFeature, StringComparison.OrdinalIgnoreCase) &&
                    existingVersion.Equals(newVersion, StringComparison.OrdinalIgnoreCase))
                {
                    return loop;
                }
            }
            return -1;
        }

        // Add license to existing list. 
        private void AddButtonClick(object sender, EventArgs e)
        {
            log.TraceEnter(MethodInfo.GetCurrentMethod());
                
            // Buttons stay disabled through the dialog and the merge, so no page change can happen
            // while the work file is being rewritten.
            EnableAllWizardButtons(false);  // disable all Wizard buttons until done

            // Change cursor while we process files.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                StringBuilder filter = new StringBuilder();
                // Two-entry filter: .dat files first, which makes them the default, then all
                // files, with localized captions.
                filter.AppendFormat("{0} (*.dat)|*.dat|{1} (*.*)|*.*",
                                    Resources.IDS_LM_LICENSEFILES,
                                    Resources.IDS_LM_ALLFILES);

                OpenFileDialog fileDiag = new OpenFileDialog
                                              {
                                                  Filter = filter.ToString(),
                                                  AddExtension = false,
                                                  DefaultExt = "dat",
                                                  Multiselect = false,
                                                  InitialDirectory = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}",
                                                  Title = Resources.IDS_LM_CHOOSEDAT
                                              };
                // When the dialog is cancelled, nothing is merged, but the button state is still
                // reset below.
                if (fileDiag.ShowDialog(this) == DialogResult.OK)
                {
                    // Change cursor while we process files.
                    Cursor.Current = Cursors.WaitCursor;
                    // The merge must finish before the list is repopulated, because
                    // PopulateLicenseListbox reads the new work file.
                    MergeLicenseFile(fileDiag.FileName);
                    PopulateLicenseListbox();
                }
            }
            catch (Exception ex)
            {
                log.WriteLine("ERROR: During add license.");
                log.WriteLine(ex.ToString());
                // Any failure in the merge or the listing sets this status code and message, then
                // jumps to the Finish page instead of leaving the user on a half-updated list.
                StatusCode.Instance.Code = 1620;
                StatusCode.Instance.Message = ex.ToString();   // for log test.
                SetActivePage("Finish");    // abandon page flow.
            }

            Cursor.Current = Cursors.Default;        
            // Re-enabling all buttons also turns Next back on, so Next is set from the license
            // check only after this line.
            EnableAllWizardButtons(true);    // enable all Wizard buttons

            // Need this to allow user to move forward.
            EnableWizardButton(WizardButtons.Next, LicenseUtils.IsConfigurationLicenseValid(workInProgressFile));

            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Base Load. 
        private void LicenseMgrLoad(object sender, EventArgs e)
        {
            // Load only sets captions and the list layout; the license contents are read later in
            // LicenseMgrSetActive.
            Banner.Title = Resources.IDS_LM_TITLE;
            Banner.Subtitle = Resources.IDS_LM_SUBTITLE;
            // The label template is filled with the value from LicenseUtils.GetEthernetMacAddress,
            // using the current UI culture.
            label1.Text = string.Format(CultureInfo.CurrentUICulture, Resources.IDS_LM_LABEL_INST_LIC, LicenseUtils.GetEthernetMacAddress(true));
            addButton.Text =  Resources.IDS_LM_ADDLICENSE;

            openPortal.Text = Resources.IDS_LM_OPENSWAP;

            // Hide work flow portal if this setting exists, and is set to false.
            // Not visible if not using PrintmanagerAppConfig
            string Prefs = GlobalData.Instance.ControllerIni;
            // The key defaults to "true" when missing, so the portal button is hidden only when
            // the controller INI sets it to something other than "true", or when the setup is not
            // a PrintManager app config.
            string ShowWorkflowPortal = utilities.ReadPrivateProfileString("controller", "ShowSwapButton", "true", Prefs);
            openPortal.Enabled = openPortal.Visible = GlobalData.Instance.IsAPrintManagerAppConfig && ShowWorkflowPortal.Equals("true", StringComparison.OrdinalIgnoreCase);

            // Set up ListView.
            listView1.View = View.Details;             // display as a report.
            listView1.LabelEdit = false;               // no user editing Text.
            listView1.AllowColumnReorder = false;      // user cannot drag the column headers.
            listView1.CheckBoxes = false;              // no check box next to the items.
            listView1.FullRowSelect = false;           // only the first column is selected.
            listView1.GridLines = true;                // show grid lines between rows and columns.
            listView1.Scrollable = true;               // needed to display columns.
            listView1.Sorting = SortOrder.Ascending;   // sort the items.

            // add column header
            listView1.Columns.Add(Resources.IDS_LM_PRODUCT, 350, HorizontalAlignment.Left);
            // A width of -2 makes the ListView size this last column automatically instead of
            // using a fixed pixel width.
            listView1.Columns.Add(Resources.IDS_LM_EXPIRE, -2, HorizontalAlignment.Left);

            // assign images for red X and checkmark, we will show green checkmarks.
            listView1.SmallImageList = StatusCode.Instance.ImageList16;
            listView1.LargeImageList = StatusCode.Instance.ImageList32;

            // for now clear the listview
            listView1.Items.Clear();
            // Placeholder rows use image indices 0 and 1 from the shared status image list. The
            // same three rows are shown again by PopulateLicenseListbox whenever no license
            // entries are listed.
            listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_1, 0);
            listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_2, 1);
            listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_3, 1);
            listView1.Refresh();  // Show the no licenses message now instead of waiting for LicenseMgrSetActive message.
        }

        // Cancel page. 
        private void LicenseMgrQueryCancel(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodInfo.GetCurrentMethod());

            // ConfirmCancelEvent decides whether the cancel goes ahead; the work copy is deleted
            // only when it does, so a declined cancel keeps the pending merge.
            e.Cancel = utilities.ConfirmCancelEvent();
            if (!e.Cancel && File.Exists(this.workInProgressFile))
            {
                File.Delete(this.workInProgressFile);
            }

            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Show page. 
        private void LicenseMgrSetActive(object sender, CancelEventArgs e)
        {
            log.TraceEnter(MethodInfo.GetCurrentMethod());
            
            // Next is disabled right after being shown, so the user cannot move on before the
            // license check below has run.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);

            // Need this to NOT allow user to move forward until a valid license file has been added.
            EnableWizardButton(WizardButtons.Next, false);

            EnableAllWizardButtons(false);  // disable all Wizard buttons until done
            // The returned flag is applied only after EnableAllWizardButtons(true), because that
            // call would otherwise re-enable Next whatever the result.
            bool licenseConfigurationIsValid = PopulateLicenseListbox();
            EnableAllWizardButtons(true);    // enable all Wizard buttons            
            
            EnableWizardButton(WizardButtons.Next, licenseConfigurationIsValid);

            // Clears the stored last licensing status each time the page is shown.
            utilities.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation", "LicensingToolLastStatus");

            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Back page. 
        private void LicenseMgrWizardBack(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodInfo.GetCurrentMethod());
            // Going back drops the pending work copy; on return, PopulateLicenseListbox makes a
            // fresh copy from the installed file, which discards unsaved merges.
            if (File.Exists(this.workInProgressFile))
            {
                File.Delete(this.workInProgressFile);
            }
            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Next page.
        private void LicenseMgrWizardNext(object sender, WizardPageEventArgs e)
        {
            log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Change cursor while we process files.
            Cursor.Current = Cursors.WaitCursor;

            // With no work copy there is nothing to install, so the else branch blocks the page
            // change.
            if (File.Exists(this.workInProgressFile))
            {    
                // if license.dat file exists
                // get rid of readonly attribute
                // and then this won't fail due to lack of permissions.
                // Backup this license file first.
                if (File.Exists(LicenseUtils.LicenseFile))
                {
                    // Clears read-only and other attributes so that both the backup and the
                    // overwrite by File.Copy can succeed.
                    File.SetAttributes(LicenseUtils.LicenseFile, FileAttributes.Normal);

                    utilities.CreateFileBackupCopy(LicenseUtils.LicenseFile);
                }
                // Overwrites the installed file in one copy, then deletes the temp file so a later
                // Back or Cancel has nothing left to remove.
                File.Copy(this.workInProgressFile, LicenseUtils.LicenseFile, true);
                File.Delete(this.workInProgressFile);

                // mark that Licensing has last been run
                StatusCode.Instance.Code = 1630;
                LicenseUtils.RegistrySetValue(LicenseUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation", "LicenseShowWarning", bool.TrueString);
                LicenseUtils.RegistryDeleteValue(LicenseUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation", "LicenseWarningLast");
            }
            else
            {
                Console.Beep();
                Console.Beep();

                // Cancelling the event keeps the wizard on this page; Next is also disabled until
                // a valid license is added.
                e.Cancel = true;

                EnableWizardButton(WizardButtons.Next, false);
                MessageBox.Show(this, Resources.LicensingCanNotContinue, data.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            // We don't want to keep this directory locked incase they later move or attempt to delete.
            try
            {
                // Moves the process working directory to the assembly folder, or to "c:\\" if that
                // folder cannot be found, so the folder the user browsed in is not held. A failure
                // here is only logged.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "c:\\");
            }
            catch (Exception ex)
            {
                log.WriteLine("INFO: Unable to reset current directory: {0}", ex.Message);
            }
            
            Cursor.Current = Cursors.Default;
            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Link to the license activation website.
        private void OpenPortalClick(object sender, EventArgs e)
        {
            LicenseUtils.OpenWebBrowser(this, LicenseUtils.ActivationPortalUrl);
        }

        // Read license file contents
        private bool PopulateLicenseListbox()
        {
            // Returns true only when at least one row is listed and
            // LicenseUtils.IsConfigurationLicenseValid accepts the work copy. Callers use the
            // result to enable Next.
            log.TraceEnter(MethodInfo.GetCurrentMethod());

            bool licenseConfigurationIsOK;

            try
            {
                // Source order: reuse an existing work copy first, otherwise copy the installed
                // file into a new temp file, otherwise show the placeholder rows and return false
                // without reading anything.
                if (File.Exists(this.workInProgressFile))
                {
                    log.WriteLine("Using WorkInProgress file.");
                }
                else if (File.Exists(LicenseUtils.LicenseFile))
                {
                    log.WriteLine("Copy License File To WorkInProgress file.");
                    this.workInProgressFile = Path.GetTempFileName();
                    File.Copy(LicenseUtils.LicenseFile, this.workInProgressFile, true);
                }
                else
                {
                    log.WriteLine("No license files, Clearing List Box.");

                    listView1.Items.Clear();
                    listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_1, 0);
                    listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_2, 1);
                    listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_3, 1);
                    listView1.Refresh();
                    log.TraceExit(MethodInfo.GetCurrentMethod(), "No Files Found.");
                    return false;
                }

                // Open the StreamReader, then begin reading license lines.
                string buf;
                StreamReader file = File.OpenText(this.workInProgressFile);

                // The list is cleared only after the file opens, so an open failure goes straight
                // to the catch with the old rows still there.
                listView1.Items.Clear();

                while ((buf = file.ReadLine()) != null)
                {
                    if (buf.Trim().StartsWith("FEATURE", StringComparison.OrdinalIgnoreCase))
                    {
                        // Break our lines up into tokens.
                        string licenseFeature = LicenseUtils.ExtractFeatureName(buf);
                        string licenseVersion = LicenseUtils.ExtractLicenseVersion(buf);
                        string expireDate = LicenseUtils.ExtractExpirationDateString(buf);

                        // Row count of LicenseUtils.FeatureNames, with the scan starting at row 1,
                        // so row 0 is never matched. Column 0 is compared case-sensitively with
                        // the feature name, and column 1 is the display name. Lines whose feature
                        // matches no row are not listed.
                        for (int index = LicenseUtils.FeatureNames.GetUpperBound(0) + 1, loop = 1; loop < index; loop++)
                        {
                            if (licenseFeature.Equals(LicenseUtils.FeatureNames[loop, 0]))
                            {
                                // The expiry string "01-jan-0000" is shown as the
                                // permanent-license caption; any other date is shown as read.
                                string expireStatus = expireDate.Equals("01-jan-0000", StringComparison.OrdinalIgnoreCase)
                                    ? Resources.IDS_LM_PERMLIC
                                    : expireDate;

                                // The checks run in order: a version mismatch, then a deactivated
                                // feature, then an invalid feature. Only the first one that
                                // applies sets the red X and its status text.
                                int imageIndex = 3; // V2 images, 3 is checkmark

                                if ((!licenseVersion.Equals(LicenseUtils.LicenseVersion, StringComparison.OrdinalIgnoreCase)))
                                {
                                    imageIndex = 0; // V2 images, 0 is RED X (was 3 in V1)
                                    expireStatus = Resources.IDS_LM_VERSION_ERROR;
                                }
                                else if (LicenseUtils.IsFeatureLineDeativated(buf))
                                {
                                    imageIndex = 0; // V2 images, 0 is RED X (was 3 in V1)
                                    expireStatus = Resources.Deactivated;

                                    // A deactivated line triggers beeps and a modal message for
                                    // each such line at the moment it is read, which blocks the
                                    // listing until it is dismissed.
                                    Console.Beep(); 
                                    Console.Beep();
                                    Console.Beep();
                                    MessageBox.Show(Resources.ErrorLicenseDeactivated, Resources.LicenseNotice,
                                                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else if (!LicenseUtils.IsFeatureLicenseValid(licenseFeature, this.workInProgressFile))
                                {
                                    imageIndex = 0; // V2 images, 0 is RED X (was 3 in V1)
                                    // Invalid features keep their date text after the invalid
                                    // caption, for example "<invalid> : 31-dec-2030".
                                    expireStatus = Resources.IDS_LM_INVALID + " : " + expireStatus;
                                }
                       
                                ListViewItem lvi = new ListViewItem("   " + LicenseUtils.FeatureNames[loop, 1] + " " + licenseVersion, imageIndex);
                                lvi.SubItems.Add(expireStatus); 
                                listView1.Items.Add(lvi); 
                            }
                        }
                    }
                }
                file.Close();
            }
            catch (Exception ex)
            {

                log.WriteLine("Error reading license file");
                log.WriteLine(ex.ToString());
                listView1.Items.Clear();
                // After a read error the list holds just this error row. The count check below
                // therefore sees one item and decides validity with IsConfigurationLicenseValid.
                ListViewItem lvi = new ListViewItem("   " + Resources.IDS_LM_FILEERROR, 0);
                listView1.Items.Add(lvi);
                listView1.Refresh();
            }

            // An empty list here means the file was read but no line matched a known feature; it
            // is treated the same as having no license file.
            if (listView1.Items.Count < 1)
            {
                licenseConfigurationIsOK = false;
                listView1.Items.Clear();
                listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_1, 0);
                listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_2, 1);
                listView1.Items.Add("   " + Resources.IDS_LM_NOLICENSE_3, 1);
                listView1.Refresh();
            }
            else
            {
                licenseConfigurationIsOK = LicenseUtils.IsConfigurationLicenseValid(workInProgressFile);
            }

            log.TraceExit(MethodInfo.GetCurrentMethod());
            return licenseConfigurationIsOK;
        }

        // Write files.
        private void WriteLicenseFile(ArrayList fileLines, string licenseFile)
        {
            // An empty list writes nothing, so the target keeps whatever it held; a fresh temp
            // file stays empty.
            if (fileLines.Count > 0)
            {
                StreamWriter streamWriter = null;

                try
                {
                    // Write the license file out.
                    if (File.Exists(licenseFile))
                    {
                        // Reset file attributes, so can alter it.
                        try
                        {
                            // An attribute failure is only logged; the StreamWriter below then
                            // raises the real error if the file truly cannot be written.
                            File.SetAttributes(licenseFile, FileAttributes.Normal);
                        }
                        catch (Exception ex)
                        {
                            log.WriteLine("INFO: Problem setting file attributes: " + ex.Message);
                        }
                    }
                    // false means overwrite: each call rewrites the whole file, starting with the
                    // comment header.
                    streamWriter = new StreamWriter(licenseFile, false);
                    
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("###########################################################################");
                    streamWriter.WriteLine("# CalveLor License File Created By The Installer");
                    streamWriter.WriteLine("# Created: {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString());
                    streamWriter.WriteLine("# Hostname: {0}", Environment.MachineName);
                    streamWriter.WriteLine("###########################################################################");
                    streamWriter.WriteLine();

                    // ArrayList.Sort uses the default string comparer, so FEATURE lines come out
                    // in alphabetical order whatever order they were merged in.
                    fileLines.Sort();  // Sort lines in file.
                    foreach(string line in fileLines)
                    {
                        // Only lines containing "FEATURE" are written, so anything else in the
                        // list is dropped.
                        if (line.IndexOf("FEATURE", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            streamWriter.WriteLine(line);
                        }
                    }
                    streamWriter.Flush();     
                }
                catch (Exception ex)
                {
                    log.WriteLine("ERROR writing license licenseFile.");
                    log.WriteLine(ex.ToString());
                    throw new IOException("[ERROR creating license licenseFile.]", ex);
                }
                finally
                {
                    // Close runs in finally so the file handle is released before the dump below
                    // reopens the file for reading, even when writing failed.
                    if (streamWriter != null)
                    {
                        streamWriter.Close();
                    }
                }

                try
                {
                    // dump the file out for debugging purposes
                    using (StreamReader streamReader = new StreamReader(licenseFile))
                    {
                        log.WriteLine();
                        log.SeparatorLine();
                        log.WriteLine("Begin Dump: License File");
                        string buf;
                        while ((buf = streamReader.ReadLine()) != null)
                        {
                            log.WriteLine("  " + buf);
                        }
                        log.WriteLine("End Dump: License File");
                        log.SeparatorLine();
                        log.WriteLine();
                    }
                }
                catch (Exception ex)
                {
                    log.WriteLine("ERROR dumping license licenseFile to log");
                    log.WriteLine(ex.ToString());
                    // A dump failure still throws, which makes MergeLicenseFile and then
                    // AddButtonClick treat the whole add as failed.
                    throw new FileNotFoundException("[ERROR dumping license licenseFile to log.]", ex);
                }
            }
            else
            {
                log.WriteLine("   No license lines to write.");
            }

            log.TraceExit(MethodInfo.GetCurrentMethod());
        }

		// **************************************************************************************

		#region Disposal and Wizard Init

		protected override void Dispose(bool disposing)
		{
			// Frees designer components only on explicit disposal; the base class handles the
			// rest.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the four controls, applies localized layout from resources, and subscribes the
		/// page handlers to Load, SetActive, QueryCancel, WizardBack and WizardNext. SetChildIndex
		/// puts the controls in front of the inherited banner controls.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseMgr));
            this.addButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.openPortal = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.MaximumSize = new System.Drawing.Size(250, 30);
            this.addButton.MinimumSize = new System.Drawing.Size(175, 30);
            this.addButton.Name = "addButton";
            this.addButton.Click += new System.EventHandler(this.AddButtonClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // openPortal
            // 
            resources.ApplyResources(this.openPortal, "openPortal");
            this.openPortal.MaximumSize = new System.Drawing.Size(200, 30);
            this.openPortal.MinimumSize = new System.Drawing.Size(100, 30);
            this.openPortal.Name = "openPortal";
            this.openPortal.UseVisualStyleBackColor = true;
            this.openPortal.Click += new System.EventHandler(this.OpenPortalClick);
            // 
            // LicenseMgr
            // 
            this.Controls.Add(this.openPortal);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.addButton);
            this.Name = "LicenseMgr";
            this.Load += new System.EventHandler(this.LicenseMgrLoad);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.LicenseMgrWizardBack);
            this.Controls.SetChildIndex(this.addButton, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.listView1, 0);
            this.Controls.SetChildIndex(this.openPortal, 0);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.LicenseMgrQueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LicenseMgrSetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.LicenseMgrWizardNext);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// Designer-created controls, filled in by InitializeComponent and driven by the page
        /// handlers above.
        /// </summary>
        private Button addButton;
        private System.ComponentModel.Container components;
        private Label label1;
        private ListView listView1;
        private Button openPortal;
		#endregion
	}
}
