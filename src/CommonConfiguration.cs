using System;
using System.Security.Principal;
using System.IO;

namespace iPrint.Common
{
    /// <summary>
    /// Common configuration values.
    /// </summary>
    public class CommonConfiguration
    {
        private string _loggedInUserName;
        /// <summary>
        /// Gets the name of the logged in user, without the domain.
        /// </summary>
        public string LoggedInUserName
        {
            get
            {
                // This is looked up again on every read, so it follows the current thread's
                // identity, including impersonation; the field holds only the last result.
                // The value is returned as computed, so a read on another thread can't change it.
                return _loggedInUserName = GetCurrentUser();
            }
        }

        /// <summary>
        /// Gets the iPrint installed path.
        /// </summary>
        public string iPrintInstalledPath
        {
            get
            {
                return @"C:\Program Files\Novell\iPrint";
            }
        }

        /// <summary>
        /// Gets the NDPS directory on the system drive. This directory has 
        /// specific entries for iPrint related information.
        /// </summary>
        public string IPPDirectory
        {
            get
            {
                // The root already ends in a separator, e.g. "C:\Windows\System32" gives
                // "C:\NDPS\".
                return SystemDrive + "NDPS\\";
            }
        }

        /// <summary>
        /// Gets the root of the system drive, e.g. "C:\". Mono has no system directory; there the
        /// root is "/".
        /// </summary>
        internal static string SystemDrive
        {
            get
            {
                return string.IsNullOrEmpty(Environment.SystemDirectory) ? "/" : Path.GetPathRoot(Environment.SystemDirectory);
            }
        }

        /// <summary>
        /// Gets the driver temporary dir. This is the DRVR_TMP
        /// directory inside the NDPS directory.
        /// </summary>
        public string DriverTempDir
        {
            get
            {
                return IPPDirectory + "DRVR_TMP\\";
            }
        }
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CommonConfiguration"/> class.
        /// </summary>
        public CommonConfiguration()
        {
            Init();
        }

        /// <summary>
        /// Initialize the application configuration.
        /// </summary>
        private void Init()
        {
        }

        private string GetCurrentUser()
        {
            // An empty string is returned when there is no identity or no name.
            string currentUser = "";

            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            if (wi != null && wi.Name != null)
            {
                currentUser = wi.Name;

                if (currentUser.IndexOf('\\') >= 0)
                {
                    // A name like "DOMAIN\jdoe" yields "jdoe". Only the second segment is kept, so
                    // any text after a further backslash is dropped.
                    currentUser = currentUser.Split(new char[] { '\\' })[1];
                }
            }
            wi?.Dispose();

            return currentUser;
        }
    }
}
