using iPrint.Common.Application;
using iPrint.Common.Net;
using System;

namespace iPrint.Common
{
    /// <summary>
    /// Process-wide settings. These fields are public and not readonly, so any code can swap an
    /// instance, and later readers see the new one.
    /// </summary>
    public class Globals
    {

        public bool Test(string str)
        {
            return true;
        }

        /// <summary>
        /// Stores platform details including Operating System and version(override of OperatingSystem class.
        /// </summary>
        public static Platform Platform = Platform.Instance;

        /// <summary>
        ///  stores network configuration details like tenant details, tcsURL, list of SLP servers
        /// </summary>
        public static NetConfiguration config = new NetConfiguration();

        public static CommonConfiguration commonConfig = new CommonConfiguration();

    }
}
