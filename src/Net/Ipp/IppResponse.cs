/*
 * Parses an IPP reply from an HTTP response into header fields and an ordered list of attribute
 * groups. Any bytes after the attribute section are saved to a new temporary file. The parsed
 * attributes are then mapped onto printer, driver and job objects. Deserialize must run first: the
 * populate methods and FindAttributeValue all walk AttributeGroup, and IppPopulateDriverInfo
 * checks AttachmentDataFile, which Deserialize sets only when trailing data exists. Attribute
 * values stay raw bytes inside IPPValue until a getter decodes them.
 */
using iPrint.Common.Print;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;

namespace iPrint.Common.Net.Ipp
{
    /// <summary>
    /// Holds one decoded reply: the fixed header read from the first eight bytes of the body, then
    /// the attribute groups in the order received.
    /// </summary>
    class IPPResponse
    {
        private short Version;
        private short _statusCode;
        internal short StatusCode { get { return _statusCode; } }
        private uint RequestID;

        /// <summary>
        /// One entry per delimiter-opened group, in arrival order; null when parsing threw.
        /// </summary>
        internal List<AttributeSet> AttributeGroup;

        /// <summary>
        /// Both attachment paths are set only when bytes follow the end-of-attributes tag;
        /// otherwise they stay null.
        /// </summary>
        internal string AttachmentDataDir;
        internal string AttachmentDataFile;

