/*
 * Runs the last installation steps on a background worker while this wizard page is showing, and
 * then moves the wizard on. On activation it disables the buttons, advances the step counter and
 * starts the worker. The worker writes registry settings and runs a mix of file copies, account
 * rights and directory ACL changes chosen by data.Configuration. It then copies installer files
 * locally, stamps the version and cleans up. Completion turns cancel, error or result into a
 * StatusCode and, on the UI thread, presses Next or jumps to a named page. Shared state lives in
 * the GlobalData singleton and StatusCode.Instance.
 */
#region Namespaces - Microsoft
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
#endregion

#region Namespaces - Project Specific
using Obrefen.CalveLor.Installer.Properties;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Support;
#endregion

namespace Obrefen.CalveLor.Installer
{
	#region ProductFinalizeClass
	public class ProductFinalize : WizardConfigurePage
   {
      #region Delegates
      /// <summary>
      /// Has the same signature as FinalizeWork, so completion can be passed to the UI thread
      /// through BeginInvoke.
      /// </summary>
      private delegate void FinalizeWorkDelegate(int result);
      #endregion

      #region Private Member Data
      /// <summary>
      /// These are shared singletons taken when the page is constructed; the page uses them but
      /// never disposes them.
      /// </summary>
      private readonly GlobalData          data  = GlobalData.Instance;
      private readonly InstallerLog        log   = Program.ApplicationLog;
      private readonly UserGroup           usrGrp= Program.UserGroupSupport;
      private readonly InstallerUtils      utils = Program.ApplicationUtilities;
      #endregion

      #region Component Designer
      private IContainer components;
      /// <summary>
      /// Runs ProductFinalizeWorkerDoWork off the UI thread, and its completion handler decides
      /// where the wizard goes next.
      /// </summary>
      private BackgroundWorker ProductFinalizeWorker;

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// QueryCancel and WizardBack are wired to handlers that refuse, so the user cannot leave the
      /// page while finalization runs.
      /// </summary>
      private void InitializeComponent()
      {
         ProductFinalizeWorker = new BackgroundWorker();
         SuspendLayout();
         ProductFinalizeWorker.DoWork += new DoWorkEventHandler(ProductFinalizeWorkerDoWork);
         ProductFinalizeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProductFinalizeWorkerRunWorkerCompleted);
         Name = "ProductFinalize";
         QueryCancel += new CancelEventHandler(ProductFinalizeQueryCancel);
         WizardBack += new EventHandler<WizardPageEventArgs>(ProductFinalizeWizardBack);
         Load += new EventHandler(ProductFinalizeLoad);
         WizardNext += new EventHandler<WizardPageEventArgs>(ProductFinalizeWizardNext);
         SetActive += new CancelEventHandler(ProductFinalizeSetActive);
         ResumeLayout(false);
      }
      #endregion

      #region Public Constructor
      public ProductFinalize()
      {
         InitializeComponent();
      }
      #endregion
		
      #region Public Methods
      /// <summary>
      /// Called from the worker's DoWork. A failed tree copy only shows a warning, and the method
      /// carries on, so controller.ini and the license DLLs are still attempted.
      /// </summary>
      public void CopyInstallationFiles()
      {
			log.TraceEnter(MethodInfo.GetCurrentMethod());
         ShowStatus(Resources.IDS_STATUS_COPYINSTALLERFILES);

         log.WriteLine("Copying files from: {0} to {1}.",
            data.InstallationTempDirectory,
            data.InstallerFilesDirectory);

         // A false return is treated as non-fatal; nothing is rolled back.
         if (!utils.CopyDirectoryTree(data.InstallationTempDirectory,
            data.InstallerFilesDirectory))
         {
            log.WriteLine("Copy error while populating: " + data.InstallerFilesDirectory);
            ShowMessageBox(Resources.IDS_INSTALL_FILES_NOT_COPIED, data.ProductInstallerName,
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
         }

         // Always write the configuration out
         utils.WritePrivateProfileString("controller", "Configuration", data.ConfigurationString,
            Path.Combine(data.InstallerFilesDirectory, "controller.ini"));

         // After copying the files to the temp folder, copy the license files to install directory base folder
         var licenseFiles = new[] {
            "InstallerSupport.dll", "InstallerWizard.dll", "InstSup.dll",
            "InstSupCS.dll", "InstSupLM.dll", "lmgr11.dll"
         };         

         // Each file has its own try, so a missing or locked DLL is logged and the rest are still
         // copied; File.Copy with overwrite true replaces existing targets.
         foreach (var currentLicenseFile in licenseFiles)
         {
            try
            {
               var source = Path.Combine(data.InstallationTempDirectory, currentLicenseFile);
               var target = Path.Combine(data.InstallDirectory, currentLicenseFile);
               log.WriteLine("Copying license from: {0} to {1}.", source, target);
               //Overwrite no matter what
               File.Copy(source, target, true);
            }
            catch (Exception ex)
            {
               log.WriteLine(ex.Message);
            }
         }

			log.TraceExit (MethodInfo.GetCurrentMethod());
      }
      #endregion

      #region Private Methods
      /// <summary>
      /// The order matters. Administrators get full access before inheritance is switched back on
      /// with SetAccessRuleProtection(false, ...). After that, Everyone and Users are granted, and
      /// the ACL is dumped before and after so the log shows the change.
      /// </summary>
      private void ConfigureDirectoryAccess()
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			ShowStatus (Resources.IDS_STATUS_DIRECTORYACCESS);

			usrGrp.DumpDirectoryAcl(data.InstallDirectory);
			usrGrp.GrantFullAccessToDirectory(usrGrp.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid), 
            data.InstallDirectory);

