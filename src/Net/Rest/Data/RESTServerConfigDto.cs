/*
 * Data contracts for the server configuration JSON read from /iprint/config. RESTServerConfigDto
 * holds the global printing options nested under the "globalPrintingOptions" key, and
 * DataPopulator copies them into ServerPrintingOptions.
 */
using System.Runtime.Serialization;

namespace iPrint.Common.Net.Rest.Data
{
    [DataContract]
    public class RESTServerConfigDto
    {
        [DataMember(Name = "emailEnabled")]
        public bool emailEnabled { get; set; }

        /// <summary>
        /// //GlobalPrintingOptions
        /// </summary>
        [DataMember(Name = "globalPrintingOptions")]
        public RESTGlobalPrintingOptionsDto globalPrintOptions { get; set; }
    }

    [DataContract]
    public class RESTGlobalPrintingOptionsDto
    {
        [DataMember(Name = "color")]
        public bool Color { get; set; }

        [DataMember(Name = "convert2pdf")]
        public bool Convert2pdf { get; set; }

        [DataMember(Name = "copies")]
        public int Copies { get; set; }

        [DataMember(Name = "duplex")]
        public bool Duplex { get; set; }

        [DataMember(Name = "landscapeMode")]
        public bool LandscapeMode { get; set; }

        /// <summary>
        /// Kept as text; DataPopulator parses it into PrintPaperSize and falls back to the enum's
        /// default when the name does not match.
        /// </summary>
        [DataMember(Name = "mediaType")]
        public string MediaType { get; set; }

        [DataMember(Name = "printMailBody")]
        public bool PrintMailBody { get; set; }

        [DataMember(Name = "versionStr")]
        public string VersionStr { get; set; }
    }
}
