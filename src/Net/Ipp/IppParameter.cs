/*
 * Carries one step of an IPP request description: either a delimiter that opens an attribute
 * group, or a tagged, named value that IPPRequest.Create turns into an Attribute.
 */
using System.Text;

namespace iPrint.Common.Net.Ipp
{
    internal class IPPParameter
    {
        internal DelimiterTag delimiterTag;
        internal ValueTag valueTag;
        internal string name;
        internal byte[] value;

        /// <summary>
        /// Leaves valueTag, name and value at their defaults; IPPRequest.Create tells this kind
        /// apart by its non-zero delimiterTag.
        /// </summary>
        internal IPPParameter(DelimiterTag delimiterTag)
        {
            this.delimiterTag = delimiterTag;
        }

        internal IPPParameter(ValueTag valueTag, string name, byte[] value)
        {
            this.valueTag = valueTag;
            this.name = name;
            this.value = value;
        }

        internal IPPParameter(ValueTag valueTag, string name, string value)
        {
            this.valueTag = valueTag;
            this.name = name;
            // Untyped octet strings are ASCII-encoded, so non-ASCII characters become '?'; every
            // other tag gets UTF-8.
            if (valueTag == ValueTag.OCTETSTRING_UNSPECIFIEDFORMAT)
            {
                this.value = Encoding.ASCII.GetBytes(value);
            }
            else
            {
                this.value = Encoding.UTF8.GetBytes(value);
            }
        }

        internal IPPParameter(ValueTag valueTag, string name)
        {
            this.valueTag = valueTag;
            this.name = name;
            this.value = null;
        }
    }
}