         // Now we need to set containers propagate to child objects for all child accounts
         // (1) Get the directory access control list
         var directorySecurity = Directory.GetAccessControl(data.InstallDirectory);

         // (2) Enable inheritance
         directorySecurity.SetAccessRuleProtection(false, true);

         // (3) Set the directory access control list back onto the directory
         Directory.SetAccessControl(data.InstallDirectory, directorySecurity);

			// Everyone gets full access on the install directory once inheritance is enabled, so
			// the grant can flow to child objects.
			usrGrp.GrantFullAccessToDirectory(usrGrp.GetLocalName(WellKnownSidType.WorldSid),
				data.InstallDirectory);

			usrGrp.GrantFullAccessToDirectory(usrGrp.GetLocalName(WellKnownSidType.BuiltinUsersSid), 
            data.InstallDirectory);

         // Write out debug info for final check
         usrGrp.DumpDirectoryAcl(data.InstallDirectory);

			// The path is built by concatenation. If SystemRoot were unset, null plus the literal
			// would give just "\twain_32".
			usrGrp.GrantFullAccessToDirectory (
				usrGrp.GetLocalName (WellKnownSidType.WorldSid),
				Environment.GetEnvironmentVariable ("SystemRoot") + "\\twain_32");

			// NetworkService is granted on the inetsrv folder under the system directory, for
			// example C:\Windows\System32\inetsrv.
			usrGrp.GrantFullAccessToDirectory(
				usrGrp.GetLocalName(WellKnownSidType.NetworkServiceSid), 
            Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\inetsrv");

         usrGrp.GrantFullAccessToDirectory(usrGrp.GetLocalName(WellKnownSidType.WorldSid),
            data.FixedDirectory);

         // This is plain concatenation: a FixedDirectory of C:\Fixed gives C:\Fixed\PrinterAdmin.
         var printerAdminFolder = data.FixedDirectory + @"\PrinterAdmin";
         if (!Directory.Exists(printerAdminFolder)) {
            // Create this folder if it doesn't exist
            try {
               Directory.CreateDirectory(printerAdminFolder);
            }
            catch {
               // The failure is only logged; the grant below still runs against the path even if
               // it was not created.
               log.WriteLine("Error creating directory: {0}", printerAdminFolder);
            }
         }

         usrGrp.GrantFullAccessToDirectory(usrGrp.GetLocalName(WellKnownSidType.WorldSid), 
            printerAdminFolder);

			// The local group is removed by its literal name.
			usrGrp.DeleteLocalGroup ("Obrefen CalveLor Makeready Users");

         var rmsFolder = Path.Combine(data.InstallDirectory, "rms");
         // The rms folder is only granted when it already exists; it is never created here.
         if (Directory.Exists(rmsFolder)) {
            usrGrp.GrantFullAccessToDirectory(usrGrp.GetLocalName(WellKnownSidType.WorldSid), 
               rmsFolder);
         }

         log.TraceExit(MethodInfo.GetCurrentMethod());
		}

      private void CopyJobOptionsFiles()
      {
         ShowStatus(Resources.IDS_STATUS_CPYJOBOPT);
         utils.CopyJobOptionsFiles();
      }