        /// <summary>
        /// Reads version (2 bytes), status code (2 bytes) and request id (4 bytes), then reads
        /// attributes tag by tag until the end-of-attributes delimiter, then copies the rest of the
        /// stream to disk. Any exception returns a fresh response that keeps whatever header fields
        /// were already read but has a null AttributeGroup.
        /// </summary>
        internal static IPPResponse Deserialize(HttpWebResponse httpWebResponse)
        {
            IPPResponse ippResponse = new IPPResponse();
            try
            {
                using (iPrintBinaryReader binReader = new iPrintBinaryReader(httpWebResponse.GetResponseStream()))
                {
                    ippResponse.Version = binReader.ReadInt16();
                    ippResponse._statusCode = binReader.ReadInt16();
                    ippResponse.RequestID = (uint)binReader.ReadInt32();
                    ippResponse.AttributeGroup = new List<AttributeSet>();
                    AttributeSet attributeSet = null;
                    Attribute attribute = null;
                    while (true)
                    {
                        byte tag = binReader.ReadByte();
                        // Tags 0x00 to 0x0F are IPP delimiter tags. Each one stores the group
                        // being built, then either stops parsing (end tag) or opens a new group of
                        // that kind. A group is therefore added only when the next delimiter
                        // arrives, so the last one is stored when the end tag is read.
                        if (tag <= 0x0F)
                        {
                            if (attributeSet != null)
                            {
                                ippResponse.AttributeGroup.Add(attributeSet);
                            }
                            if (tag == (byte)DelimiterTag.END_OF_ATTRIBUTES_TAG)
                            {
                                break;
                            }
                            attributeSet = new AttributeSet((DelimiterTag)tag);
                            continue;
                        }
                        // A name length of zero is IPP's encoding for an extra value of the
                        // previous attribute. The value is appended to the attribute created
                        // earlier instead of starting a new one.
                        short nameLength = binReader.ReadInt16();
                        if (nameLength != 0x0)
                        {
                            String name = binReader.ReadString(nameLength);
                            attribute = new Attribute((ValueTag)tag, name);
                            attributeSet.Add(attribute);
                        }
                        short valueLength = binReader.ReadInt16();
                        // Value bytes are kept undecoded; IPPValue getters interpret them later as
                        // the caller expects.
                        IPPValue value = new IPPValue(binReader.ReadBytes(valueLength));
                        attribute.AddValue(value);
                    }
                    FileStream fileStream = null;
                    byte[] buffer = new byte[4096];
                    // Everything after the attribute section is document data, copied in 4096-byte
                    // chunks until Read returns 0.
                    while (true)
                    {
                        int numBytes = binReader.Read(buffer, 0, buffer.Length);
                        if (numBytes == 0)
                        {
                            break;
                        }
                        // The file is created on the first non-empty chunk, so a reply with no
                        // trailing data leaves both attachment fields null.
                        if (fileStream == null)
                        {
                            // Create the download file.
                            DateTime currentTime = DateTime.Now;
                            // The directory name is the minute, second and millisecond in hex:
                            // 05:30.250 gives "051E00FA.TMP". It is appended directly to
                            // DriverTempDir, so that path must already end with a separator.
                            String tempDirName =
                                 String.Format("{0:X2}{1:X2}{2:X4}.TMP",
                                     currentTime.Minute, currentTime.Second, currentTime.Millisecond);
                            ippResponse.AttachmentDataDir =
                                       Globals.commonConfig.DriverTempDir + tempDirName;
                            Directory.CreateDirectory(ippResponse.AttachmentDataDir);
                            // The file inside the directory is always named download.fil and
                            // joined with a backslash.
                            ippResponse.AttachmentDataFile = ippResponse.AttachmentDataDir + @"\" + "download.fil";
                            fileStream = new FileStream(ippResponse.AttachmentDataFile, FileMode.Create);
                        }
                        fileStream.Write(buffer, 0, numBytes);
                        fileStream.Flush();
                    }
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
                return ippResponse;
            }
            catch (Exception)
            {
                // The initializer copies only the header fields; the attachment fields stay null
                // even if a file was partly written.
                return new IPPResponse
                {
                    Version = ippResponse.Version,
                    _statusCode = ippResponse._statusCode,
                    RequestID = ippResponse.RequestID,
                    AttributeGroup = null
                };
            }
        }

        /// <summary>
        /// Copies recognized attributes from every group onto printer.netInfo, mostly from the
        /// first value. sides-supported and the support-file list read all their values. Unlisted
        /// names are ignored, and an attribute absent from the reply leaves the earlier field value
        /// in place. Returns N_SUCCESS on every path.
        /// </summary>
        internal iResult IppPopulatePrinter(IPPPrinter printer)
        {
            foreach (AttributeSet attributeSet in AttributeGroup)
            {
                foreach (Attribute attribute in attributeSet.attributes)
                {
                    switch (attribute.name)
                    {
                        case "printer-state":
                            printer.netInfo._printerState = attribute.First.GetInt16();
                            break;
                        case "printer-state-reasons":
                            printer.netInfo._printerStateReason = attribute.First.GetInt16();
                            break;
                        case "printer-is-accepting-jobs":
                            printer.netInfo._isAcceptingJobs = attribute.First.GetBool();
                            // The timestamp is taken only when printer-is-accepting-jobs arrives.
                            // IPPStack.IPPGetPrinterStatus compares it against a 30-second window
                            // to decide whether to reuse the status.
                            printer.netInfo._lastStatusCheckTime = DateTime.Now.ToFileTime();
                            break;
                        case "gateway-command":
                            printer.netInfo._gatewayCommand = attribute.First.GetString();
                            break;
                        case "printer-uri":
                            printer.netInfo._sPrinterUri = attribute.First.GetString();
                            break;
                        case "printer-make-and-model":
                            printer.netInfo._printerMakeModel = attribute.First.GetString();
                            break;
                        case "printer-model":
                            printer.netInfo._printerModel = attribute.First.GetString();
                            break;
                        case "queued-job-count":
                            printer.netInfo._jobCount = attribute.First.GetInt32();
                            break;
                        case "printer-location":
                            printer.netInfo._printerLocation = attribute.First.GetString();
                            break;
                        case "printer-info":
                            printer.netInfo._printerDescription = attribute.First.GetString();
                            break;
                        case "user-rights":
                            printer.netInfo._userRoleOnServer = attribute.First.GetInt32();
                            break;
                        case "color-supported":
                            printer.netInfo._colorSupported = attribute.First.GetBool();
                            break;
                        case "sides-supported":
                            // Duplex is only ever set to true here; if no value contains
                            // "two-sided", the earlier setting remains.
                            foreach (IPPValue value in attribute.Values)
                            {
                                if (value.GetString().Contains("two-sided"))
                                {
                                    printer.netInfo._duplexSupported = true;
                                }
                            }
                            break;
                        case "client-print-support-files-supported":
                            // Joins the raw bytes of all values into one buffer and decodes it as
                            // text through a StreamReader. A driver description spread over
                            // several values is thus parsed as one string.
                            using (MemoryStream memStream = new MemoryStream())
                            {
                                using (BinaryWriter binWriter = new BinaryWriter(memStream))
                                {
                                    foreach (IPPValue value in attribute.Values)
                                    {
                                        binWriter.Write(value.GetBytes());
                                    }
                                    memStream.Position = 0;
                                    using (StreamReader streamReader = new StreamReader(memStream))
                                    {
                                        string DriverInfoStr = streamReader.ReadToEnd();
                                        IppPopulateDriverInfo(DriverInfoStr, printer.netInfo.driverInfo);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            // Walkup is recomputed only when a gateway command is known. The match needs a leading
            // space: "run WALKUP" enables it, but "WALKUP" alone does not.
            if (!String.IsNullOrEmpty(printer.netInfo._gatewayCommand))
            {
                if (printer.netInfo._gatewayCommand.Contains(" WALKUP"))
                {
                    printer.netInfo._isWalkupEnabled = true;
                }
                else
                {
                    printer.netInfo._isWalkupEnabled = false;
                }
            }
            return iResult.N_SUCCESS;
        }

        /// <summary>
        /// When Deserialize saved an attachment, the driver info points at that file and directory
        /// and DriverInfoStr is not parsed at all. Otherwise DriverInfoStr is a list of key=value
        /// entries separated by '&lt;'.
        /// </summary>
        internal void IppPopulateDriverInfo(String DriverInfoStr, ClientPrinterDriverInfo driverInfo)
        {
            if (!String.IsNullOrEmpty(AttachmentDataFile))
            {
                driverInfo._pkgFileAndPath = AttachmentDataFile;
                driverInfo._pkgDirectory = AttachmentDataDir;
                return;
            }
            String[] Attributes = DriverInfoStr.Split(new string[] { "<" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String attr in Attributes)
            {
                String[] keyValue = attr.Split(new char[] { '=' }, 2);
                String key = keyValue[0].Trim();
                String value = keyValue[1].Trim();
                switch (key)
                {
                    case "uri":
                        driverInfo._driverUri = value;
                        break;
                    case "client-file-name":
                        driverInfo._driverName = value;
                        break;
                    case "file-date-time":
                        driverInfo._driverTimestamp = value;
                        break;
                    case "file-size":
                        // Convert.ToInt32 throws on text that is not a whole number.
                        driverInfo._driverSize = Convert.ToInt32(value);
                        break;
                    case "compression":
                        // Unrecognized compression names map to COMPRESS_UNKNOWN rather than
                        // keeping the previous value.
                        switch (value)
                        {
                            case "compress":
                                driverInfo._compression = IPPCompression.COMPRESS_COMPRESS;
                                break;
                            case "deflate":
                                driverInfo._compression = IPPCompression.COMPRESS_DEFLATE;
                                break;
                            case "gzip":
                                driverInfo._compression = IPPCompression.COMPRESS_GZIP;
                                break;
                            case "none":
                                driverInfo._compression = IPPCompression.COMPRESS_NONE;
                                break;
                            default:
                                driverInfo._compression = IPPCompression.COMPRESS_UNKNOWN;
                                break;
                        }
                        break;
                    case "file-type":
                        // Unknown file types reset the install type to INSTALL_TYPE_NONE.
                        switch (value)
                        {
                            case "printer-driver":
                                driverInfo._installType = IPPInstallType.INSTALL_TYPE_PRINTER_DRIVER;
                                break;
                            case "driver-profile":
                                driverInfo._installType = IPPInstallType.INSTALL_TYPE_DRIVER_PROFILE;
                                break;
                            default:
                                driverInfo._installType = IPPInstallType.INSTALL_TYPE_NONE;
                                break;
                        }
                        break;
                    case "profile-name":
                        driverInfo._profileName = value;
                        break;
                    case "profile-time":
                        driverInfo._profileTimestamp = value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills job URI, id, state and state reason from the first value of matching attributes in
        /// any group; later matches overwrite earlier ones. Returns N_SUCCESS on every path.
        /// </summary>
        internal iResult IppPopulatePrintJob(IPPPrintJob printJob)
        {
            foreach (AttributeSet attributeSet in AttributeGroup)
            {
                foreach (Attribute attribute in attributeSet.attributes)
                {
                    switch (attribute.name)
                    {
                        case "job-uri":
                            printJob.JobUri = attribute.First.GetString();
                            break;
                        case "job-id":
                            printJob.JobId = attribute.First.GetInt32();
                            break;
                        case "job-state":
                            printJob.JobState = attribute.First.GetInt32();
                            break;
                        case "job-state-reasons":
                            printJob.JobStateReason = attribute.First.GetString();
                            break;
                        default:
                            break;
                    }
                }
            }
            return iResult.N_SUCCESS;
        }

        /// <summary>
        /// Public entry point that only forwards to Deserialize.
        /// </summary>
        public static IPPResponse ParseResponse(HttpWebResponse httpWebResponse)
        {
            return Deserialize(httpWebResponse);
        }

        /// <summary>
        /// Searches groups in order and returns the raw bytes of the first value of the first
        /// attribute whose name matches exactly (case-sensitive). Returns null when no attribute
        /// matches.
        /// </summary>
        public byte[] FindAttributeValue(string attributeName)
        {
            foreach (AttributeSet attributeSet in AttributeGroup)
            {
                foreach (Attribute attribute in attributeSet.attributes)
                {
                    if (attribute.name.Equals(attributeName))
                    {
                        return attribute.First.GetBytes();
                    }
                }
            }
            return null;
        }
    }
}
