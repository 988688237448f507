/*
 * Models IPP attributes and attribute groups and writes them into a request body in IPP binary
 * form. An Attribute holds a value tag, a name and its values, built either directly or from an
 * IPPParameter. An AttributeSet collects attributes under one delimiter tag. IPPRequest.Serialize
 * calls AttributeSet.WriteBytes for each group in order, and each set calls Attribute.WriteBytes
 * for its members, so all output goes through one shared BinaryWriter.
 */
using iPrint.Common.Net.Ipp;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace iPrint.Common.Net.Ipp
{
    internal class Attribute
    {
        internal const string PROFILE_NAME = Extensions.Name.PROFILE_NAME;
        internal const string PSM_OBJECT_NAME = "psm-object-name";

        internal ValueTag							valueTag;
        internal short								nameLength;
        internal string								name;
        internal List<IPPValue>			Values;
        /// <summary>
        /// Throws when Values is empty, because List indexing past the end fails; WriteBytes checks
        /// Count before using it.
        /// </summary>
        internal IPPValue							First { get { return Values[0]; }}

        internal Attribute(ValueTag valueTag, string name)
        {
            this.Values = new List<IPPValue>();
            this.valueTag = valueTag;
            this.name = name;
            this.nameLength = (short)name.Length;
        }

        internal Attribute(IPPParameter param)
        {
            this.Values = new List<IPPValue>();
            // A parameter with no value bytes becomes an out-of-band no-value attribute, whatever
            // tag it carried.
            if (param.value == null)
            {
                this.valueTag = ValueTag.OUTOFBAND_NO_VALUE;
            }
            else
            {
                this.valueTag = param.valueTag;
            }
            // A null name leaves name unset and nameLength zero, so WriteBytes writes only the
            // zero length and no name bytes.
            if (param.name == null)
            {
                this.nameLength = 0;
            }
            else
            {
                // Counts UTF-8 bytes, not characters, because this count is written as the name
                // length; for example "café" is 4 characters but 5 bytes.
                this.nameLength = (short)Encoding.UTF8.GetBytes(param.name).Length;
                this.name = param.name;
            }
            // Whatever the tag, buffer ends up as param.value, so exactly one value is added when
            // the parameter carried bytes and none when it did not.
            byte[] buffer;

            // Get the value bytes
            if (param.valueTag == ValueTag.INTEGER_INTEGER)
            {
                buffer = param.value;
            }
            if (param.valueTag == ValueTag.INTEGER_BOOLEAN)
            {
                buffer = param.value;
            }
            else
            {
                if (param.value != null)
                {
                    buffer = param.value;
                }
                else
                {
                    buffer = null;
                }
            }
            // Create a value and add it into the list
            if (buffer != null)
            {
                this.Values.Add(new IPPValue(buffer));
            }
        }

        internal void AddValue(IPPValue value)
        {
            this.Values.Add(value);
        }

        internal void WriteBytes(BinaryWriter writer)
        {
            // write the valueTag of this attribute
            writer.Write((byte)this.valueTag);
            // write the two byte length
            writer.Write(Utils.ConvertToBigEndian(this.nameLength));
            if (this.nameLength != 0)
            {
                writer.Write(Encoding.UTF8.GetBytes(this.name));
            }

            // Only the first value is written as a length followed by its bytes; with no values a
            // zero length is written, so a reader still finds the length field.
            if (this.Values != null && this.Values.Count > 0)
            {
                // Write value length
                writer.Write(Utils.ConvertToBigEndian(First.Length));

                // Write value
                writer.Write(First.GetBytes());
            }
            else
                writer.Write(Utils.ConvertToBigEndian((short)0));
        }
    }

    internal class AttributeSet
    {
        internal DelimiterTag				delimiterTag;
        internal List<Attribute>			attributes = new List<Attribute>();

        internal AttributeSet(DelimiterTag delimiterTag)
        {
            this.delimiterTag = delimiterTag;
        }

        internal void Add(Attribute attribute)
        {
            this.attributes.Add(attribute);
        }

        /// <summary>
        /// No end tag is written here; IPPRequest.Serialize writes END_OF_ATTRIBUTES_TAG once,
        /// after all sets.
        /// </summary>
        internal void WriteBytes(BinaryWriter writer)
        {
            // Write the delimiter
            writer.Write((byte)this.delimiterTag);
            // write the attribute
            foreach (Attribute att in this.attributes)
            {
                att.WriteBytes(writer);
            }
        }
    }
}
