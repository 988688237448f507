/*
 * Checks how IPP requests are encoded as bytes. The first test builds two requests from one
 * parameter list and compares the first byte for byte with a message put together by hand with
 * Attr. It then checks that the request ID in bytes 4–7 goes up by one from that request to the
 * next. The second test checks that a value given before any delimiter tag is refused when the
 * request is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Security;
using Xunit;
using IppUtils = iPrint.Common.Net.Ipp.Utils;

namespace iPrint.Common.Tests
{
    public class IppEncodingTests
    {
        /// <summary>
        /// Calls IPPRequest.Create with a new context, a fixed printer URI, IPP 1.1,
        /// OPERATION_GET_PRT_ATTRS and a null HttpSecurity passed by reference.
        /// </summary>
        private static IPPRequest Create(List<IPPParameter> parameters)
        {
            HttpSecurity security = null;
            return IPPRequest.Create(new iPrintContext(), new IppUri("ipp://localhost/ipp/P1"), ref security,
                IPPVersion.VERSION_1_1, IPPOperation.OPERATION_GET_PRT_ATTRS, parameters);
        }

        /// <summary>
        /// Builds one attribute in its expected wire form: the tag, then the name length as two
        /// big-endian bytes, the name, the value length the same way, and then the value. For
        /// example, Attr(0x21, "copies", 0, 0, 0, 2) gives 21 00 06 "copies" 00 04 00 00 00 02.
        /// </summary>
        private static IEnumerable<byte> Attr(byte tag, string name, params byte[] value)
        {
            byte[] n = Encoding.UTF8.GetBytes(name);
            return new[] { tag, (byte)(n.Length >> 8), (byte)n.Length }.Concat(n)
                .Concat(new[] { (byte)(value.Length >> 8), (byte)value.Length }).Concat(value);
        }

        [Fact]
        public void Request_WritesHeaderGroupsAdditionalValuesAndDocument()
        {
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", "utf-8"),
                new IPPParameter(ValueTag.KEYWORD, "requested-attributes", "a"),
                new IPPParameter(ValueTag.KEYWORD, null, "b"),
                new IPPParameter(ValueTag.NAME, "gateway-command"),
                new IPPParameter(DelimiterTag.JOB_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.INTEGER, "copies", BitConverter.GetBytes(IppUtils.ConvertToBigEndian(2u))),
                new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.KEYWORD, "after-the-end", "x"),
            };
            // The 0xAA byte stands for document data and must follow the end tag. The null
            // document in the second request adds nothing, so that message is one byte shorter.
            byte[] first = Create(parameters).BuildHeader(new byte[] { 0xAA });
            byte[] second = Create(parameters).BuildHeader(null);

            uint id = (uint)(first[4] << 24 | first[5] << 16 | first[6] << 8 | first[7]);
            // Expected header: version 1.1, operation 0x000B, then the request ID copied from the
            // output. Value "b" goes out with an empty name, the NAME given without a value is
            // expected under tag 0x13, and the parameter after END_OF_ATTRIBUTES is dropped.
            byte[] expected = new byte[] { 0x01, 0x01, 0x00, 0x0B, first[4], first[5], first[6], first[7], 0x01 }
                .Concat(Attr(0x47, "attributes-charset", Encoding.ASCII.GetBytes("utf-8")))
                .Concat(Attr(0x44, "requested-attributes", (byte)'a'))
                .Concat(Attr(0x44, "", (byte)'b'))
                .Concat(Attr(0x13, "gateway-command"))
                .Concat(new byte[] { 0x02 })
                .Concat(Attr(0x21, "copies", 0, 0, 0, 2))
                .Concat(new byte[] { 0x03, 0xAA }).ToArray();
            Assert.Equal(expected, first);
            Assert.Equal(id + 1, (uint)(second[4] << 24 | second[5] << 16 | second[6] << 8 | second[7]));
            Assert.Equal(expected.Length - 1, second.Length);
        }

        [Fact]
        public void Request_RefusesAnAttributeBeforeAnyDelimiter()
        {
            Assert.Throws<DelimiterNotFoundException>(() => Create(new List<IPPParameter>
            {
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", "utf-8"),
            }));
        }
    }
}
