/*
 * Maps JSON payloads from the server's REST endpoints onto the program's own objects. The
 * DataContract classes give the JSON key each property reads, and DataPopulator copies the
 * deserialized instances into SystemInfo, IPPPrinter and ServerPrintingOptions objects that the
 * caller owns, filling them in place. Of the methods returning iResult, only
 * RestPopulatePrinterList can report failure; the others log any exception and still return
 * success.
 */
using System.Runtime.Serialization;

namespace iPrint.Common.Net.Rest.Data
{
    using Ipp;
    using Print;
    using Logging;
    using System.Collections.Generic;
    using System.Linq;

    internal class DataPopulator
    {
        /// <summary>
        /// Returns false and copies nothing when either argument is null. Version is built from the
        /// two numbers, so major 2 and minor 4 give "2.4".
        /// </summary>
        internal static bool CopyData(RESTSystemInfoDto serverDto, SystemInfo systemInfo)
        {
            if (serverDto != null && systemInfo != null)
            {
                systemInfo.ServerName = serverDto.ServerName;
                systemInfo.MajorVersion = serverDto.MajorVersion;
                systemInfo.MinorVersion = serverDto.MinorVersion;
                systemInfo.Version = serverDto.MajorVersion + "." + serverDto.MinorVersion;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads neither argument and returns true.
        /// </summary>
        internal static bool CopyData(RESTiPrintUserDto RESTPrintUserDto, UserProfile userProfile)
        {
            return true;
        }

        /// <summary>
        /// Any exception stops the loop and is logged; printers added so far stay in the list and
        /// the method returns failure.
        /// </summary>
        internal static iResult RestPopulatePrinterList(RESTPrinterV2Dto[] restDtoPrinterList, List<IPPPrinter> printerList )
        {
            try
            {
                // A null or empty array adds nothing and returns success.
                if (restDtoPrinterList != null && restDtoPrinterList.Count() > 0)
                {
                    foreach (var printerV2 in restDtoPrinterList)
                    {
                        // A null entry in the array throws on this line and ends the loop. The
                        // call below binds to the private typed overload, which returns success,
                        // so each printer that gets this far is added.
                        IPPPrinter ippPrinter = new IPPPrinter(printerV2.printerUri, printerV2.printerName);
                        if(RestPopulatePrinter(printerV2, ippPrinter) == iResult.N_SUCCESS)
                        {
                            printerList.Add(ippPrinter);
                            Logger.Debug("RestPopulatePrinterList() : Added to the printer list, Printer - {0}", printerV2.printerName);
                        }
                    }
                }
            }
            catch (System.Exception exp) 
            { 
                Logger.Error(exp, "RestPopulatePrinterList() : Exception occured");
                return iResult.N_FAILURE;
            }
            return iResult.N_SUCCESS;
        }

        /// <summary>
        /// Entry point for callers holding an untyped response. A non-printer object becomes null
        /// through the as-cast; the typed overload then logs its own exception and returns success,
        /// leaving the printer unchanged.
        /// </summary>
        internal static iResult RestPopulatePrinter(object responseObject, IPPPrinter printer)
        {
            try
            {
                RestPopulatePrinter((responseObject as RESTPrinterV2Dto), printer);
            }
            catch (System.Exception exp)
            {
                Logger.Error(exp, "RestPopulatePrinter() : Exception occurred.");
            }
            return iResult.N_SUCCESS;
        }

        private static iResult RestPopulatePrinter(RESTPrinterV2Dto restPrinterObj, IPPPrinter printer)
        {
            try
            {
                // Fields are copied one at a time, so an exception partway through leaves the
                // earlier fields already updated on the printer.
                printer.netInfo._printerLocation = restPrinterObj.location;
                printer.netInfo._printerDescription = restPrinterObj.description;
                printer.netInfo._isSecurePrinter = restPrinterObj.secure;
                printer.netInfo._isWalkupEnabled = restPrinterObj.walkupEnabled;
                printer.netInfo._isEmailEnabled = restPrinterObj.emailEnabled;
                printer.netInfo._isDirectPrinter = restPrinterObj.directPrinter;
                printer.netInfo._isColorSupported = restPrinterObj.colorSupported;
            }
            catch (System.Exception exp)
            {
                Logger.Error(exp, "RestPopulatePrinter() : Exception occurred.");
            }
            // Success is returned even after a logged exception.
            return iResult.N_SUCCESS;
        }

        internal static iResult RestPopulatePrintingOptions(RESTServerConfigDto restDtoServerConfigObj, ServerPrintingOptions printingOptions)
        {
            try
            {
                // With no config or no global options, the target is left untouched and success is
                // returned.
                if (restDtoServerConfigObj != null && restDtoServerConfigObj.globalPrintOptions != null)
                {
                    // A null printingOptions throws here and is logged, and success is still
                    // returned.
                    printingOptions.Color = restDtoServerConfigObj.globalPrintOptions.Color;
                    printingOptions.Convert2pdf = restDtoServerConfigObj.globalPrintOptions.Convert2pdf;
                    printingOptions.Copies = restDtoServerConfigObj.globalPrintOptions.Copies;
                    printingOptions.Duplex = restDtoServerConfigObj.globalPrintOptions.Duplex;
                    printingOptions.LandscapeMode = restDtoServerConfigObj.globalPrintOptions.LandscapeMode;
                    // The TryParse result is ignored. An unknown or null media type leaves ps at
                    // default(PrintPaperSize), and that value is stored. A name must match an enum
                    // member exactly, including case, and a numeric string such as "3" is also
                    // accepted.
                    System.Enum.TryParse(restDtoServerConfigObj.globalPrintOptions.MediaType, out PrintPaperSize ps);
                    printingOptions.MediaType = ps;
                    printingOptions.PrintMailBody = restDtoServerConfigObj.globalPrintOptions.PrintMailBody;
                    printingOptions.VersionStr = restDtoServerConfigObj.globalPrintOptions.VersionStr;
                }
            }
            catch (System.Exception exp)
            {
                Logger.Error(exp, "RestPopulatePrintingOptions() : Exception occurred.");
            }
            return iResult.N_SUCCESS;
        }
    }

    // REST API: /iprint/system
    [DataContract]
    internal class RESTSystemInfoDto
    {
        /// <summary>
        /// The DataMember names, not the property names, decide which JSON keys are read.
        /// </summary>
        [DataMember(Name = "name")]
        public string ServerName { get; set; }
        [DataMember(Name = "majorVersion")]
        public int MajorVersion { get; set; }
        [DataMember(Name = "minorVersion")]
        public int MinorVersion { get; set; }
    }

    /// <summary>
    /// Deserialized as the login response; CopyData does not copy any of its fields.
    /// </summary>
    [DataContract]
    internal class RESTiPrintUserDto
    {
        [DataMember(Name = "firstName")]
        public string firstName { get; set; }
        [DataMember(Name = "lastName")]
        public string lastName { get; set; }
        [DataMember(Name = "guid")]
        public string guid { get; set; }
        [DataMember(Name = "displayName")]
        public string displayName { get; set; }
        [DataMember(Name = "typelessName")]
        public string typelessName { get; set; }
        [DataMember(Name = "dn")]
        public string dn { get; set; }
    }

    /// <summary>
    /// Deserialized as an array for the printer list and as a single object for one printer's
    /// status. The name and uri fields feed the IPPPrinter constructor, and the remaining fields go
    /// into its netInfo.
    /// </summary>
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
        /// <summary>
        /// The flags are plain bools, so a key missing from the JSON leaves them false.
        /// </summary>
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

    [DataContract]
    public class RESTServerConfigDto
    {
        [DataMember(Name = "emailEnabled")]
        public bool emailEnabled { get; set; }
        /// <summary>
        /// The JSON key is "globalPrintingOptions" while the property is globalPrintOptions; only
        /// the key matters when deserializing.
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
        /// Kept as text and converted to PrintPaperSize in RestPopulatePrintingOptions.
        /// </summary>
        [DataMember(Name = "mediaType")]
        public string MediaType { get; set; }
        [DataMember(Name = "printMailBody")]
        public bool PrintMailBody { get; set; }
        [DataMember(Name = "versionStr")]
        public string VersionStr { get; set; }
    }

    [DataContract]
    internal class RESTRemoteUserDto
    {
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "guid")]
        public string guid { get; set; }
        [DataMember(Name = "typelessName")]
        public string typelessName { get; set; }
        [DataMember(Name = "fullName")]
        public string fullName { get; set; }
        [DataMember(Name = "foreignDn")]
        public string foreignDn { get; set; }
        [DataMember(Name = "localDn")]
        public string localDn { get; set; }
        /// <summary>
        /// Nullable, so an absent key stays null rather than becoming false.
        /// </summary>
        [DataMember(Name = "connectedSecure")]
        public bool? connectedSecure { get; set; }
        [DataMember(Name = "localPassword")]
        public string localPassword { get; set; }
    }
}
