/*
 * Holds the string codes and display labels that PlatformOSType joins into each platform's name,
 * such as an OS display name followed by a CPU label like (x64).
 */
namespace iPrint.Common.Application
{
    public class OSConstants
    {
        internal const string CPU_NO_ARCH = "noarch";
        internal const string CPU_X86_32 = "x86-32";
        internal const string CPU_X86_64 = "x86-64";

        /// <summary>
        /// Empty, so a platform with no CPU architecture gets a full name ending in a trailing
        /// space after the OS label.
        /// </summary>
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
}
