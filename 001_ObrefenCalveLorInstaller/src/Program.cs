using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Properties;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Bootstrap class for the installer application.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The cards install application log
        /// </summary>
        public static InstallerLog ApplicationLog { get; private set; }

        /// <summary>
        /// Gets installer program utilities.
        /// </summary>
        /// <value>
        /// The InstallerUtils instance
        /// </value>
        public static InstallerUtils ApplicationUtilities { get; private set; }
        
        /// <summary>
        /// Gets installer user account group support.
        /// </summary>
        /// <value>
        /// The UserGroup support object instance
        /// </value>
        public static UserGroup UserGroupSupport { get; private set; }
       
        /// <summary>
        /// Deserializes the global data.
        /// </summary>
        /// <returns>true is successful and false if not.</returns>
        static private bool DeserializeGlobalData()
        {
            bool b_BinaryDataDeserialized = false;
            GlobalData gd = GlobalData.Instance;
            if (gd == null)
            {
                // Without the singleton there is nothing to copy restored values into, so this
                // fails hard instead of returning false.
                throw new InstallerException("GlobalData Instance was null.");
            }
            try
            {
                // The saved state is expected next to the running executable.
                string s_GlobalDataFilename = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\GlobalData.bin";
                ApplicationLog.WriteLine(@"Restoring serialized GlobalData from: {0}", s_GlobalDataFilename);
                Stream stream = new FileStream(s_GlobalDataFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryFormatter f = new BinaryFormatter();
                GlobalData gd_Deserialized = (GlobalData)f.Deserialize(stream);
                stream.Close();
                // Values are copied into the existing singleton instead of replacing it, so code
                // already holding GlobalData.Instance sees the restored settings.
                gd.CopyValues(gd_Deserialized);
                b_BinaryDataDeserialized = true;

                // Cleanup temp file on system
                File.Delete(s_GlobalDataFilename);                 
            }
            catch (SerializationException se)
            {
                // A failure is logged and reported as false rather than thrown, so the caller can
                // fall back to XML.
                ApplicationLog.WriteLine("Error during Global Data deserialization: \n{0}", se.ToString());
            }
            catch (Exception e)
            {
                ApplicationLog.WriteLine(e.ToString());
            }
            return b_BinaryDataDeserialized;
        }
       
      
        static private InstallerLog DeserializeLog()
        {
            InstallerLog il_RestartLog;
            try
            {
                // GetDirectoryName returns null for a root path, in which case the fixed fallback
                // folder is used.
                string s_LogFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? @"C:\InstallerTemp", "LogFile.bin");
                FileStream ofs = new FileStream(s_LogFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryFormatter f = new BinaryFormatter();
                // If any failure happens on open, read or cast, the catch below produces null.
                il_RestartLog = (InstallerLog)f.Deserialize(ofs);
                ofs.Close();

                // Cleanup temp file on system
                File.Delete(s_LogFilename);
            }
            catch (Exception e)
            {
                // Log file didn't deserialize so make a new instance and log the errors in it
                il_RestartLog = new InstallerLog("Error");
                il_RestartLog.WriteLine(e.ToString());
                il_RestartLog = null;
            }
            // Returns null on any failure, and the caller then creates a backup log.
            return il_RestartLog;
        }
       
        /// <summary>
        /// The main entry point for the installer application.
        /// </summary>
        /// <remarks>The return value should be the value that we intend to use for the exit code for the application.</remarks>
        [STAThread]
        static int Main(string[] args)
        {
            SetLocaleForGlobalizationTest();

            if (!SingleInstance.Start())
            {
                // The second copy tells the user, brings the running copy forward and exits with
                // failure code 1620.
                MessageBox.Show(Resources.IDS_ALREADYRUNNING, Resources.IDS_INSTALLER_NAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                SingleInstance.ShowFirstInstance();
                return StatusCode.Failed;
            }

            try
            {
                // Determine the reboot mode first
                if (Environment.CommandLine.IndexOf("uninstall", StringComparison.OrdinalIgnoreCase) > 0)
                {    // User doing a control panel uninstall of the package
                    ApplicationLog = new InstallerLog("Remove");
                    GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Remove;
                }
                else if ((args.Length == 1) && (args[0].Equals("restart", StringComparison.OrdinalIgnoreCase)))
                {   // running after a reboot
                    // The log is restored before GlobalData so that restore messages for
                    // GlobalData are written into the resumed log.
                    ApplicationLog = DeserializeLog();
                    if (ApplicationLog == null)
                    {
                        // Deserialize of log file failed, create backup log for logging of this error
                        ApplicationLog = new InstallerLog("InstallRestart");
                        ApplicationLog.WriteLine("! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! !");
                        ApplicationLog.WriteLine("Log file deserialize failed, this is the backup log.");
                        ApplicationLog.WriteLine("! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! ! !");
                    }

                    // If binary restore fails, the settings are read from the XML copy and dumped
                    // to the log.
                    if (DeserializeGlobalData() == false)
                    {
                        // This is a Fallback to the xml if the Global data object fails to 
                        // serialize on old package (sailfish PreRelease Version002) which we are replacing with this version
                        GlobalData.Instance.RestoreFromXml(ApplicationLog, Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? @"C:\InstallerTemp", "RebootRestart.xml"));
                        GlobalData.Instance.DumpGlobalData(ApplicationLog);
                    }

                    // These are set after restoring, so they override whatever modes the saved
                    // data held.
                    GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Install;
                    GlobalData.Instance.ControllerMode = GlobalData.ControlMode.Restarting;
                }
                else
                {   // This is a normal install of the package
                    ApplicationLog = new InstallerLog("Install");
                    GlobalData.Instance.InstallationMode = GlobalData.InstallMode.Install;
                }

                // Initialize installer program resources.
                ApplicationUtilities = new InstallerUtils(ApplicationLog);
                UserGroupSupport = new UserGroup(ApplicationLog, ApplicationUtilities);

                ControllerSheet cs = new ControllerSheet();
                Application.EnableVisualStyles();
                Application.Run(cs);

                ApplicationLog.WriteLine("Exiting...");
                // The exit code comes from StatusCode once the wizard window has closed.
                return StatusCode.Instance.Code;
            }
            catch (SecurityException se)
            {
                // inform user that they could be running on a network and should not be
                MessageBox.Show(Resources.IDS_OVER_NETWORK_ERROR, Resources.IDS_INSTALLER_NAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                // ApplicationLog may still be null if the exception came before any branch
                // assigned it.
                if (ApplicationLog != null)
                {
                    ApplicationLog.WriteLine("Error during startup.");
                    ApplicationLog.WriteLine(se.Message);
                    ApplicationLog.WriteLine(se.ToString());
                }
            }
            catch (UnauthorizedAccessException)
            {
                // inform user that they could running without Administrator privledges
                MessageBox.Show("\n" + Resources.IDS_INIT_ADMINISTRATOR_FAIL + "\n\n", Resources.IDS_INSTALLER_NAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return StatusCode.Failed;
            }
            catch (Exception ex)
            {
                // report the error message
                MessageBox.Show(Resources.IDS_FATAL_ERROR + "\n" + ex.Message, Resources.IDS_INSTALLER_NAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                // ApplicationLog may still be null here, for the same reason.
                if (ApplicationLog != null)
                {
                    ApplicationLog.WriteLine("Error during startup.");
                    ApplicationLog.WriteLine(ex.Message);
                    ApplicationLog.WriteLine(ex.ToString());
                }

                return StatusCode.Failed;
            }
            finally
            {
                // On 64 bit machines (XP and Vista64) make sure we have an environment
                // variable to support no ZoneScanning in the InternetExplorer
                // the xsl 64bit uses ZoneScanning for verifcation
                System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", String.Empty, EnvironmentVariableTarget.Machine); // remove SEE_MASK_NOZONECHECKS from machine env variables
                System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", String.Empty, EnvironmentVariableTarget.User);    // remove SEE_MASK_NOZONECHECKS from user env variables
                System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", String.Empty, EnvironmentVariableTarget.Process); // remove SEE_MASK_NOZONECHECKS from session env variables if there
                
                // Runs from finally so the temporary folders are still scheduled for deletion when
                // setup fails. It is skipped in CTRL_RESUME mode, because a resume after reboot
                // still needs those folders, and when setup failed before its utilities were made.
                if (ApplicationUtilities != null && GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Rebooting)
                {
                    // Create RunOnce entry in registry Machine Hive 
                    StringBuilder sb_FileDelCommand = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                    // The command comes out as, for example, cmd.exe  /C RMDIR /S /Q
                    // "C:\Temp\Setup". /S removes the whole tree and /Q suppresses the
                    // confirmation prompt, since RunOnce runs with no one to answer it. The quotes
                    // keep paths with spaces as one argument.
                    sb_FileDelCommand.Append("  /C RMDIR /S /Q  ");
                    sb_FileDelCommand.Append("\"" + GlobalData.Instance.InstallationTempDirectory + "\"");
                    // RunOnce values under HKLM run once at the next restart and are then deleted
                    // by Windows.
                    ApplicationUtilities.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerTemp", sb_FileDelCommand.ToString());

                    // Create RunOnce entry in registry Machine Hive 
                    sb_FileDelCommand = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                    sb_FileDelCommand.Append("  /C RMDIR /S /Q  ");
                    sb_FileDelCommand.Append("\"" + GlobalData.Instance.StagingArea + "\"");
                    ApplicationUtilities.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerStaging", sb_FileDelCommand.ToString());
                }
            }
            // Only reached after a SecurityException, because every other path returns from inside
            // try or catch.
            SingleInstance.Stop();
            return StatusCode.Failed;
        }
       
        /// <summary>
        /// Set the globalization test culture so that we can run the non-English languages on English O/S.
        /// </summary>
        [Conditional("DEBUG")]
        static void SetLocaleForGlobalizationTest()
        {
        }
    } 
}
