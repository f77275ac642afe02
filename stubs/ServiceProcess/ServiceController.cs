// Stand-in for the Windows service manager as System.ServiceProcess shows it: only the members the
// database helper (002) and the support library (003) call. Mono's own ServiceController throws
// NotImplementedException on Linux. A service exists where Windows keeps it, as the key
// HKLM\SYSTEM\CurrentControlSet\Services\<name> in Mono's registry; its state is the value Status
// under that key (stubs/bin/register-service writes both for whoever installs a service).
namespace System.ServiceProcess
{
    using System;
    using System.Globalization;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// The states of a service the callers wait for, with the service manager's numbers.
    /// </summary>
    public enum ServiceControllerStatus
    {
        /// <summary>The service is not running.</summary>
        Stopped = 1,

        /// <summary>The service is running.</summary>
        Running = 4,
    }

    /// <summary>
    /// Thrown by WaitForStatus when the service does not reach the state in time.
    /// </summary>
    [Serializable]
    public class TimeoutException : SystemException
    {
        /// <summary>Creates the exception with its message.</summary>
        public TimeoutException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// One service of this machine, read from and written to its key in the registry each time.
    /// </summary>
    public class ServiceController : IDisposable
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private const int StartDisabled = 4;

        /// <summary>A controller bound to no service.</summary>
        public ServiceController()
            : this(string.Empty)
        {
        }

        /// <summary>A controller for the named service; the name is checked when it is used.</summary>
        public ServiceController(string name)
        {
            this.ServiceName = name;
        }

        /// <summary>The name of the service.</summary>
        public string ServiceName { get; private set; }

        /// <summary>The state of the service. Throws InvalidOperationException for an unknown service.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = this.OpenKey(false))
                {
                    return (ServiceControllerStatus)(int)key.GetValue("Status", (int)ServiceControllerStatus.Stopped);
                }
            }
        }

        /// <summary>A running service can be stopped.</summary>
        public bool CanStop
        {
            get { return this.Status == ServiceControllerStatus.Running; }
        }

        /// <summary>The services installed on this machine.</summary>
        public static ServiceController[] GetServices()
        {
            using (RegistryKey services = Registry.LocalMachine.CreateSubKey(ServicesKey))
            {
                return Array.ConvertAll(services.GetSubKeyNames(), name => new ServiceController(name));
            }
        }

        /// <summary>Starts the service; a disabled or running one cannot be started.</summary>
        public void Start()
        {
            using (RegistryKey key = this.OpenKey(true))
            {
                if ((int)key.GetValue("Start", 0) == StartDisabled)
                {
                    throw this.Fail("Cannot start service {0} on computer '.': the service is disabled.");
                }

                if (this.Status == ServiceControllerStatus.Running)
                {
                    throw this.Fail("Cannot start service {0} on computer '.': an instance of the service is already running.");
                }

                key.SetValue("Status", (int)ServiceControllerStatus.Running);
            }
        }

        /// <summary>Stops the service; one that is not running cannot be stopped.</summary>
        public void Stop()
        {
            using (RegistryKey key = this.OpenKey(true))
            {
                if (!this.CanStop)
                {
                    throw this.Fail("Cannot stop service {0} on computer '.': the service has not been started.");
                }

                key.SetValue("Status", (int)ServiceControllerStatus.Stopped);
            }
        }

        /// <summary>
        /// Waits until the service is in the given state, looking four times a second, and throws
        /// TimeoutException once the time has passed.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (this.Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException(string.Format(CultureInfo.InvariantCulture, "Time out has expired and the operation has not been completed for service {0}.", this.ServiceName));
                }

                Thread.Sleep(250);
            }
        }

        /// <summary>Nothing is kept between reads, so there is nothing to refresh.</summary>
        public void Refresh()
        {
        }

        /// <summary>Nothing is held open between calls.</summary>
        public void Close()
        {
        }

        /// <summary>Same as Close.</summary>
        public void Dispose()
        {
            this.Close();
        }

        private RegistryKey OpenKey(bool writable)
        {
            RegistryKey key = string.IsNullOrEmpty(this.ServiceName) ? null : Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + this.ServiceName, writable);
            if (key == null)
            {
                throw this.Fail("Service {0} was not found on computer '.'.");
            }

            return key;
        }

        private InvalidOperationException Fail(string format)
        {
            return new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, format, this.ServiceName));
        }
    }
}
