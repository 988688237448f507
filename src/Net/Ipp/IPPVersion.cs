/*
 * IPP version words: the high byte is major, the low byte minor (0x0101 is 1.1).
 */
namespace iPrint.Common.Net.Ipp
{
    public enum IPPVersion : short
    {
        VERSION_1_0 = 0x0100,
        VERSION_1_1 = 0x0101,
    }
}