      /// <summary>
      /// Only the event log write is wrapped in try. An exception from any later utils or usrGrp
      /// call escapes to DoWork, which ends the worker and reaches the completion handler as
      /// e.Error, giving Failed.
      /// </summary>
      private void FinalizeRegistry()
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			ShowStatus (Resources.IDS_STATUS_REMOVE_REGISTRYCLEANUP);
      
         RegistryKey rootKey;

         try {
            log.WriteLine("Registry Set: [HKLM\\SYSTEM\\CurrentControlSet\\Services\\EventLog\\Application] Retention=\"0\"");
            // CreateSubKey opens the key or creates it, and it can throw when access is denied,
            // hence the surrounding try.
            rootKey = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\EventLog\\Application");
            if (rootKey != null) {
               rootKey.SetValue("Retention", 0);
               rootKey.Close();
            }
         }
			catch (Exception ex) {
            log.WriteLine("INFO: Exception writing registry: {0}", ex.ToString());
         }	
			
			// if domgr.exe exists, associate printing of PDF documents with it
			if (File.Exists(Path.Combine(data.InstallDirectory, "domgr.exe")))
         {
				log.WriteLine("Associating PDF with domgr.exe...");
				// With InstallDirectory C:\App, this gives "C:\App\domgr.exe" "%1", which is
				// stored as the default value of the Print command key.
				string path = "\"" + data.InstallDirectory + "\\domgr.exe\" \"%1\"";
				utils.RegistrySetValue(InstallerUtils.HKey.ClassesRoot,
					@"AcroExch.Document.7\shell\Print\command", String.Empty, path);
			}
         

			//set registry for users defined "Software/Obrefen" key to allow config tool to run
			if (data.IsAExpressConfig)
         {
				// Only Express configurations open SOFTWARE\Obrefen to Everyone.
				usrGrp.GrantFullControlToRegistryKey(InstallerUtils.HKey.LocalMachine,
					@"SOFTWARE\Obrefen", usrGrp.GetLocalName(WellKnownSidType.WorldSid));
			}

