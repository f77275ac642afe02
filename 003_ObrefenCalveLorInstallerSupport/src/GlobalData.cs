/*
 * Holds the installer's shared settings in one lazily created instance. The settings move between
 * memory, a controller XML file, a flat .config-style file and a log by reflecting over the
 * class's own fields. The private constructor detects the Windows version and edition through
 * native calls and points the controller ini path next to the running assembly. SaveToXml writes
 * one element per field, keyed by the field's name. RestoreFromXml reads those elements back,
 * copies the loaded configuration and version into the previous-value fields, and then detects the
 * OS again. Because the stored keys are the field names, renaming, adding or retyping a field
 * changes the file format, and fields whose names contain "password" are masked in dumps and left
 * out of both written files.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Messaging;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Environment=System.Environment;
using Exception=System.Exception;
using FileAccess=System.IO.FileAccess;
using FileNotFoundException=System.IO.FileNotFoundException;


namespace Obrefen.CalveLor.Installer.Support
{
	/// <summary>
	/// Binary serialization leaves out the static instance field and the FileVersionInfo property's
	/// field marked [field: NonSerialized]; every other instance field is included.
	/// </summary>
	[Serializable]
	public sealed class GlobalData
	{

		/// <summary>
		/// InitOperatingSystemValues picks from Windows8, Server2012, Windows10, Server2016 and
		/// None when it fills windowsProduct.
		/// </summary>
		public enum WindowsProduct
		{
			None	  = 0,
			Windows8  = 620,
			Windows10 = 700,
			Server2012 = 621,
			Server2016 = 701,
			Vista64bit = 600,
			Server2008 = 601,
		}


		/// <summary>
		/// SaveToXml stores these members by number, and RestoreFromXml parses that number with
		/// XmlConvert.ToInt32, so changing a member's value changes what files already written will
		/// load as.
		/// </summary>
		public enum Config
		{
			None				= 0,
			MakeReady			= 1000,
			Express				= 1140,
			PrintManagerApp		= 1260,
			StandaloneRms		= 1280,
		}


		/// <summary>
		/// Definition of the product configuration in relation to CMS
		/// </summary>
		public enum CmsConfig
		{
			None = 0,
			Server = 3000,
			Client = 3020,
		}


		/// <summary>
		/// Definition of the mode of the installer: install, upgrade and remove.
		/// </summary>
		public enum InstallMode
		{
			/// <summary>
			/// Stored numerically in the controller XML like the other enums; installationMode
			/// starts as Install until it is set or restored.
			/// </summary>
			Abort		= 1080,
			Install		= 1000,
			Reinstall	= 1100,
			Remove		= 1040,
			Upgrade		= 1020,
		}


		/// <summary>
		/// Definition of the machine mode before the install
		/// </summary>
		public enum ControlMode
		{
			/// <summary>
			/// controllerMode defaults to Normal; its number is what SaveToXml writes and
			/// RestoreFromXml reads back.
			/// </summary>
			Normal      = 1000,
			Rebooting	= 1041,
			Restarting	= 1042,
		}


		/// <summary>
		/// Industry selections available for user during installation
		/// </summary>
		[FlagsAttribute]
		public enum IndustrySelections
		{
			/// <summary>
			/// Each member occupies its own hex digit, so several can be combined: Generic | Legal
			/// is 0x101, which SaveToXml writes as the integer 257.
			/// </summary>
			None        = 0x00000000,
			Generic     = 0x00000001,
			PreK12      = 0x00000010,
			Legal       = 0x00000100,
			QuickPrinter= 0x00001000,
		}


		#region Volatile Data

		/// <summary>
		/// Volatile so the double-checked lock in Instance never hands out a reference before the
		/// constructor has finished.
		/// </summary>
		[NonSerialized()] private static volatile GlobalData instance;
		/// <summary>
		/// Lock object used only by Instance to serialize first-time construction.
		/// </summary>
		private static readonly object SyncRoot = new Object();
		/// <summary>
		/// Used only by Encrypt as the RC2 key; Vector below is its IV.
		/// </summary>
		private static readonly byte[] Key = { 0, 0, 0, 0, 0, 0 };
		private static readonly byte[] Vector = { 0, 0, 0, 0, 0, 0, 0, 0 };

		/// <summary>
		/// The instance fields from here on are the ones the reflection-based save, restore, dump
		/// and copy routines walk.
		/// </summary>
		private bool remoteJobManagerClientRequested;
		private bool remoteSubmissionClientRequested;
		/// <summary>
		/// This name is the XML element key for the industry selections, so renaming it orphans
		/// values already saved under the old name.
		/// </summary>
		private IndustrySelections templageSelections;
		

		#endregion


		#region Non-volatile Data

		private readonly string authorizationServiceInstallDirectory =
			Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
						 @"Obrefen\CalveLor Authorization Service"));

		/// <summary>
		/// Default file for SaveToXml and RestoreFromXml; being static, it is also among the fields
		/// those two methods enumerate.
		/// </summary>
		private static readonly string ControllerXmlFilePath =
			Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
						 @"Obrefen\CalveLor\Install\Controller.xml"));

		private static readonly string FixedDirectoryPath =
			Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
						 @"Obrefen\CalveLor"));

		private static readonly string InstallerFilesDirectoryPath =
		Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
					 @"Obrefen\CalveLor\Install"));

		/// <summary>
		/// Constants are static fields, so SaveToXml's static scan writes this one too.
		/// </summary>
		private const string UpgradeBackupDirectoryFolderName = "UpgradeBackupDirectory";

		/// <summary>
		/// Built from the static FixedDirectoryPath, which is initialized before any instance
		/// exists.
		/// </summary>
		private readonly string logsDirectory = Path.Combine(FixedDirectoryPath, @"Logs");

		#endregion


		#region Persistent Non-configuration settings

		/// <summary>
		/// Each field below is written to and read from the controller XML under its own name, so a
		/// field's name is its stored key.
		/// </summary>
		private bool acrobatRequired;
		private string cmsDatabasePassword = string.Empty;
		private string cmsProxyPassword = string.Empty;
		private string cmsProxyServer = string.Empty;
		private string cmsProxyUserName = string.Empty;
		/// <summary>
		/// Defaults to the loopback address until set or restored.
		/// </summary>
		private string cmsServerAddress = "127.0.0.1";
		private CmsConfig cmsConfiguration;
		private bool cmsRemoveDatabase;
		private string controllerIniFile = string.Empty;
		private ControlMode controllerMode = ControlMode.Normal;
		private Config configuration = Config.None;
		private bool cpaCpsPackageRemove;
		/// <summary>
		/// CpsInstallDirectory derives a sibling folder from the parent of this path, so changing
		/// it moves both locations.
		/// </summary>
		private string cpaInstallDirectory = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Obrefen\CalveLor\Common Printer Administration"));
		/// <summary>
		/// First of three candidate default paths (E:, then D:, then C:), exposed as DefaultPath01
		/// to DefaultPath03.
		/// </summary>
		private string firstDefaultPath = @"E:\Obrefen\CalveLor";
		/// <summary>
		/// Kept as a string, not a bool, so it round-trips through the string branch of
		/// RestoreFromXml.
		/// </summary>
		private string hideHighSecurity = "0";
		private string installDirectory = string.Empty;
		private InstallMode installationMode = InstallMode.Install;
		private string installationSourceDirectory = string.Empty;
		private string installationTempDirectory = string.Empty;
		private string installerStaging = @"C:\InstallerTempStaging";
		private bool makereadyWithIis = true;
		/// <summary>
		/// Drive root string; the property comment expects values from C: through Z:.
		/// </summary>
		private string oracleDrive = @"C:\";
		/// <summary>
		/// Has no setter; RestoreFromXml overwrites it with whatever configuration held once the
		/// file was loaded.
		/// </summary>
		private Config previousConfiguration = Config.None;
		private string previousClientNewRepositoryValue = string.Empty;
		private string previousVersion = string.Empty;
		private string productInstallerName = string.Empty;
		private string productName = string.Empty;
		private bool rebootRequired;
		/// <summary>
		/// The backup folder sits directly under the root of the drive holding the fixed directory;
		/// a fixed directory under C:\ puts it at C:\ plus the literal folder name.
		/// </summary>
		private string reinstallBackupDirectory = Path.Combine(Path.GetPathRoot(FixedDirectoryPath), @"CalveLorReinstallBackup");
		private string resourceCulture = string.Empty;
		private string secondDefaultPath = @"D:\Obrefen\CalveLor";
		/// <summary>
		/// An int, so RestoreFromXml parses it with XmlConvert.ToInt32.
		/// </summary>
		private int sharePointRequested;
		private bool tapeToolOption = true;
		private string thirdDefaultPath = @"C:\Obrefen\CalveLor";
		private string version = string.Empty;
		private WindowsProduct windowsProduct = WindowsProduct.None;
		private string windowsName = string.Empty;
		private string windowsEdition = string.Empty;
		/// <summary>
		/// The name must keep "password" in it; that substring alone keeps the value out of both
		/// written files and masks it in dumps.
		/// </summary>
		private string xdlAdminAccountPassword = string.Empty;

		/// <summary>
		/// Both constants are also written by SaveToXml because GetFields with BindingFlags.Static
		/// returns constant fields; restoring them fails and is logged per field.
		/// </summary>
		private const string AdminAccountName = "XDL_ADMIN";
		private const string CmsDatabaseUserName = "sa";
		#endregion


		/// <summary>
		/// Only Instance calls this. OS detection runs first, and the ini path is then placed
		/// beside the executing assembly by plain string concatenation.
		/// </summary>
		private GlobalData()
		{
			InitOperatingSystemValues();
			controllerIniFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\controller.ini";
		}

 
		#region Properties

		/// <summary>
		/// Returns an empty string instead of a path when the windir environment variable is
		/// missing.
		/// </summary>
		public static string CmsCrapiIni
		{
			get
			{
				string windirPath = System.Environment.GetEnvironmentVariable("windir");
				return windirPath != null ? Path.Combine(windirPath, @"CRApi.ini") : string.Empty;
			}
		}
		public static string CmsServerIni
		{
			get
			{
				string windirPath = System.Environment.GetEnvironmentVariable("windir");
				return windirPath != null ? Path.Combine(windirPath, @"CCmsvr.ini") : string.Empty;
			}
		}


		/// <summary>
		/// Double-checked locking: the first test avoids taking the lock once the instance exists,
		/// and the second test stops two threads that both saw null from each building an instance.
		/// </summary>
		public static GlobalData Instance
		{
			get
			{
				if (instance == null)
				{
					lock (SyncRoot)
					{
					    if (instance == null)
						{  
         	  				instance = new GlobalData();
						}
		   			}
				}
				return instance;
			}
		}


		public bool AcrobatRequired
		{
			get
			{
				return acrobatRequired;
			}
			set
			{
				acrobatRequired = value;
			}
		}


		[field: NonSerialized]
		public FileVersionInfo AcrobatVersionFound
		{
			get;
			set;
		}


		public string AuthorizationServiceInstallDirectory
		{
			get
			{
				return authorizationServiceInstallDirectory;
			}
		}


		public bool BootstrapRetrofitMode
		{
			get;
			set;
		}


		/// <summary>
		/// Production of CmsConfig
		/// </summary>
		public CmsConfig CmsConfiguration
		{
			get
			{
				return cmsConfiguration;
			}
			set
			{
				cmsConfiguration = value;
			}
		}


		/// <summary>
		/// Database Password for CMS server and client configurations
		/// </summary>
		public string CmsDbPassword
		{
			get
			{
				return cmsDatabasePassword;
			}
			set
			{
				cmsDatabasePassword = value;
			}
		}


		/// <summary>
		/// Always returns the fixed database user constant; it cannot be changed or restored from a
		/// file.
		/// </summary>
		public string CmsDbUserName
		{
			get
			{
				return CmsDatabaseUserName;
			}
		}


		public string CmsProxyPassword
		{
			get
			{
				return cmsProxyPassword;
			}
			set
			{
				cmsProxyPassword = value;
			}
		}


		public string CmsProxyServer
		{
			get
			{
				return cmsProxyServer;
			}
			set
			{
				cmsProxyServer = value;
			}
		}


		public string CmsProxyUserName
		{
			get
			{
				return cmsProxyUserName;
			}
			set
			{
				cmsProxyUserName = value;
			}
		}


		public bool CmsRemoveDatabase
		{
			get
			{
				return cmsRemoveDatabase;
			}
			set
			{
				cmsRemoveDatabase = value;
			}
		}


		public string CmsServerAddress
		{
			get
			{
				return cmsServerAddress;
			}
			set
			{
				cmsServerAddress = value;
			}
		}

		public Config Configuration
		{
			get
			{
				return configuration;
			}
			set
			{
				configuration = value;
			}
		}


		public string ConfigurationString
		{
			get;
			set;
		}


		/// <summary>
		/// The setter replaces the default path the constructor built beside the assembly.
		/// </summary>
		public string ControllerIni
		{
			get
			{
				return controllerIniFile;
			}
			set
			{
				controllerIniFile = value;
			}
		}


		public ControlMode ControllerMode
		{
			get
			{
				return controllerMode;
			}
			set
			{
				controllerMode = value;
			}
		}


		public string ControllerXmlFile
		{
			get
			{
				return ControllerXmlFilePath;
			}
		}


		public bool CpaCpsRemove
		{
			get
			{
				return cpaCpsPackageRemove;
			}
			set
			{
				cpaCpsPackageRemove = value;
			}
		}


		public string CpaInstallDirectory 
		{
			get
			{
				return cpaInstallDirectory;
			}
			set
			{
				cpaInstallDirectory = value;
			}
		}


		public string CpsInstallDirectory 
		{
			get
			{
				// Takes the parent of cpaInstallDirectory and appends the literal folder name, so
				// "X:\A\B" yields "X:\A\" plus that name. When the parent is null (a root path),
				// the fixed c: fallback is used instead.
				return Path.Combine(Path.GetDirectoryName(cpaInstallDirectory) ?? @"c:\Obrefen", "Common Printer Status Tool");
			}
		}


		/// <summary>
		/// DefaultPath01 to DefaultPath03 map to the first, second and third default path fields in
		/// that order.
		/// </summary>
		public string DefaultPath01
		{
			get
			{
				return firstDefaultPath;
			}
			set
			{
				firstDefaultPath = value;
			}
		}


		public string DefaultPath02
		{
			get
			{
				return secondDefaultPath;
			}
			set
			{
				secondDefaultPath = value;
			}
		}


		public string DefaultPath03
		{
			get
			{
				return thirdDefaultPath;
			}
			set
			{
				thirdDefaultPath = value;
			}
		}


		public string DiskFolder
		{
			get;
			set;
		}


		public string DiskMarker
		{
			get;
			set;
		}


		public string FixedDirectory
		{
			get
			{
				return FixedDirectoryPath;
			}
		}


		public string HideHighSecurity
		{
			get
			{
				return hideHighSecurity;
			}
			set
			{
				hideHighSecurity = value;
			}
		}


		public string InstallDirectory
		{
			get
			{
				return installDirectory;
			}
			set
			{
				installDirectory = value;
			}
		}


		public InstallMode InstallationMode
		{
			get
			{
				return installationMode;
			}
			set
			{
				installationMode = value;
			}
		}


		public string InstallationSourceDirectory
		{
			get
			{
				return installationSourceDirectory;
			}
			set
			{
				// A bare drive such as "D:" becomes "D:\". Without the trailing separator,
				// SupportDirectory would combine to the drive-relative "D:Support" instead of
				// "D:\Support". Other values are stored unchanged, and a null value throws at
				// EndsWith.
				installationSourceDirectory = value.EndsWith(":", StringComparison.OrdinalIgnoreCase) ? value.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar : value;
			}
		}


		public string InstallationTempDirectory
		{
			get
			{
				return installationTempDirectory;
			}
			set
			{
				installationTempDirectory = value;
			}
		}


		public string InstallerFilesDirectory
		{
			get
			{
				return InstallerFilesDirectoryPath;
			}
		}


		/// <summary>
		/// The IsA* properties each compare the current configuration with one Config member;
		/// PreviousConfiguration is not consulted.
		/// </summary>
		public bool IsAExpressConfig
		{
			get
			{
				return configuration == Config.Express;
			}
		}


		public bool IsAMakereadyConfig
		{
			get
			{
				return configuration == Config.MakeReady;
			}
		}


		public bool IsAPrintManagerAppConfig
		{
			get
			{
				return configuration == Config.PrintManagerApp;
			}
		}


		public bool IsAStandaloneRmsConfig
		{
			get
			{
				return configuration == Config.StandaloneRms;
			}
		}


		/// <summary>
		/// This getter has side effects. If an ini file sits beside the assembly, it reads the
		/// support folder from section PATCHTOOL, key LocalSupportFolder, into a 1024-character
		/// buffer; otherwise it uses the built-in default. The folder is then placed under the root
		/// of InstallDirectory and recorded in the registry before being returned.
		/// </summary>
		public string LocalSupportDirectory
		{
			get
			{
				var temp = new StringBuilder(string.Empty, 1024);
				string localSupportIniFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "PatchTool.ini");
				if (File.Exists(localSupportIniFilePath))
				{
					NativeMethods.GetPrivateProfileString("PATCHTOOL", "LocalSupportFolder", @"Obrefen\CalveLor\Support", temp, 1024, localSupportIniFilePath);
				}
				else
				{
					temp = new StringBuilder(@"Obrefen\CalveLor\Support");
				}
				// The folder is placed on the same drive as InstallDirectory, with C:\ used when
				// the path root comes back null.
				string supportFolderPath = Path.Combine(Path.GetPathRoot(InstallDirectory) ?? @"C:\", temp.ToString());

                try
                {
                    // The registry write is best effort: whether CreateSubKey succeeds, returns
                    // null or throws, the caller gets the same path.
                    RegistryKey HKRSoftTmp = Registry.LocalMachine.CreateSubKey("Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation");
                    if (HKRSoftTmp != null)
                    {
                        HKRSoftTmp.SetValue("LocalSupportDir", supportFolderPath);
                        HKRSoftTmp.Close();
                    }
                }
                catch
                {
                    return supportFolderPath;
                }

				return supportFolderPath;
			}
		}


		public string LogsDirectory
		{
			get
			{
				return logsDirectory;
			}
		}


		public bool MakereadyWithIis
		{
			get
			{
				return makereadyWithIis;
			}
			set
			{
				makereadyWithIis = value;
			}
		}


		/// @brief Production accessor for the numerical representation of the Windows operating system found
		public WindowsProduct OperatingSystem
		{
			get
			{
				return windowsProduct;
			}
		}


		public string OperatingSystemEdition
		{
			get
			{
				return windowsEdition;
			}
		}


		public string OperatingSystemName
		{
			get
			{
				return windowsName;
			}
		}


		/// <summary>
		/// \C: through \Z:
		/// </summary>
		public string OracleDrive
		{
			get
			{
				return oracleDrive;
			}
			set
			{
				oracleDrive = value;
			}
		}


		public string PreviousClientNewRepositoryValue
		{
			get
			{
				return previousClientNewRepositoryValue;
			}
			set
			{
				previousClientNewRepositoryValue = value;
			}
		}
		

		/// <summary>
		/// Read-only; it reflects the configuration loaded by the last RestoreFromXml call.
		/// </summary>
		public Config PreviousConfiguration
		{
			get
			{
				return previousConfiguration;
			}
		}


		public string PreviousVersion
		{
			get
			{
				return previousVersion;
			}
			set
			{
				previousVersion = value;
			}
		}


		public string ProductInstallerName
		{
			get
			{
				return productInstallerName;
			}
			set
			{
				productInstallerName = value;
			}
		}


		public string ProductName
		{
			get
			{
				return productName;
			}
			set
			{
				productName = value;
			}
		}


		public bool RebootRequired
		{
			get
			{
				return rebootRequired;
			}
			set
			{
				rebootRequired = value;
			}
		}


		public string ReinstallBackupDirectory
		{
			get
			{
				return reinstallBackupDirectory;
			}
			set
			{
				reinstallBackupDirectory = value;
			}
		}


		public bool RemoteJobManagerClientRequested
		{
			get
			{
				return remoteJobManagerClientRequested;
			}
			set
			{
				remoteJobManagerClientRequested = value;
			}
		}


		public bool RemoteSubmissionClientRequested
		{
			get
			{
				return remoteSubmissionClientRequested;
			}
			set
			{
				remoteSubmissionClientRequested = value;
			}
		}


		public string ResourceCulture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}


		public int SharePointFound
		{
			get
			{
				return sharePointRequested;
			}
			set
			{
				sharePointRequested = value;
			}
		}


		public string StagingArea
		{
			get
			{
				return installerStaging;
			}
			set
			{
				installerStaging = value;
			}
		}


		/// <summary>
		/// Combines with installationSourceDirectory as it stands; an empty source gives the
		/// relative path "Support".
		/// </summary>
		public string SupportDirectory
		{
			get
			{
				return Path.Combine(installationSourceDirectory, @"Support");
			}
		}


		public bool TapeToolOption
		{
			get
			{
				return tapeToolOption;
			}
			set
			{
				tapeToolOption = value;
			}
		}


		/// <summary>
		/// Informa of which industries were selected.
		/// </summary>
		/// <value>Each industry can have its bit active.</value>
		public IndustrySelections TemplateSelections
		{
			get
			{
				return templageSelections;
			}
			set
			{
				templageSelections = value;
			}
		}


		public bool UnattendedMode
		{
			get;
			set;
		}


		public string UpgradeBackupDirectoryName
		{
			get
			{
				return UpgradeBackupDirectoryFolderName;
			}
		}


		public string Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}


		public string XdlAdminAccountName
		{
			get
			{
				return AdminAccountName;
			}
		}


		public string XdlAdminAccountPassword
		{
			get
			{
				return xdlAdminAccountPassword;
			}
			set
			{
				xdlAdminAccountPassword = value;
			}
		}

		#endregion


		/// <summary>
		/// Copies every non-public instance field, which covers all instance fields here, from
		/// newData into this instance by reflection. The copy is shallow, so reference-type values
		/// are shared, and a null newData makes GetValue throw.
		/// </summary>
		public void CopyValues(GlobalData newData)
		{
			Type t = typeof(GlobalData);
			FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

			foreach (FieldInfo field in fields)
			{
				field.SetValue(this, field.GetValue(newData));
			}
		}


		/// <summary>
		/// Writes instance fields to the log sorted by name ignoring case, skipping names that
		/// contain "_". For example, installationMode set to Upgrade logs "installationMode = 1020"
		/// and then "installationModeTxt = Upgrade". A failure on one field is logged as INFO and
		/// the loop goes on.
		/// </summary>
		public void DumpGlobalData(InstallerLog someLog)
		{
			// A null log is replaced by a new one, so callers may pass null.
			InstallerLog tempLog = someLog ?? new InstallerLog("GlobalData");

			tempLog.WriteLine();
			tempLog.SeparatorLine();
			tempLog.WriteLine("Begin Dump: GlobalData");

			try 
			{
				Type t = typeof(GlobalData);
			
				FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				SortFieldInfo(ref fields);

				for (int i = 0; i < fields.Length; i++)
				{
					if (!fields[i].Name.Contains("_"))
					{
						try
						{
							// Password fields are masked when set; when null, nothing at all is
							// logged for them.
							if (fields[i].Name.ToUpperInvariant().Contains("PASSWORD"))
							{
								if (fields[i].GetValue(this) != null)
								{
									tempLog.WriteLine("  {0} = {1}",
													 fields[i].Name, "********");
								}
							}
							else if (fields[i].FieldType.IsEnum)
							{
								tempLog.WriteLine("  {0} = {1}", fields[i].Name, (int) fields[i].GetValue(this));
								tempLog.WriteLine("  {0} = {1}", fields[i].Name + "Txt", fields[i].GetValue(this));
							}
							else
							{
								tempLog.WriteLine("  {0} = {1}", fields[i].Name, fields[i].GetValue(this));
							}
						}
						catch (Exception e)
						{
							tempLog.WriteLine("INFO: {0}", e.Message);
						}
					}
				}
			}
			catch(Exception e)
			{
				tempLog.WriteLine("FieldAccessException : {0}", e.Message);
			}

			tempLog.WriteLine("End Dump: GlobalData");
			tempLog.SeparatorLine();
			tempLog.WriteLine();
		}


		//This function encrypts a plain text string and returns the result Base64 encoded...
		public string EncodeValue(string clearText)
		{
			// Returns the Base64 of Encrypt's bytes, or an empty string if anything throws.
			// Because Encrypt returns one zero byte on its own failures, such input usually comes
			// back as "AA==" rather than empty.
			string encodedText;
			try
			{
				byte[] toEncodeBytes = Encrypt(clearText);
				encodedText = Convert.ToBase64String(toEncodeBytes);
			}
			catch
			{
				encodedText = string.Empty;
			}
			return encodedText;
		}


		public void RestoreFromXml(InstallerLog applicationLog)
		{
			// Restores from the default controller XML under the install folder.
			RestoreFromXml(applicationLog, ControllerXmlFilePath);
		}


		/// <summary>
		/// Loads the file with no XmlResolver, so external resources are not resolved. Each field,
		/// static ones included, is then matched by name under installer/data, and its value child
		/// is converted according to the field's type. A conversion failure is logged and leaves
		/// that field's earlier value in place. A missing file changes nothing except the OS values
		/// detected at the end.
		/// </summary>
		public void RestoreFromXml(InstallerLog applicationLog, string xmlFile)
		{
			InstallerLog tempLog = applicationLog ?? new InstallerLog("GlobalData.ReadXml");

			tempLog.TraceEnter(MethodInfo.GetCurrentMethod());
			tempLog.WriteLine("File: " + xmlFile);

			if (File.Exists(xmlFile))
			{
				try
				{
					XmlDocument customConfig = new XmlDocument { XmlResolver = null };
					customConfig.Load(xmlFile);
					
					Type t = typeof(GlobalData);
					FieldInfo[] fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance);
					SortFieldInfo(ref fields);

					for (int i = 0; i < fields.Length; i++)
					{
						try
						{
							// Falls back to an element name with a leading underscore; SaveToXml
							// itself never writes names containing "_".
							XmlNode node = customConfig.SelectSingleNode("installer/data/" + fields[i].Name) ??
										   customConfig.SelectSingleNode("installer/data/_" + fields[i].Name);
							XmlNode value = null;
							if (node != null)
							{
								value = node.SelectSingleNode("value");
							}
							if (value != null)
							{
								if (fields[i].FieldType == typeof (string))
								{
									fields[i].SetValue(this, value.InnerText);
									tempLog.WriteLine("  Restore: {0} = {1}", fields[i].Name, fields[i].GetValue(this));
								}
								else if (fields[i].FieldType == typeof (bool))
								{
									// XmlConvert accepts "true", "false", "1" and "0" after
									// trimming whitespace; anything else throws and is logged for
									// this field.
									fields[i].SetValue(this, XmlConvert.ToBoolean(value.InnerText));
									tempLog.WriteLine("  Restore: {0} = {1}", fields[i].Name, fields[i].GetValue(this));
								}
								else if (fields[i].FieldType.IsEnum || fields[i].FieldType == typeof (int))
								{
									// Enums are restored from their saved number; a value of 1140
									// for configuration becomes Config.Express.
									fields[i].SetValue(this, XmlConvert.ToInt32(value.InnerText));
									tempLog.WriteLine("  Restore: {0} = {1}", fields[i].Name, fields[i].GetValue(this));
								}
								else if (fields[i].FieldType == typeof (long))
								{
									fields[i].SetValue(this, XmlConvert.ToInt64(value.InnerText));
									tempLog.WriteLine("  Restore: {0} = {1}", fields[i].Name, fields[i].GetValue(this));
								}
								else if (fields[i].Name.Equals("scannerSelection", StringComparison.OrdinalIgnoreCase) ||
										 fields[i].Name.Equals("_scannerSelection", StringComparison.OrdinalIgnoreCase))
								{
									tempLog.WriteLine("  Skipping scanner information.");
								}
								else if (fields[i].FieldType != typeof (byte[]))
								{
									tempLog.WriteLine("  Unknown: {0}", fields[i].Name);
								}
							}
						}
						catch (Exception e)
						{
							tempLog.WriteLine("  Info   : " + fields[i].Name + " : " + e.Message);
						}
					}

					// Runs only after a successful load, so a file without a configuration element
					// copies whatever configuration already held.
					previousConfiguration = configuration;
					previousVersion = version;
				}
				catch (Exception e)
				{
					tempLog.WriteLine("  Info: Exception loading GlobalData from XML");
					tempLog.WriteLine(e.ToString());
				}
			}
			else
			{
				tempLog.WriteLine("INF: Controller XML file was not found");
			}

			// Runs even when the file is missing or fails to load, so the current machine's OS
			// values always replace any restored windows fields.
			InitOperatingSystemValues();
			tempLog.TraceExit(MethodInfo.GetCurrentMethod());
		}


		/// @brief Stores selected data in the Controller.xml file.  The controller.xml is located in the Install folder of the fixed directory.
		/// @return none
		public void SaveToXml(InstallerLog applicationLog, InstallerUtils utilities)
		{
			// Public entry point; it always writes to the default controller XML path.
			SaveToXml(applicationLog, utilities, ControllerXmlFilePath);
		}


		/// <summary>
		/// Writes the instance fields to the given .config file.
		/// </summary>
		public void WriteConfigFileForFx(string configFile, InstallerLog applicationLog)
		{
			// Writes a UTF-16, indented file with a PRODUCT root carrying name, mode and config
			// attributes, and one data element per instance field inside DATALIST. Fields are in
			// GetFields order, unsorted, unlike SaveToXml. Enums appear twice, numeric and then as
			// text under a "Txt" suffix.
			UnicodeEncoding encoding = new UnicodeEncoding();
			XmlTextWriter textWriter = new XmlTextWriter(configFile, encoding) {Formatting = Formatting.Indented};
			
			textWriter.WriteStartDocument();
			textWriter.WriteComment("CalveLor® Digital Workflow Collection Installer");
			textWriter.WriteComment("Configuration File for Brilanix Obrefen Installer Utilities.");
			textWriter.WriteStartElement("PRODUCT");
			textWriter.WriteAttributeString("name", ProductName);
			textWriter.WriteAttributeString("installmode", InstallationMode.ToString());
			textWriter.WriteAttributeString("controllermode", ControllerMode.ToString());
			textWriter.WriteAttributeString("config", Configuration.ToString());
			textWriter.WriteStartElement("DATALIST");
			Type t = typeof(GlobalData);
			FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			for (int i = 0; i < fields.Length; i++)
			{
				try
				{
					// Password fields are skipped before any element is opened, so skipping leaves
					// the XML balanced.
					if (fields[i].Name.ToUpperInvariant().Contains("PASSWORD"))
					{
						continue;
					}

					if (fields[i].FieldType.IsEnum)
					{
						textWriter.WriteStartElement("data");
						textWriter.WriteAttributeString("name", fields[i].Name);
						// Invariant culture keeps the number free of locale formatting.
						textWriter.WriteAttributeString("innerText", ((int) fields[i].GetValue(this)).ToString(CultureInfo.InvariantCulture));
						textWriter.WriteEndElement();
						textWriter.WriteStartElement("data");
						textWriter.WriteAttributeString("name", fields[i].Name + "Txt");
						textWriter.WriteAttributeString("innerText", fields[i].GetValue(this).ToString());
						textWriter.WriteEndElement();
					}
					else
					{
						textWriter.WriteStartElement("data");
						textWriter.WriteAttributeString("name", fields[i].Name);
						textWriter.WriteAttributeString("innerText", fields[i].GetValue(this).ToString());
						textWriter.WriteEndElement();
					}
				}
				catch (Exception e)
				{
					// Any exception in this try comes after WriteStartElement, so this closes the
					// half-written data element. A null value such as an unset ConfigurationString
					// ends up as an element with a name but no innerText.
					textWriter.WriteEndElement();
					applicationLog.WriteLine("INFO: {0}: {1}", fields[i].Name, e.ToString());
				}
			}

			// Closes DATALIST and then PRODUCT, in that order.
			textWriter.WriteEndElement();
			textWriter.WriteEndElement();
			textWriter.WriteEndDocument();
			textWriter.Flush();
			textWriter.Close();
		}

		/// <summary>
		/// Maps the product-type code from GetProductInfo to an edition label, so 48 gives
		/// "Professional". Several codes map to "Not supported", and any code not listed returns
		/// "Unknown: " followed by the number, for example "Unknown: 200".
		/// </summary>
		static string ConvertToEditionNameString(uint productType)
		{
			switch (productType)
			{
				case 6:
					return "Business";
				case 16:
					return "Business N";
				case 18:
					return "HPC Edition";
				case 64:
					return "Server Hyper Core V";
				case 101:
					return "Windows 8";
				case 98:
					return "Windows 8 N";
				case 99:
					return "Windows 8 China";
				case 100:
					return "Windows 8 Single Language";
				case 80:
					return "Server Datacenter (evaluation installation)";
				case 8:
					return "Server Datacenter (full installation)";
				case 12:
					return "Server Datacenter (core installation)";
				case 39:
					return "Server Datacenter without Hyper-V (core installation)";
				case 37:
					return "Server Datacenter without Hyper-V (full installation)";
				case 4:
					return "Enterprise";
				case 70:
					return "Not supported";
				case 84:
					return "Enterprise N (evaluation installation)";
				case 27:
					return "Enterprise N";
				case 72:
					return "Server Enterprise (evaluation installation)";
				case 10:
					return "Server Enterprise (full installation)";
				case 14:
					return "Server Enterprise (core installation)";
				case 41:
					return "Server Enterprise without Hyper-V (core installation)";
				case 15:
					return "Server Enterprise for Itanium-based Systems";
				case 38:
					return "Server Enterprise without Hyper-V (full installation)";
				case 59:
					return "Windows Essential Server Solution Management";
				case 60:
					return "Windows Essential Server Solution Additional";
				case 61:
					return "Windows Essential Server Solution Management SVC";
				case 62:
					return "Windows Essential Server Solution Additional SVC";
				case 2:
					return "Home Basic";
				case 67:
					return "Not supported";
				case 5:
					return "Home Basic N";
				case 3:
					return "Home Premium";
				case 68:
					return "Not supported";
				case 26:
					return "Home Premium N";
				case 34:
					return "Windows Home Server 2011";
				case 19:
					return "Windows Storage Server 2008 R2 Essentials";
				case 42:
					return "Microsoft Hyper-V Server";
				case 30:
					return "Windows Essential Business Server Management Server";
				case 32:
					return "Windows Essential Business Server Messaging Server";
				case 31:
					return "Windows Essential Business Server Security Server";
				case 76:
					return "Windows MultiPoint Server Standard (full installation)";
				case 77:
					return "Windows MultiPoint Server Premium (full installation)";
				case 48:
					return "Professional";
				case 69:
					return "Not supported";
				case 49:
					return "Professional N";
				case 103:
					return "Professional with Media Center";
				case 54:
					return "Server For SB Solutions EM";
				case 51:
					return "Server For SB Solutions";
				case 55:
					return "Server For SB Solutions EM";
				case 24:
					return "Windows Server 2008 for Windows Essential Server Solutions";
				case 35:
					return "Windows Server 2008 without Hyper-V for Windows Essential Server Solutions";
				case 33:
					return "Server Foundation";
				case 50:
					return "Windows Small Business Server 2011 Essentials";
				case 9:
					return "Windows Small Business Server";
				case 25:
					return "Small Business Server Premium";
				case 63:
					return "Small Business Server Premium (core installation)";
				case 56:
					return "Windows MultiPoint Server";
				case 79:
					return "Server Standard (evaluation installation)";
				case 7:
					return "Server Standard";
				case 13:
					return "Server Standard (core installation)";
				case 36:
					return "Server Standard without Hyper-V";
				case 40:
					return "Server Standard without Hyper-V (core installation)";
				case 52:
					return "Server Solutions Premium";
				case 53:
					return "Server Solutions Premium (core installation)";
				case 11:
					return "Starter";
				case 66:
					return "Not supported";
				case 47:
					return "Starter N";
				case 23:
					return "Storage Server Enterprise";
				case 46:
					return "Storage Server Enterprise (core installation)";
				case 20:
					return "Storage Server Express";
				case 43:
					return "Storage Server Express (core installation)";
				case 96:
					return "Storage Server Standard (evaluation installation)";
				case 21:
					return "Storage Server Standard";
				case 44:
					return "Storage Server Standard (core installation)";
				case 95:
					return "Storage Server Workgroup (evaluation installation)";
				case 22:
					return "Storage Server Workgroup";
				case 45:
					return "Storage Server Workgroup (core installation)";
				// SetWindowsEdition also passes 0 here when GetProductInfo throws.
				case 0:
					return "An unknown product";
				case 1:
					return "Ultimate";
				case 71:
					return "Not supported";
				case 28:
					return "Ultimate N";
				case 17:
					return "Web Server (full installation)";
				case 29:
					return "Web Server (core installation)";
				default:
					return "Unknown: " + productType;
			}
		}


		//This function encrypts "plainText" using the RC2CryptoServiceProvider; any input can be passed...
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Always dispose be Close()")]
		private static byte[] Encrypt(string plainText)
		{
			MemoryStream ms;
			try
			{
				var des = new RC2CryptoServiceProvider { Key = Key, IV = Vector };
				ICryptoTransform encryptor;
				try 
				{
					encryptor = des.CreateEncryptor(Key, Vector);
				}
				finally 
				{
					if(des != null) 
					{
						des.Dispose();
					}
				}
				ms = new MemoryStream();
				var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
				byte[] ba = System.Text.Encoding.ASCII.GetBytes(plainText);
				cs.Write(ba, 0, ba.Length);
				cs.FlushFinalBlock();
			}
			catch
			{
				ms = new MemoryStream(new byte[1]);
			}
			return ms.ToArray();
		}


		/// <summary>
		/// In-place insertion sort by field name, ordinal and ignoring case, that keeps equal names
		/// in their original order. For example, version, acrobatRequired, Key becomes
		/// acrobatRequired, Key, version. The dump and the controller XML both depend on this
		/// order.
		/// </summary>
		private static void SortFieldInfo(ref FieldInfo[] infoArray)
		{
			for (int i = 1; i < infoArray.Length; i++)
			{
				FieldInfo _tmp = infoArray[i];
				int trailing;
				for (trailing = i; trailing > 0 && (String.Compare(infoArray[trailing - 1].Name, _tmp.Name, StringComparison.OrdinalIgnoreCase) > 0); trailing--)
				{
					infoArray[trailing] = infoArray[trailing - 1];
				}
				infoArray[trailing] = _tmp;
			}
		}


		/// <summary>
		/// Initializes the version and edition of the operating system
		/// </summary>
		private void InitOperatingSystemValues()
		{
			// The structure's size field must be set before GetVersionEx fills it. The call's
			// return value is not checked, so on failure the zeroed fields fall through to the
			// unknown branch.
			var osVersioninfo = new NativeMethods.OSVERSIONINFOEX
			{
				OsVersionInfoSize = Marshal.SizeOf(typeof(NativeMethods.OSVERSIONINFOEX))
			};

			NativeMethods.GetVersionEx(ref osVersioninfo);
			// The version is the one GetVersionEx reports, laid out as Environment.OSVersion lays it
			// out on Windows (the revision holds the service pack).
			var os = new System.OperatingSystem(PlatformID.Win32NT, new Version(osVersioninfo.MajorVersion, osVersioninfo.MinorVersion, osVersioninfo.BuildNumber, (osVersioninfo.ServicePackMajor << 16) | osVersioninfo.ServicePackMinor));

			// Version 6.2: workstation product types map to Windows8 and all others to Server2012.
			if ((os.Version.Major == 6) && (os.Version.Minor == 2))
			{
				if (osVersioninfo.ProductType == NativeMethods.VerNtWorkstation)
				{
					windowsProduct = WindowsProduct.Windows8;
					windowsName = "Windows 8";
				}
				else
				{
					windowsProduct = WindowsProduct.Server2012;
					windowsName = "Windows Server 2012";
				}
				SetWindowsEdition(os);
				return;
			}

			// Version 6.3 reuses the same enum members as 6.2; only the display names differ.
			if ((os.Version.Major == 6) && (os.Version.Minor == 3))
			{
				if (osVersioninfo.ProductType == NativeMethods.VerNtWorkstation)
				{
					windowsProduct = WindowsProduct.Windows8;
					windowsName = "Windows 8.1";
				}
				else
				{
					windowsProduct = WindowsProduct.Server2012;
					windowsName = "Windows Server 2012 R2";
				}
				SetWindowsEdition(os);
				return;
			}

			// Any major version 10 is treated the same, whatever its minor or build numbers.
			if (os.Version.Major == 10)
			{
				if (osVersioninfo.ProductType == NativeMethods.VerNtWorkstation)
				{
					windowsProduct = WindowsProduct.Windows10;
					windowsName = "Windows 10";
				}
				else
				{
					windowsProduct = WindowsProduct.Server2016;
					windowsName = "Windows Server 2016";
				}
				SetWindowsEdition(os);
				return;
			}

			// Edition lookup is skipped here, so windowsEdition gets a fixed label instead of a
			// product-type name.
			windowsProduct = WindowsProduct.None;
			windowsName = "Unknown Windows Version";
			windowsEdition = "Not Supported";
		}


		/// <summary>
		/// Saves the <see cref="GlobalData"/> instance to an xml file for later retrieval. 
		/// </summary>
		/// <param name="applicationLog">An <see cref="InstallerLog"/> instance for tracing</param>
		/// <param name="utilities">An <see cref="InstallerUtils"/> instance for accessing the registry</param>
		/// <param name="xmlFile"> </param>
		/// <exception cref="XmlException">thrown when there are problems serializing the object to file</exception>
		private void SaveToXml(InstallerLog applicationLog, InstallerUtils utilities, string xmlFile)
		{
			// Writes a configuration header and then one element per field, with type and value
			// children (enums also get an enum child). Fields are sorted and skipped when their
			// names contain "_" or "password" or their type is byte[]. RestoreFromXml reads only
			// the value child. The registry cleanup and log merge run only after the file is
			// closed.
			InstallerLog tempLog = applicationLog ?? new InstallerLog("GlobalData.WriteXml");

			tempLog.TraceEnter(MethodInfo.GetCurrentMethod());

			// Only the default install folder is created; a different xmlFile must already have an
			// existing folder.
			if (!Directory.Exists(InstallerFilesDirectory))
			{
				Directory.CreateDirectory(InstallerFilesDirectory);
			}

			Encoding encoding = new UnicodeEncoding();
			XmlTextWriter textWriter;
			try
			{
				textWriter = new XmlTextWriter(xmlFile, encoding) { Formatting = Formatting.Indented };
			}
			catch
			{
				tempLog.WriteLine("Unable to serialize global data");
				throw;
			}

			textWriter.WriteStartDocument();
			textWriter.WriteComment("CalveLor® Digital Workflow Collection Installer Data");
			textWriter.WriteStartElement("installer");
			textWriter.WriteStartElement("configuration");
			textWriter.WriteElementString("name", ProductName);
			textWriter.WriteElementString("version", Version);
			// Stores the log's NamePrefix under the date element.
			textWriter.WriteElementString("date", tempLog.NamePrefix);
			textWriter.WriteEndElement();
			textWriter.WriteStartElement("data");

			Type t = typeof(GlobalData);
			FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			SortFieldInfo(ref fields);

			for (int i = 0; i < fields.Length; i++)
			{
				if (!fields[i].Name.Contains("_"))
				{
					try
					{
						// do not save passwords for obvious reasons
						if (fields[i].Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) < 0)
						{
							if (fields[i].FieldType.IsEnum)
							{
								textWriter.WriteStartElement(fields[i].Name);
								textWriter.WriteElementString("type", fields[i].FieldType.Name);
								// The numeric value is what RestoreFromXml parses; the type and
								// enum children are informational only.
								textWriter.WriteElementString("value", ((int)fields[i].GetValue(this)).ToString(CultureInfo.InvariantCulture));
								textWriter.WriteElementString("enum", fields[i].GetValue(this).ToString());
								textWriter.WriteEndElement();
							}
							else if (fields[i].FieldType == typeof(bool))
							{
								textWriter.WriteStartElement(fields[i].Name);
								textWriter.WriteElementString("type", fields[i].FieldType.Name);
								// XmlConvert writes "true" or "false", matching what
								// RestoreFromXml's XmlConvert.ToBoolean accepts.
								textWriter.WriteElementString("value", XmlConvert.ToString((bool)fields[i].GetValue(this)));
								textWriter.WriteEndElement();
							}
							else if (fields[i].FieldType != typeof(byte[]))
							{
								textWriter.WriteStartElement(fields[i].Name);
								textWriter.WriteElementString("type", fields[i].FieldType.Name);
								textWriter.WriteElementString("value", fields[i].GetValue(this).ToString());
								textWriter.WriteEndElement();
							}
						}
					}
					catch (Exception e)
					{
						tempLog.WriteLine("INFO: {0}: {1}", fields[i].Name, e.ToString());
					}
				}
			}

			textWriter.WriteEndElement();
			textWriter.WriteEndElement();
			textWriter.WriteEndDocument();
			textWriter.Flush();
			textWriter.Close();

			// Deleting the registry subtree needs a non-null utilities and happens only once the
			// file has been written and closed.
			utilities.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\CalveLorInst");
			tempLog.MergeFile("XmlCfg", xmlFile);

			tempLog.TraceExit(MethodInfo.GetCurrentMethod());
		}


		/// <summary>
		/// Throws for major versions below 6; InitOperatingSystemValues only calls this for 6 or
		/// 10. The service pack numbers come from the revision halves packed earlier.
		/// </summary>
		private void SetWindowsEdition(System.OperatingSystem operatingSystem)
		{
			if (operatingSystem.Version.Major < 6)
			{
				throw new InstallerException("SetWindowsEditions is for OS Major version 6.0 or higher!");
			}

			/* .NET provides no native method of getting OSVERSIONINFOEX and no understanding of productType.
             * This method calls the unmanaged Win32 API to get this information.
            */
			uint operatingSystemProductType;
			try
			{
				NativeMethods.GetProductInfo(operatingSystem.Version.Major, operatingSystem.Version.Minor,
											 operatingSystem.Version.MajorRevision, operatingSystem.Version.MinorRevision,
											 out operatingSystemProductType);
			}
			catch
			{
				// A failed native call falls back to 0, which ConvertToEditionNameString reports
				// as "An unknown product".
				operatingSystemProductType = 0;
			}
			windowsEdition = ConvertToEditionNameString(operatingSystemProductType);
		}
	}
}
