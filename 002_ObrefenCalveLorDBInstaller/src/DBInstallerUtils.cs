/*
 * Installer helpers that read and write the Windows registry, stop, start and reconfigure Windows
 * services, end processes, delete and copy directory trees, encode stored account names and
 * passwords, and probe the machine for existing Oracle installations. Each operation runs through
 * one DBInstallerUtils object, which logs to the DBInstallerLog passed to its constructor and
 * reads, and sometimes changes, the shared DBInstallerData singleton. Most methods catch and log
 * their own exceptions and report failure through a bool or int result, so callers must check
 * those results rather than wait for an exception. The Oracle probes return 0 for absent, 1 for
 * present and 2 for partial. CheckOracleDB sets the home name that the KEY_ registry lookups in
 * LocateOraHomeDirectory, FindOracleBase and the filesystem probes then read.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Holds no state of its own beyond the logger and two service-name strings; everything else it
    /// reads or changes lives in the shared DBInstallerData instance, so two DBInstallerUtils
    /// objects see the same home name and install mode.
    /// </summary>
    public sealed class DBInstallerUtils
    {
        #region HKEY enum declaration
        /// <summary>
        /// Selects one of five registry roots, and each Registry method maps these values to the
        /// matching Registry field in a switch. A value outside 0 to 4, made by casting an int,
        /// matches no case: the getter returns its default, the setter and value deleter do
        /// nothing, and the subkey deleters return true without deleting.
        /// </summary>
        public enum HKey : int
        {
            LocalMachine = 0,
            CurrentUser,
            ClassesRoot,
            Users,
            CurrentConfig
        }
        #endregion

        #region Variable declarations
        /// <summary>
        /// Logger given to the constructor; nearly every method writes through it, so a null logger
        /// makes those methods throw NullReferenceException.
        /// </summary>
        private DBInstallerLog LOG;
        /// <summary>
        /// Shared installer settings; StopAndDisableOracleServices and CheckOracleDB write
        /// OracleHomeName here, and every method that builds a KEY_ path reads it back.
        /// </summary>
        private DBInstallerData DATA = DBInstallerData.Instance;
        /// <summary>
        /// Field initializers run once, when the object is constructed, so these two names keep the
        /// OracleSid and OracleHomeName present at that moment; later changes to DBInstallerData do
        /// not reach them.
        /// </summary>
        private string OracleServiceServiceName = "OracleService" + DBInstallerData.Instance.OracleSid;
        private string OracleTNSListenerServiceName = "Oracle" + DBInstallerData.Instance.OracleHomeName + "TNSListener";
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the logger; DATA and the two service names are already set by the field
        /// initializers, which run before this body.
        /// </summary>
        public DBInstallerUtils(DBInstallerLog log)
        {
            LOG = log;
        }
        #endregion

        #region public functions

        /// <summary>
        /// Reads ORACLE_HOME first under KEY_ plus the current DATA.OracleHomeName, then under
        /// HOME0, and returns the first value that is a string. When neither gives one, it logs an
        /// error and returns null; CheckOracleDB takes a substring of this result.
        /// </summary>
        public string LocateOraHomeDirectory()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            string dir = null;

            // RegistryGetValue returns null when the key or value is missing or the read fails,
            // and the as cast also turns a non-string value, such as a DWORD, into null; any of
            // these sends control to the HOME0 fallback.
            dir = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                "ORACLE_HOME") as string;
            if (dir == null)
            {
                dir = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\HOME0", "ORACLE_HOME") as string;
            }
            if (dir == null)
            {
                LOG.WriteLine("ERROR: Cannot get Oracle Install Directory from the registry.");
            }

            LOG.WriteLine("Oracle Install Directory: {0}", dir);
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return dir;
        }

        /// <summary>
        /// Returns the InstallPath value from the product's Installation key under HKLM\SOFTWARE.
        /// The result is an empty string when the key is absent, and null when the key exists but
        /// the value is missing or is not a string. Unlike the Registry helpers, this method logs
        /// an exception and then throws it on to the caller.
        /// </summary>
        public string GetFFInstallDirectory()
        {
            string result = string.Empty;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation");
                if (key != null)
                {
                    // The using block closes the key once the value is read, even when GetValue
                    // throws.
                    using (key)
                    {
                        result = key.GetValue("InstallPath") as string;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Error getting Calvelor installation directory: {0}", ex.Message);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Reads ORACLE_BASE for the current home name into OracleBase and returns
        /// StatusCode.Success when it is non-empty, otherwise StatusCode.Failed with OracleBase
        /// null or empty. The direct (string) cast means a value of another registry type, such as
        /// a DWORD, throws InvalidCastException out of this method instead of counting as a
        /// failure.
        /// </summary>
        public int FindOracleBase(out string OracleBase)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            int status = StatusCode.Failed;
            OracleBase = "";

            OracleBase = (string)RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                "ORACLE_BASE", null);

            if (!string.IsNullOrEmpty(OracleBase))
            {
                LOG.WriteLine("ORACLE_BASE : {0}", OracleBase);
                status = StatusCode.Success;
            }
            else
            {
                LOG.WriteLine("ERROR: Caanot find ORACLE_BASE in registry. ");
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());

            return status;
        }

        /// <summary>
        /// Walks every service that ServiceController.GetServices reports and compares names
        /// without regard to case, so a name that differs from the installed one only in letter
        /// case still counts. Device driver services are not in this list, so they always report as
        /// not installed.
        /// </summary>
        private bool IsServiceInstalled(string serviceName)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("Service name: " + serviceName);
            bool result = false;

            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (String.Compare(service.ServiceName, serviceName, true, CultureInfo.InvariantCulture) == 0)
                {
                    result = true;
                }
            }

            LOG.WriteLine("   return: {0}", result);
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Stops a service, optionally disabling it first, and returns true when it reached the
        /// Stopped state or is not installed at all. When the stop is refused, fails or times out,
        /// the method falls back to KillProcess using the service name as a process name but still
        /// returns false, so a false result can coexist with the process having been ended.
        /// </summary>
        public bool StopService(string serviceName, bool disable)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("Service name: " + serviceName);
            LOG.WriteLine("Disable service: " + disable);
            bool stopped = false;

            // A nameless controller is made first so that the Close after the if block has an
            // object on the not-installed path too; on the installed path it is replaced by one
            // bound to serviceName.
            ServiceController service = new ServiceController();

            if (this.IsServiceInstalled(serviceName))
            {
                service = new ServiceController(serviceName);

                // Disabling happens before the stop request: the Start value under the service's
                // key is set to DATA.ServiceStartDisabled and any FailureActions subkey tree is
                // removed. Both helpers log and swallow their own errors, so a missing
                // FailureActions key, which makes DeleteSubKeyTree throw ArgumentException, is
                // only logged.
                if (disable)
                {
                    this.RegistrySetValue(DBInstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "Start", DATA.ServiceStartDisabled);
                    this.RegistryDeleteSubKeyTree(DBInstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName + @"\FailureActions");
                }

                try
                {
                    // Check if the service can stop (it cannot if is is stopped or is starting
                    LOG.WriteLine("Checking if {0} service can stop...", serviceName);
                    // When CanStop is false, stopped stays false, so a service that is already
                    // stopped or still starting is handed to KillProcess below, which only acts
                    // when a process carries the service's name.
                    if (service.CanStop)
                    {
                        LOG.WriteLine("Stopping {0} service.", serviceName);
                        // wait for a specific status
                        service.Stop();
                        // WaitForStatus polls for up to five minutes and throws
                        // System.ServiceProcess.TimeoutException when Stopped is not reached; that
                        // exception lands in the first catch below with stopped still false.
                        TimeSpan timeout = new TimeSpan(0, 5, 0);
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        // stopped becomes true only through this check, after WaitForStatus
                        // returned without throwing.
                        if (service.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            stopped = true;
                            LOG.WriteLine("Service was stopped.");
                        }
                        else
                        {
                            LOG.WriteLine("Service would not stop.");
                        }
                    }
                    else
                    {
                        LOG.WriteLine("Service not ready for stop command. Status = {0}", service.Status.ToString());
                    }
                }
                catch (System.ServiceProcess.TimeoutException te)
                {
                    LOG.WriteLine("INFO: Timeout: {0}", te.ToString());
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("INFO: {0} {1}", ex.ToString(), ex.InnerException != null ? ex.InnerException.Message : "");
                }
            }
            else
            {
                LOG.WriteLine("Service not installed.");
                // A service that is not installed counts as stopped, so callers treat a missing
                // service like a successful stop and KillProcess is skipped.
                stopped = true;
            }

            if (service != null) service.Close();

            if (!stopped)
            {
                // KillProcess looks processes up by name, so this only reaches a process whose
                // executable name, without .exe, equals the service name.
                KillProcess(serviceName);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

            return stopped;
        }

        /// <summary>
        /// Writes startupType straight into the Start value of the service's registry key instead
        /// of going through the service control API, and returns startupType, or 0 when the service
        /// is not installed. RegistrySetValue swallows its own errors, so a failed write still
        /// returns startupType, and a startupType of 0 returns the same value as the not-installed
        /// case.
        /// </summary>
        public int ChangeServiceStartup(string serviceName, int startupType)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("Service name: " + serviceName);
            LOG.WriteLine("Startup Type: {0}", startupType);
            int result = 0;

            ServiceController service = new ServiceController();
            try
            {
                if (this.IsServiceInstalled(serviceName))
                {
                    // This controller is only closed in the finally block; no service call is made
                    // through it.
                    service = new ServiceController(serviceName);
                    this.RegistrySetValue(DBInstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "Start", startupType);
                    LOG.WriteLine(serviceName + " startup has been set to " + startupType.ToString());
                    result = startupType;
                }
                else
                {
                    LOG.WriteLine("Service not installed.");
                }
            }
            catch (System.ServiceProcess.TimeoutException te)
            {
                LOG.WriteLine("INFO: Timeout: {0}", te.ToString());
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: {0}", ex.ToString());
            }
            finally
            {
                if (service != null)
                {
                    service.Close();
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Ends every process named name, first politely, then by force. A process that answers
        /// window messages gets CloseMainWindow, which only posts a close request; one that does
        /// not answer is killed at once. Each process then gets up to about 183 seconds to exit, a
        /// second Kill if it still runs, and another wait of up to about 183 seconds, so one
        /// stubborn process can hold the caller for over six minutes.
        /// </summary>
        private void KillProcess(string name)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            StringBuilder sb = new StringBuilder(string.Empty);

            // GetProcessesByName takes the name without the .exe extension and returns an empty
            // array when nothing matches, in which case the method only logs its entry and exit.
            Process[] procs = Process.GetProcessesByName(name);

            foreach (Process proc in procs)
            {
                sb.AppendFormat("Process: {0} {1}", proc.Id, proc.ProcessName);
                try
                {
                    LOG.WriteLine("  Stopping...");
                    if (proc.Responding)
                    {
                        LOG.WriteLine("  Trying close main window...");
                        proc.CloseMainWindow();
                    }
                    else
                    {
                        LOG.WriteLine("  Kill running process...");
                        proc.Kill();
                    }

                    // Wait and check that the process goes away.
                    int waitedSeconds;
                    // Each pass waits 3 s and waitedSeconds counts those seconds. WaitForExit runs up to
                    // 61 times, about 183 s, before the second Kill.
                    for (waitedSeconds = 0; !proc.WaitForExit(3000) && waitedSeconds < 180; waitedSeconds += 3) ;

                    // Reached only after the wait loop, so a process that ignored CloseMainWindow
                    // for the whole wait is killed here.
                    if (!proc.HasExited)
                    {
                        LOG.WriteLine("  Kill it again...");
                        proc.Kill();
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    LOG.WriteLine("INFO: Unable to stop or kill application!");
                    LOG.WriteLine("INFO: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("INFO: {0}\n {1}", ex.ToString(), ex.InnerException != null ? ex.InnerException.Message : "");
                }

                // Wait for process to exit
                int iLoop2;
                // This second wait runs even when the try block threw, for example when Kill was
                // refused with a Win32Exception, and gives the process up to about 183 more
                // seconds before its final state is logged; a process that has already exited
                // makes WaitForExit return at once.
                for (iLoop2 = 0; !proc.WaitForExit(3000) && iLoop2 < 180; iLoop2 += 3) ;

                if (!proc.HasExited)
                {
                    LOG.WriteLine("Bummer: Process did not stop!");
                }
                else
                {
                    LOG.WriteLine("Yeah!: Process stopped.");
                }

                sb.Length = 0;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Starts a service unless it is already running and returns true when it is running or was
        /// started. A missing service, a timeout after five minutes and any other exception all
        /// return false after logging; nothing is thrown to the caller.
        /// </summary>
        public bool StartService(string serviceName)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("Service name: " + serviceName);
            bool started = false;
            ServiceController service = null;

            if (this.IsServiceInstalled(serviceName))
            {
                service = new ServiceController(serviceName);

                try
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        started = true;
                        LOG.WriteLine("Service is already Running");
                    }
                    else
                    {
                        service.Start();
                        TimeSpan timeout = new TimeSpan(0, 5, 0);
                        // WaitForStatus throws System.ServiceProcess.TimeoutException after five
                        // minutes without the Running state; that path reaches the first catch
                        // with started still false.
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        // After a normal return from WaitForStatus, Stopped is the only status
                        // treated as failure; any other status read here sets started.
                        if (service.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            LOG.WriteLine("Service did not start.");
                        }
                        else
                        {
                            started = true;
                            LOG.WriteLine("Service was started.");
                        }
                    }
                }
                catch (System.ServiceProcess.TimeoutException te)
                {
                    LOG.WriteLine("INFO: Timeout: {0}", te.ToString());
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("INFO: Message: {0}\n {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                }
            }
            else
            {
                LOG.WriteLine("Service not installed.");
            }

            if (service != null) service.Close();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return started;
        }

        /// <summary>
        /// Stops, without disabling, every installed service whose name contains oracle in any
        /// letter case, one after another. Each StopService call can wait up to five minutes and
        /// may fall back to KillProcess, so the total time grows with the number of matching
        /// services; a failure on one service is logged and the loop goes on.
        /// </summary>
        public void StopOracleServices()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            ServiceController[] listOfServices = ServiceController.GetServices();

            for (int counter = 0; counter < listOfServices.Length; counter++)
            {
                try
                {
                    // ToLower with the invariant culture makes this a case-insensitive substring
                    // test: OracleServiceXE and MyORACLEAgent both match.
                    if (listOfServices[counter].ServiceName.ToLower(CultureInfo.InvariantCulture).Contains("oracle"))
                    {
                        StopService(listOfServices[counter].ServiceName, false);
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("INFO: Unable to stop Oracle service {1): {0}", ex.Message, listOfServices[counter].ServiceName);
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Stops and disables the database service and the TNS listener named by DATA, reading the
        /// two names while DATA.OracleHomeName holds name, and then puts the previous home name
        /// back. The result comes only from the listener call, so a database service that failed to
        /// stop does not show in it.
        /// </summary>
        public bool StopAndDisableOracleServices(string name)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            bool bRetVal = false;
            // CheckOracleDB calls this in a loop that compares each home with DATA.OracleHomeName,
            // so without this saved value and the restore below, later passes of that loop would
            // compare against the home just stopped.
            string oldName = DATA.OracleHomeName;

            DATA.OracleHomeName = name;

            bRetVal = StopService(DATA.OracleServiceServiceName, true);
            LOG.WriteLine("Service {0} stopped and disabled = {1}, may already have been stopped and disabled",
                DATA.OracleServiceServiceName, bRetVal);
            bRetVal = StopService(DATA.OracleTNSListenerServiceName, true);
            LOG.WriteLine("Service {0} stopped and disabled = {1}, may already have been stopped and disabled",
                DATA.OracleTNSListenerServiceName, bRetVal);
            DATA.OracleHomeName = oldName;
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return bRetVal;
        }

        /// <summary>
        /// Starts the database service first and the TNS listener only if that succeeded. A false
        /// result may therefore mean the listener was never tried.
        /// </summary>
        public bool StartOracleServices()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Run the Oracle Services
            bool bRetVal = false;

            bRetVal = StartService(DATA.OracleServiceServiceName);
            if (bRetVal)
            {
                bRetVal = StartService(DATA.OracleTNSListenerServiceName);
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return bRetVal;
        }

        /// <summary>
        /// Creates the key if needed, writes one value and returns true. A null or empty key, a
        /// null name or a null value throws ArgumentNullException before anything is logged; after
        /// that, errors from creating the key or writing the value are only logged and the result
        /// stays true. The .NET type of value sets the registry type: an int is stored as a DWORD,
        /// a string as a string and a byte[] as a binary value.
        /// </summary>
        public bool RegistrySetValue(HKey hive, string key, string name, object value)
        {
            // Validate input.
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            if (name == null) throw new ArgumentNullException("name");
            if (value == null) throw new ArgumentNullException("value");

            // A value name containing password, in any case, is logged through WriteLineSecure
            // with the value handed to it; other names go through the plain WriteLine.
            if (name.IndexOf("password", System.StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                LOG.WriteLine("RegistrySetValue()-> hive: {0} key: {1} name: {2} value: {3}", hive, key, name, value);
            }
            else
            {
                LOG.WriteLineSecure(value.ToString(), "RegistrySetValue()-> hive: {0} key: {1} name: {2} value: {3}", hive, key, name, value);
            }
            
            // Indicates successful operation.
            bool result = true;

            // Hold registry key object.
            RegistryKey regKey = null;

            try
            {
                // Check provided parameters to open or not registry sub key.
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        regKey = Registry.ClassesRoot.CreateSubKey(key);
                        break;
                    case HKey.CurrentConfig:
                        regKey = Registry.CurrentConfig.CreateSubKey(key);
                        break;
                    case HKey.CurrentUser:
                        regKey = Registry.CurrentUser.CreateSubKey(key);
                        break;
                    case HKey.LocalMachine:
                        // CreateSubKey opens the key for writing and creates it, with any missing
                        // parents, when it is absent, so a new path needs no separate create step;
                        // without administrator rights a write under HKLM throws, and the catch
                        // below logs it.
                        regKey = Registry.LocalMachine.CreateSubKey(key);
                        break;
                    case HKey.Users:
                        regKey = Registry.Users.CreateSubKey(key);
                        break;
                }

                // Check if key has been opened.
                if (regKey != null)
                {
                    // SetValue replaces any existing value of the same name, including one of a
                    // different registry type.
                    regKey.SetValue(name, value);
                }

                LOG.WriteLine("RegistrySetValue()-> Value was set.");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("RegistrySetValue()-> {0}", ex.Message);
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Shorthand that reads with a null default, so a missing key, a missing value or a read
        /// error all return null.
        /// </summary>
        public object RegistryGetValue(HKey hive, string key, string name)
        {
            return RegistryGetValue(hive, key, name, null);
        }

        /// <summary>
        /// Opens the key read-only, reads name and returns the stored object, or defaultValue when
        /// the key is absent, the value is absent or an exception occurs. The object's type follows
        /// the registry type: a string value gives string, a DWORD gives int and a binary value
        /// gives byte[], which is what the casts in the account and Oracle methods rely on.
        /// </summary>
        public object RegistryGetValue(HKey hive, string key, string name, object defaultValue)
        {
            LOG.WriteLine("RegistryGetValue()-> hive: {0} key: {1} name: {2} default: {3}", hive, key, name, defaultValue);

            // Resulting object value.
            object result = defaultValue;

            // Hold registry key object.
            RegistryKey regKey = null;

            try
            {

                // Check provided parameters to open or not registry sub key.
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        regKey = Registry.ClassesRoot.OpenSubKey(key);
                        break;
                    case HKey.CurrentConfig:
                        regKey = Registry.CurrentConfig.OpenSubKey(key);
                        break;
                    case HKey.CurrentUser:
                        regKey = Registry.CurrentUser.OpenSubKey(key);
                        break;
                    case HKey.LocalMachine:
                        regKey = Registry.LocalMachine.OpenSubKey(key);
                        break;
                    case HKey.Users:
                        regKey = Registry.Users.OpenSubKey(key);
                        break;
                }

                // Check if key has been opened.
                if (regKey != null)
                {
                    // Retrieve specified value.
                    result = regKey.GetValue(name, defaultValue);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: RegistryGetValue()-> {0}", ex.Message);
                result = defaultValue;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            LOG.WriteLine("RegistryGetValue()-> Returning: {0}", result);
            return result;
        }

        /// <summary>
        /// Deletes one value and returns true, or false when opening the key or deleting throws.
        /// The key is opened with CreateSubKey, so a missing key is created, empty, before the
        /// delete runs on it; RegistryKey.DeleteValue throws ArgumentException for a value that
        /// does not exist, so deleting a missing value returns false.
        /// </summary>
        public bool RegistryDeleteValue(HKey hive, string key, string name)
        {
            LOG.WriteLine("RegistryDeleteValue()-> HKey: {0} Key: {1} Name: {2}", hive, key, name);

            // Indicates successful operation.
            bool result = true;

            // Hold registry key object.
            RegistryKey regKey = null;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        regKey = Registry.ClassesRoot.CreateSubKey(key);
                        break;
                    case HKey.CurrentConfig:
                        regKey = Registry.CurrentConfig.CreateSubKey(key);
                        break;
                    case HKey.CurrentUser:
                        regKey = Registry.CurrentUser.CreateSubKey(key);
                        break;
                    case HKey.LocalMachine:
                        regKey = Registry.LocalMachine.CreateSubKey(key);
                        break;
                    case HKey.Users:
                        regKey = Registry.Users.CreateSubKey(key);
                        break;
                }

                if (regKey != null)
                {
                    regKey.DeleteValue(name);
                }
                LOG.WriteLine("RegistryDeleteValue()-> Value Deleted");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: RegistryDeleteValue()-> {0}", ex.Message);
                result = false;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes one subkey and returns true, or false on any exception. RegistryKey.DeleteSubKey
        /// throws InvalidOperationException when the subkey still has children and
        /// ArgumentException when it does not exist, so both cases return false;
        /// RegistryDeleteSubKeyTree removes a subkey together with its children.
        /// </summary>
        public bool RegistryDeleteSubKey(HKey hive, string subKey)
        {
            LOG.WriteLine("RegistryDeleteSubKey()-> HKey: {0} SubKey: {1}", hive, subKey);

            // Indicates successful operation.
            bool result = true;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        Registry.ClassesRoot.DeleteSubKey(subKey);
                        break;
                    case HKey.CurrentConfig:
                        Registry.CurrentConfig.DeleteSubKey(subKey);
                        break;
                    case HKey.CurrentUser:
                        Registry.CurrentUser.DeleteSubKey(subKey);
                        break;
                    case HKey.LocalMachine:
                        Registry.LocalMachine.DeleteSubKey(subKey);
                        break;
                    case HKey.Users:
                        Registry.Users.DeleteSubKey(subKey);
                        break;
                }
                LOG.WriteLine("RegistryDeleteSubKey()-> SubKey Deleted.");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: RegistryDeleteSubKey()-> {0}", ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes a subkey with everything beneath it and returns true, or false on any exception,
        /// including the ArgumentException thrown when the subkey is missing. StopService calls
        /// this for FailureActions and ignores the result.
        /// </summary>
        public bool RegistryDeleteSubKeyTree(HKey hive, string subKeyTree)
        {
            LOG.WriteLine("RegistryDeleteSubKeyTree()-> HKey: {0} SubKeyTree: {1}", hive, subKeyTree);
            // Indicates successful operation.
            bool result = true;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        Registry.ClassesRoot.DeleteSubKeyTree(subKeyTree);
                        break;
                    case HKey.CurrentConfig:
                        Registry.CurrentConfig.DeleteSubKeyTree(subKeyTree);
                        break;
                    case HKey.CurrentUser:
                        Registry.CurrentUser.DeleteSubKeyTree(subKeyTree);
                        break;
                    case HKey.LocalMachine:
                        Registry.LocalMachine.DeleteSubKeyTree(subKeyTree);
                        break;
                    case HKey.Users:
                        Registry.Users.DeleteSubKeyTree(subKeyTree);
                        break;
                }
                LOG.WriteLine("RegistryDeleteSubKeyTree()-> SubKeyTree deleted.");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("RegistryDeleteSubKeyTree()-> {0}", ex.Message);
                result = false;
            }

            return result;
        }

        public void StopDllhost()
        {
            // for OS major version 6 and above, the dll host should not be killed
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                LOG.WriteLine("INFO: proceed on killing dllhost.exe for OS major version below 6");
                // Major version 6 covers Windows Vista and later; on older systems StopApp ends
                // every DllHost process by name, the .exe extension left off as GetProcessesByName
                // expects.
                StopApp("DllHost");
            }
            else
            {
                LOG.WriteLine("INFO: do NOT kill dllhost for OS major version above 6");
            }

        }

        /// <summary>
        /// Uses the same close-then-kill sequence as KillProcess, but each wait loop calls
        /// WaitForExit(3000) up to 31 times while iLoop climbs from 0 to 90, about 93 seconds, so
        /// one process can hold the caller for just over three minutes.
        /// </summary>
        public void StopApp(string appName)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            int iLoop;
            LOG.WriteLine("Checking for running app: {0}", appName);

            StringBuilder sb = new StringBuilder("");

            Process[] procs = Process.GetProcessesByName(appName);

            foreach (Process proc in procs)
            {
                sb.AppendFormat("Process: {0} {1}", proc.Id, proc.ProcessName);
                try
                {
                    LOG.WriteLine("Stopping application...");
                    // If process is still responding, we can try close the the main window
                    if (proc.Responding)
                    {
                        // CloseMainWindow only posts a close message and returns; a process
                        // without a main window does not exit from it and is killed after the wait
                        // below.
                        proc.CloseMainWindow();
                        LOG.WriteLine("Trying close main window...");
                    }
                    else  // If no response, kill the process
                    {
                        // Responding is false for a process whose window has stopped answering, so
                        // it is killed without a polite attempt first.
                        proc.Kill();
                        LOG.WriteLine("Kill running app...");
                    }

                    // Wait and check that the process goes away.
                    for (iLoop = 0; !proc.WaitForExit(3000) && iLoop < 90; iLoop += 3) ;
                    // Reached only after up to about 93 seconds of waiting; a process still
                    // running then gets a forced Kill.
                    if (!proc.HasExited)
                    {
                        LOG.WriteLine("Kill it again...");
                        proc.Kill();
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    LOG.WriteLine("INFO: Unable to stop or kill application!");
                    LOG.WriteLine("INFO: {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("INFO: {0} {1}", ex.ToString(), ex.InnerException != null ? ex.InnerException.Message : "");
                }

                // Wait for process to exit.
                for (iLoop = 0; !proc.WaitForExit(3000) && iLoop < 90; iLoop += 3) ;

                // HasExited is read after the second wait. A Win32Exception from the try block,
                // for instance when Kill is refused, arrives here with the process still running,
                // and the outcome is only logged.
                if (!proc.HasExited)
                {
                    LOG.WriteLine("Bummer: Application did not stop!");
                }
                else
                {
                    LOG.WriteLine("Yeah!: Application stopped.");
                }

                sb.Length = 0;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the file or the whole directory named item inside a special folder such as the
        /// desktop. Directories are checked first, so when item names a directory the file branch
        /// is skipped, and when it names neither nothing happens. Errors are logged, not thrown.
        /// </summary>
        public void DeleteItemFromSpecialFolder(string item, Environment.SpecialFolder specialFolder)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("  item: {0}", item);
            try
            {
                // A backslash goes between the folder path and item: a desktop path
                // C:\Users\Public\Desktop and item Setup.lnk give
                // C:\Users\Public\Desktop\Setup.lnk.
                StringBuilder path = new StringBuilder(Environment.GetFolderPath(specialFolder));

                LOG.WriteLine("  Item: {0}", item);
                LOG.WriteLine("  Path: {0}", path);

                // Build item path
                path.Append(@"\" + item);

                //Check for directory
                if (Directory.Exists(path.ToString()))
                {
                    this.RemoveDirectoryTree(path.ToString());
                }
                else
                    // Check for file
                    if (System.IO.File.Exists(path.ToString()))
                    {
                        // File.Delete throws UnauthorizedAccessException on a read-only file; the
                        // outer catch logs it and the file stays.
                        System.IO.File.Delete(path.ToString());
                    }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: {0}", ex.Message);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes dirName and everything in it. Returns true when all of it was removed, and false
        /// when any file or folder could not be removed or an exception escaped the recursion. A
        /// directory that does not exist counts as success.
        /// </summary>
        public bool RemoveDirectoryTree(string dirName)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("Directory name: {0}", dirName);

            bool result = true;

            try
            {
                if (Directory.Exists(dirName))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(dirName);
                    // result is passed by reference so every level of the recursion can clear it;
                    // one failure anywhere makes the whole call return false, while the remaining
                    // items are still tried.
                    RecursiveDirectoryRemover(dirInfo, ref result);
                }
                else
                {
                    LOG.WriteLine("Directory does not exist.");
                }

            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception removing directory: {0}", ex.ToString());
                result = false;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

            return result;
        }

        /// <summary>
        /// Removes depth-first: this folder's files, then each subfolder by recursion, then this
        /// folder itself. GetFiles and GetDirectories are not guarded, so an exception from listing
        /// a folder leaves this level at once and travels up to the catch in RemoveDirectoryTree.
        /// </summary>
        private void RecursiveDirectoryRemover(DirectoryInfo dirInfo, ref bool success)
        {
            FileInfo[] fileInfos = dirInfo.GetFiles();
            foreach (FileInfo info in fileInfos)
            {
                try
                {
                    // Setting the attributes to Normal clears ReadOnly, which File.Delete would
                    // otherwise refuse with UnauthorizedAccessException.
                    System.IO.File.SetAttributes(info.FullName, FileAttributes.Normal);
                    System.IO.File.Delete(info.FullName);
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("INFO: RecursiveDirectoryRemover(): {0}, {1},",
                        dirInfo.FullName, ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                    success = false;
                }
            }

            DirectoryInfo[] dirInfos = dirInfo.GetDirectories();
            foreach (DirectoryInfo info in dirInfos)
            {
                RecursiveDirectoryRemover(info, ref success);
            }
            try
            {
                // The recursive flag makes this call try again on anything the passes above could
                // not delete; a read-only or open leftover makes it throw and sets success false.
                System.IO.Directory.Delete(dirInfo.FullName, true);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Directory did not delete: {0}: {1}", dirInfo.FullName, ex.Message);
                success = false;
            }
        }

        /// <summary>
        /// The *.* pattern also makes CopyTree create every destination folder, empty ones
        /// included.
        /// </summary>
        public bool CopyDirectoryTree(string source, string destination)
        {
            return this.CopyDirectoryTree(source, destination, "*.*");
        }

        /// <summary>
        /// Copies the files that match searchPattern from source into destination, folder by
        /// folder, overwriting existing files. Returns false if any file copy, listing or folder
        /// creation failed. A missing source is skipped and returns true.
        /// </summary>
        public bool CopyDirectoryTree(string source, string destination, string searchPattern)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("  Source dir: {0}", source);
            LOG.WriteLine("  Destination: {0}", destination);
            LOG.WriteLine("  Search pattern: {0}", searchPattern);

            bool result = true;

            if (System.IO.Directory.Exists(source))
            {
                DirectoryInfo root = new DirectoryInfo(source);
                DirectoryInfo target = new DirectoryInfo(destination);

                result = this.CopyTree(root, target, searchPattern);
            }
            else
            {
                LOG.WriteLine("Source directory does not exist. Skipping copy.");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

            return result;
        }

        /// <summary>
        /// Returns false at once when this folder's files cannot be listed or the destination
        /// cannot be created; a failed file copy only clears result, and the subfolders are still
        /// walked. GetDirectories is outside any try block, so an exception from it propagates
        /// through CopyDirectoryTree to the caller.
        /// </summary>
        private bool CopyTree(DirectoryInfo source, DirectoryInfo destination, string searchPattern)
        {
            bool result = true;
            FileInfo[] fileList;
            try
            {
                fileList = source.GetFiles(searchPattern);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR in file copy source. ");
                LOG.WriteLine(ex.ToString());
                return false;
            }

            try
            {
                // The destination is created only when a file matched or the pattern is exactly
                // *.*, and the comparison is exact, so * does not count. DirectoryInfo.Create also
                // builds missing parents: with pattern *.sql and a source holding only a\b\x.sql,
                // the pass for a creates nothing and the pass for b creates both a and b under the
                // destination.
                if (fileList.Length > 0 || searchPattern == @"*.*")
                {
                    if (!destination.Exists)
                    {
                        destination.Create();
                    }
                }

            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR in creating destination folder. ");
                LOG.WriteLine(ex.ToString());
                return false;
            }

            foreach (FileInfo info in fileList)
            {
                try
                {
                    // Overwrite is true, so a destination file of the same name is replaced; a
                    // read-only destination file makes CopyTo throw, which is logged and clears
                    // result.
                    info.CopyTo(System.IO.Path.Combine(destination.FullName, info.Name), true);
                }
                catch (Exception e)
                {
                    result = false;
                    LOG.WriteLine("File copy error for: {0}", info.Name);
                    LOG.WriteLine("INFO: Exception Message: " + e.Message);
                }
            }

            DirectoryInfo[] dirList = source.GetDirectories();
            foreach (DirectoryInfo info in dirList)
            {
                string new_destination = System.IO.Path.Combine(destination.FullName, info.Name);
                // Each subfolder maps to a same-named folder under the destination, and a false
                // from any of them makes this level return false.
                if (!this.CopyTree(info, new DirectoryInfo(new_destination), searchPattern))
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Waits for a process that is already running and redraws its elapsed time on one console
        /// line about every 200 milliseconds. Throws System.TimeoutException when the counted
        /// minutes exceed maxWaitMinutes; the timeout only ends the wait and leaves the process
        /// running.
        /// </summary>
        public void WaitForProcessExitShowElapsedTime(Process process, int maxWaitMinutes)
        {
            if (null == process)
            {
                throw new ArgumentNullException("process");
            }

            // A limit below one minute is rejected, so this method cannot wait without a limit;
            // RunProcess handles that case with its own loop.
            if (maxWaitMinutes < 1)
            {
                throw new ArgumentOutOfRangeException("maxWaitMinutes");
            }

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            LOG.WriteLine("Waiting for process id: {0} file: {1}", process.Id, process.StartInfo.FileName);


            TimeSpan elapsedTime;
            int totalMinutes;

            do
            {
                System.Threading.Thread.Sleep(100);
                // The on-screen time is measured from process.StartTime, so it includes time the
                // process ran before this call, while the timeout count below starts with the
                // stopwatch.
                elapsedTime = DateTime.Now - process.StartTime;
                Console.Write("\rElapsed Time: {0:0#}:{1:0#}:{2:0#}:{3:0###}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, elapsedTime.Milliseconds);
                // Whole minutes come from the stopwatch and a one-minute round-up comes from the
                // seconds field of the process clock. With maxWaitMinutes 5, a stopwatch at 4:30
                // gives 4 + 1 = 5, which does not exceed the limit, while 5:10 with a non-zero
                // seconds field gives 6 and throws; a pass where that seconds field reads 0 skips
                // the round-up.
                totalMinutes = sw.Elapsed.Minutes + (sw.Elapsed.Hours * 60) + (elapsedTime.Seconds > 0 ? 1 : 0);
                if (totalMinutes > maxWaitMinutes)
                {
                    throw new System.TimeoutException("Timeout waiting for " + process.StartInfo.FileName);
                }

            } while (!process.WaitForExit(100));
            // The logged time is the last one measured from process.StartTime, so it counts from
            // the start of the process, not of this method.
            LOG.WriteLine("Total Wait Time: {0:0#}:{1:0#}:{2:0#}:{3:0###}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, elapsedTime.Milliseconds);
        }

        //
        // Get the account name and decode the password for install doc user
        // The format is: item1 name, item2 password
        //
        public void GetDocUserAccountInformation(ref string accountName, ref string accountPassword)
        {
            // Reads the stored pair for the document user, then fills either empty part from
            // DATA's Oracle account defaults. GetAccountRegistryInformation always assigns both
            // ref arguments, an empty string at worst, so the Length checks below cannot meet
            // null.
            GetAccountRegistryInformation("InstallDocUser", ref accountName, ref accountPassword);

            if (accountName.Length == 0)
            {
                accountName = DATA.OracleUserAccountName;
            }

            if (accountPassword.Length == 0)
            {
                accountPassword = DATA.OracleUserAccountPassword;
            }
        }

        //
        // Get the account name and decode the password for install xdladmin user
        // The format is: item1 name, item2 password
        //
        public void GetXdlAdminAccountInformation(ref string accountName, ref string accountPassword)
        {
            // Unlike the document user, no default is filled in, so both arguments come back empty
            // when nothing is stored.
            GetAccountRegistryInformation("InstallServiceUser", ref accountName, ref accountPassword);
        }

        //
        // Put the account name and encode the password.  The format is: item1 name, item2 password
        //
        public void PutAccountRegistryInformation(string accountSubKey, string name, string userPassword)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Writes the encoded name as item1 and the encoded password as item2 under the given
            // subkey of the product's Installation key, where GetAccountRegistryInformation reads
            // them back; both are byte arrays, so they are stored as binary values. An empty or
            // null name makes EncodeUserName return null, and RegistrySetValue then throws
            // ArgumentNullException. An empty or null password makes EncodePassword throw after
            // item1 is already stored.
            RegistrySetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey,
                "item1", EncodeUserName(name));
            RegistrySetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey,
                "item2", EncodePassword(userPassword));

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        //
        // Put the DBname in the registry for use during CalveLor Software Install
        //
        public void PutDBNameRegistryInformation()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Stores DATA.GlobalDBName as a plain string in item1 of InstallDB; CheckOracleDB
            // later reads it with an as string cast when it picks a home name.
            RegistrySetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\InstallDB",
                "item1", DATA.GlobalDBName);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        //
        // The account name and password are in registry item1, item2 format
        // We need to decode the password before returning it.
        //
        private void GetAccountRegistryInformation(string accountSubKey, ref string name, ref string userPassword)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // decode the account name and password and return it to the caller
            byte[] encodedAccount = (byte[])RegistryGetValue(DBInstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey, "item1");
            // The (byte[]) cast above expects the binary value written by
            // PutAccountRegistryInformation; a value stored as another type throws
            // InvalidCastException, while a missing one gives null here and an empty name.
            if (encodedAccount != null)
            {
                name = DecodeUserName(encodedAccount);
            }
            else
            {
                name = string.Empty;
            }

            byte[] encodedPassword = (byte[])RegistryGetValue(DBInstallerUtils.HKey.LocalMachine,
                @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey, "item2");
            // A missing item2 gives an empty password, which GetDocUserAccountInformation then
            // replaces with DATA's default.
            if (encodedPassword != null)
            {
                userPassword = DecodePassword(encodedPassword);
            }
            else
            {
                userPassword = string.Empty;
            }

            // log the decoded account info
            if (accountSubKey.ToLower(CultureInfo.InvariantCulture).IndexOf(DATA.OracleUserAccountName) >= 0)
            {
                // The test lowercases the subkey and searches it for OracleUserAccountName as
                // given; on this branch both the name and the password go to WriteLineSecure, on
                // the other only the password does.
                LOG.WriteLineSecure(new string[] { name, userPassword }, false, "accountName: {0}/{1}",
                    name, userPassword);
            }
            else
            {
                LOG.WriteLineSecure(userPassword, "accountName: {0}/{1}", name, userPassword);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        //
        // Encode the user name string.
        //
        // The reason user name has a different encode method than the password is
        // password used to use recursion in encoding, very bad idea as Microsoft
        // will raise sizeable memory exception for medium length password )we found out we
        // can't give admin length password.
        //
        private byte[] EncodeUserName(string name)
        {
            // Validate input.
            if (name == null || name.Length < 1)
                return null;

            // set up a string builder for the encoding of the user name.
            StringBuilder result = new StringBuilder(name.Length * 2);

            // Load string builder with string in long format.
            foreach (char ch in name)
            {
                // Each character becomes two builder entries, low byte then high byte, so the
                // builder length is always twice name.Length: AB gives 0x41, 0, 0x42, 0 and length
                // 4.
                result.Append((char)System.Convert.ToByte(ch & 0x00FF));
                // Both halves are masked to 8 bits, so any UTF-16 character fits. The length byte
                // below, the builder length XORed with 81, must also fit in a byte: a
                // 127-character name gives 254 and stays in range, while 128 characters give 256,
                // whose XOR exceeds 255, and Convert.ToByte throws OverflowException.
                result.Append((char)System.Convert.ToByte((ch & 0xFF00) >> 8));
            }

            // the encoding size is fixed
            int encodingSize = 511;

            // allocate a byte array to the max encoding length
            byte[] encodedOutput = new byte[encodingSize]; //max byte array has to be resonable to conform to windows rules.

            // Encode the string length and mix it up.
            encodedOutput[0] = System.Convert.ToByte(result.Length ^ 81);

            // Generate random number for use in next step.
            Random rnd = new Random((int)System.DateTime.Now.Ticks);

            // encode the user name string by non-recursive methods
            int index = -1;
            // Builder entry k goes to byte 2k+1, XORed with the byte before it, and byte 2k+2 gets
            // a random value XORed with byte 2k+1. Each odd byte is thus keyed by the even byte
            // just before it, the length byte or a random byte, and DecodeUserName undoes this by
            // XORing byte 2k+1 with byte 2k.
            for (int counter = 0; counter < result.Length; counter++)
            {
                index = counter * 2 + 1;
                encodedOutput[index] = System.Convert.ToByte(result.ToString()[counter] ^ encodedOutput[index - 1]);
                encodedOutput[index + 1] = System.Convert.ToByte(rnd.Next(256) ^ encodedOutput[index]);
            }

            // padd out the encodeOutput to the max allowed length
            for (int counter = index + 2; counter < encodingSize; counter++)
            {
                // Every byte after the last pair gets a random value below 128 XORed with the byte
                // before it, so the output is 511 bytes for every name; the decoder reads only the
                // pairs counted by the length byte and ignores this padding.
                encodedOutput[counter] = System.Convert.ToByte(rnd.Next(128) ^ encodedOutput[counter - 1]);
            }

            // Return encoded byte array to user.
            return encodedOutput;
        }

        //
        // Decode the user name string .
        // The reason user name has a different encode method than the password is
        // password used to use recursion in encoding, very bad idea as Microsoft
        // will raise sizeable memory exception for medium length password )we found out we
        // can't give admin length password.
        //
        private string DecodeUserName(byte[] encodedUserName)
        {
            // Reverses EncodeUserName: the first byte XORed with 81 gives the builder length L,
            // each of bytes 1, 3, up to 2L-1 XORed with the byte before it gives one entry, and
            // each pair of entries is rejoined as low byte plus high byte times 256.
            if (encodedUserName == null)
            {
                return null;
            }
            StringBuilder tempResult = new StringBuilder();

            // Get string length
            int stringLength = encodedUserName[0] ^ 81;

            // Decode each byte in the array.
            int index = -1;
            // For a two-character name L is 4 and the loop reads bytes 1, 3, 5 and 7. L can be at
            // most 255, so index stays below 511, the size EncodeUserName writes.
            for (int counter = 0; counter < stringLength; counter++)
            {
                index = counter * 2 + 1;
                tempResult.Append((char)(encodedUserName[index] ^ encodedUserName[index - 1]));
            }

            // Result wants UNICODE string. Here's where we convert to UNICODE.
            StringBuilder result = new StringBuilder(tempResult.Length / 2);

            // Decode to UNICODE
            for (int counter = 0; counter < tempResult.Length; counter += 2)
            {
                // Entries are taken in pairs, as EncodeUserName writes them: 0x41, 0, 0x42, 0 turn
                // back into AB.
                result.Append((char)(tempResult.ToString()[counter] + (tempResult.ToString()[counter + 1] << 8)));
            }

            // Return decoded string to user.
            return result.ToString();
        }

        //
        // Encode the user password. We don't use recursion here, that is a bad idea with Microsoft
        // -- it causes hard crash out when the password length reaches about 113.  
        //
        public byte[] EncodePassword(string password)
        {
            // Unlike EncodeUserName, which returns null for an empty name, this throws
            // ArgumentNullException for a null or empty password.
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            // The main body - where we encode the original value
            StringBuilder result = new StringBuilder(password.Length * 2);

            // Load string builder with string in long format.
            foreach (char ch in password)
            {
                result.Append((char)System.Convert.ToByte(ch & 0x00FF));
                result.Append((char)System.Convert.ToByte((ch & 0xFF00) >> 8));
            }

            // the encoding size is fixed
            int encodingSize = 511;

            // allocate a byte array to the max encoding length
            byte[] encodedOutput = new byte[encodingSize]; //max byte array has to be resonable to conform to windows rules.

            // Same layout as EncodeUserName except for 53 as the XOR constant on the length byte
            // and the reversed order of entries. The same 127-character limit holds, since a
            // builder length of 256 XORed with 53 exceeds 255 and Convert.ToByte throws
            // OverflowException.
            encodedOutput[0] = System.Convert.ToByte(result.Length ^ 53);

            // Generate random number for use in next step.
            Random rnd = new Random((int)System.DateTime.Now.Ticks);

            // encode the password string by non-recursive methods
            int index = 1;
            // Walks the builder from its last entry to its first, so the last entry lands in byte
            // 1 and the first in byte 2L-1. For password ab the builder is a, 0, b, 0 with L 4,
            // and bytes 1, 3, 5 and 7 hold 0, b, 0 and a, each XORed with the byte before it.
            for (int counter = result.Length - 1; counter >= 0; counter--)
            {
                encodedOutput[index] = System.Convert.ToByte(result.ToString()[counter] ^ encodedOutput[index - 1]);
                encodedOutput[index + 1] = System.Convert.ToByte(rnd.Next(256) ^ encodedOutput[index]);
                // index moves on two bytes per entry, so after the loop it points just past the
                // last random key byte, where the padding starts.
                index += 2;
            }

            // padd out the encodeOutput to the max allowed length
            for (int counter = index; counter < encodingSize; counter++)
            {
                // Padding works as in EncodeUserName and is ignored on decoding.
                encodedOutput[counter] = System.Convert.ToByte(rnd.Next(128) ^ encodedOutput[counter - 1]);
            }

            // Return encoded byte array to user.
            return encodedOutput;
        }

        //
        // Decode the user password. This code uses no recursion, because that is a bad idea with
        // Microsoft.  During test, the application crashes when password length is over 113. 
        //
        private string DecodePassword(byte[] encodedPassword)
        {
            if (encodedPassword == null)
                return null;

            StringBuilder tempResult = new StringBuilder();

            // L is the builder length; for password ab it is 4.
            int stringLength = encodedPassword[0] ^ 53;
            // Decoding starts at byte 2L-1, which holds the first builder entry, and steps back
            // two bytes at a time, so entries come out in their original order: for L 4 the bytes
            // read are 7, 5, 3 and 1, giving a, 0, b, 0.
            int index = stringLength * 2 - 1;

            // Decode each byte in the array.
            for (int counter = 0; counter < stringLength; counter++)
            {
                tempResult.Append((char)(encodedPassword[index] ^ encodedPassword[index - 1]));
                index -= 2;
            }

            // Result wants UNICODE string. Here's where we convert to UNICODE.
            StringBuilder result = new StringBuilder(tempResult.Length / 2);

            // Decode to UNICODE
            for (int counter = 0; counter < tempResult.Length; counter += 2)
            {
                // Pairs of entries are rejoined as low byte plus high byte shifted left by 8,
                // turning a, 0, b, 0 back into ab.
                result.Append((char)(tempResult.ToString()[counter] + (tempResult.ToString()[counter + 1] << 8)));
            }

            // Return decoded string to user.
            return result.ToString();
        }

        /// <summary>
        /// Returns 0 when no Oracle installation is found, 1 when one is found and 2 when only some
        /// signs are present, choosing the checks from the testdb value that FindTestdb returns.
        /// With testdb xe only the Express probe runs and its result is returned; with any other
        /// non-empty testdb only the three OraHome checks run; with no testdb both run and are
        /// combined. PATH and ORACLE_HOME are logged in every case.
        /// </summary>
        public int OracleExists()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            int oracleState = 0;
            int expectedChecks = 0;
            int passedChecks = 0;
            string oraHome = null;

            string testdbValue = FindTestdb();
            if (string.IsNullOrEmpty(testdbValue) || !testdbValue.ToLower(CultureInfo.InvariantCulture).Equals("orahome"))
            {
                // Oracle10gExpressExists returns 0, 1 or 2; when the OraHome checks below also
                // run, their verdict replaces this value, and it survives only as the seed of
                // passedChecks.
                oracleState = Oracle10gExpressExists();
                if (string.IsNullOrEmpty(testdbValue))
                {
                    // With no testdb, the XE result code (0, 1 or 2) seeds passedChecks, and expectedChecks later
                    // reaches 4. The all-present case therefore needs passedChecks to reach 4, for
                    // example XE code 1 plus all three OraHome checks.
                    passedChecks = oracleState;
                    expectedChecks++;
                }
            }

            if (string.IsNullOrEmpty(testdbValue) || !testdbValue.ToLower(System.Globalization.CultureInfo.InstalledUICulture).Equals("xe"))
            {
                // Three more expected checks: the ORACLE_HOME directory from KEY_OraHome, oci.dll
                // in its bin folder, and an Oracle folder under Program Files. With testdb OraHome
                // the total is 3; with no testdb it is 4, because the seed step above added one.
                expectedChecks += 3;
                try
                {
                    LOG.WriteLine(@"Checking Registry entry: HKLM\SOFTWARE\ORACLE\KEY_OraHome\ORACLE_HOME");
                    // This probe reads KEY_OraHome whatever DATA.OracleHomeName holds at the time.
                    oraHome = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_OraHome",
                        "ORACLE_HOME") as string;
                    if (!string.IsNullOrEmpty(oraHome))
                    {
                        if (Directory.Exists(oraHome))
                        {
                            LOG.WriteLine("Directory Exists: {0}", oraHome);
                            passedChecks++;
                        }
                        else
                        {
                            LOG.WriteLine("Directory Does Not Exist: {0}", oraHome);
                        }
                    }
                    else
                    {
                        LOG.WriteLine("Registry entry not found.");
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Exception checking for Oracle directory: {0}", ex.ToString());
                }

                try
                {
                    // oraHome is null when no string value was found, and then the oci.dll check
                    // is skipped and does not count.
                    if (oraHome != null)
                    {
                        string searchpath = oraHome + @"\bin\oci.dll";
                        LOG.WriteLine("Checking for file: {0}", searchpath);
                        if (System.IO.File.Exists(searchpath))
                        {
                            LOG.WriteLine("File Exists: {0}", searchpath);
                            passedChecks++;

                        }
                        else
                        {
                            LOG.WriteLine("File Does Not Exist: {0}", searchpath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Exception finding file: {0}", ex.ToString());
                }

                // Oracle hangs around after an uninstall
                try
                {
                    // A leftover Program Files\Oracle folder alone makes passedChecks non-zero, so the
                    // result becomes 2 rather than 0.
                    string programFilesOracleDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Oracle";

                    if (Directory.Exists(programFilesOracleDir))
                    {
                        LOG.WriteLine("Directory exists: {0}", programFilesOracleDir);
                        passedChecks++;

                    }
                    else
                    {
                        LOG.WriteLine("Directory does not exist: {0}", programFilesOracleDir);
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Exception doing some Oracle logging stuff: {0}", ex.ToString());
                }

                // expectedChecks - passedChecks is zero only when every expected check hit. Any hit short of that
                // counts as partial.
                if (expectedChecks - passedChecks == 0)
                {
                    LOG.WriteLine("Oracle Exists.");
                    oracleState = 1;
                }
                else if (passedChecks != 0)
                {
                    // A hit count between one and the expected total, for example 2 of 4, ends
                    // here as partial without the drive scan.
                    LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                    oracleState = 2;
                }
                else
                {

                    LOG.WriteLine("Oracle appears not to exist, but we have to run our final checks.");
                    //
                    // Oracle seems not to exist, but its "directories" hang around after an uninstall of Oracle.  When the root
                    // is detected, we install to that folder and just never see that  folder is still there.  This next bit of
                    // paranoia checks for existence of oci.dll which may be an artifact inside an old oraHome, but not enough of a proof
                    // that Oracle currently is installed on the system.
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    int counter = 0;

                    foreach (DriveInfo di in drives)
                    {
                        try
                        {
                            // Only fixed drives are scanned, so removable, network and optical
                            // drives are skipped; an exception on one drive is logged and the loop
                            // moves to the next.
                            if (di.DriveType == DriveType.Fixed)
                            {
                                // With drive root C:\ this gives C:\Orant\bin\oci.dll, and the
                                // second check C:\Orant\11g\OraHome\bin\oci.dll; either file makes
                                // the result 2 even though every registry and folder check found
                                // nothing.
                                string searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\bin\oci.dll");
                                LOG.WriteLine("Checking: {0}", searchpath);
                                if (System.IO.File.Exists(searchpath))
                                {
                                    LOG.WriteLine("File was found unexpectedly (Orant\\bin\\oci.dll).");
                                    counter++;
                                }

                                searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\11g\OraHome\bin\oci.dll");
                                LOG.WriteLine("Checking: {0}", searchpath);
                                if (System.IO.File.Exists(searchpath))
                                {
                                    LOG.WriteLine("File was found unexpectedly (Orant\\11g\\OraHome\\bin\\oci.dll).");
                                    counter++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LOG.WriteLine("Exception scanning drives for oci.dll: {0}", ex.ToString());
                        }
                    }

                    if (counter > 0)
                    {
                        LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                        oracleState = 2;
                    }
                    else
                    {
                        LOG.WriteLine("Confirmed that Oracle does not exist on the machine.");
                    }
                }
            }

            // Print misc oracle information to help troubleshooting
            LOG.WriteLine("*** Various additional Oracle information that could be useful for troubleshooting.");
            try
            {
                // The environment lookups from here on only log; they do not change the returned
                // state.
                string envvars = System.Environment.GetEnvironmentVariable("PATH");
                if (envvars != null)
                {
                    LOG.WriteLine("INFO: Environment Variable PATH: {0}", envvars);
                }
                else
                {
                    LOG.WriteLine("INFO: There was a problem getting the path environment variable");
                }
            } catch(Exception ex)
            {
                LOG.WriteLine("INFO: Exception getting the PATH environment variable: {0}", ex.ToString());
            }

            try
            {
                string envvars = System.Environment.GetEnvironmentVariable("ORACLE_HOME");
                if (envvars != null)
                {
                    LOG.WriteLine("INFO: Environment variable ORACLE_HOME exists: {0}", envvars);
                }
                else
                {
                    LOG.WriteLine("INFO: Environment variable ORACLE_HOME does not exist.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception checking for ORACLE_HOME environment variable: {0}", ex.ToString());
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return oracleState;
        }

        /// <summary>
        /// Chooses DATA.OracleHomeName, then stops and disables the services of every other Oracle
        /// home in the registry. Install mode sets XE and Upgrade mode sets OraHome; any other mode
        /// chooses from the installed homes, the testdb value and the name a previous run stored in
        /// InstallDB, and a Reinstall may be turned into a fresh Install here. Nothing is returned;
        /// the outcome is the changed DBInstallerData.
        /// </summary>
        public void CheckOracleDB()
        {
            RegistryKey key = null;
            Dictionary<string, string> dbsFromregistry = new Dictionary<string, string>();
            try
            {
                // Each subkey of HKLM\SOFTWARE\ORACLE named KEY_ plus a home name counts as an
                // installed home; other subkeys such as HOME0 are ignored, and a missing ORACLE
                // key leaves the map empty.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ORACLE");
                if (key != null)
                {
                    string[] subkeys = key.GetSubKeyNames();
                    if (subkeys.Length > 0)
                    {
                        foreach (string subkey in subkeys)
                        {
                            if (subkey.StartsWith("KEY_", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string dbname = subkey.Substring(4);
                                // Maps the upper-cased name to the name as stored, so lookups
                                // ignore case while the stored spelling is what gets assigned;
                                // registry key names are case-insensitive, so two subkeys never
                                // collide on one upper-cased key. KEY_OraHome gives ORAHOME mapped
                                // to OraHome.
                                dbsFromregistry.Add(dbname.ToUpper(), dbname);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LOG.WriteLine("Did not get oracle subkeys, exception {0} : {1}", ex.GetType(), ex.Message);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            //ORA11G: set for upgrade here is to avoid downgrade from 11g
            if (DBInstallerData.Instance.InstallationMode == DBInstallerData.InstallMode.Install)
            {
                // Install and Upgrade set the home name without looking at the map; the map is
                // still used at the end to stop every other home.
                DATA.OracleHomeName = "XE";// Ora10g
            }
            else if (DBInstallerData.Instance.InstallationMode == DBInstallerData.InstallMode.Upgrade)
            {
                DATA.OracleHomeName = "OraHome";
            }
            else
            {
                // Reached only in other modes. FindTestdb returns null, an empty string, OraHome
                // or the stored spelling of xe, so only those names can match a registered home
                // here.
                string testdbvalue = FindTestdb();
                if (dbsFromregistry.Count > 0)
                {
                    // 1 get the testdb name, see if it is one of the installed dbs, use it 
                    if (!string.IsNullOrEmpty(testdbvalue) && dbsFromregistry.ContainsKey(testdbvalue.ToUpper()))
                    {
                        // The stored spelling from the map, not the testdb text, becomes the home
                        // name, so KEY_ lookups elsewhere use the exact registry name.
                        DATA.OracleHomeName = dbsFromregistry[testdbvalue.ToUpper()];
                    }
                    else
                    {
                        // if no testdb available, check what name is the prev install set, use it
                        string prevnameSetByInstaller = string.Empty;
                        RegistryKey installDbKey = null;
                        try
                        {
                            // Reads the name that PutDBNameRegistryInformation stored as item1 of
                            // InstallDB. When the key is missing the name stays an empty string;
                            // when it exists, an empty or non-string item1 and docdbs in any case
                            // are replaced by OraHome; when reading throws it becomes null.
                            installDbKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\InstallDB");
                            if (installDbKey != null)
                            {
                                prevnameSetByInstaller = installDbKey.GetValue("item1") as string;
                                if (string.IsNullOrEmpty(prevnameSetByInstaller) || prevnameSetByInstaller.ToLower(CultureInfo.InvariantCulture).Equals("docdbs"))
                                {
                                    // Don't know why but there is previous installation in which the value is set to DocDBs
                                    prevnameSetByInstaller = @"OraHome";
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            prevnameSetByInstaller = null;
                            LOG.WriteLine("installdb does not exist {0} : {1}", ex.GetType().ToString(), ex.Message);
                        }
                        finally
                        {
                            if (installDbKey != null)
                            {
                                installDbKey.Close();
                            }
                        }
                        // The XE branch needs all three conditions: testdb is xe, no KEY_XE home
                        // is registered in any case, and the previous name is not xe. For example,
                        // testdb xe with only KEY_OraHome registered and OraHome stored in
                        // InstallDB picks XE, and in Reinstall mode turns the run into a new
                        // install.
                        if (!string.IsNullOrEmpty(testdbvalue) && testdbvalue.ToLower(CultureInfo.InvariantCulture).Equals("xe") 
                            && !dbsFromregistry.ContainsKey("XE") && !prevnameSetByInstaller.ToLower(CultureInfo.InvariantCulture).Equals("xe"))
                        {
                            // there is testdb, the testdb is XE, there is one installed XE, but no registry key associate the the dbname, and 
                            // prev install is not XE, we are sure an xe installation is needed
                            if (DBInstallerData.Instance.InstallationMode == DBInstallerData.InstallMode.Reinstall)
                            {
                                // Changing the mode here changes DBInstallerData for everything
                                // that runs after this call, not only for the rest of this method.
                                DBInstallerData.Instance.InstallationMode = DBInstallerData.InstallMode.Install;
                                DBInstallerData.Instance.DatabaseConfigurationMode = DBInstallerData.DatabaseConfigMode.NewInstall;

                                string oraHome = LocateOraHomeDirectory();
                                // LocateOraHomeDirectory runs before XE is assigned below, so it
                                // looks under KEY_ for the home name DATA held on entry, then
                                // under HOME0. The drive is the first three characters of that
                                // path: D:\app\oracle gives D:\, and a backslash is appended only
                                // when the third character is a colon.
                                string installDrive = oraHome.Substring(0, 3);
                                if (installDrive.LastIndexOf(':') == installDrive.Length - 1)
                                {
                                    installDrive += @"\";
                                }
                                DBInstallerData.Instance.OracleInstallDrv = installDrive;
                            }
                            DATA.OracleHomeName = "XE";
                        }
                        else if (!string.IsNullOrEmpty(prevnameSetByInstaller) && dbsFromregistry.ContainsValue(prevnameSetByInstaller))
                        {
                            // Still no track for database, check if the previous installer set value is installed. use it if avilable 
                            DATA.OracleHomeName = prevnameSetByInstaller;
                        }
                        else
                        {
                            // nothing can help at this time, let's start reform database.
                            LOG.WriteLine("Using one of the installed dbs {0} ", ShowListToString(new List<string>(dbsFromregistry.Values)));
                            List<string> names = new List<string>(dbsFromregistry.Keys);
                            // With nothing better to go on, the first key the dictionary
                            // enumerates is used, mapped back to its stored spelling; the list of
                            // keys exists only to reach that first entry.
                            DATA.OracleHomeName = dbsFromregistry[names[0]];
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(testdbvalue))
                {
                    // use testdb name, later we might needto install anew db
                    DATA.OracleHomeName = testdbvalue;
                }
            }            
            // After figure home name, stop and disable other dbs.
            if (dbsFromregistry.Count > 0)
            {
                // Every registered home whose stored spelling differs from the chosen name,
                // compared case-sensitively, has its database service and listener stopped and
                // disabled; with KEY_OraHome and KEY_XE registered and XE chosen, only the OraHome
                // services are stopped.
                foreach (string value in dbsFromregistry.Values)
                {
                    if (!value.Equals(DATA.OracleHomeName))
                    {
                        StopAndDisableOracleServices(value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when HKLM\SOFTWARE\Obrefen or its testdb value is missing. It returns the
        /// stored spelling when the value is xe in any case, "OraHome" for any other non-empty
        /// value, and an empty string unchanged.
        /// </summary>
        private static string FindTestdb()
        {
            string testdbvalue = null;
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen");
                if (key != null)
                {
                    // A testdb value of a non-string type makes this cast throw
                    // InvalidCastException, and the bare catch turns that into null, as for a
                    // missing key.
                    testdbvalue = (string)key.GetValue("testdb");
                    if (!string.IsNullOrEmpty(testdbvalue) && !testdbvalue.ToLower(CultureInfo.InvariantCulture).Equals("xe"))
                    {
                        // If it's not xe, it's oracle 11, return OraHome, for the usage of this function.
                        testdbvalue = "OraHome";
                    }
                }
            }
            catch
            {
                testdbvalue = null;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return testdbvalue;
        }

        /// <summary>
        /// Formats the list in braces with comma separators, for example { OraHome, XE }; an empty
        /// list gives { } with two spaces inside.
        /// </summary>
        private static string ShowListToString(List<string> values)
        {
            StringBuilder sb = new StringBuilder("{ ");
            for (int i = 0; i < values.Count; i++)
            {
                sb.Append(values[i]);
                if (i + 1 < values.Count)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(" }");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the testtimeout value from the same SOFTWARE subkey that FindTestdb reads, or
        /// dfltVal when that key is missing. The (int) cast needs a DWORD: a missing value unboxes
        /// null and throws NullReferenceException, a string value throws InvalidCastException, and
        /// the catch returns dfltVal for both.
        /// </summary>
        public int GetProcessTimeout(int dfltVal)
        {
            int timeOut = dfltVal;
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen");
                if (key != null)
                {
                    timeOut = (int)key.GetValue("testtimeout");
                }
            }
            catch
            {
                timeOut = dfltVal;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return timeOut;
        }

        /// <summary>
        /// Checks, for the current home name, the ORACLE_HOME directory, oci.dll inside it and an
        /// Oracle folder under Program Files. Returns 1 only when the hit count equals iMaxChecks
        /// and 2 for any smaller non-zero count. With no hits it scans each fixed drive for
        /// Orant\11g\OraHome\bin\oci.dll and returns 2 on a find, 0 otherwise. It traces through
        /// TraceEnterEx and TraceExitEx instead of TraceEnter and TraceExit.
        /// </summary>
        public int Oracle11gExists()
        {
            LOG.TraceEnterEx(MethodBase.GetCurrentMethod());
            int oracleState = 0;
            int iMaxChecks = 4;
            int iExistingChecks = 0;
            string oraHome = null;

            // check the registry for the oracle home
            try
            {
                LOG.WriteLine(@"Checking registry entry: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_HOME", DATA.OracleHomeName);
                // Unlike OracleExists, the key here follows DATA.OracleHomeName, so the result
                // depends on the home CheckOracleDB or the caller chose.
                oraHome = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                    "ORACLE_HOME") as string;
                if (!string.IsNullOrEmpty(oraHome))
                {
                    if (Directory.Exists(oraHome))
                    {
                        LOG.WriteLine("Directory exists: {0}", oraHome);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("Directory Does Not Exist: {0}", oraHome);
                    }
                }
                else
                {
                    LOG.WriteLine("Registry entry not found.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception checking for Oracle directory: {0}", ex.ToString());
            }

            // check the oracle home directory
            try
            {
                if (!string.IsNullOrEmpty(oraHome))
                {
                    string searchpath = oraHome + @"\bin\oci.dll";
                    LOG.WriteLine("Checking for file: {0}", searchpath);
                    if (System.IO.File.Exists(searchpath))
                    {
                        LOG.WriteLine("File Exists: {0}", searchpath);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("File Does Not Exist: {0}", searchpath);
                    }
                }
                else
                {
                    LOG.WriteLine(@"\bin\oci.dll does not exist");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception finding file: {0}", ex.ToString());
            }

            // see if oracle 11g is there
            try
            {
                // GetFolderPath(ProgramFiles) follows the bitness of the running process: a 32-bit
                // process on 64-bit Windows gets the Program Files (x86) folder.
                string programFilesOracleDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Oracle";

                if (Directory.Exists(programFilesOracleDir))
                {
                    LOG.WriteLine("Directory exists: {0}", programFilesOracleDir);
                    iExistingChecks++;

                }
                else
                {
                    LOG.WriteLine("Directory does not exist: {0}", programFilesOracleDir);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception trying to get C:\\Program files\\Oracle: {0}", ex.ToString());
            }

            // Check how we stand and report back....
            if (iMaxChecks - iExistingChecks == 0)
            {
                LOG.WriteLine("Oracle Exists.");
                oracleState = 1;
            }
            else if (iExistingChecks != 0)
            {
                LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                oracleState = 2;
            }
            else
            {
                // Oracle seems not to exist, but its "directories" hang around after an uninstall of Oracle.  When the root
                // is detected, we install to that folder and just never see that  folder is still there.  This next bit of
                // paranoia checks for existence of oci.dll which may be an artifact inside an old oraHome, but not enough of a proof
                // that Oracle currently is installed on the system.
                LOG.WriteLine("Oracle appears not to exist, but we have to run our final checks.");

                // check in each fixed drive
                DriveInfo[] drives = DriveInfo.GetDrives();
                int counter = 0;

                foreach (DriveInfo di in drives)
                {
                    try
                    {
                        if (di.DriveType == DriveType.Fixed)
                        {
                            // Only the 11g layout under Orant is probed here, against four layouts
                            // in OracleExistsInFileSystem.
                            string searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\11g\OraHome\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\11g\\OraHome\\bin\\oci.dll).");
                                counter++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("Exception scanning drives for oci.dll: {0}", ex.ToString());
                    }
                }

                if (counter > 0)
                {
                    LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                    oracleState = 2;
                }
                else
                {
                    LOG.WriteLine("Confirmed that Oracle does not exist on the machine.");
                }
            }

            // Print misc oracle information to help troubleshooting
            LOG.WriteLine("*** Various additional Oracle information that could be useful for troubleshooting.");
            try
            {
                string envvars = System.Environment.GetEnvironmentVariable("PATH");
                if (envvars != null)
                {
                    LOG.WriteLine("INFO: Environment Variable PATH: {0}", envvars);
                }
                else
                {
                    LOG.WriteLine("INFO: There was a problem getting the path environment variable");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception getting the PATH environment variable: {0}", ex.ToString());
            }

            try
            {
                string envvars = System.Environment.GetEnvironmentVariable("ORACLE_HOME");
                if (envvars != null)
                {
                    LOG.WriteLine("INFO: Environment variable ORACLE_HOME exists: {0}", envvars);
                }
                else
                {
                    LOG.WriteLine("INFO: Environment variable ORACLE_HOME does not exist.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception checking for ORACLE_HOME environment variable: {0}", ex.ToString());
            }

            LOG.TraceExitEx(MethodBase.GetCurrentMethod());
            return oracleState;
        }

        /// <summary>
        /// Returns true when HKLM\SOFTWARE\ORACLE exists, and false when it does not or the read
        /// throws. Only the presence of the key is tested; nothing inside it is read.
        /// </summary>
        public bool HKLMOracleExistsInRegistry()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            bool bExists = false;
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                // A 32-bit process on 64-bit Windows sees the WOW6432Node view of SOFTWARE here,
                // as with every Registry.LocalMachine read in this class.
                if (key.OpenSubKey("ORACLE") != null) 
                {
                    key.Close();
                    LOG.WriteLine("Registry key exists: HKLM\\SOFTWARE\\ORACLE");
                    bExists = true;
                } else
                {
                    LOG.WriteLine("HKLM\\SOFTWARE\\ORACLE does not exist");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception in registry read: {0}. {1)", ex.ToString(),
                    (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return bExists;
        }

        /// <summary>
        /// Gives the same 0, 1, 2 verdict as the other probes from four checks on the current home
        /// name: the ORACLE_BASE directory, the ORACLE_HOME directory, oci.dll in its bin folder
        /// and an Oracle folder under Program Files. Four hits give 1 and one to three give 2. With
        /// none, each fixed drive is scanned for four older layouts under Orant, and any file found
        /// gives 2.
        /// </summary>
        public int OracleExistsInFileSystem()
        {
            // Check application file system for signs of existing oracle installations or remnants of old installs.
            // return: 0 no oracle, 1 oracle exists, 2 partial installation or I dunno the status

            int oracleState = 0;
            int iMaxChecks = 4;
            int iExistingChecks = 0;
            string oraHome = null;

            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            
            try
            {
                LOG.WriteLine(@"Checking Registry entry: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_BASE", DATA.OracleHomeName);
                // ORACLE_BASE and ORACLE_HOME are both read from the KEY_ subkey named by
                // DATA.OracleHomeName, so a home name with no registry entry fails both checks.
                string oraBase = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                    "ORACLE_BASE") as string;
                if (!string.IsNullOrEmpty(oraBase))
                {
                    if (Directory.Exists(oraBase))
                    {
                        LOG.WriteLine("Oracle Base Directory Exists: {0}", oraBase);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("Oracle Base Directory Does Not Exist: {0}", oraBase);
                    }
                }
                else
                {
                    LOG.WriteLine(@"Registry key does not exist: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_BASE", DATA.OracleHomeName);
                }
            } catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception in registry read: {0}", ex.ToString());
            }

            try
            {
                LOG.WriteLine(@"Checking Registry entry: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_HOME", DATA.OracleHomeName);
                oraHome = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                    "ORACLE_HOME") as string;
                if (!string.IsNullOrEmpty(oraHome))
                {
                    if (Directory.Exists(oraHome))
                    {
                        LOG.WriteLine("Directory Exists: {0}", oraHome);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("Directory Does Not Exist: {0}", oraHome);
                    }
                }
                else
                {
                    LOG.WriteLine(@"Registry entry not found: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_HOME", DATA.OracleHomeName);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception checking for Oracle directory: {0}. {1)", ex.ToString(),
                    (ex.InnerException != null ? ex.InnerException.Message : ""));
            }

            try
            {
                if (!string.IsNullOrEmpty(oraHome))
                {
                    String searchpath = oraHome + @"\bin\oci.dll";
                    LOG.WriteLine("Checking for file: {0}", searchpath);
                    if (System.IO.File.Exists(searchpath))
                    {
                        LOG.WriteLine("File Exists: {0}", searchpath);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("File Does Not Exist: {0}", searchpath);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception finding file: {0}. {1)", ex.ToString(),
                    (ex.InnerException != null ? ex.InnerException.Message : ""));
            }

            // Oracle hangs around after an uninstall
            try
            {
                string programFilesOracleDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Oracle";

                if (Directory.Exists(programFilesOracleDir))
                {
                    LOG.WriteLine("Directory exists: {0}", programFilesOracleDir);
                    iExistingChecks++;

                }
                else
                {
                    LOG.WriteLine("Directory does not exist: {0}", programFilesOracleDir);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception doing some Oracle logging stuff: {0}", ex.ToString());
            }

            // Check how we stand and report back....
            if (iMaxChecks - iExistingChecks == 0)
            {
                LOG.WriteLine("Oracle Exists.");
                oracleState = 1;
            }
            else if (iExistingChecks != 0)
            {
                LOG.WriteLine("Oracle is partially installed and is in an indeterminate state.");
                oracleState = 2;
            }
            else
            {
                // Oracle seems not to exist, but its "directories" hang around after an uninstall of Oracle.  When the root
                // is detected, we install to that folder and just never see that  folder is still there.  This next bit of
                // paranoia checks for existence of oci.dll which may be an artifact inside an old oraHome, but not enough of a proof
                // that Oracle currently is installed on the system.
                LOG.WriteLine("Oracle appears not to exist, but we have to run our final checks for each drive.");
                DriveInfo[] drives = DriveInfo.GetDrives();
                int counter = 0;

                foreach (DriveInfo di in drives)
                {
                    try
                    {
                        if (di.DriveType == DriveType.Fixed)
                        {
                            // Each fixed drive is probed at four oci.dll locations under Orant:
                            // 11g\OraHome, 10g\OraHome, bin and 10g\bin. For drive D:\ the first
                            // is D:\Orant\11g\OraHome\bin\oci.dll. Several finds on one drive all
                            // add to the counter, but any count above zero gives the same result.
                            string searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\11g\OraHome\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\11g\\OraHome\\bin\\oci.dll).");
                                counter++;
                            }

                            searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\10g\OraHome\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\10g\\OraHome\\bin\\oci.dll).");
                                counter++;
                            }

                            searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\bin\\oci.dll).");
                                counter++;
                            }

                            searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\10g\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\10g\\bin\\oci.dll).");
                                counter++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("Exception scanning drives for oci.dll: {0}", ex.ToString());
                    }
                }

                if (counter > 0)
                {
                    LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                    oracleState = 2;
                }
                else
                {
                    LOG.WriteLine("Confirmed that Oracle does not exist on the machine.");
                }
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return oracleState;
        }

        /// <summary>
        /// Probes for an Express Edition install: the ORACLE_HOME directory under KEY_XE, each
        /// service key named oracleservicexe or starting with oraclexe, oci.dll in the home's bin
        /// folder, and a fixed folder under Program Files. Exactly six hits give 1, any other count
        /// of two or more gives 2. Zero or one hit falls through to a scan of each fixed drive for
        /// an older oci.dll under Orant, giving 2 on a find and 0 otherwise.
        /// </summary>
        public int Oracle10gExpressExists()
        {
            LOG.TraceEnterEx(MethodBase.GetCurrentMethod());
            int oracleState = 0;
            int iMaxChecks = 6;
            int iExistingChecks = 0;
            RegistryKey key = null;

            // check the RDBMS directory
            string xeHome = null;
            try
            {
                LOG.WriteLine(@"Checking registry entry: HKLM\SOFTWARE\ORACLE\KEY_XE\ORACLE_HOME");
                xeHome = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_XE",
                    "ORACLE_HOME") as string;
                if (!string.IsNullOrEmpty(xeHome))
                {
                    if (Directory.Exists(xeHome))
                    {
                        LOG.WriteLine("Directory exists: {0}", xeHome);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("Directory Does Not Exist: {0}", xeHome);
                    }
                }
                else
                {
                    LOG.WriteLine("Registry entry not found.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception checking for Oracle directory: {0}", ex.ToString());
            }

            // Check the oracle service
            try
            {
                LOG.WriteLine(@"Checking registry entry: HKLM\SYSTEM\CurrentControlSet\Services");
                // Services are found through their keys under SYSTEM\CurrentControlSet\Services
                // rather than through the service manager, so every subkey, drivers included, is a
                // candidate; a missing key throws NullReferenceException at GetSubKeyNames, which
                // the catch logs.
                key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services");
                string[] services = key.GetSubKeyNames();
                foreach (string service in services)
                {
                    // Each matching key counts once, so OracleServiceXE plus two other keys
                    // beginning with OracleXE add three hits, which together with the three other
                    // checks make the full count of six.
                    if (service.ToLower(CultureInfo.InvariantCulture).Equals("oracleservicexe") || 
                        service.ToLower(CultureInfo.InvariantCulture).StartsWith("oraclexe"))
                    {
                        LOG.WriteLine("Service exists: {0}", service);
                        iExistingChecks++;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception checking for Oracle directory: {0}", ex.ToString());
            } finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            // check the bin directory for oci.dll
            try
            {
                if (!string.IsNullOrEmpty(xeHome))
                {
                    string searchpath = xeHome + @"\bin\oci.dll";
                    LOG.WriteLine("Checking for file: {0}", searchpath);
                    if (System.IO.File.Exists(searchpath))
                    {
                        LOG.WriteLine("File Exists: {0}", searchpath);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("File Does Not Exist: {0}", searchpath);
                    }
                }
                else
                {
                    LOG.WriteLine(@"\bin\oci.dll does not exist");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception finding file: {0}", ex.ToString());
            }

            // see if oracle is there
            try
            {
                // The folder name is a fixed identifier under Program Files; its presence adds one
                // hit and nothing inside it is read.
                string installShieldInfoDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\InstallShield Installation Information\{F0BC0F9E-C4A8-485C-93ED-424DB9EA3F75}";

                if (Directory.Exists(installShieldInfoDir))
                {
                    LOG.WriteLine("Directory exists: {0}", installShieldInfoDir);
                    iExistingChecks++;
                }
                else
                {
                    LOG.WriteLine("Directory does not exist: {0}", installShieldInfoDir);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception doing some Oracle logging stuff: {0}", ex.ToString());
            }

            // Check how we stand and report back....
            if (iMaxChecks - iExistingChecks == 0)
            {
                LOG.WriteLine("Oracle10gXE Exists.");
                oracleState = 1;
            }
            else if (iExistingChecks > 1)
            {
                // Here partial needs more than one hit, where the other probes need more than
                // zero, so a single hit, such as the Program Files folder alone, is treated like
                // none and goes on to the drive scan.
                LOG.WriteLine("Oracle10gXE is partially installed and in an indeterminate state.");
                oracleState = 2;
            }
            else
            {
                // Oracle seems not to exist, but its "directories" hang around after an uninstall of Oracle.  When the root
                // is detected, we install to that folder and just never see that  folder is still there.  This next bit of
                // paranoia checks for existence of oci.dll which may be an artifact inside an old oraHome, but not enough of a proof
                // that Oracle currently is installed on the system.
                LOG.WriteLine("Oracle10gXE appears not to exist, but we have to run our final checks.");
                DriveInfo[] drives = DriveInfo.GetDrives();
                int counter = 0;

                foreach (DriveInfo di in drives)
                {
                    try
                    {
                        if (di.DriveType == DriveType.Fixed)
                        {
                            // A find here sets the result to 2 even when the registry, service and
                            // folder checks found at most one sign.
                            string searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\10gXE\app\oracle\product\10.2.0\server\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\10gXE\\app\\oracle\\product\\10.2.0\\server\\bin\\oci.dll).");
                                counter++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("Exception scanning drives for oci.dll: {0}", ex.ToString());
                    }
                }

                if (counter > 0)
                {
                    LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                    oracleState = 2;
                }
                else
                {
                    LOG.WriteLine("Confirmed that Oracle does not exist on the machine.");
                }
            }
            LOG.TraceExitEx(MethodBase.GetCurrentMethod());
            return oracleState;
        }

        /// <summary>
        /// Runs the same four checks, thresholds and drive scan as OracleExistsInFileSystem,
        /// reading ORACLE_BASE and ORACLE_HOME under KEY_ plus DATA.OracleHomeName. Nothing here
        /// names KEY_XE, so it looks at an Express home only when DATA.OracleHomeName is XE.
        /// </summary>
        public int Oracle10gExpressExistsInFileSystem()
        {
            // Check application file system for signs of existing oracle installations or remnants of old installs.
            // return: 0 no oracle, 1 oracle exists, 2 partial installation or I dunno the status

            int oracleState = 0;
            int iMaxChecks = 4;
            int iExistingChecks = 0;
            string oraHome = null;

            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // check for the oracle base directory
            try
            {
                LOG.WriteLine(@"Checking Registry entry: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_BASE", DATA.OracleHomeName);
                string oraBase = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                    "ORACLE_BASE") as string;
                if (!string.IsNullOrEmpty(oraBase))
                {
                    if (Directory.Exists(oraBase))
                    {
                        LOG.WriteLine("Oracle Base Directory Exists: {0}", oraBase);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("Oracle Base Directory Does Not Exist: {0}", oraBase);
                    }
                }
                else
                {
                    LOG.WriteLine(@"Registry key does not exist: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_BASE", DATA.OracleHomeName);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception in registry read: {0}", ex.ToString());
            }

            // check the orahome directory
            try
            {
                LOG.WriteLine(@"Checking Registry entry: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_HOME", DATA.OracleHomeName);
                oraHome = RegistryGetValue(DBInstallerUtils.HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_" + DATA.OracleHomeName,
                    "ORACLE_HOME") as string;
                if (!string.IsNullOrEmpty(oraHome))
                {
                    if (Directory.Exists(oraHome))
                    {
                        LOG.WriteLine("Directory Exists: {0}", oraHome);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("Directory Does Not Exist: {0}", oraHome);
                    }
                }
                else
                {
                    LOG.WriteLine(@"Registry entry not found: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_HOME", DATA.OracleHomeName);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception checking for Oracle directory: {0}. {1)", ex.ToString(),
                    (ex.InnerException != null ? ex.InnerException.Message : ""));
            }               
            
            // check for the oci.dll
            try
            {
                if (!string.IsNullOrEmpty(oraHome))
                {
                    String searchpath = oraHome + @"\bin\oci.dll";
                    LOG.WriteLine("Checking for file: {0}", searchpath);
                    if (System.IO.File.Exists(searchpath))
                    {
                        LOG.WriteLine("File Exists: {0}", searchpath);
                        iExistingChecks++;
                    }
                    else
                    {
                        LOG.WriteLine("File Does Not Exist: {0}", searchpath);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception finding file: {0}. {1)", ex.ToString(),
                    (ex.InnerException != null ? ex.InnerException.Message : ""));
            }

            // Oracle hangs around after an uninstall
            try
            {
                // An Oracle folder under Program Files counts as a hit whatever home name is set.
                string programFilesOracleDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Oracle";

                if (Directory.Exists(programFilesOracleDir))
                {
                    LOG.WriteLine("Directory exists: {0}", programFilesOracleDir);
                    iExistingChecks++;

                }
                else
                {
                    LOG.WriteLine("Directory does not exist: {0}", programFilesOracleDir);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception doing some Oracle logging stuff: {0}", ex.ToString());
            }

            // Check how we stand and report back....
            if (iMaxChecks - iExistingChecks == 0)
            {
                LOG.WriteLine("Oracle Exists.");
                oracleState = 1;
            }
            else if (iExistingChecks != 0)
            {
                LOG.WriteLine("Oracle is partially installed and is in an indeterminate state.");
                oracleState = 2;
            }
            else
            {
                // Oracle seems not to exist, but its "directories" hang around after an uninstall of Oracle.  When the root
                // is detected, we install to that folder and just never see that  folder is still there.  This next bit of
                // paranoia checks for existence of oci.dll which may be an artifact inside an old oraHome, but not enough of a proof
                // that Oracle currently is installed on the system.
                LOG.WriteLine("Oracle appears not to exist, but we have to run our final checks for each drive.");
                DriveInfo[] drives = DriveInfo.GetDrives();
                int counter = 0;

                foreach (DriveInfo di in drives)
                {
                    try
                    {
                        if (di.DriveType == DriveType.Fixed)
                        {
                            string searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\11g\OraHome\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\11g\\OraHome\\bin\\oci.dll).");
                                counter++;
                            }

                            searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\10g\OraHome\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\10g\\OraHome\\bin\\oci.dll).");
                                counter++;
                            }

                            searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\bin\\oci.dll).");
                                counter++;
                            }

                            searchpath = System.IO.Path.Combine(di.Name, "Orant" + @"\10g\bin\oci.dll");
                            LOG.WriteLine("Checking: {0}", searchpath);
                            if (System.IO.File.Exists(searchpath))
                            {
                                LOG.WriteLine("File was found unexpectedly (Orant\\10g\\bin\\oci.dll).");
                                counter++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("Exception scanning drives for oci.dll: {0}", ex.ToString());
                    }
                }

                if (counter > 0)
                {
                    LOG.WriteLine("Oracle is partially installed and in an indeterminate state.");
                    oracleState = 2;
                }
                else
                {
                    LOG.WriteLine("Confirmed that Oracle does not exist on the machine.");
                }
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return oracleState;
        }

        /// <summary>
        /// Starts six services in a fixed order, each through StartService with its wait of up to
        /// five minutes. Results are ignored and a missing service is only logged, so the method
        /// returns normally even when none started.
        /// </summary>
        public void StartProcessManagerServerServices()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            this.StartService("WFDBServer");
            this.StartService("WFTaskMgr");
            this.StartService("WFFolderMonitor");
            this.StartService("AuthorizationService");
            this.StartService("UserManagementService");
            this.StartService("JMFServer");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Stops the same six services, without disabling them, in a different order from the start
        /// sequence. Each StopService call may wait up to five minutes and fall back to KillProcess
        /// by service name, and results are ignored.
        /// </summary>
        public void StopProcessManagerServerServices()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            this.StopService("JMFServer", false);
            this.StopService("WFFolderMonitor", false);
            this.StopService("WFTaskMgr", false);
            this.StopService("WFDBServer", false);
            this.StopService("AuthorizationService", false);
            this.StopService("UserManagementService", false);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Returns through outRespFile a path whose folder part has no space: the original path
        /// when it has none, otherwise the same file name under C:\temp, created if missing, so
        /// C:\Program Files\App\db.rsp becomes C:\temp\db.rsp. outRespFile points at C:\temp even
        /// when the original does not exist and nothing is copied, and a space inside the file name
        /// itself stays in the result.
        /// </summary>
        public void CopyRespFileToTempDirectory(string originalRespFile, out string outRespFile)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            outRespFile = originalRespFile;
            // check if the path has a space
            if (outRespFile.Contains(" "))
            {
                //Oracle installer does not tolarate space in the resp file path
                //We need to copy it to c:\temp for usage
                LOG.WriteLine("CopyRespFileToTempDirectory(): original response file {0} has a space in the path name. This is not acceptable by Oracle set up.", originalRespFile);
                FileInfo originalRespFileInfo = new FileInfo(originalRespFile);
                // The target folder is fixed at C:\temp, whatever the system drive or the user's
                // temp folder.
                DirectoryInfo dirinfo = new DirectoryInfo(@"C:\temp");
                if (!dirinfo.Exists)
                {
                    dirinfo.Create();
                }
                outRespFile = System.IO.Path.Combine(dirinfo.FullName, originalRespFileInfo.Name);
                if (originalRespFileInfo.Exists)
                {
                    // An existing file of that name in C:\temp is overwritten.
                    System.IO.File.Copy(originalRespFile, outRespFile, true);
                    LOG.WriteLine("CopyRespFileToTempDirectory(): Copying response file from {0} to {1}.", originalRespFile, outRespFile);
                }
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Returns a path for a .sql script: .sql is appended when missing, and a path containing a
        /// space is passed to DBInstallerFileIO.GetShortPathName, whose result is returned. A
        /// Win32Exception from that call is logged and the long path returned, so the result can
        /// still contain a space.
        /// </summary>
        public string GetSpaceFreeSqlScriptPath(string sqlScriptPath)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            string shortPath;
            // EndsWith is case-sensitive here, so script.SQL becomes script.SQL.sql while install
            // becomes install.sql.
            if (!sqlScriptPath.EndsWith(".sql"))
            {
                LOG.WriteLine("Appending sql extension to sqlscript path {0}", sqlScriptPath);
                sqlScriptPath += ".sql";
            }
            LOG.WriteLine("Input script file {0} exist is {1}. Note that GetShortPathName Windows API is expecting an existing file path.", sqlScriptPath, File.Exists(sqlScriptPath));
            shortPath = sqlScriptPath;
            
            try
            {
                if (sqlScriptPath.Contains(" "))
                {
                    shortPath = DBInstallerFileIO.GetShortPathName(sqlScriptPath);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                LOG.WriteLine("Exception. Message: {0}\n Stack trace: {1}", ex.Message, ex.StackTrace);
            }
            LOG.WriteLine("GetSpaceFreeSqlScriptPath return short path {1} for Long path {0}", sqlScriptPath, shortPath);
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return shortPath;
        }


        /// <summary>
        /// Starts processName with the given arguments and window settings, waits for it and
        /// returns its exit code. A timeout below 1 waits with no limit; otherwise the wait polls
        /// about once a second, redraws the elapsed time on the console and throws
        /// System.TimeoutException once the limit passes. Any exception, a failed Start included,
        /// reaches the caller, and the finally block always releases the Process object and ends
        /// the console line.
        /// </summary>
        public int RunProcess(string processName, string arguments, string workingdir, int timeoutInMinutes, 
            bool createNoWindow, ProcessWindowStyle winstyle)
        {
            int returnCode = -1;
            Process proc = null;
            try
            {
                proc = new Process();
                proc.StartInfo.FileName = processName;
                proc.StartInfo.Arguments = arguments;
                proc.StartInfo.CreateNoWindow = createNoWindow;
                proc.StartInfo.WindowStyle = winstyle;
                if (!string.IsNullOrEmpty(workingdir)) 
                {
                    proc.StartInfo.WorkingDirectory = workingdir;
                }
                proc.Start();
                if (timeoutInMinutes < 1)
                {
                    // With no limit the call blocks until the process ends and prints no elapsed
                    // time.
                    proc.WaitForExit();
                    returnCode = proc.ExitCode;
                }
                else
                {
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();
                    // show elapsed time even though theresa no real ouput from the process
                    do
                    {
                        // The on-screen time comes from proc.StartTime, while the timeout check
                        // uses the stopwatch started just after Start.
                        TimeSpan elapsedTime = DateTime.Now - proc.StartTime;
                        Console.Write("\rElapsed Time: {0:0#}:{1:0#}:{2:0#}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
                        System.Threading.Thread.Sleep(500);
                        // Whole elapsed minutes of the interval are compared. With a timeout of
                        // 10 this throws once 11 minutes have passed.
                        if ((int)sw.Elapsed.TotalMinutes > timeoutInMinutes)
                        {
                            returnCode = -1;
                            // The child keeps running after this throw: the finally block calls
                            // Close, which frees the Process object's resources without ending the
                            // process.
                            throw new System.TimeoutException("Timed out waiting for " + processName);
                        }

                    } while (!proc.WaitForExit(500));
                    returnCode = proc.ExitCode;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (proc != null)
                {
                    proc.Close();
                }
                // Console.Write with \r keeps redrawing one line, so this newline moves later
                // output below it; it also runs on the no-limit path and after an exception.
                Console.WriteLine("");
            }
            return returnCode;
        }

        #endregion
    }
}
