using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Licensing;
using Obrefen.CalveLor.Installer.Wizard;
using CalveLorInstaller = Obrefen.CalveLor.Installer.Properties.Resources;

namespace Obrefen.CalveLor.Installer
{
	public partial class ProductInstall : WizardConfigurePage
	{
		#region Other Variables
		/// <summary>
		/// Wizard page that runs the product install on a background worker. The list below holds
		/// the file names removed from each fixed drive's root after the C++ runtimes install.
		/// </summary>
		private static readonly ReadOnlyCollection<string> VcRedistFiles = new ReadOnlyCollection<string>(
			new[] { "install.exe", "install.res.1028.dll", "install.res.1031.dll", "install.res.1033.dll", 
					"install.res.1036.dll", "install.res.1040.dll", "install.res.1041.dll", "install.res.1042.dll", 
					"install.res.2052.dll", "install.res.3082.dll", "vcredist.bmp", "globdata.ini", "install.ini", 
					"eula.1028.txt", "eula.1031.txt", "eula.1033.txt", "eula.1036.txt", "eula.1040.txt", 
					"eula.1041.txt", "eula.1042.txt", "eula.2052.txt", "eula.3082.txt", "vc_redist.msi", "vc_redist.cab",
					"vc_red.msi", "vc_red.cab" });
		private readonly GlobalData data = GlobalData.Instance;
		private readonly InstallerLog log = Program.ApplicationLog;
		private readonly UserGroup usrGrp = Program.UserGroupSupport;
		private readonly InstallerUtils utils = Program.ApplicationUtilities;
		#endregion // Other Variables
		#region Methods

		private void CleanUpAfterVcredist()
		{
			try
			{
				// Deleting the redist files on all volumes will ensure that all the
				// leftover files the installer may have left in %temp% are cleaned up.
				DriveInfo[] myDrives = DriveInfo.GetDrives();
				foreach (DriveInfo drive in myDrives)
				{
					// Just do it for fixed drives
					if (drive.DriveType == DriveType.Fixed)
					{
						// Only the roots of fixed drives are checked. Each file has its own try,
						// so one locked file does not stop the rest. The read-only attribute is
						// cleared first because File.Delete refuses read-only files.
						foreach (String currentFile in VcRedistFiles)
						{
							String fileName = Path.Combine(drive.RootDirectory.FullName, currentFile);

							if (File.Exists(fileName))
							{
								try
								{
									File.SetAttributes(fileName, FileAttributes.Normal);
									File.Delete(fileName);
								}
								catch (Exception ex)
								{
									log.WriteLine("INF: " + ex.Message);
								}
							}
						} // foreach
					} // if
				} // foreach
			}
			catch (Exception ex)
			{
				log.WriteLine("INF: " + ex.Message);
			}
		} // CleanUpAfterVcredist

		private void CommitAllUserAccounts()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_STATUS_COMMIT_ACCOUNTS);
			#region Delete Obsolete Accounts
			// Each obsolete account is deleted only when it exists.
			if (usrGrp.UserExists("XDLUser"))
			{
				usrGrp.DeleteLocalUser("XDLUser");
			}
			if (usrGrp.UserExists("RpsUser"))
			{
				usrGrp.DeleteLocalUser("RpsUser");
			}
			#endregion // Delete Obsolete Accounts

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // CommitAllUserAccounts

		private void CopyLocalizedFiles()
		{
			ShowStatus(CalveLorInstaller.IDS_STATUS_COPY_LOCALIZED_FILES);
			utils.CopyLocalizedFiles();

			ShowStatus(CalveLorInstaller.IDS_STATUS_COPY_FXLOCALIZED_FILES);
			utils.CopyLocalizedFujiFiles();
		} // CopyLocalizedFiles()

		/// <summary>
		/// Only Default and UserExit re-enable the wizard buttons. AbnormalEnd switches to remove
		/// mode and opens the remove page with the buttons left as they were. An unknown code is
		/// recorded as AbnormalEnd and goes to Finish.
		/// </summary>
		private void FinalizeWork(int result)
		{
			switch (result)
			{
				case StatusCode.Success:
					// Success code
					StatusCode.Instance.Code = StatusCode.Success;
					EnableAllWizardButtons(true);
					PressButton(WizardButtons.Next);
					break;
				case StatusCode.Canceled:
					// This whole Install dance was canceled
					StatusCode.Instance.Code = StatusCode.Canceled;
					EnableAllWizardButtons(true);
					SetActivePage("Finish");
					break;
				case StatusCode.Failed:
					// Something bad happened
					// Just send it to the remove page to cleanup the mess
					StatusCode.Instance.Code = StatusCode.Failed;
					data.InstallationMode = GlobalData.InstallMode.Remove;
					SetActivePage("ProductRemove");
					break;
				default:
					// I have no idea what just happened...
					StatusCode.Instance.Code = StatusCode.Failed;
					StatusCode.Instance.Message =
						"Invalid Return Code, Send Log To Development For Analysis.";
					log.WriteLine(StatusCode.Instance.Message);
					SetActivePage("Finish");
					break;
			}
		} // FinalizeWork

