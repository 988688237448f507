/*
 * Byte helpers for building and parsing IPP messages: a narrow string-to-bytes conversion, UTF-8
 * decoding, byte-order reversal for 16- and 32-bit values, and an 8-byte big-endian page range.
 * Every ConvertTo...Endian method simply reverses the bytes. On a little-endian machine each one
 * therefore converts in either direction.
 */
using System;
using System.Text;

namespace iPrint.Common.Net.Ipp
{
    public class Utils
    {
        /// <summary>
        /// Copies the UTF-16 code units and keeps every nonzero byte, so ASCII text gives one byte
        /// per char; for example "ab" gives 0x61 0x62. A char above 0xFF adds two bytes and can
        /// fill data early. The exception that causes is ignored, and the bytes gathered so far are
        /// returned.
        /// </summary>
        public static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * 2];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);

            byte[] data = new byte[str.Length];
            int index = 0;

            try
            {
                foreach (byte b in bytes)
                {
                    if (b != 0)
                    {
                        data[index++] = b;
                    }
                }
            }
            catch (Exception)
            {
            }

            return data;
        }

        public static String GetString(byte[] bytes)
        {
            // Decodes the whole array as UTF-8, the counterpart of iPrintBinaryReader.ReadString.
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public static short ConvertToBigEndian(short value)
        {
            byte[] ValueBytes = BitConverter.GetBytes(value);
            Array.Reverse(ValueBytes);
            value = BitConverter.ToInt16(ValueBytes, 0);
            return value;
        }

        public static uint ConvertToBigEndian(uint value)
        {
            byte[] ValueBytes = BitConverter.GetBytes(value);
            Array.Reverse(ValueBytes);
            value = (uint)BitConverter.ToInt32(ValueBytes, 0);
            return value;
        }

        public static short ConvertToLittleEndian(short value)
        {
            byte[] ValueBytes = BitConverter.GetBytes(value);
            Array.Reverse(ValueBytes);
            value = BitConverter.ToInt16(ValueBytes, 0);
            return value;
        }

        public static uint ConvertToLittleEndian(uint value)
        {
            byte[] ValueBytes = BitConverter.GetBytes(value);
            Array.Reverse(ValueBytes);
            value = (uint)BitConverter.ToInt32(ValueBytes, 0);
            return value;
        }


        /// <summary>
        /// BitConverter gives one byte for a bool, so the reversal leaves the value unchanged.
        /// </summary>
        public static bool ConvertToBigEndian(bool value)
        {
            byte[] ValueBytes = BitConverter.GetBytes(value);
            Array.Reverse(ValueBytes);
            value = BitConverter.ToBoolean(ValueBytes, 0);
            return value;
        }

        /// <summary>
        /// Writes from and to as 4-byte big-endian integers back to back on a little-endian
        /// machine; for example 1 and 5 give 00 00 00 01 00 00 00 05.
        /// </summary>
        public static byte[] createPageRange(int from, int to)
        {
            byte[] fromVal = BitConverter.GetBytes(from);
            Array.Reverse(fromVal);
            byte[] toVal = BitConverter.GetBytes(to);
            Array.Reverse(toVal);

            byte[] PageRange = new byte[fromVal.Length + toVal.Length];
            Buffer.BlockCopy(fromVal, 0, PageRange, 0, fromVal.Length);
            Buffer.BlockCopy(toVal, 0, PageRange, fromVal.Length, toVal.Length);
            return PageRange;
        }
    }
}
