/*
 * Data contract for one printer in the server's JSON printer list, with DataMember names giving
 * the JSON keys. The "name" and "uri" keys fill printerName and printerUri, which DataPopulator
 * uses to construct each IPPPrinter. The other keys go into the printer's netInfo.
 */
using System.Runtime.Serialization;

namespace iPrint.Common.Net.Rest.Data
{
    [DataContract]
    public class RESTPrinterV2Dto
    {
        [DataMember(Name = "name")]
        public string printerName { get; set; }

        [DataMember(Name = "uri")]
        public string printerUri { get; set; }

        [DataMember(Name = "location")]
        public string location { get; set; }

        [DataMember(Name = "description")]
        public string description { get; set; }

        [DataMember(Name = "secure")]
        public bool secure { get; set; }

        [DataMember(Name = "walkupEnabled")]
        public bool walkupEnabled { get; set; }

        [DataMember(Name = "emailEnabled")]
        public bool emailEnabled { get; set; }

        [DataMember(Name = "directPrinter")]
        public bool directPrinter { get; set; }

        [DataMember(Name = "colorSupported")]
        public bool colorSupported { get; set; }
    }
}
