/*
 * Describes the client platforms that can be looked up by OSTypeId. OSConstants holds the machine
 * names and display labels, and PlatformOSType inherits them. PlatformOSType keeps one shared,
 * preset instance per supported OS and architecture, built through a private constructor that
 * derives the architecture strings and the full display name. Callers get one of these instances
 * through Get rather than constructing their own. Equals compares instances by OS id alone.
 */
namespace iPrint.Common.Application
{
    /// <summary>
    /// Machine-readable names sit beside the display labels that make up
    /// PlatformOSType.OS_FullName. The first three are compile-time constants; the rest are static
    /// fields, so they can be reassigned at run time.
    /// </summary>
    public class OSConstants
    {
        // OS Platform Enum
        internal const string CPU_NO_ARCH = "noarch";
        internal const string CPU_X86_32 = "x86-32";
        internal const string CPU_X86_64 = "x86-64";

        internal static string CPU_NO_ARCH_DISPLAY = "";
        internal static string CPU_X86_32_DISPLAY = "(x86)";
        internal static string CPU_X86_64_DISPLAY = "(x64)";

        internal static string LINUX24 = "linux-2.4";
        internal static string LINUX_DISPLAY = "Linux";
        internal static string MACX = "mac-os-x";
        internal static string MAC_DISPLAY = "Mac OSX";

        internal static string WIN_8_1 = "windows-nt-6.2";
        internal static string WIN_8_1_DISPLAY = "Windows 8/8.1/10/11";
    }

    public class PlatformOSType : OSConstants
    {
        #region Properties

        private OSTypeId _osId;
        private string _osName;
        private string _osDisplayName;
        private CPUArchId _cpuArchId;
        /// <summary>
        /// Holds one of the three CPU_* machine strings, set only by the private constructor.
        /// </summary>
        private string _cpuArch; // x86, x64 if required
        private string _cpuArchDisplayName;

        private string _osFullName;
        public OSTypeId OS_Id { get => this._osId; }
        public string OS_Name { get => this._osName; }
        public string OS_DisplayName { get => this._osDisplayName; }
        public CPUArchId CPUArchId { get => this._cpuArchId; }
        public string CPUArch { get => this._cpuArch; }
        public string CPUArchDisplayName { get => this._cpuArchDisplayName; }
        public string OS_FullName { get => this._osFullName; }

        #endregion

        #region Ctor

        /// <summary>
        /// Leaves every field at its default: null strings, OS_TYPE_UNKNOWN and CPU_NO_ARCH.
        /// </summary>
        public PlatformOSType()
        {
        }
        /// <summary>
        /// Every value is fixed here, and the class has no setters, so the shared instances never
        /// change after static initialisation. For example, OS_TYPE_WINNT6_2_X86_64 with CPU_X86_64
        /// gives CPUArch "x86-64" and OS_FullName "Windows 8/8.1/10/11 (x64)".
        /// </summary>
        private PlatformOSType(OSTypeId osId, string osName, string osDisplayName, CPUArchId cpuArchId)
        {
            this._osId = osId;
            this._osName = osName;
            this._osDisplayName = osDisplayName;
            this._cpuArchId = cpuArchId;

            switch (cpuArchId)
            {
                case CPUArchId.CPU_X86_32:
                    this._cpuArch = PlatformOSType.CPU_X86_32;
                    this._cpuArchDisplayName = PlatformOSType.CPU_X86_32_DISPLAY;
                    break;

                case CPUArchId.CPU_X86_64:
                    this._cpuArch = PlatformOSType.CPU_X86_64;
                    this._cpuArchDisplayName = PlatformOSType.CPU_X86_64_DISPLAY;
                    break;

                // Any architecture value not listed above also falls back to the no-arch strings.
                case CPUArchId.CPU_NO_ARCH:
                default:
                    this._cpuArch = PlatformOSType.CPU_NO_ARCH;
                    this._cpuArchDisplayName = PlatformOSType.CPU_NO_ARCH_DISPLAY;
                    break;
            }
            // The separator is added even when the architecture label is empty, so the Mac entry's
            // full name is "Mac OSX " with a trailing space.
            this._osFullName = this._osDisplayName + " " + this._cpuArchDisplayName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a shared instance, not a copy, so every caller asking for the same id gets the
        /// same object. OS_TYPE_UNKNOWN and any unlisted id leave os null, and null is returned.
        /// </summary>
        public static PlatformOSType Get(OSTypeId osId)
        {
            PlatformOSType os = null;
            switch (osId)
            {
                case OSTypeId.OS_TYPE_LINUX:
                    os = PlatformOSType.LINUX;
                    break;

                case OSTypeId.OS_TYPE_MAC_OS_X:
                    os = PlatformOSType.MAC;
                    break;

                case OSTypeId.OS_TYPE_WINNT6_2_X86_64:
                    os = PlatformOSType.WINDOWS_8_64;
                    break;

                case OSTypeId.OS_TYPE_WINNT6_2_X86_32:
                    os = PlatformOSType.WINDOWS_8_32;
                    break;
            }
            return os;
        }

        /// <summary>
        /// Only OS_Id is compared, so the two Windows entries differ even though they share OS_Name
        /// and display name. This is an overload, so object.Equals(object) and GetHashCode still
        /// use reference semantics.
        /// </summary>
        public bool Equals(PlatformOSType osType)
        {
            bool areEqual = false;

            if (null != osType)
            {
                areEqual = (this.OS_Id == osType.OS_Id);
            }

            return areEqual;
        }

        #endregion

        #region Static Members
        /// <summary>
        /// Each entry pairs an OS id with its names and a fixed architecture; Linux is described as
        /// x86-32 and Mac as having no architecture.
        /// </summary>
        protected static PlatformOSType LINUX = new PlatformOSType(OSTypeId.OS_TYPE_LINUX, PlatformOSType.LINUX24, PlatformOSType.LINUX_DISPLAY, CPUArchId.CPU_X86_32);
        protected static PlatformOSType MAC = new PlatformOSType(OSTypeId.OS_TYPE_MAC_OS_X, PlatformOSType.MACX, PlatformOSType.MAC_DISPLAY, CPUArchId.CPU_NO_ARCH);
        protected static PlatformOSType WINDOWS_8_64 = new PlatformOSType(OSTypeId.OS_TYPE_WINNT6_2_X86_64, PlatformOSType.WIN_8_1, PlatformOSType.WIN_8_1_DISPLAY, CPUArchId.CPU_X86_64);
        protected static PlatformOSType WINDOWS_8_32 = new PlatformOSType(OSTypeId.OS_TYPE_WINNT6_2_X86_32, PlatformOSType.WIN_8_1, PlatformOSType.WIN_8_1_DISPLAY, CPUArchId.CPU_X86_32);
        #endregion
    }
}