		private void InstallCmsServer()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_CMSDATABASE);
			InstallSqlExpress();
			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // InstallCmsServer


		private void InstallCommonPrinterSupport()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_CPACPS);
			utils.InstallCommonPrinterSupport(false);

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // InstallCommonPrinterSupport

		private void InstallIGenPrinterDriver()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(String.Format(CultureInfo.CurrentUICulture,
				CalveLorInstaller.IDS_STATUS_INSTALLPRINTDRIVER, "CalveLor PS Writer"));

			utils.InstallIGenPrinterDriver();

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // InstallIGenPrinterDriver

		private void InstallIccProfiles()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_ICC);

			bool isSuccessfullyInstalled = false;

			#region Find Adobe ICC Profiles

			// Adobe ICC Profiles
			string adobeICCProfiles = string.Empty;
			string[] profiles = new string[] {};

			try
			{
				adobeICCProfiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Adobe\Color\Profiles");
				if (Directory.Exists(adobeICCProfiles))
				{
					// Checking the existance of profiles with file extensions .icc and .icm
					log.WriteLine("Adobe ICC Profiles found -> {0}", adobeICCProfiles);
					// "*.ic?" covers both .icc and .icm. The alternate folder is searched only
					// when this finds nothing, whether the folder was missing or the search threw.
					profiles = Directory.GetFiles(adobeICCProfiles, "*.ic?", SearchOption.AllDirectories);
				}
			}
			catch (Exception ex)
			{
				log.WriteLine("INFO: Problem locating ICC Profiles in: {0}", adobeICCProfiles);
				log.WriteLine(ex.ToString());
			}

			#endregion

			#region Find Alternate Location ICC Profiles

			if (profiles.Length < 1)
			{
				log.WriteLine("Adobe ICC Profiles not found, trying alternate location.");

				// Installer ICC Profiles
				try
				{
					adobeICCProfiles = Path.Combine(data.InstallDirectory, @"ICCProfiles");
					if (Directory.Exists(adobeICCProfiles))
					{
						// Checking the existance of profiles with file extensions .icc and .icm
						log.WriteLine("ICC Profiles found -> {0}", adobeICCProfiles);
						profiles = Directory.GetFiles(adobeICCProfiles, "*.ic?", SearchOption.AllDirectories);
					}
				}
				catch (Exception ex)
				{
					log.WriteLine("INFO: Problem locating alternate ICC Profiles in: {0}", adobeICCProfiles);
					log.WriteLine(ex.ToString());
				}
			}

			#endregion

			#region Install ICC Profiles

			if (profiles.Length > 0)
			{
				// If the profiles exist, determine if they are already installed.  If they
				// are already installed, remove them and then rereinstall them

				// Get the System directory where ICC Profiles are stored
				UInt32 iccDirectorySize = 512;
				StringBuilder iccDirectory = new StringBuilder(string.Empty, (int)iccDirectorySize);
				try
				{
					// The buffer holds 512 characters, and the size is passed by reference for the
					// call to update. If the call throws, the directory is left empty and
					// targetPath becomes the bare file name.
					NativeMethods.GetColorDirectory(null, iccDirectory, ref iccDirectorySize);
				}
				catch (Exception ex)
				{
					log.WriteLine("INFO: " + ex);
					iccDirectory = new StringBuilder(string.Empty);
				}

				// Attempt to install the profiles
				foreach (string file in profiles)
				{
					try
					{
						try
						{
							File.SetAttributes(file, FileAttributes.Normal);
						}
						catch (Exception ex)
						{
							log.WriteLine("INF: " + ex.Message);
						}

						// The existing copy in the system colour directory is cleared first. It is
						// made writable, uninstalled with its file, and deleted if it remains. The
						// profile is then installed from its source path.
						string targetPath = Path.Combine(iccDirectory.ToString(), Path.GetFileName(file) ?? string.Empty);
						if (File.Exists(targetPath))
						{
							// Testing has revealed that we need to strip the read-only attribute
							// _before_ attempting to uninstall a profile
							try
							{
								File.SetAttributes(targetPath, FileAttributes.Normal);
							}
							catch (Exception ex)
							{
								log.WriteLine("INF: " + ex.Message);
							}

							try
							{
								NativeMethods.UninstallColorProfile(null, targetPath, true);

								if (File.Exists(targetPath))
								{
									File.Delete(targetPath);
								}
							}
							catch (Exception ex)
							{
								log.WriteLine("INFO: " + ex);
							}
						}

						// Attempt to install the profile (make the system aware of it)
						try
						{
							bool success = NativeMethods.InstallColorProfile(null, file);
							// The error is read straight after the call, before any other call can
							// replace it.
							int err = Marshal.GetLastWin32Error();
							if (success)
							{
								log.WriteLine("Installed profile: {0}", file);
								// One successful profile is enough. The warning below is raised
								// only when none installed and Acrobat is required.
								isSuccessfullyInstalled = true;
							}
							else
							{
								log.WriteLine("Failed to install profile {0}, System return code = {1}", file, err);
							}
						}
						catch (Exception ex)
						{
							log.WriteLine("ERROR Installing Profile: " + file);
							log.WriteLine(ex.ToString());
						}
					}
					catch (Exception ex)
					{
						log.WriteLine("INF: " + ex.Message);
					}
				} // foreach
			}
			else
			{
				log.WriteLine("No profiles installed. Unable to locate ICC Profiles.");
			}

			if (!isSuccessfullyInstalled && data.AcrobatRequired)
			{
				log.AddWarning(CalveLorInstaller.IDS_INSTALL_WARNING_ICC);
			}

			#endregion

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // InstallIccProfiles

		private void InstallSqlExpress()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_CMS_STATUS);

			// The 2005 instance is detected through its MSI product code, and the 2016 instance
			// through the registry. Either one means no install is attempted.
			if (SqlExpress2005IsInstalled())
			{
				log.WriteLine("SQL Express 2005 detected. No action required.");
				log.TraceExit(MethodBase.GetCurrentMethod());
				return;
			}

			if (SqlExpress2016IsInstalled())
			{
				log.WriteLine("SQL Express 2016 detected. No action required.");
				log.TraceExit(MethodBase.GetCurrentMethod());
				return;
			}

			// Attempt to install SQL Server Express.
			if (!InstallSqlExpress2016())
			{
				log.WriteLine("SQL Express was not installed.");
				log.AddWarning(CalveLorInstaller.IDS_WARNING_1601);

				log.TraceExit(MethodBase.GetCurrentMethod(), "SQL Install Error");
				// The exception leaves the worker, so the completion handler sees an error and the
				// install ends as AbnormalEnd.
				throw new InstallerException("SQL Express 2016 failed to install.");
			}

			log.TraceExit(MethodBase.GetCurrentMethod());
		} // InstallSqlExpress

		/// <summary>
		///     Installs SQL Express 2016 using the provided configuration file to the default
		///     and always used instance name and then copies the resulting install log to the CalveLor log folder.
		/// </summary>
		/// <returns>
		///     <c>true</c> if SQL Express was successfully installed, otherwise <c>false</c>
		/// </returns>
		private bool InstallSqlExpress2016()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			int result;

			try
			{
				#region [Run SQL Express Install]
				using (Process cmsInstallProcess = new Process())
				{
					string cmsDatabase2016FullPath = Path.Combine(data.SupportDirectory, @"SqlExpress\SQLEXPR_x64_ENU.exe");
					string cmsDatabase2016WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
					                                         ?? ".";

					string sqlExpressConfigFile = Path.Combine(data.SupportDirectory, @"SqlExpress\ConfigurationFile.ini");

					StringBuilder arguments = new StringBuilder(" /QS /IACCEPTSQLSERVERLICENSETERMS /SkipInstallerRunCheck");
					arguments.Append(" /SECURITYMODE=\"SQL\" /INSTANCENAME=\"CCMDATABASE\" /INSTANCEID=\"CCMDATABASE\"");
					// The password argument is kept as its own string so the exact same text can
					// be found and masked before the arguments are logged. If its format changes,
					// the Replace below must still match it.
					string passwordArgument = String.Format(CultureInfo.InvariantCulture,
					                                        " /SAPWD=\"{0}\"", data.CmsDbPassword);
					arguments.Append(passwordArgument);
					arguments.Append(String.Format(CultureInfo.InvariantCulture,
					                               " /CONFIGURATIONFILE=\"{0}\"",
					                               sqlExpressConfigFile));

					cmsInstallProcess.StartInfo.Arguments = arguments.ToString();
					cmsInstallProcess.StartInfo.CreateNoWindow = true;
					cmsInstallProcess.StartInfo.FileName = cmsDatabase2016FullPath;
					cmsInstallProcess.StartInfo.UseShellExecute = false;
					cmsInstallProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					// The working directory is the installer's own folder, not the SqlExpress
					// folder.
					cmsInstallProcess.StartInfo.WorkingDirectory = cmsDatabase2016WorkingDirectory;

					log.WriteLine("Process Arguments: {0}",
					              cmsInstallProcess.StartInfo.Arguments.Replace(passwordArgument, " /SAPWD=\"********\""));
					log.WriteLine("Process Filename: {0}", cmsInstallProcess.StartInfo.FileName);
					log.WriteLine("Process Working Directory: {0}", cmsInstallProcess.StartInfo.WorkingDirectory);

					cmsInstallProcess.Start();
					cmsInstallProcess.WaitForExit();

					int rc = cmsInstallProcess.ExitCode;
					log.WriteLine("Exit Code = {0}", rc);
					// 0 and 3010 both count as success. 3010 is the Windows Installer code for
					// success with a restart needed. Any other exit code is returned unchanged and
					// makes the method report false.
					result = (rc == StatusCode.Success || rc == StatusCode.RebootRequired) ? StatusCode.Success : rc; // Success

					log.WriteLine("Result = {0}", result);
				}
				#endregion

				#region [Copy SQL Express Install Log File]
				// The summary log is read from this fixed path only. It is in the same try as the
				// install, so an exception while reading it sets the result to -1 even after a
				// successful exit code.
				string sqlExpressInstallLog = @"C:\Program Files\Microsoft SQL Server\130\Setup Bootstrap\Log\Summary.txt";

				// there should be a single install log for the installation, so only need to handle that one file.
				if (File.Exists(sqlExpressInstallLog))
				{
					InstallerLog installerLog = new InstallerLog("SqlExpr", log.NamePrefix);
					string content = File.ReadAllText(sqlExpressInstallLog);
					installerLog.WriteLine("---------- Begin SQL Express Summary Log ----------");
					installerLog.WriteLine(content);
					installerLog.WriteLine("---------- End SQL Express Summary Log ----------");
				}
				#endregion
			}
			catch (Exception ex)
			{
				log.WriteLine(ex.Message);
				log.WriteLine(ex.ToString());

				result = -1;
			}

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			return result == StatusCode.Success;
		}

		private void InstallVisualStudioRedistributables()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_VCREDIST);

			// The third party assemblies are compiled using /NOMANIFEST and we need to manually run the pair of
			// merge modules for each configuration.  Based on our logs, the uninstallers are returning 5100
			// return code for the first visual studio install run of 2005 & 2008 setup executables.  We believe
			// those issues are a result of all four redist setup executables compression formats.  So we need to
			// install the pair of setup executables first for versions 2005 & 2008 and that will return a 0 as the
			// return code.  We also believe the 2010 setup executable will return a 5100, but we are unsure at
			// this time.
			//
			// For those configurations running 4.0.3 code with the 2005 redist (the non-3300 configurations) will need
			// the vcredist_x86-2005SP1.exe to be installed.  The 3300 errorstream code requires the
			// vcredist_x86-2010SP1.exe to operate.
			//
			// Actual redist installation locations when used with [/Q:A] as command-line-arguments
			//		Windows Server (2003, 2008, etc.)
			//				"%windir%\WinSxS\Manifests\x86_Microsoft.VC80.CRT...."
			//				"%windir%\WinSxS\Manifests\x86_Microsoft.VC90.CRT...."
			//				"%windir%\WinSxS\Manifests\x86_Microsoft.VC100.CRT...." <== 2010 manifest is only in the 2010 Setups
			//
			//		Desktop Operating Systems (Windows XP, Vista, Windows 7, etc.)
			//				"%windir%\WinSxS\Manifests\x86_Microsoft.VC80.CRT...."
			//				"%windir%\WinSxS\Manifests\x86_Microsoft.VC90.CRT...."
			//				"%windir%\WinSxS\Manifests\x86_Microsoft.VC100.CRT...." <== 2010 manifest is only in the 2010 Setups

			// 2005
			utils.RunCommand(Path.Combine(data.SupportDirectory, "vcredist_x86-2005.exe"),
							" /q:a /c:\"msiexec /i vcredist.msi /qb!\"");
			// Each runtime year runs its base package and then its SP1 package. The 2005 and 2008
			// packages always run. 2010 and 2017 run only if their files are present, and each
			// uses its own switch syntax.
			utils.RunCommand(Path.Combine(data.SupportDirectory, "vcredist_x86-2005SP1.exe"),
							" /q:a /c:\"msiexec /i vcredist.msi /qb!\"");

			// 2008
			utils.RunCommand(Path.Combine(data.SupportDirectory, "vcredist_x86-2008.exe"),
							" /q:a /c:\"msiexec /i vcredist.msi /qb!\"");
			utils.RunCommand(Path.Combine(data.SupportDirectory, "vcredist_x86-2008SP1.exe"),
							" /q:a /c:\"msiexec /i vcredist.msi /qb!\"");

			// 2010
			string vCRedist2010Sp1FullPath = Path.Combine(data.SupportDirectory, "vcredist_x86-2010SP1.exe");
			if (File.Exists(vCRedist2010Sp1FullPath))
			{
				utils.RunCommand(vCRedist2010Sp1FullPath,
								" /q /norestart");
			}

			// 2017
			string vCRedist2017FullPath = Path.Combine(data.SupportDirectory, "vcredist_x86-2017.exe");
			if (File.Exists(vCRedist2017FullPath))
			{
				utils.RunCommand(vCRedist2017FullPath,
								" /install /passive /norestart");
			}

			// The cleanup runs after every runtime package, since each one may leave files behind.
			CleanUpAfterVcredist();

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // InstallVisualStudioRedistributables()

		private void InstallWebServiceEnhancements()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_WSE);

			log.WriteLine("Installing WebServiceEnhancements");

			Process wseMsiProcess = new Process();
			wseMsiProcess.StartInfo.FileName = "MsiExec.exe";
			wseMsiProcess.StartInfo.Arguments = "/I \"" + Path.Combine(data.SupportDirectory, 
				"WebServiceEnhancements");
			wseMsiProcess.StartInfo.Arguments += 
				"\\Microsoft WSE 3.0 Runtime.msi\" /qb!";
			wseMsiProcess.StartInfo.UseShellExecute = false;
			wseMsiProcess.StartInfo.WorkingDirectory = Path.Combine(data.SupportDirectory, 
				"WebServiceEnhancements");
			wseMsiProcess.StartInfo.CreateNoWindow = true;
			wseMsiProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

			log.WriteLine("Running: " + wseMsiProcess.StartInfo.FileName + " " + 
				wseMsiProcess.StartInfo.Arguments);

			// The exit code is not checked, so a failed WSE install does not stop the install. An
			// exception from Start does reach the worker.
			wseMsiProcess.Start();
			wseMsiProcess.WaitForExit();
			wseMsiProcess.Close();

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		} // InstallWebServiceEnhancements

		private int LaunchSetup()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_LAUNCH_SETUP);
			int result;

			#region [Software Package Selection]
			string installMSI;
			string innerInstallMSI;
			switch (data.Configuration)
			{
				case GlobalData.Config.MakeReady:
					innerInstallMSI = @"MakeReady\MakeReady.msi";
					installMSI = @"MakeReady\MakeReady.exe";
					// All four packages set a reboot no matter how the install ends. Any
					// configuration not listed here throws, and the second switch below must list
					// the same four.
					data.RebootRequired = true; // reboot no matter what the innerInstallMSI returns
					break;
				case GlobalData.Config.PrintManagerApp:
					innerInstallMSI = @"PrintManagerApp\PrintManagerApp.msi";
					installMSI = @"PrintManagerApp\PrintManagerApp.exe";
					data.RebootRequired = true; // reboot no matter what the innerInstallMSI returns
					break;
				case GlobalData.Config.StandaloneRms:
					innerInstallMSI = @"StandaloneRMS\StandaloneRMS.msi";
					installMSI = @"StandaloneRMS\StandaloneRMS.exe";
					data.RebootRequired = true; // reboot no matter what the innerInstallMSI returns
					break;
				case GlobalData.Config.Express:
					innerInstallMSI = @"Express\Express.msi";
					installMSI = @"Express\Express.exe";
					data.RebootRequired = true; // reboot no matter what the innerInstallMSI returns
					break;
				default:
					throw new InvalidOperationException("Indeterminate Configuration");
			} // switch (data.Configuration)
			#endregion // [Software Package Selection]

			#region [Obtain InnerInstallMSI Product Code From CalveLor *.MSI]
			int msiHandle = 0;
			string fileName = Path.Combine(data.InstallationSourceDirectory, innerInstallMSI);
			// The size is in characters and is passed by reference for the call to update.
			int productCodeSize = 256;
			StringBuilder productCode = new StringBuilder(productCodeSize);
			if (File.Exists(fileName))
			{
				try
				{
					log.WriteLine("Getting product code from: {0}", fileName);
					result = NativeMethods.MsiOpenPackageEx(fileName, NativeMethods.MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE,
					                                        ref msiHandle);
					log.WriteLine("NativeMethods.MsiOpenPackage() returned: {0}", result);
					// The product property is read and the handle closed only when the open
					// succeeded. Otherwise productCode stays empty, and no exception is raised for
					// that case.
					if (msiHandle != 0 && result >= 0)
					{
						result = NativeMethods.MsiGetProductProperty(msiHandle, "ProductCode", productCode,
						                                             ref productCodeSize);
						log.WriteLine("NativeMethods.MsiGetProductProperty() returned: " + result);
						result = NativeMethods.MsiCloseHandle(msiHandle);
						log.WriteLine("NativeMethods.MsiCloseHandle(msiHandle) returned: " + result);
					}
					log.WriteLine("Found product code: {0}", productCode);
				}
				catch (Exception ex)
				{
					log.WriteLine("INFO: We've not seen this MSI Failure before. Yikes!!!");
					log.WriteLine(ex.ToString());
					throw;
				}
			}
			else
			{
				throw new InstallerException("Missing MSI Package: " + fileName);
			}
			#endregion // [Obtain InnerInstallMSI Product Code From CalveLor *.MSI]

			// Run the selected installer package
			#region [Invoke installMSI]
			Process setupProcess = new Process();

			setupProcess.StartInfo.FileName = Path.Combine(data.InstallationSourceDirectory, installMSI);
			if (!File.Exists(setupProcess.StartInfo.FileName))
			{
				throw new InstallerException("Missing MSI bootstrap program: " + setupProcess.StartInfo.FileName);
			}

			#region Commands for msi.exe program

			// Non quiet mode can not silence 'End user License Agreement'.
			// Quiet mode must be used to silence the EULA.  some root services or t/s
			// are not allowed to use quite msi.exe commands
			setupProcess.StartInfo.Arguments += "/S /V";

			// Installation parameter required for silent mode
			// setup.exe parameters: FF install.exe parameters
			// CCMS_OPTION:
			//     0 CMS not installed.
			//     1 Install CMS Client Tools only
			//     2 Install CMS Server.
			setupProcess.StartInfo.Arguments += "\"/qb! INSTALLDIR=\\\"" + data.InstallDirectory + "\\\"";

			// Disables high security options (not applicable to EX)
			setupProcess.StartInfo.Arguments += " HIDEHIGHSECURITY=" + data.HideHighSecurity;

			// Requires administrator priviledges to install
			setupProcess.StartInfo.Arguments += " ALLUSERS=1";

			//Tells FF install.exe that it is being called from a controller installation
			setupProcess.StartInfo.Arguments += " LAUNCHED_FROM_CONTROLLER=1";

			// Causes the install to not show up in Add/Remove Programs
			setupProcess.StartInfo.Arguments += " ARPSYSTEMCOMPONENT=1";

			// Installation is silent, do not prompt the user to reboot.
			setupProcess.StartInfo.Arguments += " REBOOT=ReallySuppress";

			// Set configuration as a .msi property.
			InstallerLog innerMSILog; // Used to setup CalveLor.msi logfile params.
			switch (data.Configuration) // Specifies Config type and log file name
			{
				case GlobalData.Config.MakeReady:
					setupProcess.StartInfo.Arguments += " CFG_MAKEREADY=1";
					innerMSILog = new InstallerLog("MR", log.NamePrefix);
					log.WriteLine("Install Configuration = MakeReady");
					break;
				case GlobalData.Config.PrintManagerApp:
					setupProcess.StartInfo.Arguments += " CFG_FFPMAPP=1";
					innerMSILog = new InstallerLog("FFPMAPP", log.NamePrefix);
					log.WriteLine("Install Configuration = Print Manager Advanced Print Path");
					break;
				case GlobalData.Config.StandaloneRms:
					setupProcess.StartInfo.Arguments += " CFG_SARMS=1";
					innerMSILog = new InstallerLog("RmsSA", log.NamePrefix);
					log.WriteLine("Install Configuration = Standalone RMS");
					break;
				case GlobalData.Config.Express:
					setupProcess.StartInfo.Arguments += " CFG_EXPRESS=1";
					innerMSILog = new InstallerLog("EX", log.NamePrefix);
					log.WriteLine("Install Configuration = CalveLor EX");
					break;
				default:
					// we should not get here since this step is only run for our 4 software packages
					log.WriteLine("Install Configuration = Unknown");
					throw new InstallerException("Unknown GlobalData configuration");
			}

			if (data.RemoteJobManagerClientRequested)
			{
				log.WriteLine("Installing Remote Job Manager Client");
				setupProcess.StartInfo.Arguments += " JOB_MANAGER_CLIENT_OPTION=1";
			}
			if (data.RemoteSubmissionClientRequested)
			{
				log.WriteLine("Installing Remote Submission Client");
				setupProcess.StartInfo.Arguments += " SUBMISSION_CLIENT_OPTION=1";
			}
			// Other CmsConfiguration values add no CCMS_OPTION at all.
			switch (data.CmsConfiguration)
			{
				case GlobalData.CmsConfig.Server:
					log.WriteLine("Installing Copyright Management Server.");
					setupProcess.StartInfo.Arguments += " CCMS_OPTION=2";
					break;
				case GlobalData.CmsConfig.Client:
					log.WriteLine("Installing Copyright Management Client Only.");
					setupProcess.StartInfo.Arguments += " CCMS_OPTION=1";
					break;
			}

			// These values are written before the package runs.
			if (data.IsAMakereadyConfig)
			{
				// MakeReady need to have 3rd party scanning option enabled on install because there is no UI in MakeReady
				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					"3rdPartyScanning",
					1);

				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					"3rdPartyScanningDiagnosticLog",
					0);
			}

			// There is SharePoint corruption when icm VBS scripts rely on WScript.Arguments(index)
			//CCM/JobMask will depend on this.
			setupProcess.StartInfo.Arguments +=
				" SHAREPOINT=" + data.SharePointFound.ToString(CultureInfo.InvariantCulture);

			// The option is passed only to turn the tool off. When it is on, the package's own
			// default applies.
			if (!data.TapeToolOption)
			{
				log.WriteLine("Turning the Tape Tool option off.");
				setupProcess.StartInfo.Arguments += " TAPE_TOOL_OPTION=0";
			}

			log.WriteLine("See MSI log file: " + innerMSILog.LogFilePath);
			setupProcess.StartInfo.Arguments += " /Lv* \\\"" + innerMSILog.LogFilePath + "\\\"";

			// Close out the arguments.
			setupProcess.StartInfo.Arguments += "\"";

			#endregion // Commands for msi.exe program

			try
			{
				log.WriteLine("Running: " + setupProcess.StartInfo.FileName + " " + setupProcess.StartInfo.Arguments);
				setupProcess.Start();
				setupProcess.WaitForExit();
				result = setupProcess.ExitCode;
				log.WriteLine("Return Code: " + setupProcess.ExitCode.ToString(CultureInfo.InvariantCulture));
				setupProcess.Close();
			}
			catch (Win32Exception ex)
			{
				log.WriteLine(ex.ToString());
				return StatusCode.Canceled;
			}
			catch (SystemException ex)
			{
				log.WriteLine(ex.ToString());
				return StatusCode.Failed;
			}
			#endregion // [Invoke installMSI]

			#region [Process MSI return code]
			// The bootstrapper's exit code is compared directly with InstallationState values, so
			// those enum values must match the codes the package returns. RebootRequired is turned
			// into Default here, so callers never see it from this method.
			if (result == StatusCode.Canceled)
			{
				log.WriteLine("Cancel detected while running an installer.");
			}
			else if (result == StatusCode.RebootRequired)
			{
				log.WriteLine("Reboot required to complete or continue the configuration.");
				data.RebootRequired = true;
				result = StatusCode.Success;
			}
			else
			{
				log.WriteLine("QueryProductState for product code {0}", productCode);
				int productState = NativeMethods.MsiQueryProductState(productCode.ToString());
				// 5 is the only state accepted as installed. On any other state the method returns
				// AbnormalEnd before anything is registered. The worker then switches to remove
				// mode.
				if (productState != Constants.InstallStateDefault)
				{
					log.WriteLine("Product not installed.  Installed State returning: {0}.",
					              productState.ToString(CultureInfo.InvariantCulture));
					log.WriteLine("Returning early!");

					// cleanup the reference counter registry entries that MSI set
					utils.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine,
						@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation");

					return StatusCode.Failed;
				}
				log.WriteLine("Install State Default.");
				result = StatusCode.Success;
			}

			if (result == StatusCode.Success)
			{
				// Registration and the registry values below are written only when the package
				// reports Default.
				utils.AddPackageToUninstallList(productCode.ToString());

				// Setting Path to the DirectoryUsage.xml for this install
				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\CalveLor\Workflow\DirectoryUsage",
					"Common",
					Path.Combine(data.InstallDirectory, "DirectoryUsage.xml"));

				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					"InstallPath",
					data.InstallDirectory);

				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					"Configuration",
					data.Configuration);

				// this option is managed by CalveLor Launcher and CalveLor Uninstaller and Upgrade,
				// but there is also another option which needs to be set which does not get set  by the ffLauncher,
				// it gets set directly by the MSI_Launcher.ini
				//type is DWORD -- CalveLor Upgrade and CalveLor Launcher handle that this way.. do NOT CHANGE
				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					"ConfigurationEnum",
					(int)data.Configuration);

				utils.RegistrySetValue(
					InstallerUtils.HKey.LocalMachine,
					@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
					"FixedDirectory",
					data.FixedDirectory);

				// Determine if this is a Trial Install of CalveLor EX.
				// If this is a trial version.. we need to register with out XrxViewer handlers..
				if (data.IsAExpressConfig &&
				    !Licensing.License.IsProductLicensed(Licensing.License.ProductId.Express))
				{
					// We check for the existence of the registry handlers for XRXE files
					// If no handler... then first install..
					string handlerText = utils.RegistryGetValue(
						InstallerUtils.HKey.ClassesRoot, @".xrxe\OpensWithProgIds",
						"XRXViewer.Document", null) as string;

					if (string.IsNullOrEmpty(handlerText))
					{
						// *************************
						// Add the trial handler keys
						// *************************
						utils.RegistrySetValue(
							InstallerUtils.HKey.ClassesRoot, @".xrxe", string.Empty, @"XRXViewer.Document");
						utils.RegistrySetValue(InstallerUtils.HKey.ClassesRoot, @".xrxe", "Content Type",
						                       @"application/vnd.ms-xrxdocument");
						utils.RegistrySetValue(
							InstallerUtils.HKey.ClassesRoot,
							@".xrxe\bootstrap",
							string.Empty,
							"bootstrap.xrx." + Licensing.License.Version);
						// The check above reads this value to tell a first trial install from a
						// repeat, so it must be written. It holds DateTime.Today as ticks, with
						// one day equal to 864,000,000,000 ticks. new DateTime(ticks) gives back
						// that date at midnight.
						utils.RegistrySetValue(InstallerUtils.HKey.ClassesRoot, @".xrxe\OpensWithProgIds",
						                       "XRXViewer.Document", DateTime.Today.Ticks.ToString(CultureInfo.InvariantCulture));
						Thread.Sleep(3000);
						utils.RegistrySetValue(InstallerUtils.HKey.ClassesRoot, @".xrxe\OpensWithProgIds",
						                       "XRXPrint.Document", DateTime.Today.Ticks.ToString(CultureInfo.InvariantCulture));
						utils.RegistrySetValue(
							InstallerUtils.HKey.ClassesRoot, @".xrxe\PersistentHandler", string.Empty,
							@"{B3E7A258-B129-11D5-A264-4AB4F8C638FE}");
						log.WriteLine("Trial version installed: {0}  {1}", DateTime.Now.ToLongDateString(),
						              DateTime.Now.ToShortTimeString());
					}
					else
					{
						// The trial handlers are already there; their ticks value is the original install date.
						var orignalDate = new DateTime(Convert.ToInt64(handlerText, CultureInfo.InvariantCulture));
						log.WriteLine("Trial version originally installed on: {0}", orignalDate.ToLongDateString());
					}
				}
			}
			#endregion // [Process MSI return code]

			#region [Wait For DirectoryUsage.xml]
			string directoryUsageFile = Path.Combine(data.InstallDirectory, "DirectoryUsage.xml");
			DateTime waitStart = DateTime.Now;
			log.WriteLine("Waiting for file: " + directoryUsageFile);
			log.WriteLine("Start time: " + waitStart.ToLongTimeString());
			TimeSpan waited;
			do
			{
				// The loop always sleeps before it checks, and one more sleep follows it. If the
				// file already exists, this takes 30 s + 30 s = 1 minute. If it never appears, the
				// loop stops after about 30 passes (15 minutes), and the total is about 15.5
				// minutes. The wait runs for the Default and UserExit results. The not-installed
				// case returns before reaching it.
				Thread.Sleep(30000);
				waited = DateTime.Now - waitStart;
				log.WriteLine("Waited {0}:{1}:{2}", waited.Hours, waited.Minutes, waited.Seconds);
			} while (!File.Exists(directoryUsageFile) && waited.TotalMinutes < 15);
			Thread.Sleep(30000);
			#endregion // [Wait For DirectoryUsage.xml]

			log.TraceExit(MethodBase.GetCurrentMethod());
			return result;
		} // LaunchSetup

		private void ProductInstallLoad(object sender, EventArgs e)
		{
			Banner.Title = CalveLorInstaller.IDS_PRODUCTINSTALL_TITLE;
			Banner.Subtitle = CalveLorInstaller.IDS_PRODUCTINSTALL_SUBTITLE;

			LoadAnimation(CalveLorInstaller.animation_installFF);
		}

		private void ProductInstallQueryCancel(object sender, CancelEventArgs e)
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			e.Cancel = true; // Cancel is not allowed during this page

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		}

		private void ProductInstallSetActive(object sender, CancelEventArgs e)
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			// wait cursor
			SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Help);
			EnableAllWizardButtons(false);
			Cursor = Cursors.WaitCursor;

			++ConfigurePagesStep;
			ShowProgress(CalveLorInstaller.IDS_STEP_OF_COUNT, ConfigurePagesStep, ConfigurePagesCount);

			// Install CalveLor Print.. copy files, set accounts and permissions, folders, shortcuts
			if ((data.InstallationMode == GlobalData.InstallMode.Install) ||
			    (data.InstallationMode == GlobalData.InstallMode.Upgrade) ||
			    (data.InstallationMode == GlobalData.InstallMode.Reinstall))
			{
				log.WriteLine("*** Install CalveLor ***");
				try
				{
					// RunWorkerAsync throws InvalidOperationException if the worker is already
					// running. That case is treated as an abnormal end and sent to the remove
					// page.
					productInstallWorker.RunWorkerAsync();
				}
				catch (InvalidOperationException ex)
				{
					log.WriteLine(ex.ToString());
					StatusCode.Instance.Code = StatusCode.Failed;
					data.InstallationMode = GlobalData.InstallMode.Remove;
					SetActivePage("ProductRemove");
				}
			}
			else
			{
				log.WriteLine("This isn't an Install or an Upgrade or a REINSTALL.");
				StatusCode.Instance.Code = StatusCode.Failed;
				SetActivePage("Finish");
			}
			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		}

		private void ProductInstallWizardBack(object sender, WizardPageEventArgs e)
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			e.Cancel = true; // Back is not allowed during this page

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		}

		private void ProductInstallWizardNext(object sender, WizardPageEventArgs e)
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		}

		private void ProductInstallWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_CONFIG);

			SetEnvironmentVariables();
			InstallVisualStudioRedistributables();

			// StandaloneRms and PrintManagerApp skip the account step. All other configurations
			// remove the obsolete accounts before the package runs.
			if ((data.Configuration != GlobalData.Config.StandaloneRms) &&
			    (data.Configuration != GlobalData.Config.PrintManagerApp))
			{
				// Commit accounts now so accts already exist for when we
				// call LaunchSetup. This prevents a deadlock situation.
				CommitAllUserAccounts();
			}
			utils.DeleteOnDemandConversionMessageQueues();
			log.WriteLine("*** Launch Setup Executable ***");
			int setupResult = LaunchSetup(); // Install based on AutoMated Trim Disk user configuration.

			#region Check result of install and abort if appropriate
			// Any result other than Default ends the worker here, so the component steps below run
			// only after the package installed. Every return path sets e.Result to an int, which
			// the completion handler relies on.
			if (setupResult != StatusCode.Success) // Error code, possibly cancel..
			{
				if (setupResult == StatusCode.RebootRequired)
				{
					// Success save for reboot required.
					log.WriteLine("MSI installation requires a reboot.");
					e.Result = StatusCode.Success;
					data.RebootRequired = true;
				}
				else if (setupResult == StatusCode.Canceled)
				{
					log.WriteLine("MSI installation canceled by the user.");
					e.Result = StatusCode.Canceled;
				}
				else
				{
					log.WriteLine("*** Installation Terminated ***");
					log.WriteLine("*** Aborting Installation ***");
					data.InstallationMode = GlobalData.InstallMode.Remove;
					log.WriteLine("ABORT Before end of method.");
					log.TraceExit(MethodBase.GetCurrentMethod());
					e.Result = StatusCode.Failed;
				}
				return;
			}
			#endregion // Check result of install and abort if appropriate

			utils.ConfigureMsdtcSecurity();
			CopyLocalizedFiles();

			// The components differ by configuration. MakeReady gets WSE, printer support, ICC
			// profiles and, for a CMS server, SQL Express. PrintManagerApp gets WSE and printer
			// support. StandaloneRms gets WSE only. Express gets printer support, ICC profiles and
			// the PS Writer driver.
			if (data.Configuration == GlobalData.Config.MakeReady)
			{
				InstallWebServiceEnhancements();
				InstallCommonPrinterSupport();
				InstallIccProfiles();
				if (data.CmsConfiguration == GlobalData.CmsConfig.Server)
				{
					InstallCmsServer();
				}
			}
			else if (data.IsAPrintManagerAppConfig)
			{
				InstallWebServiceEnhancements();
				InstallCommonPrinterSupport();
			}
			else if (data.IsAStandaloneRmsConfig)
			{
				InstallWebServiceEnhancements();
			}
			else if (data.IsAExpressConfig)
			{
				InstallCommonPrinterSupport();
				InstallIccProfiles();
				InstallIGenPrinterDriver();
			}
			else
			{
				log.WriteLine("Indeterminate Configuration Mode in Product Install.");
				log.AddWarningWriteLine("Indeterminate Configuration Mode in Product Install.");
				StatusCode.Instance.Code = StatusCode.Failed;
				e.Result = StatusCode.Failed;
				return;
			}

			#region Cleanup...
			// Remove the Start Menu shortcuts created by program driver
			utils.DeleteItemFromSpecialFolder(@"Obrefen CalveLor Software", Constants.CsidlCommonPrograms);
			int count = 1;
			string shortcutName
				= utils.ReadPrivateProfileString("controller", "shortcut" + count, string.Empty,
				                                 GlobalData.Instance.ControllerIni);
			// Keys are read as shortcut1, shortcut2, and so on until the first missing or empty
			// one. With shortcut1, shortcut2 and shortcut4 present, shortcut4 is never reached.
			while (!String.IsNullOrEmpty(shortcutName))
			{
				utils.DeleteItemFromSpecialFolder(shortcutName, Constants.CsidlCommonPrograms);
				count++;
				shortcutName
					= utils.ReadPrivateProfileString("controller", "shortcut" + count, string.Empty,
					                                 GlobalData.Instance.ControllerIni);
			}

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			e.Result = StatusCode.Success;
			#endregion // Cleanup...
		}

		private void ProductInstallWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			int result;
			if (e.Cancelled)
			{
				// We got a user cancel event
				result = StatusCode.Canceled;
				log.WriteLine("RunWorkerCompleted: Canceled");
			}
			else if (e.Error != null)
			{
				// We got an error
				result = StatusCode.Failed;
				log.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
				log.WriteLine("RunWorkerCompleted: Error: " + e.Error);
			}
			else
			{
				// We finished all the steps successfully
				result = (int)e.Result;
				log.WriteLine("RunWorkerCompleted: Result: " + e.Result);
			}

			// FinalizeWork switches wizard pages, so it must run on the UI thread. BeginInvoke
			// queues it there when this handler arrives on another thread.
			if (InvokeRequired)
			{
				FinalizeWorkDelegate method = FinalizeWork;
				BeginInvoke(method, new object[] { result });
			}
			else
			{
				FinalizeWork(result);
			}
		} // ProductInstallWorkerRunWorkerCompleted

		private void SetEnvironmentVariables()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			ShowStatus(CalveLorInstaller.IDS_INSTALL_ENVIRONMENTVARS);

			#region [BUILD A MACHINE Temp ENVIRONMENT VARIABLE]
			// Both the machine temp folder and SP_TEMP are built from %windir%\temp.
			string sTemp = Environment.GetEnvironmentVariable("windir") + @"\temp";
			try
			{
				// Create TEMP directory
				if (!Directory.Exists(sTemp))
				{
					Directory.CreateDirectory(sTemp);
				}
			}
			catch (Exception ex)
			{
				log.WriteLine("Unable to create temp directory: " + sTemp);
				log.WriteLine(ex.Message);
			}
			#endregion // [BUILD A MACHINE Temp ENVIRONMENT VARIABLE]
			#region [BUILD A MACHINE ENVIRONMENT VARIABLE]
			// Each variable has its own try, so a failure is logged and the remaining variables
			// are still set. Machine-level targets write to the machine environment.
			try // SP_RELEASE
			{
				Environment.SetEnvironmentVariable("SP_RELEASE",
				                                   data.InstallDirectory + @"\Convert",
				                                   EnvironmentVariableTarget.Machine);
			}
			catch (Exception e)
			{
				log.WriteLine("SP_RELEASE: " + e);
			}
			try // SP_TEMP
			{
				Environment.SetEnvironmentVariable("SP_TEMP",
				                                   sTemp,
				                                   EnvironmentVariableTarget.Machine);
			}
			catch (Exception e)
			{
				log.WriteLine("SP_TEMP: " + e);
			}
			try // XE_DATA_PATH
			{
				Environment.SetEnvironmentVariable("XE_DATA_PATH",
				                                   data.InstallDirectory + @"\Data",
				                                   EnvironmentVariableTarget.Machine);
			}
			catch (Exception e)
			{
				log.WriteLine("XE_DATA_PATH: " + e);
			}
			try // XT_RELEASE
			{
				// XT_RELEASE and SP_RELEASE both point at the same Convert folder.
				Environment.SetEnvironmentVariable("XT_RELEASE",
				                                   data.InstallDirectory + @"\Convert",
				                                   EnvironmentVariableTarget.Machine);
			}
			catch (Exception ex)
			{
				log.WriteLine(ex.ToString());
			}
			try // PATH.Machine
			{
				// Get current environment variable value

				string envPathVarValue
					= Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);

				// This has failed from an uninitialized value, so function properly in a null or empty string value
				if (string.IsNullOrEmpty(envPathVarValue))
				{
					envPathVarValue = string.Empty;
				}

				// Machine wide system path variable
				StringBuilder sPath = new StringBuilder(envPathVarValue);
				string sSystemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
				// For an existing "C:\A" and InstallDirectory D:\S, the string passed on is
				// "C:\A;<system>;<windir>;<system>\Wbem;D:\S;D:\S\Convert\bin;D:\S\JRE\bin;D:\S\JRE\bin\Client".
				// When the existing value is empty, it begins with ";".
				sPath.Append(";" + sSystemDir);
				sPath.Append(";" + Environment.GetEnvironmentVariable("windir"));
				sPath.Append(";" + sSystemDir + @"\Wbem");
				sPath.Append(";" + data.InstallDirectory); //2.0 iFax moved Adi.exe to \OnDemand dir.
				sPath.Append(";" + data.InstallDirectory + @"\Convert\bin");
				sPath.Append(";" + data.InstallDirectory + @"\JRE\bin");
				sPath.Append(";" + data.InstallDirectory + @"\JRE\bin\Client");
				Environment.SetEnvironmentVariable("PATH",
				                                   utils.RemoveDupPathsAndStrip(sPath.ToString(), string.Empty),
				                                   EnvironmentVariableTarget.Machine);
			}
			catch (Exception e)
			{
				log.WriteLine(e.ToString());
			}
			try // PATH.User
			{
				// Get current environment variable value
				string envPathVarValue
					= Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);

				// This has failed from null reference value in certain configurations...
				if (string.IsNullOrEmpty(envPathVarValue))
				{
					log.WriteLine("PATH.User: No user path.");
				}
				else
				{
					Environment.SetEnvironmentVariable("PATH",
					                                   utils.RemoveDupPathsAndStrip(envPathVarValue, data.InstallDirectory),
					                                   EnvironmentVariableTarget.User);
				}
			}
			catch (Exception e)
			{
				log.WriteLine("PATH.User: " + e);
			}
			try // CTKTOP
			{
				Environment.SetEnvironmentVariable("CTKTOP",
				                                   data.InstallDirectory + @"\ctk",
				                                   EnvironmentVariableTarget.Machine);
			}
			catch (Exception ex)
			{
				log.WriteLine(ex.ToString());
			}
			#endregion // [BUILD A MACHINE ENVIRONMENT VARIABLE]

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code
		}

		private bool SqlExpress2005IsInstalled()
		{
			#region Debug Code
			log.TraceEnter(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			int result = -1;
			try
			{
				result = NativeMethods.MsiQueryProductState("{B0F9497C-52B4-4686-8E73-74D866BBDF59}");
				string displayText = result == Constants.InstallStateDefault
				                     	? "Default - Installed for the current user."
				                     	: "Not installed or error";
				log.WriteLine("Install state {0} {1}.", result, displayText);
			}
			catch (Exception ex)
			{
				log.WriteLine(ex.Message);
				log.WriteLine(ex.ToString());

				result = -1;
				log.WriteLine("ERROR Install state {0}.", result);
			}

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			// Only state 5 counts as installed. Any exception reports false, so SQL Express 2016
			// is then considered for install.
			return result == Constants.InstallStateDefault;
		} // SqlExpress2005IsInstalled

		private bool SqlExpress2016IsInstalled()
		{
			#region Debug Code

			log.TraceEnter(MethodBase.GetCurrentMethod());

			#endregion

			// SQLEXPRWT_x64_ENU.exe does not yeild a conformed installed state via Windows Installer.
			// Have to directly query the registry to find if a SQL CCMDATABASE has been installed.
			// Make sure the exact CCMDATABASE instance as we don't want to install and mix instances
			// if the customer may already have a non-FF SQL instance running on the machine.

			bool result = false;
			try
			{
				#region [Check the registry for the existence of 'CCMDATABASE]

				// Check object name and image path to confirm there is the expected instance onboard.
				string objectName =
					utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\MSSQL$CCMDATABASE",
										   "ObjectName", "NotFound") as string;
				log.WriteLine("Instance Object Name {0}.", objectName);

				string imagePath =
					utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\MSSQL$CCMDATABASE", 
											"ImagePath", "NotFound") as string;
				log.WriteLine("Instance Image Path {0}.", imagePath);

				// Both values must name the CCMDATABASE instance, and the match is case-sensitive.
				// The "NotFound" default keeps Contains from running on null when a value is
				// absent. A value that is not a string still yields null, and the catch then
				// reports false.
				result = objectName.Contains(@"MSSQL$CCMDATABASE") && imagePath.Contains(@"MSSQL13.CCMDATABASE");
				log.WriteLine("Instance Found = {0}.", result);

				#endregion
			}
			catch (Exception ex)
			{
				log.WriteLine(ex.Message);
				log.WriteLine(ex.ToString());

				result = false;
				log.WriteLine("ERROR Install state not determined.");
			}

			#region Debug Code
			log.TraceExit(MethodBase.GetCurrentMethod());
			#endregion // Debug Code

			return result;
		} // SqlExpress2016IsInstalled

		#endregion // Methods
		#region Constructors
		public ProductInstall()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		#endregion // Constructors
	}
}
