/*
 * Builds the binary form of request attributes. An IPPParameter holds a value tag, a name and
 * value bytes, and an Attribute is made from it or from a tag and a name. An AttributeSet writes
 * its delimiter byte and then each attribute, and each attribute writes a tag byte, a two-byte
 * name length, the name bytes, a two-byte value length and its first value.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace iPrint.Common.Net.Ipp
{
    internal class Attribute
	{
		internal ValueTag valueTag;
		internal short nameLength;
		internal string name;
		internal List<IPPValue> Values;

		internal IPPValue First
		{
			get
			{
				// Throws ArgumentOutOfRangeException when no value has been added; WriteBytes
				// checks the count before reading it.
				return Values[0];
			}
		}

		internal Attribute(ValueTag valueTag, string name)
		{
			Values = new List<IPPValue>();

			this.valueTag = valueTag;
			this.name = name;
			// Stores the character count of the name; for a name such as "copies" that is 6, which
			// matches the six UTF-8 bytes WriteBytes writes.
			this.nameLength = (short)name.Length;
		}
		
		internal Attribute(IPPParameter param) 
		{
			Values = new List<IPPValue>();
			// A null value turns the attribute into an out-of-band no-value one whatever tag the
			// parameter carries, and WriteBytes then follows it with a zero value length.
			if(param.value != null)
				valueTag = param.valueTag;
			else
				valueTag = ValueTag.OUTOFBAND_NO_VALUE;

			// A null name gives a zero length, so WriteBytes writes no name bytes; an IPPParameter
			// built from only a delimiter tag ends up here.
			if(param.name == null)
				nameLength = 0;
			else
			{
				nameLength = (short)Encoding.UTF8.GetBytes(param.name.ToString()).Length;
				name = param.name;
			}
			
			Byte[] value;

			if(param.valueTag == ValueTag.INTEGER_INTEGER)
				value = (Byte[])param.value;
			if(param.valueTag == ValueTag.INTEGER_BOOLEAN)
				value = (Byte[])param.value;
			else
			{
				if (param.value != null)
				{
                    value = (Byte[])param.value;
                }
                else
					value = null;
			}
			
			// Only a non-null value is stored, so a no-value attribute keeps an empty Values list.
			if (value != null)
				Values.Add(new IPPValue(value));
		}

		internal void AddValue(IPPValue value)
		{
			Values.Add(value);
		}
		
		internal void WriteBytes(BinaryWriter writer)
		{
			writer.Write((byte)valueTag);
			// Lengths pass through Utils.ConvertToBigEndian before writing; a name of "copies"
			// gives a length of 6 followed by its six UTF-8 bytes.
			writer.Write(Utils.ConvertToBigEndian(nameLength));
			if (nameLength != 0)
				writer.Write(Encoding.UTF8.GetBytes(name));
			// Only the first value is written even when more were added; with no values, a zero
			// length ends the attribute.
			if(Values != null && Values.Count > 0)
			{
				writer.Write(Utils.ConvertToBigEndian((short)First.Length));
				writer.Write(First.GetBytes());
			}
			else
				writer.Write(Utils.ConvertToBigEndian((short)0));
		}
	}

	internal class AttributeSet
	{
		internal DelimiterTag delimiterTag;

		internal List<Attribute> attributes= new List<Attribute>();

		internal AttributeSet(DelimiterTag delimiterTag)
		{
			this.delimiterTag = delimiterTag;
		}

		internal void Add(Attribute attribute)
		{
			attributes.Add(attribute);
		}

		internal void WriteBytes(BinaryWriter writer)
		{
			// The delimiter byte comes first, and the attributes follow in the order Add was
			// called.
			writer.Write((byte)delimiterTag);
			
			foreach(Attribute attribute in attributes)
			{
				attribute.WriteBytes(writer);
			}
		}
	}

	internal class IPPParameter
	{
		internal DelimiterTag delimiterTag;
		internal ValueTag valueTag;
		internal string name;
		internal Byte[] value;

		internal IPPParameter(DelimiterTag delimiterTag)
		{
			this.delimiterTag= delimiterTag;
		}
		
		internal IPPParameter(ValueTag valueTag, string name, Byte[] value)
		{
			this.valueTag = valueTag;
			this.name = name;
			this.value= value;
		}

		internal IPPParameter(ValueTag valueTag, string name, string value)
		{
			this.valueTag = valueTag;
			this.name = name;
			// The unspecified-format octet string is encoded as ASCII and every other tag as
			// UTF-8.
			if(valueTag == ValueTag.OCTETSTRING_UNSPECIFIEDFORMAT)
				this.value = Encoding.ASCII.GetBytes(value);
			else
				this.value = Encoding.UTF8.GetBytes(value);
		}

		internal IPPParameter(ValueTag valueTag, string name)
		{
			this.valueTag = valueTag;
			this.name = name;
			this.value = null;
		}
	}
}
