/*
 * Wraps one raw IPP attribute value and decodes it on demand as bytes, UTF-8 text, a boolean, or a
 * 16- or 32-bit integer.
 */
using System;
using System.Text;

namespace iPrint.Common.Net.Ipp
{
    class IPPValue
    {
        private byte[] value;
        internal short Length
        {
            get
            {
                return (short)(value.Length);
            }
        }
        internal IPPValue(byte[] value)
        {
            this.value = value;
        }
        internal byte[] GetBytes()
        {
            return value;
        }
        internal Boolean GetBool()
        {
            // True when the first byte is nonzero.
            return BitConverter.ToBoolean(value, 0);
        }
        internal string GetString()
        {
            return Encoding.UTF8.GetString(value);
        }
        internal Int16 GetInt16()
        {
            // Reads from the start of the buffer in machine byte order, then passes the result
            // through Utils.ConvertToLittleEndian, since IPP sends integers in network byte order.
            return Utils.ConvertToLittleEndian(BitConverter.ToInt16(value, 0));
        }
        internal Int32 GetInt32()
        {
            return (Int32)Utils.ConvertToLittleEndian((UInt32)BitConverter.ToInt32(value, 0));
        }
    }
}
