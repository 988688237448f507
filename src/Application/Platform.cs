/*
 * Detects the running operating system once and maps it to one of a fixed set of shared
 * PlatformOSType descriptors. Platform.Instance creates the single Platform on first access. Its
 * constructor reads Environment.OSVersion and the 64-bit flag to choose an OSTypeId.
 * PlatformOSType.Get then turns that id into a prebuilt descriptor holding the OS code, display
 * name and CPU architecture strings. Only Windows 6.2 and later is recognised here, so on any
 * other version the id stays unknown and OSType is null.
 */
using System;

namespace iPrint.Common.Application
{
    public class Platform
    {
        private PlatformOSType _osType;
        /// <summary>
        /// Feature not supported in this release.
        /// </summary>
        private bool _terminalServiceEnabled;
        private static Platform _instance;

        public PlatformOSType OSType => _osType;

        /// <summary>
        /// Created on the first read and the same object is returned afterwards.
        /// </summary>
        public static Platform Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Platform();
                }
                return _instance;
            }
        }
        
        private Platform()
        {
            Init();
        }

        private void Init()
        {
            OSTypeId osTypeId = OSTypeId.OS_TYPE_UNKNOWN;
            OperatingSystem osName = Environment.OSVersion;
            int major = osName.Version.Major;
            int minor = osName.Version.Minor;

            // Version 6.2, or any later major version, counts as the newer Windows family. For
            // example 10.0 passes through major > 6, while 6.1 fails both tests and stays unknown.
            if((major == 6 && minor >= 2) || major > 6) //windows 8/8.1/10/11
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    osTypeId = OSTypeId.OS_TYPE_WINNT6_2_X86_64;
                }
                else if(!Environment.Is64BitOperatingSystem)
                {
                    osTypeId = OSTypeId.OS_TYPE_WINNT6_2_X86_32;
                }
            }

            // Get has no case for OS_TYPE_UNKNOWN and returns null, so OSType is null on any
            // system not matched above.
            _osType = PlatformOSType.Get(osTypeId);
        }
    }

    /// <summary>
    /// Each descriptor is fixed at construction. The four static fields below are the only
    /// descriptors Get returns, so platforms are compared by OS_Id through Equals.
    /// </summary>
    public class PlatformOSType : OSConstants
    {
        #region fields
        private OSTypeId _osId;
        private string _osName;
        private string _osDisplayName;
        private CPUArchId _cpuArchId;
        private string _cpuArch;
        private string _cpuArchDisplayName;
        private string _osFullName;
        #endregion


        /// <summary>
        /// Linux is always described with the 32-bit CPU label, whatever the machine actually runs.
        /// </summary>
        protected static PlatformOSType LINUX = new PlatformOSType(OSTypeId.OS_TYPE_LINUX, OSConstants.LINUX24,
                                                                OSConstants.LINUX_DISPLAY, CPUArchId.CPU_X86_32);

        /// <summary>
        /// With no architecture, the Mac full name is its display name followed by a single space.
        /// </summary>
        protected static PlatformOSType MAC = new PlatformOSType(OSTypeId.OS_TYPE_MAC_OS_X, OSConstants.MACX,
                                                                OSConstants.MAC_DISPLAY, CPUArchId.CPU_NO_ARCH);

        protected static PlatformOSType WINDOWS_8_64 = new PlatformOSType(OSTypeId.OS_TYPE_WINNT6_2_X86_64, OSConstants.WIN_8_1,
                                                                OSConstants.WIN_8_1_DISPLAY, CPUArchId.CPU_X86_64);

        protected static PlatformOSType WINDOWS_8_32 = new PlatformOSType(OSTypeId.OS_TYPE_WINNT6_2_X86_32, OSConstants.WIN_8_1,
                                                                OSConstants.WIN_8_1_DISPLAY, CPUArchId.CPU_X86_32);

        #region Properties

        public OSTypeId OS_Id => _osId;
       
        public string OS_Name => _osName;

        public string OS_DisplayName => _osDisplayName;

        public CPUArchId CPUArchId => _cpuArchId;

        public string CPUArch => _cpuArch;

        public string CPUArchDisplayName => _cpuArchDisplayName;

        public string OS_FullName => _osFullName;

        #endregion

        /// <summary>
        /// Leaves every field at its default, so OS_Id is OS_TYPE_UNKNOWN and every string is null.
        /// </summary>
        public PlatformOSType()
        {

        }
        private PlatformOSType(OSTypeId osId, string osName, string osDisplayName, CPUArchId cpuArchId)
        {
            _osId = osId;
            _osName = osName;
            _osDisplayName = osDisplayName;
            _cpuArchId = cpuArchId;

            // Any CPUArchId value other than the two x86 cases falls through to the no-arch
            // strings.
            switch (cpuArchId)
            {
                case CPUArchId.CPU_X86_64:
                    _cpuArch = OSConstants.CPU_X86_64;
                    _cpuArchDisplayName = OSConstants.CPU_X86_64_DISPLAY;
                    break;

                case CPUArchId.CPU_X86_32:
                    _cpuArch = OSConstants.CPU_X86_32;
                    _cpuArchDisplayName = OSConstants.CPU_X86_32_DISPLAY;
                    break;

                case CPUArchId.CPU_NO_ARCH:
                default:
                    _cpuArch = OSConstants.CPU_NO_ARCH;
                    _cpuArchDisplayName = OSConstants.CPU_NO_ARCH_DISPLAY;
                    break;
            }

            // For WINDOWS_8_64 this gives "Windows 8/8.1/10/11 (x64)".
            _osFullName = _osDisplayName + " " + _cpuArchDisplayName;
        }

        /// <summary>
        /// Returns the shared instance for the id, or null for OS_TYPE_UNKNOWN or any id not
        /// listed.
        /// </summary>
        public static PlatformOSType Get(OSTypeId osId)
        {
            PlatformOSType osType = null;
            switch (osId)
            {
                case OSTypeId.OS_TYPE_LINUX:
                    osType = LINUX;
                    break;
                case OSTypeId.OS_TYPE_MAC_OS_X:
                    osType = MAC;
                    break;
                case OSTypeId.OS_TYPE_WINNT6_2_X86_64:
                    osType = WINDOWS_8_64;
                    break;
                case OSTypeId.OS_TYPE_WINNT6_2_X86_32:
                    osType = WINDOWS_8_32;
                    break;
            }

            return osType;
        }

        /// <summary>
        /// Compares only the OS id and ignores the strings; a null argument gives false. This is an
        /// overload, so object.Equals and GetHashCode keep their reference behaviour.
        /// </summary>
        public bool Equals(PlatformOSType osType)
        {
            bool val = false;

            if (osType != null)
            {
                val = OS_Id == osType.OS_Id;
            }

            return val;
        }
    }

    public enum OSTypeId : byte
    {
        OS_TYPE_UNKNOWN = 0,
        OS_TYPE_LINUX = 3, //where we treat 32 and 64 bit as same hence listing only one id for it.
        OS_TYPE_MAC_OS_X = 5,
        OS_TYPE_WINNT6_2_X86_32 = 33,
        OS_TYPE_WINNT6_2_X86_64 = 34
    }

    /// <summary>
    /// CPU_NO_ARCH is 0, so a default CPUArchId maps to the no-arch strings.
    /// </summary>
    public enum CPUArchId : byte
    {
        CPU_NO_ARCH = 0,
        CPU_X86_32 = 1,
        CPU_X86_64 = 2
    }
}
