/*
 * CPU architecture codes that the PlatformOSType constructor turns into text labels.
 */
namespace iPrint.Common.Application
{
    public enum CPUArchId : byte
    {
        CPU_NO_ARCH = 0,
        CPU_X86_32 = 1,
        CPU_X86_64 = 2
    }
}
