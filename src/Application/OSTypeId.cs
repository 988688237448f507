/*
 * Numeric OS identifiers; PlatformOSType.Get maps four of them to shared descriptors and returns
 * null for any other.
 */
namespace iPrint.Common.Application
{
    public enum OSTypeId : byte
    {
        OS_TYPE_UNKNOWN = 0,
        OS_TYPE_LINUX = 3,
        OS_TYPE_MAC_OS_X = 5,

        OS_TYPE_WINNT6_2_X86_32 = 33,
        OS_TYPE_WINNT6_2_X86_64 = 34,
    }
}