			//Set Registry Value to allow image service to start in Win7
         utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine, 
				@"SYSTEM\CurrentControlSet\Services\ImapiService","Start",2);

         //Set Registry Value to not set page size for express configurations
			 if (data.IsAExpressConfig)
			 {
				 // Express writes SetPageSize 0 plus PureAdobe, stored as the string "true". Every
				 // other configuration writes SetPageSize 1 only.
				 utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
               @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					 "SetPageSize", 0);
				 utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
					 @"SOFTWARE\Obrefen\PDFW\WFTaskMgr", "PureAdobe", "true");
			 }
			 else
			 {
				 utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
					 @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "SetPageSize", 1);
			 }

         //Remove the Temp Value for AXDODDIR
			 utils.RegistryDeleteSubKey(InstallerUtils.HKey.LocalMachine, 
				 "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation\\A_XDODDIR");

			// Turn on collector level3
         utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
            @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\DSMR\Settings", "EmitLevel3", 1);

			// Import registry file(s)
			var importFile = Path.Combine(data.InstallDirectory, "RegistryBackupDsmr.reg");
			// The .reg file is taken from the install directory and imported after all the
			// individual values above are set.
			utils.RegistryImport(importFile);

			log.TraceExit (MethodInfo.GetCurrentMethod());
      }

      /// <summary>
      /// Runs on the UI thread. Success re-enables the buttons and presses Next, unless the mode is
      /// Remove. Canceled also re-enables the buttons, while Failed and unknown codes go straight
      /// to Finish without doing so.
      /// </summary>
      private void FinalizeWork(int result)
      {
         switch (result)
         {
            case StatusCode.Success: // no errors
               StatusCode.Instance.Code = StatusCode.Success;
               EnableAllWizardButtons(true);
					if (data.InstallationMode == GlobalData.InstallMode.Remove)
					{
						// In Remove mode, a successful worker run is still recorded as Failed and
						// the wizard jumps to Finish.
						StatusCode.Instance.Code = StatusCode.Failed;
						SetActivePage ("Finish");
					}
					else
						PressButton(WizardButtons.Next);
					break; 				

				case StatusCode.Canceled: // cancelled
					StatusCode.Instance.Code = StatusCode.Canceled;
					EnableAllWizardButtons(true);
					SetActivePage("Finish");
               break; 

				case StatusCode.Failed: // failure
					StatusCode.Instance.Code = StatusCode.Failed;
					SetActivePage("Finish");
               break; 

            // Any other value is treated as a failure and given a message, which is also logged.
            default: // invalid return code
					StatusCode.Instance.Code = StatusCode.Failed;
					StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
               log.WriteLine(StatusCode.Instance.Message);

					SetActivePage("Finish");
               break; 
         }
      }

      /// <summary>
      /// Runs NtRights.exe from the temp directory and blocks until it exits. For example, user svc
      /// and right SeServiceLogonRight give the arguments +r SeServiceLogonRight -u "svc". The exit
      /// code is only logged, and exceptions become warnings so the caller's loop goes on.
      /// </summary>
      private void GrantRight(string user, string right)
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			log.WriteLine("   User: {0}, Right: {1}", user, right);
			ShowStatusDetail(user + ": " + right);
         try
         {
            Process proc = new Process();
            proc.StartInfo.FileName = Path.Combine(data.InstallationTempDirectory, "NtRights.exe");
            proc.StartInfo.Arguments = "+r " + right + " -u \"" + user + "\"";
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            log.WriteLine("Running: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
            proc.Start();
            proc.WaitForExit();
            log.WriteLine("   Result: " + proc.ExitCode);
            proc.Close();
         }
         catch (Exception e)
         {
            log.WriteLine("Exception granting privileges: " + e);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Problem granting {0} rights: {1}: {2}", user, right, e.Message);
            log.AddWarning(sb.ToString());
         }
			log.TraceExit (MethodInfo.GetCurrentMethod());
      }

      /// <summary>
      /// Does nothing if the account does not exist. Otherwise the account joins the local
      /// Administrators group first, then each right in Constants.XdlAdminRights is granted by its
      /// own NtRights run.
      /// </summary>
      private void GrantXdlAdminRights()
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			ShowStatus (Resources.IDS_STATUS_GRANTING);

         //Grant admin rights to user for this to work so he can restore
         if (usrGrp.UserExists(data.XdlAdminAccountName))
         {
            usrGrp.AddUserToLocalGroup(data.XdlAdminAccountName,
               usrGrp.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid));
         
            foreach (string right in Constants.XdlAdminRights)
            {
               GrantRight(data.XdlAdminAccountName, right);
            }
         }
         else
            log.WriteLine("User rights not granted: " + data.XdlAdminAccountName);

         log.TraceExit (MethodInfo.GetCurrentMethod());
      }

      private void ModifyIndesignDirectory()
      {
			ShowStatus (Resources.IDS_STATUS_INDESIGN);
			utils.ModifyIndesignDirectory();
      }

      /// <summary>
      /// Sets the banner text and animation before the page becomes active.
      /// </summary>
      private void ProductFinalizeLoad(object sender, EventArgs e)
      {
			Banner.Title    = Resources.IDS_FINAL_TITLE;
			Banner.Subtitle = Resources.IDS_FINAL_SUBTITLE;
         LoadAnimation(Resources.animation_finalizeInstall);
		}

      private void ProductFinalizeQueryCancel(object sender, CancelEventArgs e)
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			// The cancel request is always refused.
			e.Cancel = true;
			log.TraceExit (MethodInfo.GetCurrentMethod());
      }

      private void ProductFinalizeSetActive(object sender, CancelEventArgs e)
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			// Only Cancel and Help are shown, and every button is disabled until FinalizeWork
			// re-enables them.
			SetWizardButtons(WizardButtons.Cancel | WizardButtons.Help);
         EnableAllWizardButtons(false);
         Cursor = Cursors.WaitCursor;
         // The counter is incremented on every activation, so re-entering the page advances it
         // again.
         ConfigurePagesStep += 1;
         ShowProgress(Resources.IDS_STEP_OF_COUNT, ConfigurePagesStep, ConfigurePagesCount);
			try
			{
				// RunWorkerAsync throws InvalidOperationException if the worker is already busy.
				// That path marks the run as failed and switches the wizard into removal.
				ProductFinalizeWorker.RunWorkerAsync ();
			}
			catch (System.InvalidOperationException ioEx)
			{
				log.WriteLine(ioEx.ToString());
				StatusCode.Instance.Code = StatusCode.Failed;
				// The mode is set to Remove before navigating, so later pages see a removal.
				data.InstallationMode = GlobalData.InstallMode.Remove;

				// Go to the removal page
				SetActivePage ("ProductRemove");
			}
			log.TraceExit(MethodInfo.GetCurrentMethod());
      }

      private void ProductFinalizeWizardBack(object sender, WizardPageEventArgs e)
      {
			log.TraceEnter (MethodInfo.GetCurrentMethod());
			e.Cancel = true;
			log.TraceExit (MethodInfo.GetCurrentMethod());
      }

      /// <summary>
      /// Only traces. Navigation itself is triggered from FinalizeWork through PressButton.
      /// </summary>
      private void ProductFinalizeWizardNext(object sender, WizardPageEventArgs e)
      {
			log.TraceEnter(MethodInfo.GetCurrentMethod());
			log.TraceExit(MethodInfo.GetCurrentMethod());
		}

      /// <summary>
      /// The registry work runs first for every configuration. MakeReady and PrintManagerApp run
      /// identical steps, Express only sets ACLs, and StandaloneRms adds rights and ACLs. Any other
      /// configuration throws, which ends up as Failed.
      /// </summary>
      private void ProductFinalizeWorkerDoWork(object sender, DoWorkEventArgs e)
      {
			log.TraceEnter(MethodInfo.GetCurrentMethod());

         FinalizeRegistry();

         switch (data.Configuration)
         {
            case GlobalData.Config.MakeReady:
               CopyJobOptionsFiles();
               ModifyIndesignDirectory();

               GrantXdlAdminRights();
               ConfigureDirectoryAccess();
               break;

            case GlobalData.Config.Express:
               ConfigureDirectoryAccess();
               break;

            case GlobalData.Config.StandaloneRms:
               GrantXdlAdminRights();
               ConfigureDirectoryAccess();
               break;

            case GlobalData.Config.PrintManagerApp:
               CopyJobOptionsFiles();
               ModifyIndesignDirectory();

               GrantXdlAdminRights();
               ConfigureDirectoryAccess();
               break;

            default:
               // The exception is captured by the BackgroundWorker and reported as e.Error.
               throw new InstallerException ("Unknow Configuration");
         }

         log.WriteLine("*** Copy installation files locally ***");
         CopyInstallationFiles();

			RemoveTwainFilesFromSytem32();

			// updates the registry for upgrades that worked from custom path
			ShowStatus(Resources.IDS_STATUS_FINALIZE_INSTALL);
			utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
				@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
				"Version", data.Version);

			// The executable is checked as FxConfig.exe, then fxConfig.xml is written and passed
			// to it as its argument.
			if (File.Exists (data.InstallDirectory + @"\FxConfig.exe")) {
				data.WriteConfigFileForFx (data.InstallDirectory + @"\fxConfig.xml", log);
				utils.RunCommand (data.InstallDirectory + @"\FxConfig.exe", 
					data.InstallDirectory + @"\fxConfig.xml");
			}

         utils.CleanupLegacyGacFiles();

			// Temp cleanup
			utils.DeleteTempDirectories();

			log.TraceExit(MethodInfo.GetCurrentMethod());

         // This is only reached if no earlier step threw.
         e.Result = StatusCode.Success;
      }

      /// <summary>
      /// Checks Cancelled and Error before Result, because reading e.Result when Error is set
      /// throws.
      /// </summary>
      private void ProductFinalizeWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         int result;

         if (e.Cancelled)
         {
            result = StatusCode.Canceled; // user canceled
            log.WriteLine("RunWorkerCompleted: Cancelled");
         }
			else if (e.Error != null)
			{
				result = StatusCode.Failed; // failure error
				log.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
				log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
         }
			else
			{
				// Result is unboxed to int, which matches the StatusCode value DoWork stores.
				result = (int)e.Result;
				log.WriteLine("RunWorkerCompleted: Result: " + e.Result);
         }

         // FinalizeWork touches controls, so it is posted to the UI thread with BeginInvoke when
         // this event arrives on another thread.
         if (!InvokeRequired)
         {
            FinalizeWork(result);
         }
         else
         {
            FinalizeWorkDelegate callback = new FinalizeWorkDelegate(FinalizeWork);
            BeginInvoke(callback, new object[] { result });
         }
			
      }

		/// <summary>
		/// Shows the status, then leaves the removal of TWAIN files from the system directory to
		/// utils.
		/// </summary>
		private void RemoveTwainFilesFromSytem32()
		{
			ShowStatus(Resources.IDS_STATUS_CLEANUPTWAIN);
			utils.RemoveTwainFilesFromSystem32();
		}
      #endregion
   }
   #endregion
}
