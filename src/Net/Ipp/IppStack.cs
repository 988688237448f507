/*
 * Sends IPP operations to print servers and printers. Each method builds an ordered IPPParameter
 * list, creates an IPPRequest with the shared context, awaits SendRequest and, on success, reads
 * the parsed IPPResponse into printer, job or return objects. Every list opens with an
 * operation-attributes delimiter plus charset and natural language from the context, and closes
 * with an end-of-attributes delimiter. Printer-targeted calls pass printer.security by reference,
 * so the security state left by one request carries into the next for that printer; server-level
 * calls use a local security object instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using iPrint.Common.Net.Security;
using iPrint.Common.Print;
using iPrint.Common.Logging;

namespace iPrint.Common.Net.Ipp
{
    /// <summary>
    /// Wraps one iPrintContext, whose charset, language and local user name are put into the
    /// requests.
    /// </summary>
    class IPPStack
    {
        iPrintContext _context;

        public IPPStack(iPrintContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Lists the printer names published by the server at hostAddressOrName, appending to
        /// printerList without clearing it.
        /// </summary>
        internal async Task<iReturnStatus> IppGetPrinterList(String hostAddressOrName, List<IPPPrinter> printerList)
        {
            if (printerList == null)
            {
                Logger.Error("IppGetPrinterList() : Printer list is null");
                return iReturnStatus.ErrorStatus();
            }
            IppUri printUri = new IppUri(String.Format(@"ipp://{0}/ipp/IppSrvr", hostAddressOrName));
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "printer-uri", printUri.ippUri),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "requesting-user-name", _context.LocalUser),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "ipp-server", @"ippSrvr"),
                new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG)
            };
            // A fresh null security object for each call, so nothing is reused between listings.
            HttpSecurity security = null;
            IPPRequest ippRequest = IPPRequest.Create(
                    _context,
                    printUri,
                    ref security,
                    IPPVersion.VERSION_1_0,
                    IPPOperation.OPERATION_NOVELL_LIST_PRINTERS,
                    parameters);
            iReturnStatus returnType = await ippRequest.SendRequest();
            if (returnType.Result == iResult.N_SUCCESS)
            {
                // Only printer-attribute groups are searched, and every value of each printer-name
                // attribute becomes a printer, so one multi-valued attribute can add many entries.
                foreach (AttributeSet attributeSet in ippRequest.GetResponse().AttributeGroup)
                {
                    if (attributeSet.delimiterTag == DelimiterTag.PRINTER_ATTRIBUTES_TAG)
                    {
                        foreach (Attribute attribute in attributeSet.attributes)
                        {
                            if (attribute.name.Equals(@"printer-name"))
                            {
                                foreach (IPPValue value in attribute.Values)
                                {
                                    // Names arrive percent-encoded; "Floor%202" becomes "Floor 2".
                                    string printerName = Uri.UnescapeDataString(value.GetString());
                                    printerList.Add(new IPPPrinter(printerName, null));
                                    Logger.Debug("IppGetPrinterList() : Printer - {0} added to printer list", printerName);
                                }
                            }
                        }
                    }
                }
            }
            // The request status is returned unchanged; on failure the list is not touched.
            return returnType;
        }

        /// <summary>
        /// Refreshes printer.netInfo with a Get-Printer-Attributes call. If a status was recorded
        /// within the last 30 seconds, it returns success with no network traffic. completeStatus
        /// also requests the driver support-file description and the user rights.
        /// </summary>
        internal async Task<iReturnStatus> IPPGetPrinterStatus(IPPPrinter printer, bool completeStatus)
        {
            if (printer == null)
            {
                Logger.Error("IPPGetPrinterStatus() : Printer is null");
                return iReturnStatus.ErrorStatus();
            }

            // _lastStatusCheckTime is a file time written by IppPopulatePrinter; zero means never
            // checked. With a last check at 10:00:00, a call at 10:00:20 uses the cache and one at
            // 10:00:31 sends a request.
            if (printer.netInfo._lastStatusCheckTime == 0 ||
                 DateTime.FromFileTime(printer.netInfo._lastStatusCheckTime).AddSeconds(
                        30) < DateTime.Now)
            {
                // No status update details in the cache, or cache is stale
                // So we need to establish new connection and security details
                Logger.Debug("IPPGetPrinterStatus() : Timeout of status check cache.");
                // This request therefore starts with no saved security and a non-secure URI, as on
                // first contact.
                printer.security = null;
                printer.netInfo.ippUri.Secure = false;
            }
            else
            {
                Logger.Debug("IPPGetPrinterStatus() : Using status from the cache.");
                return iReturnStatus.SuccessStatus();
            }

            IppUri printUri = printer.netInfo.ippUri;
            // The filter is a '<'-separated key=value list describing this client, the same format
            // IppPopulateDriverInfo parses from replies. Only the first keyword carries the
            // requested-attributes name; the null-named keywords after it are extra values of that
            // same attribute.
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "printer-uri", printUri.ippUri),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "requesting-user-name", _context.LocalUser),
                new IPPParameter(ValueTag.TEXT_WITHOUT_LANG, "client-print-support-files-filter",
                                        @"uri-scheme=ipp< "
                                        + @"os-type=windows-nt-6.1< "
                                        + @"cpu-type=x86-64< "
                                        + @"natural-language=en-us< "
                                        + @"compression=deflate<"),
                new IPPParameter(ValueTag.KEYWORD, "requested-attributes", @"printer-state"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-state-reasons"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-is-accepting-jobs"),
                new IPPParameter(ValueTag.KEYWORD, null, @"gateway-command"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-uri"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-make-and-model"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-model"),
                new IPPParameter(ValueTag.KEYWORD, null, @"queued-job-count"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-location"),
                new IPPParameter(ValueTag.KEYWORD, null, @"printer-info"),
                new IPPParameter(ValueTag.KEYWORD, null, @"color-supported"),
                new IPPParameter(ValueTag.KEYWORD, null, @"sides-supported")
            };
            // These keywords extend the same requested-attributes list, so they must come directly
            // after the others and before the end delimiter.
            if (completeStatus)
            {
                parameters.Add(new IPPParameter(ValueTag.KEYWORD, null, @"client-print-support-files-supported"));
                parameters.Add(new IPPParameter(ValueTag.KEYWORD, null, @"user-rights"));
            }
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest =
                IPPRequest.Create(
                    _context,
                    printUri,
                    ref printer.security,
                    IPPVersion.VERSION_1_0,
                    IPPOperation.OPERATION_GET_PRT_ATTRS,
                    parameters);
            iReturnStatus returnType = await ippRequest.SendRequest();

            if (returnType.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("IPPGetPrinterStatus() : Found Printer Status.");
                // IppPopulatePrinter also updates the cache timestamp and, with completeStatus,
                // the driver info.
                if (ippRequest.GetResponse().IppPopulatePrinter(printer) == iResult.N_FAILURE)
                {
                    Logger.Error("IPPGetPrinterStatus() : Failed to populate printer details.");
                    returnType.SetStatus(iStatus.IPPAttributeError, 0);
                }
                // If the server reports a printer-uri different from the one used, the printer
                // switches to that URI and RefreshStatus is called.
                if (!printer.netInfo.ippUri.ippUri.Equals(printer.netInfo._sPrinterUri))
                {
                    printer.netInfo.ippUri = new IppUri(printer.netInfo._sPrinterUri);
                    printer.RefreshStatus();
                }
            }
            Logger.Debug("IPPGetPrinterStatus() : Updating printer status.");
            // The secure flag is read from printer.security as left after the request, which
            // started from null above. SSL sets the flag; any other wire protocol clears it.
            if (printer.security.WireProtocolType == HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL)
            {
                printer.netInfo._isSecurePrinter = true;
            }
            else
            {
                printer.netInfo._isSecurePrinter = false;
            }
            // The status is recorded on the printer whether the request succeeded or failed.
            printer.ErrorStatus = returnType.Status;
            return returnType;
        }

        /// <summary>
        /// Requests printer-state, then each comma-separated name from requestedAttributes, then
        /// user-rights, all as values of one requested-attributes attribute. The reply goes through
        /// IppPopulatePrinter. Unlike IPPGetPrinterStatus, this skips the cache and keeps the
        /// printer's current security.
        /// </summary>
        internal async Task<iReturnStatus> IPPGetPrinterAttributes(IPPPrinter printer,
                String requestedAttributes)
        {
            if (printer == null)
            {
                Logger.Error("IPPGetPrinterAttributes() : Printer is null.");
                return iReturnStatus.ErrorStatus();
            }

            IppUri printUri = printer.netInfo.ippUri;
            // Names are not trimmed. "color-supported,sides-supported" yields printer-state,
            // color-supported, sides-supported, user-rights. Passing "user-rights", as IPPPrintJob
            // does, sends that keyword twice.
            string[] arrayAttributes = requestedAttributes.Split(',');
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "printer-uri", printUri.ippUri),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "requesting-user-name", _context.LocalUser),
                new IPPParameter(ValueTag.KEYWORD, "requested-attributes", @"printer-state")
            };
            foreach (String attrValue in arrayAttributes)
            {
                parameters.Add(new IPPParameter(ValueTag.KEYWORD, null, attrValue));
            }
            parameters.Add(new IPPParameter(ValueTag.KEYWORD, null, @"user-rights"));
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest =
                IPPRequest.Create(
                    _context,
                    printUri,
                    ref printer.security,
                    IPPVersion.VERSION_1_0,
                    IPPOperation.OPERATION_GET_PRT_ATTRS,
                    parameters);
            iReturnStatus returnType = await ippRequest.SendRequest();

            // The reply is mapped even if only some requested attributes came back; absent ones
            // keep their earlier values.
            if ((returnType.Result == iResult.N_SUCCESS) &&
               (ippRequest.GetResponse().IppPopulatePrinter(printer) == iResult.N_FAILURE))
            {
                returnType.SetStatus(iStatus.IPPAttributeError, 0);
            }
            return returnType;
        }

        /// <summary>
        /// Checks the user's rights on the printer, then sends a Print-Job request carrying the
        /// document. When print options exist, a job-attributes group is added. The reply fills the
        /// job URI, id and state on printJob.
        /// </summary>
        internal async Task<iReturnStatus> IPPPrintJob(IPPPrinter printer, IPPPrintJob printJob)
        {
            if ((printer == null) || (String.IsNullOrEmpty(printJob.printDoc.FullPath)))
            {
                Logger.Error("IPPPrintJob() : Printer or print job is null");
                return iReturnStatus.ErrorStatus();
            }
            iReturnStatus status;
            // The job is refused only when the rights query succeeds and _userRoleOnServer lacks
            // any bit of ROLE_PA_USER. If the query itself fails, the job is still sent.
            status = await IPPGetPrinterAttributes(printer, "user-rights");
            if ((status.Result == iResult.N_SUCCESS) &&
                    ((printer.netInfo._userRoleOnServer & (int)UserRole.ROLE_PA_USER) != (int)UserRole.ROLE_PA_USER))
            {
                status.SetStatus(iStatus.IPPClientNotAuthorized, 0);
                return status;
            }
            IppUri printUri = printer.netInfo.ippUri;
            iPrintFile printFile = printJob.printDoc;

            // Job and document names both come from the file's DocName; document-format carries
            // the file's MIME type.
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "printer-uri", printUri.ippUri),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "requesting-user-name", _context.LocalUser),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "job-name", printFile.DocName),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "document-name", printFile.DocName),
                new IPPParameter(ValueTag.MIME_MEDIA_TYPE, "document-format", printFile.MimeType),
            };
            // Integer, enum and boolean values are converted to big-endian before
            // BitConverter.GetBytes, because IPP carries numbers in network byte order. Without
            // print options the job-attributes group is left out entirely.
            if (printJob.printOption != null)
            {
                parameters.Add(new IPPParameter(DelimiterTag.JOB_ATTRIBUTES_TAG));
                parameters.Add(new IPPParameter(ValueTag.INTEGER, "copies",
                    BitConverter.GetBytes(Utils.ConvertToBigEndian((uint)printJob.printOption._copies))));
                parameters.Add(new IPPParameter(ValueTag.KEYWORD, "media", printJob.printOption.GetIPPPaperSize()));
                parameters.Add(new IPPParameter(ValueTag.ENUM, "orientation-requested",
                    BitConverter.GetBytes(Utils.ConvertToBigEndian((uint)printJob.printOption._pageOrientation))));
                parameters.Add(new IPPParameter(ValueTag.BOOLEAN, "color",
                    BitConverter.GetBytes(Utils.ConvertToBigEndian(printJob.printOption._colorPrint))));
                // Duplex maps to two-sided-long-edge; otherwise one-sided is sent explicitly.
                if (printJob.printOption._duplexPrint)
                {
                    parameters.Add(new IPPParameter(ValueTag.KEYWORD, "sides", @"two-sided-long-edge"));
                }
                else
                {
                    parameters.Add(new IPPParameter(ValueTag.KEYWORD, "sides", @"one-sided"));
                }
            }
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest =
                IPPRequest.Create(
                    _context,
                    printUri,
                    ref printer.security,
                    IPPVersion.VERSION_1_0,
                    IPPOperation.OPERATION_PRINTJOB,
                    parameters);

            // This SendRequest overload also sends the file contents along with the attributes.
            status = await ippRequest.SendRequest(printFile);

            if ((status.Result == iResult.N_SUCCESS) &&
                (ippRequest.GetResponse().IppPopulatePrintJob(printJob) == iResult.N_FAILURE))
            {
                status.SetStatus(iStatus.IPPAttributeError, 0);
            }
            return status;
        }

        /// <summary>
        /// Asks the printer for the driver package named by driverInfo._driverUri, which an earlier
        /// status request with completeStatus fills. Uses IPP version 1.1.
        /// </summary>
        internal async Task<iReturnStatus> IPPDownloadDriverFile(IPPPrinter printer)
        {
            if (printer == null)
            {
                Logger.Error("IPPDownloadDriverFile() : Printer is null.");
                return iReturnStatus.ErrorStatus();
            }
            IppUri printUri = printer.netInfo.ippUri;
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "printer-uri", printUri.ippUri),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "requesting-user-name", _context.LocalUser),
                new IPPParameter(ValueTag.TEXT_WITHOUT_LANG, "client-print-support-files-query",
                    printer.netInfo.driverInfo._driverUri)
            };
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest =
                IPPRequest.Create(
                    _context,
                    printUri,
                    ref printer.security,
                    IPPVersion.VERSION_1_1,
                    IPPOperation.OPERATION_GET_CLIENT_PRT_SUPPORT_FILES,
                    parameters);
            iReturnStatus returnType = await ippRequest.SendRequest();

            // Deserialize writes any trailing package bytes to a temporary file. Its path reaches
            // driverInfo only through IppPopulatePrinter, and only when the reply also contains
            // client-print-support-files-supported.
            if ((returnType.Result == iResult.N_SUCCESS) &&
                (ippRequest.GetResponse().IppPopulatePrinter(printer) == iResult.N_FAILURE))
            {
                returnType.SetStatus(iStatus.IPPAttributeError, 0);
            }
            return returnType;
        }

        /// <summary>
        /// Queries the server's version through a management operation; only the operation name is
        /// sent, with no printer URI or user name.
        /// </summary>
        internal async Task<iReturnStatus> IPPGetServerVersion(String hostAddressOrName)
        {
            IppUri printUri = new IppUri(String.Format(@"ipp://{0}/ipp/IppSrvr", hostAddressOrName));
            HttpSecurity security = null;
            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.KEYWORD, "operation-name", "get-server-version")
            };
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest = IPPRequest.Create(
                _context,
                printUri,
                ref security,
                IPPVersion.VERSION_1_0,
                IPPOperation.OPERATION_NOVELL_MGMT,
                parameters);
            iReturnStatus returnType = await ippRequest.SendRequest();
            if (returnType.Result == iResult.N_SUCCESS)
            {
                byte[] resultValue = ippRequest.GetResponse().FindAttributeValue("server-version");
                // ReturnObject holds the first server-version value decoded as UTF-8, or null when
                // the attribute is absent.
                returnType.ReturnObject = resultValue != null ? Encoding.UTF8.GetString(resultValue, 0, resultValue.Length) : null;
            }
            return returnType;
        }

        /*
       * Gets the dsObject Name from server.
       */
        public async Task<iReturnStatus> IPPQueryService(String ippServiceUri, UserProfile userProfile)
        {
            // The service is always reached over SSL with a basic-auth challenge, whatever scheme
            // the URI string carries.
            IppUri printUri = new IppUri(ippServiceUri);
            printUri.Secure = true;

            HttpSecurity security = new HttpSecurity();
            security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "service-uri", ippServiceUri),
                new IPPParameter(ValueTag.KEYWORD, "operation-name", "query-service")
            };
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest = IPPRequest.Create(
                _context,
                printUri,
                ref security,
                IPPVersion.VERSION_1_1,
                IPPOperation.OPERATION_NOVELL_MGMT,
                parameters);

            // Credentials are attached after Create and before SendRequest, so they travel with
            // this request.
            ippRequest.AddLoginCredential(userProfile.UserName, userProfile.Password, null);

            iReturnStatus returnType = await ippRequest.SendRequest();
            if (returnType.Result == iResult.N_SUCCESS)
            {
                // ReturnObject is set only when ds-object-name is present. Otherwise the call
                // still returns success, with ReturnObject unset and an error logged.
                byte[] resultValue = ippRequest.GetResponse().FindAttributeValue("ds-object-name");
                string dsObjectName = resultValue != null ? Encoding.UTF8.GetString(resultValue, 0, resultValue.Length) : null;
                if (dsObjectName != null)
                {
                    returnType.ReturnObject = dsObjectName;
                    Logger.Debug("IPPQueryService() : dsObjectname : {0}", returnType.ReturnObject);
                }
                else
                {
                    Logger.Error("IPPQueryService() : could not get dsObjectname with error {0}", returnType.ToString());
                }
            }
            return returnType;
        }

        /// <summary>
        /// Fetches directory-service settings for dsObjectName over SSL with basic auth. A
        /// PrintServiceConfig is returned in ReturnObject when a printer-attributes group holds all
        /// five expected attributes.
        /// </summary>
        internal async Task<iReturnStatus> IPPGetServiceConfig(String ippServiceUri, UserProfile userProfile, String dsObjectName)
        {
            Logger.Debug("IPPGetServiceConfig() : ids-uri : {0}", ippServiceUri);
            IppUri printUri = new IppUri(ippServiceUri);
            printUri.Secure = true;

            Logger.Debug("IPPGetServiceConfig() : dsObjectName : {0}", dsObjectName);

            HttpSecurity security = new HttpSecurity();
            security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            List<IPPParameter> parameters = new List<IPPParameter>
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", _context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANG, "attributes-natural-language", _context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "ids-uri", ippServiceUri),
                new IPPParameter(ValueTag.NAME_WITHOUT_LANG, "ds-object-name", dsObjectName),
                new IPPParameter(ValueTag.KEYWORD, "operation-name", "get-service-configuration")
            };
            parameters.Add(new IPPParameter(DelimiterTag.END_OF_ATTRIBUTES_TAG));

            IPPRequest ippRequest = IPPRequest.Create(
                _context,
                printUri,
                ref security,
                IPPVersion.VERSION_1_1,
                IPPOperation.OPERATION_NOVELL_MGMT,
                parameters);

            ippRequest.AddLoginCredential(userProfile.UserName, userProfile.Password, null);

            iReturnStatus returnType = await ippRequest.SendRequest();
            if (returnType.Result == iResult.N_SUCCESS)
            {
                // Populate the service config from response.
                foreach (AttributeSet attributeSet in ippRequest.GetResponse().AttributeGroup)
                {
                    if (attributeSet.delimiterTag == DelimiterTag.PRINTER_ATTRIBUTES_TAG)
                    {
                        // These five values reset for each group, so a config is built only from
                        // attributes found together in one group. A later complete group replaces
                        // an earlier result.
                        String serverName = null;
                        String serverPort = null;
                        String bindName = null;
                        String bindPassword = null;
                        String hostName = null;
                        foreach (Attribute attribute in attributeSet.attributes)
                        {
                            switch (attribute.name)
                            {
                                case "ds-object-name":
                                    bindName = attribute.First.GetString();
                                    Logger.Debug("IPPGetServiceConfig() : ds-object-name : '{0}'", bindName);
                                    break;
                                case "ds-object-password":
                                    bindPassword = attribute.First.GetString();
                                    break;
                                case "ds-server-name":
                                    serverName = attribute.First.GetString();
                                    Logger.Debug("IPPGetServiceConfig() : ds-server-name : '{0}'", serverName);
                                    break;
                                case "ds-server-port":
                                    // The port is kept as the string the server sent.
                                    serverPort = attribute.First.GetString();
                                    Logger.Debug("IPPGetServiceConfig() : ds-server-port : '{0}'", serverPort);
                                    break;
                                case "service-hostname":
                                    hostName = attribute.First.GetString();
                                    Logger.Debug("IPPGetServiceConfig() : service-hostname : '{0}'", hostName);
                                    break;
                            }
                        }
                        if ((bindName     != null) &&
                            (bindPassword != null) &&
                            (serverName   != null) &&
                            (serverPort   != null) &&
                            (hostName     != null))
                        {
                            PrintServiceConfig serviceConfig = new PrintServiceConfig();
                            // DSObjectName keeps the caller's input, while DSObjectDN takes the
                            // name returned by the server; only the host name is trimmed.
                            serviceConfig.DSObjectName = dsObjectName;
                            serviceConfig.DSObjectDN = bindName;
                            serviceConfig.DSObjectPassword = bindPassword;
                            serviceConfig.DSServerName = serverName;
                            serviceConfig.DSServerPort = serverPort;
                            serviceConfig.ServiceHostName = hostName.Trim();
                            Logger.Debug("IPPGetServiceConfig() : serviceConfig DSObjectDN : {0}",
                                serviceConfig.DSObjectDN);
                            returnType.ReturnObject = serviceConfig;
                        }
                    }
                }
            }
            else
            {
                // On failure ReturnObject is not set and the status is returned as received.
                Logger.Error("IPPGetServiceConfig() : IPP request failed with error : {0}", returnType.ToString());
            }
            return returnType;
        }
    }
}
