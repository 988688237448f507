/*
 * Reads IPP data as big-endian: the 16- and 32-bit reads reverse the bytes BinaryReader returns,
 * and ReadString decodes a given number of bytes as UTF-8.
 */
using System.IO;
using System.Text;

namespace iPrint.Common.Net.Ipp
{
    public class iPrintBinaryReader : BinaryReader
    {
        public iPrintBinaryReader(Stream stream) : base(stream, Encoding.UTF8)
        {
        }

        public override short ReadInt16()
        {
            return Utils.ConvertToLittleEndian(base.ReadInt16());
        }

        public override int ReadInt32()
        {
            return (int)Utils.ConvertToLittleEndian((uint)base.ReadInt32());
        }

        public string ReadString(int length)
        {
            byte[] bytes = base.ReadBytes(length);
            // If the stream ends early, ReadBytes returns fewer bytes and GetString with the
            // requested length throws.
            return Encoding.UTF8.GetString(bytes, 0, length);
        }
    }
}
