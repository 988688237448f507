/*
 * Builds an IPP request from a flat parameter list, serializes it to the IPP binary body, posts it
 * over HTTP and parses the IPP reply. Create groups the parameters into AttributeSets and stamps a
 * process-wide request ID. SendRequest serializes through BuildHeader and Serialize, appends or
 * hands off an attachment, and posts through the base class's DoHttpPost. It stores the parsed
 * IPPResponse for GetResponse and reports the outcome through the inherited LastStatus.
 */
using iPrint.Common.Logging;
using iPrint.Common.Net.Http;
using iPrint.Common.Net.Rest;
using iPrint.Common.Net.Security;
using iPrint.Common.Print;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace iPrint.Common.Net.Ipp
{
    public class IPPRequest : iPrintHttpRequest
    {
        /// <summary>
        /// Shared by all instances; GetRequestID increments it before returning, so the first
        /// request gets ID 1 and each Create call takes the next number.
        /// </summary>
        private static uint requestCount;
        private IPPOperation IppOperation;
        private short Version;
        private short OperationID;
        private uint RequestID;
        private List<AttributeSet> AttributeGroup;
        private byte[] documentData;
        private IPPResponse ippResponse;

        protected override string RequestUserAgent
        {
            get
            {
                return "Novell iPrint Android (Windows - v06.23.00)";
            }
        }

        private IPPRequest(iPrintContext context, IppUri ippUri, ref HttpSecurity security)
        :base (context, ippUri, ref security)
        {
            
        }
        protected override String GetContentType()
        {
            return "application/ipp";
        }

        private static uint GetRequestID()
        {
            requestCount++;
            return requestCount;
        }

        internal IPPResponse GetResponse()
        {
            return ippResponse;
        }

        internal static IPPRequest Create(iPrintContext context, IppUri ippUri, ref HttpSecurity security, IPPVersion version, IPPOperation operation, List<IPPParameter> parameters)
        {
            IPPRequest ippr = new IPPRequest(context, ippUri, ref security);

            ippr.IppOperation = operation;
            ippr.Version = (short)version;
            ippr.OperationID = (short)operation;
            ippr.RequestID = GetRequestID();

            List<AttributeSet> AttributeGroup = new List<AttributeSet>();
            AttributeSet currentAttributeSet = null;

            Attribute currAttribute;
            // Delimiter parameters open a new group and value parameters join the latest one.
            // END_OF_ATTRIBUTES_TAG stops the walk, so anything after it is dropped; Serialize
            // writes that tag itself after the groups. For example [operation delimiter, charset,
            // language, END, x] gives one set with two attributes, and x is ignored.
            foreach (IPPParameter parm in parameters)
            {
                // Value parameters are built without a delimiter tag, so the enum's default 0
                // marks them.
                if (parm.delimiterTag != 0)
                {
                    if (parm.delimiterTag == DelimiterTag.END_OF_ATTRIBUTES_TAG)
                        break;
                    // create a new attribute set
                    currentAttributeSet = new AttributeSet(parm.delimiterTag);

                    // add the attribute set to the group
                    AttributeGroup.Add(currentAttributeSet);
                }
                else
                {
                    currAttribute = new Attribute(parm);

                    if (currentAttributeSet != null)
                    {
                        currentAttributeSet.Add(currAttribute); // add the attribute to the current attribute set
                    }
                    else
                    {
                        throw new DelimiterNotFoundException("Delimiter Tag not specified");
                    }
                }
            }

            // set ipp request attributegroups to the created list of attribute sets
            ippr.AttributeGroup = AttributeGroup;
            return ippr;
        }

        internal async Task<iReturnStatus> SendRequest()
        {
            return await SendRequest(null, null);
        }

        internal async Task<iReturnStatus> SendRequest(byte[] data)
        {
            return await SendRequest(data, null);
        }

        internal async Task<iReturnStatus> SendRequest(iPrintFile attachment)
        {
            return await SendRequest(null, attachment);
        }

        internal async Task<iReturnStatus> SendRequest(byte[] data, iPrintFile attachment)
        {
            // The IPP header and any in-memory document bytes come first; a small enough
            // attachment is appended after them.
            byte[] buff = BuildHeader(data);

            string attachmentFilePath = null;
            if(attachment != null && attachment.Exists == true)
            {
                attachmentFilePath = attachment.FullPath;

                // Attachments up to 5242880 bytes (5 × 1024 × 1024) are copied into the buffer and
                // their path is cleared, so DoHttpPost sends a single array. A 3,000,000-byte file
                // is appended this way, while an 8,000,000-byte file keeps its path and is passed
                // to DoHttpPost alongside the header buffer.
                if (attachment.Length <= 5242880L)
                {
                    // Read access only, as DoHttpPost opens a larger file.
                    FileStream fsAttachment = new FileStream(attachmentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    int oldLen = buff.Length;

                    // Grows the buffer to header length plus file length, and the read fills the
                    // tail starting at the old end.
                    Array.Resize(ref buff, ((int)fsAttachment.Length + oldLen));

                    fsAttachment.Read(buff, oldLen, (int)fsAttachment.Length);

                    fsAttachment.Close();

                    attachmentFilePath = null;
                }
            }

            iResult postResult = await DoHttpPost(buff, attachmentFilePath);

            // Only a successful post is parsed and its response closed; otherwise LastStatus is
            // returned without parsing.
            if (postResult == iResult.N_SUCCESS)
            {
                ippResponse = IPPResponse.ParseResponse(this.httpWebResponse);

                // A reply that could not be read comes back with no attribute groups.
                if (ippResponse.AttributeGroup == null)
                {
                    this.LastStatus.SetStatus(iStatus.Failure);
                    Logger.Error("IPPRequest:SendRequest(): Request[{0}] got a reply that could not be read", IppOperation.ToString());
                }
                else if (ippResponse.StatusCode >= (short)IppStatusCode.REDIR_OTHER_SITE)
                {
                    // Status codes at or above REDIR_OTHER_SITE are recorded as IPPError with the
                    // server's code; lower codes leave LastStatus unchanged here.
                    this.LastStatus.SetStatus(iStatus.IPPError, ippResponse.StatusCode);
                    Logger.Error("IPPRequest:SendRequest(): Request[{0}] failed: {1}", IppOperation.ToString(), this.LastStatus.ToString());
                }

                httpWebResponse.Close();
            }

            return this.LastStatus;
        }

        /// <summary>
        /// Stores the document bytes in a field because Serialize reads them from there rather than
        /// taking an argument.
        /// </summary>
        internal byte[] BuildHeader(byte[] documentData)
        {
            this.documentData = documentData;

            return this.Serialize();
        }

        /// <summary>
        /// Serializes the required information into a byte buffer based on the request OperationID.
        /// </summary>
        /// <returns>The byte buffer of serialized information.</returns>
        private byte[] Serialize()
        {
            MemoryStream buffer = null;
            try
            {
                // collect all data in a memory buffer
                buffer = new MemoryStream();
                // Disposing the writer also disposes the MemoryStream, so ToArray must run inside
                // this block; the finally block then disposes the stream again, which is allowed
                // for MemoryStream.
                using (BinaryWriter headerwriter = new BinaryWriter(buffer))
                {
                    // Layout is version, operation id and request id, each big-endian, then every
                    // attribute set, one END_OF_ATTRIBUTES_TAG byte and finally the raw document.
                    headerwriter.Write(Utils.ConvertToBigEndian(this.Version)); // write version
                    headerwriter.Write(Utils.ConvertToBigEndian(this.OperationID)); // write operation id
                    headerwriter.Write(Utils.ConvertToBigEndian(this.RequestID));	// write request id

                    // For each attribute in the attribute map add it into the buffer
                    foreach (AttributeSet aset in this.AttributeGroup)
                    {
                        aset.WriteBytes(headerwriter);
                    }

                    headerwriter.Write((byte)DelimiterTag.END_OF_ATTRIBUTES_TAG);

                    // write the document itself
                    if (documentData != null)
                    {
                        headerwriter.Write(documentData);
                    }

                    // return the real buffer
                    return buffer.ToArray();
                }
            }
            finally
            {
                // dipose the memory buffer
                if (buffer != null)
                {
                    buffer.Dispose();
                }
            }
        }
    }
}
