using System;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// Represents the return status code to the native installer.
    /// </summary>
    public sealed class StatusCode : IDisposable
    {
        /// <summary>
        /// Represents a method successfully returning to the native installer.
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// Represents a managed method being canceled during execution. This is typically associated with the user clicking a local cancel button
        /// or some other issue that requests the method to be cancelled.
        /// </summary>
        public const int Canceled = 1610;

        /// <summary>
        /// Represents a managed method failure during operation.
        /// </summary>
        public const int Failed = 1620;

        /// <summary>
        /// Represents that the system does have a valid software license key
        /// </summary>
        public const int LicenseOk = 1630;

        /// <summary>
        /// Represents that the system does not have installed all prerequisites needed
        /// </summary>
        public const int PrerequisitesMissing = 1640;

        /// <summary>
        /// Represents that the system must be restarted by the user
        /// </summary>
        public const int RebootRestart = 1650;

        /// <summary>
        /// Represents a managed method returning to the native calling module indicating a reboot is requested.
        /// </summary>
        public const int RebootRequired = 3010;

        #region Private Data

        /// <summary>
        /// A return code of the error code of the managed method.
        /// </summary>
        private int _code;

        /// <summary>
        /// The field is volatile so that a thread passing the unlocked null check in Instance never
        /// sees a partly constructed object.
        /// </summary>
        private static volatile StatusCode instance;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the return code errors.
        /// </summary>
        public int Code
        {
            // Code and Message live on the single shared instance, so every reader sees the last
            // value set.
            get { return _code; }
            set { _code = value; }
        }

        /// <summary>
        /// Sets  the return message of the error code.
        /// </summary>
        public string Message
        {
            get { return _returnMessage; }
            set { _returnMessage = value; }
        }

        private string _returnMessage = String.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Private Constructor
        /// </summary>
        private StatusCode()
        {
            // private constructor
        }

        #endregion

        /// <summary>
        /// Gets an instance of the <see cref="StatusCode"/>.
        /// </summary>
        public static StatusCode Instance
        {
            get
            {
                if (instance == null)
                {
                    // The lock serializes creation. The second null check inside it stops a thread
                    // that raced past the first check from creating a second instance.
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new StatusCode();
                    }
                }
                return instance;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(true);
        }

        /// <summary>
        /// The static initializer runs before any static member is first used, so the lock object
        /// already exists when Instance first locks on it.
        /// </summary>
        private static object syncRoot = new Object();
    }
}
