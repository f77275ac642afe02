using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Class UserGroup which contains methods for Windows users and groups.
    /// </summary>
    public class UserGroup
    {
        #region Private fields

        private const int Logon32LogonInteractive = 2;
        private const int Logon32ProviderDefault = 0;

        private readonly InstallerLog log;
        private readonly InstallerUtils utils;
        private readonly GlobalData data = GlobalData.Instance;

        #endregion Private fields

        #region Public enums
        /// <summary>
        /// Enumerations for UserGroup status.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Default status
            /// </summary>
            None = 0,

            /// <summary>
            /// The success
            /// </summary>
            Success = 300,

            /// <summary>
            /// The failure
            /// </summary>
            Failure = 301,

            /// <summary>
            /// Invalid user name
            /// </summary>
            InvalidUserName = 302,

            /// <summary>
            /// Password policy failure
            /// </summary>
            PasswordPolicyFailure = 303,

            /// <summary>
            /// User creation failed
            /// </summary>
            UserCreationFailed = 304,

            /// <summary>
            /// User not added to group
            /// </summary>
            UserNotAddedToGroup = 305,

            /// <summary>
            /// Password does not match with existing user
            /// </summary>
            ExistingPasswordNotMatched = 306
        }

        #endregion Public enums

        #region Public properties

        /// <summary>
        /// Gets the directory entry path.
        /// </summary>
        public string DirectoryEntryPath
        {
            get
            {
                // The WinNT ADSI path for the local machine. Every user and group lookup in this
                // class binds to it, so they act only on local accounts, never on domain ones.
                return "WinNT://" + Environment.MachineName + ", computer";
            }
        }

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UserGroup"/> class.
        /// </summary>
        /// <param name="applicationLog">The application log.</param>
        /// <param name="applicationUtilities">The application utilities.</param>
        public UserGroup(InstallerLog applicationLog, InstallerUtils applicationUtilities)
        {
            this.log = applicationLog;
            this.utils = applicationUtilities;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Adds the directory security.
        /// </summary>
        /// <param name="directoryName">Name of the directory.</param>
        /// <param name="account">The account.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="inheritance">The inheritance.</param>
        /// <param name="propagation">The propagation.</param>
        /// <param name="controlType">Type of the control.</param>
        public void AddDirectorySecurity(string directoryName, string account, FileSystemRights rights, InheritanceFlags inheritance, PropagationFlags propagation, AccessControlType controlType)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.WriteLine("Directory: {0}", directoryName);
            this.log.WriteLine("Account: {0}", account);
            this.log.WriteLine("FileSystemRights: {0}", rights);
            this.log.WriteLine("InheritanceFlags: {0}", inheritance);
            this.log.WriteLine("PropagationFlags: {0}", propagation);
            this.log.WriteLine("AccessControlType: {0}", controlType);

            try
            {
                // Get a DirectorySecurity object that represents the current security settings.
                DirectorySecurity securityRules = Directory.GetAccessControl(directoryName);

                // Add the FileSystemAccessRule to the security settings.
                securityRules.AddAccessRule(new FileSystemAccessRule(account, rights, inheritance, propagation, controlType));

                // Set the new access settings.
                Directory.SetAccessControl(directoryName, securityRules);
            }
            catch (SystemException e)
            {
                this.log.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Adds the file security.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="account">The account.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="controlType">Type of the control.</param>
        public void AddFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.log.WriteLine("File: {0}\nAccount: {1}\nRights: {2}\nControl: {3}", fileName, account, rights, controlType);

            try
            {
                // Get a FileSecurity object that represents the current security settings.
                FileSecurity securityRules = File.GetAccessControl(fileName);

                // Add the FileSystemAccessRule to the security settings.
                securityRules.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));

                // Set the new access settings.
                File.SetAccessControl(fileName, securityRules);
            }
            catch (SystemException e)
            {
                this.log.WriteLine(e.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Adds the user to local group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns></returns>
        public bool AddUserToLocalGroup(string name, string groupName)
        {
            return this.AddRemoveUserLocalGroup(name, groupName, "Add");
        }

        /// <summary>
        /// Checks the local account policy.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="password">The password.</param>
        /// <param name="errorMsg">The error MSG.</param>
        /// <returns></returns>
        public Status CheckLocalAccountPolicy(string name, string password, out string errorMsg)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Create a user with the given password to check it against the policy, then clean up the
            // test account afterwards.
            string username = this.UserExists(name) ? "ObrefenTestUser" : name;
            Status result = this.CreateLocalUser(username, password, "OBREFEN CalveLor User");
            switch (result)
            {
                // Only a successful test account is deleted. On any failure the account may
                // already have been added by Children.Add and can be left behind.
                case Status.Success:
                    // Clean up the account we created for the test
                    this.DeleteLocalUser(username);
                    errorMsg = string.Empty;
                    break;
                case Status.InvalidUserName:
                    errorMsg = Properties.Resources.IDS_UG_INVALIDUSER;
                    break;
                case Status.PasswordPolicyFailure:
                    errorMsg = Properties.Resources.IDS_UG_POLICYCONFLICT;
                    break;
                case Status.UserNotAddedToGroup:
                    errorMsg = Properties.Resources.IDS_UG_NOTADDEDTOGROUP;
                    break;
                default:
                    // Failure, UserCreationFailed and None all share this message.
                    errorMsg = Properties.Resources.IDS_UG_USERCREATION_FAILED;
                    break;
            }

            // This logs entry a second time, not exit, so a trace shows two entries for this
            // method.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Checks the user information.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="password">The password.</param>
        /// <param name="passwordConfirmation">The password confirmation.</param>
        /// <param name="errorMsg">The error MSG.</param>
        /// <returns></returns>
        public Status CheckUserInformation(string name, string password, string passwordConfirmation, out string errorMsg)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            errorMsg = string.Empty;
            Status result = Status.Success;

            // Checks run in order and only the first failure is reported. A name equal to the
            // machine name is refused, because a local account named like the computer clashes
            // with the computer's own name.
            if (string.IsNullOrEmpty(name))
            {
                errorMsg = Properties.Resources.IDS_UG_NONAME;
                result = Status.Failure;
            }
            else if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(passwordConfirmation))
            {
                errorMsg = Properties.Resources.IDS_UG_NOPASSWORD;
                result = Status.Failure;
            }
            else if (!password.Equals(passwordConfirmation, StringComparison.Ordinal))
            {
                errorMsg = Properties.Resources.IDS_UG_NOMATCH;
                result = Status.Failure;
            }
            else if (name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                errorMsg = Properties.Resources.IDS_UG_NAMESMATCH;
                result = Status.Failure;
            }

            if (result == Status.Success)
            {
                // Logon is tried only for an existing account, to show the password given matches
                // its current one. A new account has nothing to check against here.
                if (this.UserExists(name))
                {
                    if (!this.LogonUser(name, password))
                    {
                        errorMsg = Properties.Resources.IDS_UG_NOLOGON;
                        result = Status.ExistingPasswordNotMatched;
                    }
                }
            }

            // Also logs entry, not exit.
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Cleans up XDL admin profiles.
        /// </summary>
        public void CleanUpXdlAdminProfiles()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Get the xDL Admin profile path
            string profileImagePath = string.Empty;
            try
            {
                // Open the ProfileList key in the LocalMachine registry hive
                RegistryKey profileKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\");

                if (profileKey != null)
                {
                    // The subkey names are SID strings. They are read before the key is closed,
                    // and each profile is then read again by full path through utils.
                    string[] keyNames = profileKey.GetSubKeyNames();

                    profileKey.Close();

                    foreach (string keyName in keyNames)
                    {
                        // Get the profile image path from the profile list
                        profileImagePath = (string)this.utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + keyName, "ProfileImagePath");

                        // If profile image path contains xdladmin, delete the profile
                        if (!string.IsNullOrEmpty(profileImagePath) && profileImagePath.ToUpperInvariant().Contains(this.data.XdlAdminAccountName.ToUpperInvariant()))
                        {
                            this.DeleteLocalProfile(keyName, profileImagePath);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                this.log.WriteLine("Something went wrong: {0}", ex.ToString());
            }

            // profileImagePath holds the path from the last ProfileList entry looked at, whether
            // it matched or not. Its parent directory is the profiles root, and that root is
            // searched for leftover folders.
            if (!string.IsNullOrEmpty(profileImagePath))
            {
                try
                {
                    DirectoryInfo xdlaDirectoryInfo = new DirectoryInfo(Path.GetFullPath(profileImagePath));

                    if (xdlaDirectoryInfo.Parent != null)
                    {
                        // Delete the folders that starts with xdladmin
                        DirectoryInfo[] xdlAdminDirectories = xdlaDirectoryInfo.Parent.GetDirectories(this.data.XdlAdminAccountName + "*");
                        foreach (DirectoryInfo directoryInfo in xdlAdminDirectories)
                        {
                            // Add the RMDIR command to run on next reboot.
                            try
                            {
                                // Add temporary registry that on next startup this registry will be executed and delete the profile folder.
                                StringBuilder runOnceCmd = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                                // ComSpec runs RMDIR /S /Q so the whole tree is removed with no
                                // prompt. The quotes keep paths with spaces as one argument.
                                runOnceCmd.Append("  /C RMDIR /S /Q  ");

                                // This fix is for the profile pathames that contains space.
                                runOnceCmd.Append("\"");
                                runOnceCmd.Append(directoryInfo.FullName);
                                runOnceCmd.Append("\"");

                                // Add it on the next startup
                                this.utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", "RemoveProfile" + directoryInfo.Name, runOnceCmd);
                                this.data.RebootRequired = true;

                                this.log.WriteLine("Delete directory on reboot: {0}", directoryInfo.FullName);
                            }
                            catch (Exception ex)
                            {
                                this.log.WriteLine("INFO: Creating remove temp registry key: {0}", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    this.log.WriteLine("IGNORED: {0}", e.ToString());
                }
            }
            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Creates the local group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public bool CreateLocalGroup(string groupName, string description)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.WriteLine("Group name: {0}", groupName);
            bool result;

            using (DirectoryEntry directoryEntry = new DirectoryEntry(this.DirectoryEntryPath))
            {
                // Check if group already available
                try
                {
                    // Check to see if the group already exists, which is how you actually check for the existence of a group.
                    // The find child method throws if the child doesn't exist instead of returning null, so we need to set a result.
                    DirectoryEntry entry = directoryEntry.Children.Find(groupName, "group");
                    result = true;
                }
                catch (Exception ex)
                {
                    this.log.WriteLine(ex.Message);
                    result = false;
                }

                // Attempt to create the group only when it doesn't exist.
                if (result == false)
                {
                    try
                    {
                        this.log.WriteLine("Creating group: {0}", groupName);
                        // Set default group variables
                        string descriptionMessage = description ?? string.Empty;

                        // Create the group entry.
                        using (DirectoryEntry groupEntry = directoryEntry.Children.Add(groupName, "group"))
                        {
                            // Invoke methods
                            groupEntry.Invoke("Put", new object[] { "Description", descriptionMessage });

                            // Attempt to commit all the changes made to the DirectoryEntry
                            groupEntry.CommitChanges();
                            // Returns true both when the group already exists and when it was just
                            // created. Only failure to create returns false.
                            result = true;
                        }
                    }
                    catch (Exception e)
                    {
                        this.log.WriteLine(e.ToString());
                        result = false;
                    }
                }
                else
                {
                    this.log.WriteLine("Group already exist. Skipping group creation.");
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Creates the user with a password, full name, and description.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="password">The password in plain text.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public Status CreateLocalUser(string name, string password, string description)
        {
            return this.CreateLocalUser(name, password, string.Empty, description, false);
        }

        /// <summary>
        /// Creates the user with a password, full name, and description.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="password">The password in plain text.</param>
        /// <param name="fullName">The full user name.</param>
        /// <param name="description">The description.</param>
        /// <param name="requirePasswordChange">If true, the user will be required to change his/her password
        /// when logging in.</param>
        /// <returns></returns>
        public Status CreateLocalUser(string name, string password, string fullName, string description, bool requirePasswordChange)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Empty counts the same as null for both name and password. Both throw, so
            // CheckLocalAccountPolicy also throws for an empty password.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            // WriteLineSecure is given the password itself, so the logger can mask it in the
            // output line.
            this.log.WriteLineSecure(password, "{0} : {1}", name, password);

            Status result = Status.None;

            // Set default user variables
            var fullUserName = fullName ?? string.Empty;
            var descriptionMessage = description ?? string.Empty;

            DirectoryEntry userEntry = null;

            using (DirectoryEntry directoryEntry = new DirectoryEntry(this.DirectoryEntryPath))
            {
                // Check if user account already available
                try
                {
                    // Check to see if the user already exists, which is how you actually check for the existence of a user.
                    // The find child method throws if the child doesn't exist instead of returning null
                    userEntry = directoryEntry.Children.Find(name, "user");
                    // An existing account also gets Success and goes on to the update below, so
                    // its password, full name and description are overwritten.
                    result = Status.Success;
                    this.log.WriteLine("User already exist.");
                }
                catch (Exception ex)
                {
                    this.log.WriteLine(ex.Message);
                    result = Status.None;
                }

                // Attempt to create the user only when it doesn't exist.
                if (result == Status.None)
                {
                    try
                    {
                        this.log.WriteLine("Creating the user...");
                        // Children.Add only stages the new account. It is created in the SAM on
                        // the first CommitChanges, after SetPassword, so a password that breaks
                        // policy makes the creation fail.
                        userEntry = directoryEntry.Children.Add(name, "user");
                        result = Status.Success;
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine(ex.Message);
                        result = Status.UserCreationFailed;
                        userEntry = null;
                    }
                }

                // userEntry may be null here. A using block on a null reference is allowed and
                // disposes nothing.
                using (userEntry)
                {
                    // Update user information only when user exists and can be added.
                    if (userEntry != null && result == Status.Success)
                    {
                        this.log.WriteLine("Updating account information.");
                        try
                        {
                            userEntry.Invoke("SetPassword", new object[] { password });

                            userEntry.Properties["FullName"].Value = fullUserName;
                            userEntry.Properties["Description"].Value = descriptionMessage;

                            userEntry.CommitChanges();

                            // Only the account named in XdlAdminAccountName gets a password that
                            // never expires. The change is a second commit because UserFlags is
                            // read back after the first one.
                            if (name.Equals(this.data.XdlAdminAccountName, StringComparison.OrdinalIgnoreCase))
                            {
                                int userFlags = (int)userEntry.Properties["UserFlags"].Value;
                                // 65536 is 0x10000, the ADS_UF_DONT_EXPIRE_PASSWORD bit. OR keeps
                                // all the other flags as they were.
                                userFlags = userFlags | 65536; // DONT_EXPIRE_PASSWORD

                                userEntry.Properties["UserFlags"].Value = userFlags;

                                userEntry.CommitChanges();
                            }
                            else if (requirePasswordChange)
                            {
                                // A PasswordExpired value of 1 makes the user change the password
                                // at next logon. It is skipped for the service account, because
                                // that branch runs first.
                                userEntry.Properties["PasswordExpired"].Value = 1;
                                userEntry.CommitChanges();
                            }

                            result = Status.Success;
                        }
                        catch (Exception e)
                        {
                            // This cast assumes the root cause is a COMException. Any other base
                            // exception throws InvalidCastException out of this method.
                            COMException ce = (COMException)e.GetBaseException();
                            this.log.WriteLine(e.ToString());
                            this.log.WriteLine("ErrorCode: " + ce.ErrorCode);

                            // The COM HRESULTs are matched as signed decimal strings. These two
                            // specific ones map to the invalid-name and policy statuses; any other
                            // code counts as a failed creation.
                            switch (ce.ErrorCode.ToString(CultureInfo.InvariantCulture))
                            {
                                case "-2147022694":
                                    result = Status.InvalidUserName;
                                    break;
                                case "-2147022651":
                                    result = Status.PasswordPolicyFailure;
                                    break;
                                default:
                                    result = Status.UserCreationFailed;
                                    break;
                            }
                        }
                    }

                    // Add user account as a member of the 'Users' group
                    if (userEntry != null && result == Status.Success)
                    {
                        try
                        {
                            // retrieve the group
                            using (DirectoryEntry group = directoryEntry.Children.Find(this.GetLocalName(WellKnownSidType.BuiltinUsersSid), "group"))
                            {
                                this.log.WriteLine("Adding user to local Users group");
                                group.Invoke("Add", new object[] { userEntry.Path });
                            }
                        }
                        catch (Exception e)
                        {
                            COMException ce = (COMException)e.GetBaseException();
                            this.log.WriteLine("ErrorCode: " + ce.ErrorCode);
                            switch (ce.ErrorCode.ToString(CultureInfo.InvariantCulture))
                            {
                                // This HRESULT is only logged, and the result stays Success. It
                                // stands for the case where the account is already a member of
                                // Users, which happens when this runs for an existing account.
                                case "-2147023518":
                                    this.log.WriteLine(ce.Message);
                                    break;
                                default:
                                    this.log.WriteLine(ce.ToString());
                                    result = Status.UserNotAddedToGroup;
                                    break;
                            }
                        }
                    }
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Because the system doesn't create the profile unless we actually log in as the account, we have to do this now.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public void CreateUserProfile(string userName, string password)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Set up the required structure and values for logging in via WinAPI.  We dont need a domain as this
            // is a local user.  For this reason we are defaulting to the local machine (".").
            NativeMethods.PROFILEINFO profileInfo = new NativeMethods.PROFILEINFO();
            // dwFlags 1 is PI_NOUI, so loading the profile shows no dialogs during setup.
            profileInfo.dwFlags = 1;
            profileInfo.lpUserName = userName;
            // dwSize has to be set to the struct size, or LoadUserProfile rejects the structure.
            profileInfo.dwSize = Marshal.SizeOf(profileInfo);

            IntPtr userToken;
            // Logon type 2 is interactive and provider 0 is the default, which the user needs for
            // an interactive profile. The domain "." means the local account database.
            if (NativeMethods.LogonUser(userName, ".", password, Logon32LogonInteractive, Logon32ProviderDefault, out userToken))
            {
                // This call should actually cause the profile to be created.
                NativeMethods.LoadUserProfile(userToken, ref profileInfo);
                NativeMethods.UnloadUserProfile(userToken, profileInfo.hProfile);

                if (userToken != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(userToken);
                }
            }
            else
            {
                this.log.WriteLine("User logon failed. Profile not created.");
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the local group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns></returns>
        public bool DeleteLocalGroup(string groupName)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.WriteLine("Group name: {0}", groupName);

            bool result = false;

            if (!string.IsNullOrEmpty(groupName))
            {
                using (DirectoryEntry directoryEntry = new DirectoryEntry(this.DirectoryEntryPath))
                {
                    try
                    {
                        // Check to see if the group already exists, which is how you actually check
                        // for the existence of a group
                        // The find child method throws if the child doesn't exist instead of returning null
                        using (DirectoryEntry groupEntry = directoryEntry.Children.Find(groupName, "group"))
                        {
                            // Only DeleteLocalGroup and DeleteLocalUser write failures to Console,
                            // not to the installer log, so these messages never reach the log.
                            directoryEntry.Children.Remove(groupEntry);
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        result = false;
                    }
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Deletes the local user.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool DeleteLocalUser(string name)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());
            this.log.WriteLine("Account name: {0}", name);

            bool result = false;

            if (!string.IsNullOrEmpty(name))
            {
                // this is to cleanup the profile folder.
                string profileImagePath = null;
                string sidString = null;
                try
                {
                    sidString = GetSidString(name);
                    profileImagePath = (string)this.utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + sidString, "ProfileImagePath");
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.Message);
                }

                using (DirectoryEntry directoryEntry = new DirectoryEntry(this.DirectoryEntryPath))
                {
                    try
                    {
                        // Check to see if the user already exists, which is how you actually
                        // check for the existence of a user
                        // The find child method throws if the child doesn't exist instead of
                        // returning null
                        using (DirectoryEntry userEntry = directoryEntry.Children.Find(name, "user"))
                        {
                            directoryEntry.Children.Remove(userEntry);
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        result = false;
                    }
                }

                // The profile is cleaned up only when both values were found. It also runs when
                // removing the account failed.
                if (!string.IsNullOrEmpty(profileImagePath) && !string.IsNullOrEmpty(sidString))
                {
                    this.DeleteLocalProfile(sidString, profileImagePath);
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Dumps the directory acl.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        public void DumpDirectoryAcl(string directoryPath)
        {
            this.log.SeparatorLine();
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.log.WriteLine("Directory path: {0}", directoryPath);

            Dictionary<NTAccount, StringCollection> accessEntryMap = new Dictionary<NTAccount, StringCollection>();

            try
            {
                // Get a DirectorySecurity object that represents the current security settings.
                DirectorySecurity securityRules = Directory.GetAccessControl(directoryPath);

                // Get a collection of all the current rules.
                AuthorizationRuleCollection authRuleCollection = securityRules.GetAccessRules(true, true, typeof(SecurityIdentifier));

                // Loop through all the rules building a Dictionary.
                foreach (FileSystemAccessRule accessRule in authRuleCollection)
                {
                    NTAccount ntAccount = (NTAccount)accessRule.IdentityReference.Translate(typeof(NTAccount));

                    // Get the list of all the access rules for an account.
                    StringCollection acc;
                    if (!accessEntryMap.TryGetValue(ntAccount, out acc))
                    {
                        acc = new StringCollection();

                        // Add it to the dictionary
                        accessEntryMap.Add(ntAccount, acc);
                    }

                    StringBuilder s = new StringBuilder();
                    if (accessRule.AccessControlType == AccessControlType.Deny)
                    {
                        s.Append("Denied ");
                    }

                    // The "g" format writes the flags as their names, for example "ReadAndExecute,
                    // Synchronize".
                    s.Append(string.Format(CultureInfo.InvariantCulture, "{0:g}", accessRule.FileSystemRights));

                    if (accessRule.IsInherited)
                    {
                        s.Append(" [Inherited]");
                    }

                    acc.Add(s.ToString());
                }

                // Print out all the rules.
                foreach (NTAccount nta in accessEntryMap.Keys)
                {
                    StringCollection acc = accessEntryMap[nta];
                    this.log.WriteLine(nta.Value);
                    foreach (string s in acc)
                    {
                        this.log.WriteLine(" {0}", s);
                    }
                }
            }
            catch (SystemException e)
            {
                this.log.WriteLine(e.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            this.log.SeparatorLine();
        }

        /// <summary>
        /// Gets the name of the local.
        /// </summary>
        /// <param name="wellKnowSidType">Type of the well know sid.</param>
        /// <returns></returns>
        public string GetLocalName(WellKnownSidType wellKnowSidType)
        {
            string name = string.Empty;
            try
            {
                // Create a local SID from the well known SID
                SecurityIdentifier sid = new SecurityIdentifier(wellKnowSidType, null);

                // Translate the SID to a NT Account, hence getting its name
                NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));

                // The domain prefix is dropped, so "BUILTIN\Users" becomes "Users". An empty
                // string comes back on failure, and Children.Find then fails in the caller.
                name = account.Value.Contains("\\") ? account.Value.Split('\\')[1] : account.Value;
            }
            catch (SystemException e)
            {
                this.log.WriteLine(e.ToString());
            }

            return name;
        }

        /// <summary>
        /// Retrieves the XDL admin account information.
        /// </summary>
        /// <param name="accountName">On exit, this is the xdladmin account name.</param>
        /// <param name="accountPassword">On exit, this is the xdladmin password.</param>
        public void GetXdlAdminAccountInformation(ref string accountName, ref string accountPassword)
        {
            this.GetAccountRegistryInformation("InstallServiceUser", ref accountName, ref accountPassword);
        }

        /// <summary>
        /// Grants the full access to directory.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="directoryPath">The directory path.</param>
        public void GrantFullAccessToDirectory(string name, string directoryPath)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // A trailing separator is removed so the quoted path does not end in \" . That would
            // make takeown and icacls read the closing quote as part of the argument.
            string localPath = directoryPath.TrimEnd(Path.DirectorySeparatorChar);

            if (Directory.Exists(localPath))
            {
                // Ownership needs to come first.
                if (Environment.OSVersion.Version.Major == 6)
                {
                    // /A gives ownership to the Administrators group, /R recurses, and /D Y
                    // answers the prompt on folders that cannot be listed. Administrators then get
                    // full control, so the rule can be written.
                    this.utils.RunCommand("takeown", "/F \"" + localPath + "\" /A /R /D Y", false);
                    this.utils.RunCommand("icacls", "\"" + localPath + "\" /grant administrators:F /T /Q");
                }

                // Then, add the rules.  We want to propagate inheritance downwards and we want it to apply to the
                // current folder as well.
                this.AddDirectorySecurity(localPath, name, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
            }
            else
            {
                this.log.WriteLine("Directory not found: " + localPath);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Grants the full control to registry key.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="key">The key.</param>
        /// <param name="user">The user.</param>
        public void GrantFullControlToRegistryKey(InstallerUtils.HKey hive, string key, string user)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            RegistryKey regKey = null;

            try
            {
                switch (hive)
                {
                    case InstallerUtils.HKey.ClassesRoot:
                        // CreateSubKey opens the key, or creates it if it is missing, with write
                        // access, which SetAccessControl needs. An HKey value not handled here
                        // leaves regKey null and nothing happens.
                        regKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(key);
                        break;

                    case InstallerUtils.HKey.CurrentConfig:
                        regKey = Microsoft.Win32.Registry.CurrentConfig.CreateSubKey(key);
                        break;

                    case InstallerUtils.HKey.CurrentUser:
                        regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key);
                        break;

                    case InstallerUtils.HKey.LocalMachine:
                        regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key);
                        break;

                    case InstallerUtils.HKey.Users:
                        regKey = Microsoft.Win32.Registry.Users.CreateSubKey(key);
                        break;
                }

                if (regKey != null)
                {
                    // Get a RegistrySecurity object that represents the current security settings.
                    RegistrySecurity securityRules = regKey.GetAccessControl();

                    // Add the RegistryAccessRule to the security settings.
                    securityRules.AddAccessRule(new RegistryAccessRule(user, RegistryRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));

                    // Set the new access settings.
                    regKey.SetAccessControl(securityRules);

                    // Flush the changes to the registry.
                    regKey.Flush();

                    regKey.Close();
                }
            }
            catch (SystemException e)
            {
                this.log.WriteLine(e.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Logons the user.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public bool LogonUser(string name, string password)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            IntPtr userToken;
            // The token handle from a successful logon is never closed, so each successful check
            // leaves one token handle open. Only the return value counts.
            return NativeMethods.LogonUser(name, ".", password, Logon32LogonInteractive, Logon32ProviderDefault, out userToken);
        }

        /// <summary>
        /// Puts the account registry information.
        /// </summary>
        /// <param name="accountSubKey">The account sub key.</param>
        /// <param name="name">The name.</param>
        /// <param name="userPassword">The user password.</param>
        public void PutAccountRegistryInformation(string accountSubKey, string name, string userPassword)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Encode the XDL Admin account name and password and store it in registry.
            this.utils.RegistrySetValue(
                InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey, "item1", EncodeUserName(name));

            this.utils.RegistrySetValue(
                InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey, "item2", EncodePassword(userPassword));

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Registries the delete value for another user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        public void RegistryDeleteValueForAnotherUser(string userName, string password, string key, string name)
        {
            // Action 2: delete the value
            this.RegistryChangeForAnotherUser(userName, password, key, name, null, 2);
        }

        /// <summary>
        /// Registries the set value for another user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void RegistrySetValueForAnotherUser(string userName, string password, string key, string name, object value)
        {
            // Action 1: set the value
            this.RegistryChangeForAnotherUser(userName, password, key, name, value, 1);
        }

        /// <summary>
        /// This should be removed after removing network services from administrator for legacy code.
        /// </summary>
        public void RemoveNetworkServiceUserFromAdminGroup()
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            try
            {
                // Get the NETWORK_SERVICE user
                NativeMethods.LOCALGROUP_MEMBERS_INFO_3 member = default(NativeMethods.LOCALGROUP_MEMBERS_INFO_3);
                member.Domain = this.GetLocalName(WellKnownSidType.NetworkServiceSid);

                var administratorsGroupName = this.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid);
                // Remove NETWORK_SERVICE account from Administrators group
                NativeMethods.NetLocalGroupDelMembers(null, administratorsGroupName, 3, ref member, 1);

                this.log.WriteLine("Legacy cleanup: Removed NETWORK_SERVICE user from Administrators group");
            }
            catch (Exception e)
            {
                // this is expected when we are trying to remove from admin.
                this.log.WriteLine(e.Message);
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Removes the user from local group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns></returns>
        public bool RemoveUserFromLocalGroup(string name, string groupName)
        {
            return this.AddRemoveUserLocalGroup(name, groupName, "Remove");
        }

        /// <summary>
        /// Checks to see if a user exists on the local machine.
        /// </summary>
        /// <param name="name">Name of the user.</param>
        /// <returns>A bool result.</returns>
        public bool UserExists(string name)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            bool result = false;
            this.log.WriteLine("User name: {0}", name);

            try
            {
                using (DirectoryEntry directoryEntry = new DirectoryEntry(this.DirectoryEntryPath))
                {
                    this.log.WriteLine("DirectoryEntry created, checking for user...");

                    try
                    {
                        DirectoryEntry userEntry = directoryEntry.Children.Find(name, "user");
                        result = true;
                        this.log.WriteLine("User exist: " + name);
                    }
                    catch (Exception ex)
                    {
                        this.log.WriteLine(ex.Message + " : " + name);
                    }
                }
            }
            catch (Exception e)
            {
                this.log.WriteLine("Error with DirectoryEntry using block");
                this.log.WriteLine(e.ToString());
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        #endregion Public methods

        #region Private and protected

        /// <summary>
        /// Encodes the password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        protected static byte[] EncodePassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            StringBuilder interim = new StringBuilder(password.Length * 2);

            foreach (char c in password)
            {
                interim.Append((char)(Convert.ToByte(c & 0xFF)));
                interim.Append((char)(Convert.ToByte(c >> 8 & 0xFF)));
            }

            // Fixed 511-byte buffer: byte 0 holds the UTF-16 byte count XOR 0x35, then one data
            // byte and one random filler byte per input byte, and the rest is random padding. A
            // password of n characters fills 1 + 4n bytes, so n must stay at or below 127; at 128
            // characters the loop writes past the end and throws, and at 64 characters the doubled
            // length 128 would still fit in byte 0.
            byte[] result = new byte[511];

            // Convert.ToByte throws OverflowException when the doubled length reaches 256 or more,
            // so passwords longer than 127 characters fail here before the buffer runs out.
            result[0] = Convert.ToByte(interim.Length ^ 0x35);
            Random r = new Random((int)DateTime.Now.Ticks);

            int pos = 1;
            // Bytes go in reverse order, each chained by XOR to the byte before it. DecodePassword
            // relies on this: it starts at the last data slot and works backward. For "ab" the
            // interim bytes are 61 00 62 00, and the one at slot 1 is the last of them, 00, XOR
            // byte 0.
            for (int i = interim.Length - 1; i >= 0; i--)
            {
                result[pos] = Convert.ToByte(interim.ToString()[i] ^ result[pos - 1]);
                // The filler byte is random but chained to its data byte, so each data byte can
                // only be read back by XOR with the byte just before it, whatever the filler
                // holds.
                result[pos + 1] = Convert.ToByte(r.Next(256) ^ result[pos]);
                pos += 2;
            }

            // The padding uses r.Next(128), so values stay below 128 before the XOR. Decoding
            // never reads this area; it only hides how long the value is.
            for (int i = pos; i < 511; i++)
            {
                result[i] = Convert.ToByte(r.Next(128) ^ result[i - 1]);
            }

            return result;
        }

        /// <summary>
        /// Converts the byte to string SID.
        /// </summary>
        /// <param name="sidBytes">The sid bytes.</param>
        /// <returns></returns>
        private static string ConvertByteToStringSid(Byte[] sidBytes)
        {
            StringBuilder strSid = new StringBuilder();
            strSid.Append("S-");

            try
            {
                // Add SID revision.
                strSid.Append(sidBytes[0].ToString(CultureInfo.InvariantCulture));

                // Next six bytes are SID authority value.
                if (sidBytes[6] != 0 || sidBytes[5] != 0)
                {
                    string strAuth = string.Format(CultureInfo.InvariantCulture, "0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}", (Int16)sidBytes[1], (Int16)sidBytes[2], (Int16)sidBytes[3], (Int16)sidBytes[4], (Int16)sidBytes[5], (Int16)sidBytes[6]);
                    strSid.Append("-");
                    strSid.Append(strAuth);
                }
                else
                {
                    // For the usual case the authority is rebuilt from bytes 1 to 4 low byte
                    // first. For the NT authority these bytes are 00 00 00 00, giving 0, while the
                    // standard SID text shows 5 taken from byte 6.
                    Int64 iVal = (Int32)(sidBytes[1]) + (Int32)(sidBytes[2] << 8) + (Int32)(sidBytes[3] << 16) + (Int32)(sidBytes[4] << 24);

                    strSid.Append("-");
                    strSid.Append(iVal.ToString(CultureInfo.InvariantCulture));
                }

                // Get sub authority count...
                int iSubCount = Convert.ToInt32(sidBytes[7]);
                int idxAuth = 0;
                for (int i = 0; i < iSubCount; i++)
                {
                    idxAuth = 8 + i * 4;
                    UInt32 iSubAuth = BitConverter.ToUInt32(sidBytes, idxAuth);
                    strSid.Append("-");
                    strSid.Append(iSubAuth.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception exp)
            {
                Trace.TraceWarning(exp.Message);
                return string.Empty;
            }

            return strSid.ToString();
        }

        /// <summary>
        /// Decodes the password.
        /// </summary>
        /// <param name="encodedPassword">The encoded password.</param>
        /// <returns></returns>
        private static string DecodePassword(byte[] encodedPassword)
        {
            StringBuilder tempString;
            if (encodedPassword == null)
            {
                return null;
            }

            tempString = new StringBuilder();

            // count is the number of interim bytes, which is twice the character count. Reading
            // starts at slot count*2-1, the last data byte, and walks back two slots at a time,
            // undoing the reversed order of EncodePassword. For count 4 the slots read are 7, 5, 3
            // and 1.
            int count = encodedPassword[0] ^ 0x35;
            int pos = count * 2 - 1;

            for (int i = 0; i < count; i++)
            {
                // Each data byte was stored XOR the byte before it, so XOR with
                // encodedPassword[pos - 1] gives the original interim byte back.
                tempString.Append((char)((int)encodedPassword[pos] ^ (int)encodedPassword[pos - 1]));
                pos -= 2;
            }

            StringBuilder result = new StringBuilder(tempString.Length / 2);

            // Pairs of bytes are joined low byte first, then high byte shifted by 8, rebuilding
            // each UTF-16 char. An odd count would make tempString[i + 1] go out of range, but
            // EncodePassword always writes an even count.
            for (int i = 0; i < tempString.Length; i += 2)
            {
                result.Append((char)((int)tempString[i] + (tempString[i + 1] << 8)));
            }

            return result.ToString();
        }

        /// <summary>
        /// Decodes the name of the user.
        /// </summary>
        /// <param name="encodedUserName">The encoded name of the user.</param>
        /// <returns></returns>
        private static string DecodeUserName(byte[] encodedUserName)
        {
            StringBuilder tempString;
            if (encodedUserName == null)
            {
                return null;
            }

            tempString = new StringBuilder();

            // The name uses key 0x51 and forward order, where the password uses 0x35 and reverse
            // order, so the two decoders cannot be swapped.
            int count = encodedUserName[0] ^ 0x51;

            for (int i = 0; i < count; i++)
            {
                // Data bytes sit at odd slots 1, 3, 5 and so on in the same order as the interim
                // string. For a count of 4 the slots read are 1, 3, 5 and 7.
                int pos = i * 2 + 1;
                tempString.Append((char)((int)encodedUserName[pos] ^ (int)encodedUserName[pos - 1]));
            }

            StringBuilder result = new StringBuilder(tempString.Length / 2);

            for (int i = 0; i < tempString.Length; i += 2)
            {
                result.Append((char)((int)tempString[i] + (tempString[i + 1] << 8)));
            }

            return result.ToString();
        }

        /// <summary>
        /// Encodes the name of the user.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private static byte[] EncodeUserName(string name)
        {
            // An empty name gives null, not an exception, so PutAccountRegistryInformation passes
            // null as the value to RegistrySetValue for item1.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            StringBuilder interim = new StringBuilder(name.Length * 2);

            foreach (char c in name)
            {
                interim.Append((char)(Convert.ToByte(c & 0xFF)));
                interim.Append((char)(Convert.ToByte(c >> 8 & 0xFF)));
            }

            byte[] result = new byte[511];

            // Same 511-byte layout as EncodePassword: names longer than 127 characters overflow
            // Convert.ToByte here or overrun the buffer.
            result[0] = Convert.ToByte(interim.Length ^ 0x51);
            Random r = new Random((int)DateTime.Now.Ticks);

            // pos stays at the last data slot. The padding starts at pos + 2, just past its filler
            // byte. The name is never empty here, so pos is never left at -1.
            var pos = -1;
            for (int i = 0; i < interim.Length; i++)
            {
                pos = i * 2 + 1;
                result[pos] = Convert.ToByte(interim.ToString()[i] ^ result[pos - 1]);
                result[pos + 1] = Convert.ToByte(r.Next(256) ^ result[pos]);
            }

            for (int i = pos + 2; i < 511; i++)
            {
                result[i] = Convert.ToByte(r.Next(128) ^ result[i - 1]);
            }

            return result;
        }

        /// <summary>
        /// Gets the SID string.
        /// </summary>
        /// <param name="strLogon">The string logon.</param>
        /// <returns></returns>
        private static string GetSidString(string strLogon)
        {
            string strTarget;
            string strDomain;
            string strSid = string.Empty;

            int pos = strLogon.IndexOf('\\');

            if (pos == -1)
            {
                // If there is no backslash, check the @ for UPN format.
                pos = strLogon.IndexOf('@');
            }

            if (pos == -1)
            {
                // Can't find machine or domain name, assume it's the local machine.
                strDomain = Environment.MachineName;
                strTarget = strLogon;
            }
            else
            {
                // pos points at either a backslash or an @. The character at pos shows which form
                // was found, since the backslash search runs first.
                if (strLogon.Substring(pos, 1) == "\\")
                {
                    // If backslash ('\') is the delimiter, the domain\user syntax is used.
                    // Need to parse out the domain name from user logon.
                    strDomain = strLogon.Substring(0, pos);
                    strTarget = strLogon.Substring(pos + 1);
                }
                else
                {
                    // if @ is the delimiter, the UPN format is used.  WINNT provider doesn't supported UPN, so we parse
                    // out the domain name from the logon.
                    strDomain = strLogon.Substring(pos + 1);
                    strTarget = strLogon.Substring(0, pos);
                }
            }

            // The WinNT provider path is domain/user. The SID comes from the objectSid property as
            // raw bytes, and every failure gives an empty string, so callers must check for empty
            // before using it in a registry path.
            using (DirectoryEntry ent = new DirectoryEntry("WinNT://" + strDomain + "/" + strTarget))
            {
                try
                {
                    // Read the SID of the user account.
                    PropertyCollection coll = ent.Properties;
                    Object obVal = coll["objectSid"].Value;
                    if (obVal != null)
                    {
                        strSid = ConvertByteToStringSid((Byte[])obVal);
                    }
                }
                catch (Exception exp)
                {
                    strSid = string.Empty;
                    Trace.Write(exp.Message);
                }
            }

            return strSid;
        }

        /// <summary>
        /// Adds the remove user local group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        private bool AddRemoveUserLocalGroup(string name, string groupName, string action)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            this.log.WriteLine("User: {0} Group: {1}", name, groupName);

            bool result;

            using (DirectoryEntry directoryEntry = new DirectoryEntry(this.DirectoryEntryPath))
            {
                // Get the user
                DirectoryEntry entry = null;
                try
                {
                    // result is true once the user is found. If the user is missing, entry stays
                    // null, the group step is skipped, and false is returned.
                    entry = directoryEntry.Children.Find(name, "user");
                    result = true;
                }
                catch (Exception e)
                {
                    this.log.WriteLine(e.Message);
                    result = false;
                }

                if (entry != null)
                {
                    try
                    {
                        using (DirectoryEntry group = directoryEntry.Children.Find(groupName, "group"))
                        {
                            // action is the ADSI group method name, "Add" or "Remove", given the
                            // user's ADsPath. Any other string fails in Invoke.
                            group.Invoke(action, new object[] { entry.Path });
                            result = true;
                        }
                    }
                    catch (Exception e)
                    {
                        this.log.WriteLine(e.Message);
                        result = false;
                    }
                }
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Deletes the local profile.
        /// </summary>
        /// <param name="sidString">The sid string.</param>
        /// <param name="profileImagePath">The profile image path.</param>
        private void DeleteLocalProfile(string sidString, string profileImagePath)
        {
            // Remove the local account profile

            try
            {
                // Deleting the profile through the API also removes its ProfileList entry. The
                // loose folder is then deleted in the steps below.
                int result = NativeMethods.DeleteProfile(sidString, null, Environment.MachineName);
                this.log.WriteLine("DeleteProfile() returned {0}", result);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("Problem deleting the profile. {0}", ex.ToString());
            }

            // This is to make sure that there are no leftover profile folders.
            try
            {
                StringBuilder argument = new StringBuilder("  /C RMDIR /S /Q  ");
                argument.Append("\"");
                argument.Append(profileImagePath);
                argument.Append("\"");

                ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("ComSpec"), argument.ToString());

                // Set the window style to hidden
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // RMDIR runs on its own process and is not waited for, so the Directory.Exists
                // check below can still see the folder while it is being deleted. In that case a
                // reboot deletion is also scheduled.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                this.log.WriteLine("INFO: {0}", ex.ToString());
            }

            // If the folder is still there, remove it on next reboot.
            if (Directory.Exists(profileImagePath))
            {
                try
                {
                    // Add execution on next startup
                    StringBuilder runOnceCmd = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                    runOnceCmd.Append("  /C RMDIR /S /Q  ");
                    runOnceCmd.Append("\"");
                    runOnceCmd.Append(profileImagePath);
                    runOnceCmd.Append("\"");

                    // Add it 
                    this.utils.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", "RemoveProfile" + Path.GetFileName(profileImagePath), runOnceCmd);

                    this.data.RebootRequired = true;

                    this.log.WriteLine("Delete directory on reboot: {0}", profileImagePath);
                }
                catch (Exception ex)
                {
                    this.log.WriteLine("INFO: Creating remove temp registry key: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the account registry information.
        /// </summary>
        /// <param name="accountSubKey">The account sub key.</param>
        /// <param name="name">The name.</param>
        /// <param name="userPassword">The user password.</param>
        private void GetAccountRegistryInformation(string accountSubKey, ref string name, ref string userPassword)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Read the encoded account name and password from the registry and decode them.
            byte[] encodedUserName = (byte[])this.utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey, "item1");
            // A missing value gives an empty string, not null, so callers can tell "not stored"
            // from a stored value only by checking for empty.
            name = (encodedUserName != null) ? DecodeUserName(encodedUserName) : string.Empty;

            byte[] encodedPassword = (byte[])this.utils.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\" + accountSubKey, "item2");
            userPassword = (encodedPassword != null) ? DecodePassword(encodedPassword) : string.Empty;

            this.log.WriteLine("accountName: {0}", name);
            // The password is written to the log only after EncodeValue.
            this.log.WriteLine("accountPassword: {0}", this.data.EncodeValue(userPassword));

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Registries the change for another user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="actionType">Type of the action: 1 sets the value, 2 deletes it.</param>
        private void RegistryChangeForAnotherUser(string userName, string password, string key, string name, object value, int actionType)
        {
            this.log.TraceEnter(MethodInfo.GetCurrentMethod());

            // Set up the required structure and values for logging in via WinAPI.  We dont need a domain as this
            // is a local user.  For this reason we are defaulting to the local machine (".").
            NativeMethods.PROFILEINFO profileInfo = new NativeMethods.PROFILEINFO();
            profileInfo.dwFlags = 1;
            profileInfo.lpUserName = userName;
            profileInfo.dwSize = Marshal.SizeOf(profileInfo);

            IntPtr userToken;
            if (NativeMethods.LogonUser(userName, ".", password, Logon32LogonInteractive, Logon32ProviderDefault, out userToken))
            {
                // LoadUserProfile required by default registry key.
                NativeMethods.LoadUserProfile(userToken, ref profileInfo);

                // Open a sub key and set or delete the value
                string sidString = GetSidString(userName);
                // Any actionType other than 1 or 2 changes nothing, but the profile is still
                // loaded and unloaded.
                switch (actionType)
                {
                    case 1:
                        this.utils.RegistrySetValue(InstallerUtils.HKey.Users, sidString + "\\" + key, name, value);
                        break;

                    case 2:
                        this.utils.RegistryDeleteValue(InstallerUtils.HKey.Users, sidString + "\\" + key, name);
                        break;
                }
                NativeMethods.UnloadUserProfile(userToken, profileInfo.hProfile);

                if (userToken != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(userToken);
                }
            }
            else
            {
                this.log.WriteLine("User logon failed. Registry value not set.");
            }

            this.log.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #endregion Private and protected
    }
}
