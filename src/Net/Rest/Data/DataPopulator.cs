/*
 * Copies deserialized REST DTOs into the app's model objects after RESTServices gets a successful
 * response. Each method takes a DTO and a target to fill. The system-info and user copies report
 * through a bool, and the printer and printing-option copies report through iResult. Exceptions
 * inside the printer and options copies are caught and logged, not passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iPrint.Common.Logging;
using iPrint.Common.Print;

namespace iPrint.Common.Net.Rest.Data
{
    internal class DataPopulator
    {
        internal static bool CopyData(RESTSystemInfoDto serverDto, SystemInfo systemInfo)
        {
            // Returns false when either argument is null, which RESTGetServer turns into a
            // RESTError status.
            if(serverDto != null && systemInfo != null)
            {
                systemInfo.ServerName = serverDto.ServerName;
                systemInfo.MajorVersion = serverDto.MajorVersion;
                systemInfo.MinorVersion = serverDto.MinorVersion;
                // Builds the display version as major.minor, so MajorVersion 2 and MinorVersion 1
                // give "2.1".
                systemInfo.Version = serverDto.MajorVersion.ToString() + "." + serverDto.MinorVersion.ToString();

                return true;
            }

            return false;
        }

        internal static bool CopyData(RESTiPrintUserDto RESTPrintUserDto, UserProfile userProfile)
        {
            // Returns true even when either argument is null, in which case nothing is copied.
            if (RESTPrintUserDto != null && userProfile != null)
            {
                userProfile.GivenName = RESTPrintUserDto.firstName;
                userProfile.Surname = RESTPrintUserDto.lastName;
                // An empty or missing dn leaves any existing UserDN in place instead of blanking
                // it.
                if (!string.IsNullOrEmpty(RESTPrintUserDto.dn))
                {
                    userProfile.UserDN = RESTPrintUserDto.dn;
                }
            }

            return true;
        }

        internal static iResult RestPopulatePrinterList(RESTPrinterV2Dto[] restDtoPrinterList, List<IPPPrinter> printerList)
        {
            try
            {
                // A null or empty array counts as success and adds nothing to printerList.
                if (restDtoPrinterList != null && restDtoPrinterList.Count() > 0)
                {
                    foreach (var printerObj in restDtoPrinterList)
                    {
                        // Each printer is created from the DTO's URI and name before the remaining
                        // fields are copied into it.
                        IPPPrinter printer = new IPPPrinter(printerObj.printerUri, printerObj.printerName);

                        //Populate additional properties for the printer.
                        if ((RestPopulatePrinter(printerObj, printer) == iResult.N_SUCCESS))
                        {
                            printerList.Add(printer);
                            Logger.Debug("RestPopulatePrinterList() : Added to the printer list, Printer - {0}", printerObj.printerName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The printers after the one that failed are missing, so the list is incomplete.
                Logger.Error(ex, "RestPopulatePrinterList() : Exception occured");
                return iResult.N_FAILURE;
            }

            return iResult.N_SUCCESS;
        }

        internal static iResult RestPopulatePrinter(object responseObject, IPPPrinter printer)
        {
            try
            {
                // The as-cast yields null for any object that is not a RESTPrinterV2Dto. The
                // private overload then throws on its first field access and logs that there, so
                // this method still returns N_SUCCESS.
                RestPopulatePrinter(responseObject as RESTPrinterV2Dto, printer);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "RestPopulatePrinter() : Exception occurred.");
            }

            return iResult.N_SUCCESS;
        }

        private static iResult RestPopulatePrinter(RESTPrinterV2Dto restPrinterObj, IPPPrinter printer)
        {
            // Copies only the descriptive and capability flags into netInfo; the printer's name
            // and URI are not touched here.
            try
            {
                printer.netInfo._printerLocation = restPrinterObj.location;
                printer.netInfo._printerDescription = restPrinterObj.description;
                printer.netInfo._isSecurePrinter = restPrinterObj.secure;
                printer.netInfo._isWalkupEnabled = restPrinterObj.walkupEnabled;
                printer.netInfo._isEmailEnabled = restPrinterObj.emailEnabled;
                printer.netInfo._isDirectPrinter = restPrinterObj.directPrinter;
                printer.netInfo._colorSupported = restPrinterObj.colorSupported;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "RestPopulatePrinter() : Exception occurred.");
            }

            return iResult.N_SUCCESS;
        }

        internal static iResult RestPopulatePrintingOptions(RESTServerConfigDto restDtoServerConfigObj, ServerPrintingOptions printingOptions)
        {
            try
            {
                // Without globalPrintOptions nothing is copied, and the existing options stay as
                // they were.
                if (restDtoServerConfigObj != null && restDtoServerConfigObj.globalPrintOptions != null)
                {
                    printingOptions.Color = restDtoServerConfigObj.globalPrintOptions.Color;
                    printingOptions.Convert2pdf = restDtoServerConfigObj.globalPrintOptions.Convert2pdf;
                    printingOptions.Copies = restDtoServerConfigObj.globalPrintOptions.Copies;
                    printingOptions.Duplex = restDtoServerConfigObj.globalPrintOptions.Duplex;
                    printingOptions.LandscapeMode = restDtoServerConfigObj.globalPrintOptions.LandscapeMode;
                    PrintPaperSize tmpMediaType;
                    // When MediaType is null or is not a PrintPaperSize name, TryParse sets
                    // tmpMediaType to the enum's default value, which then overwrites MediaType.
                    Enum.TryParse(restDtoServerConfigObj.globalPrintOptions.MediaType, out tmpMediaType);
                    printingOptions.MediaType = tmpMediaType;
                    printingOptions.PrintMailBody = restDtoServerConfigObj.globalPrintOptions.PrintMailBody;
                    printingOptions.VersionStr = restDtoServerConfigObj.globalPrintOptions.VersionStr;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "RestPopulatePrintingOptions() : Exception occurred.");
            }

            return iResult.N_SUCCESS;
        }
    }
}
