using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using iPrint;

namespace iPrint.Common.Application
{
    public class Platform
    {
        private Platform()
        {
            init();
        }

        private void init()
        {
            // Stays unknown for any version below 6.2.
            OSTypeId _OSTypeId = OSTypeId.OS_TYPE_UNKNOWN;
            OperatingSystem os = Environment.OSVersion;
            Int32 major = os.Version.Major; // The major version number for the operating system. For example, 5 for Windows 2000 or Windows XP.
            Int32 minor = os.Version.Minor; // The minor version number for the operating system. For example, 0 for Windows 2000 and 1 for Windows XP.

            // Version 6.2 or higher qualifies, so 6.1 stays unknown, while 6.3 and 10.0 get the
            // same two descriptors as 6.2.
            if (major > 6 || (major == 6 && minor >= 2))
            { 
                if(Environment.Is64BitOperatingSystem)
                {
                    _OSTypeId = OSTypeId.OS_TYPE_WINNT6_2_X86_64;
                }
                else if( Environment.Is64BitOperatingSystem == false)
                {
                    _OSTypeId = OSTypeId.OS_TYPE_WINNT6_2_X86_32;
                }
            }

            _osType = PlatformOSType.Get(_OSTypeId);
        }

        public PlatformOSType OSType
        {
            get { return _osType; }
        }

        private PlatformOSType _osType;
        private bool _terminalServiceEnabled;

        public static Platform Instance
        {
            get
            {
                if( _instance==null )
                {
                    // Created on first access, so the version check runs once and OSType never
                    // changes afterwards.
                    _instance = new Platform();
                }
                return _instance;
            }
        }

        private static Platform _instance;

    }
}
