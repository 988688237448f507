/*
 * Talks to the print server's REST API. Each method builds an https URL, sends it through a
 * RESTRequest along with the DTO type to deserialize into, and on success copies the result into a
 * model object through DataPopulator or a caller's callback. RESTLogin stores a configured
 * HttpSecurity in the shared iPrintContext, and Execute and Request read whatever security is
 * stored there. Each method rejects a missing host, URL, list or printer with an error status
 * before any network call.
 */
using iPrint.Common.Logging;
using iPrint.Common.Net.Http;
using iPrint.Common.Net.Rest.Data;
using iPrint.Common.Net.Security;
using iPrint.Common.Print;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace iPrint.Common.Net.Rest
{
    internal class RESTServices
    {
        private iPrintContext _context;
        /// <summary>
        /// The context is where RESTLogin stores the security for later calls; several methods pass
        /// null instead of this context to RESTRequest.
        /// </summary>
        public RESTServices(iPrintContext context) 
        {
            _context = context;
        }
        internal async Task<iReturnStatus> RESTCheckServer(string hostAddressOrName)
        {
            if (string.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTCheckServer() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            // Probes the v2 printer list with no context, no security and a null response type;
            // the result is only the status of the request.
            IppUri ippUri = new IppUri($"https://{hostAddressOrName}/iprint/v2/printers");

            HttpSecurity security = null; 

            RESTRequest restRequest = new RESTRequest(null, ippUri, ref security);

            return await restRequest.ExecuteRequest(null);
        }

        internal async Task<iReturnStatus> RESTGetServer(string hostAddressOrName, SystemInfo systemInfo)
        {
            if (string.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTGetServer() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            // Reads /iprint/system without context or security; a response that is not a
            // RESTSystemInfoDto reaches CopyData as null through the as-cast and becomes a
            // RESTError.
            IppUri ippUri = new IppUri($"https://{hostAddressOrName}/iprint/system");

            HttpSecurity security = null;

            RESTRequest restRequest = new RESTRequest(null, ippUri, ref security);

            iReturnStatus returnStatus = await restRequest.ExecuteRequest(typeof(RESTSystemInfoDto));

            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("RESTGetServer() : Successfully got printer list");

                if (DataPopulator.CopyData(restRequest.GetResponse().responseObject as RESTSystemInfoDto, systemInfo) == false)
                {
                    Logger.Error("RESTGetServer() : Failed to populate System Info");
                    returnStatus.SetStatus(iStatus.RESTError);
                }
                else
                {
                    Logger.Info("RESTGetServer(): Server: {0} Version: {1}", systemInfo.ServerName, systemInfo.Version);
                }
            }

            return returnStatus;
        }

        internal async Task<iReturnStatus> RESTLogin(string hostAddressOrName, UserProfile userProfile)
        {
            if (string.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTLogin() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            IppUri ippUri = new IppUri($"https://{hostAddressOrName}/iprint/v2/login");

            HttpSecurity security = new HttpSecurity();

            // Basic authentication over SSL is set only when the URI reports itself secure;
            // otherwise the HttpSecurity stays as newly constructed.
            if (ippUri.Secure)
            {
                security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
                security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
            }

            RESTRequest restRequest = new RESTRequest(null, ippUri, ref security);

            restRequest.AddLoginCredential(userProfile.UserName, userProfile.Password, null);

            iReturnStatus returnStatus = await restRequest.ExecuteRequest(typeof(RESTiPrintUserDto));

            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                //Set the security on successful login.
                _context.security = security;

                Logger.Debug("RESTLogin() : Successfully Logged-in");
                        
                // A null userProfile skips the copy; otherwise a failed copy turns the login
                // result into RESTError, even though the security has already been stored in the
                // context.
                if (userProfile != null && !DataPopulator.CopyData(restRequest.GetResponse().responseObject as RESTiPrintUserDto, userProfile))
                {
                    Logger.Error("RESTLogin() : Failed to get UserInfo");
                    returnStatus.SetStatus(iStatus.RESTError);
                }
            }

            return returnStatus;
        }

        internal async Task<iReturnStatus> RESTGetPrinterList(string hostAddressOrName, List<IPPPrinter> printerList)
        {
            // Only the target list is checked here; the host goes straight into the URL.
            if (printerList == null)
            {
                Logger.Error("RESTGetPrinterList() : Printer list null");
                return iReturnStatus.ErrorStatus();
            }

            IppUri ippUri = new IppUri($"https://{hostAddressOrName}/iprint/v2/printers");

            HttpSecurity security = null;

            // Starts with a null security passed by reference, so the request can fill it in; the
            // retry below reuses that same variable.
            RESTRequest restRequest = new RESTRequest(_context, ippUri, ref security);

            iReturnStatus returnStatus = await restRequest.ExecuteRequest(typeof(RESTPrinterV2Dto[]));

            // On an authentication failure the request is made once more, with the security the
            // challenge left behind (Basic over SSL), and its status is the result.
            if(returnStatus.Result == iResult.N_FAILURE && returnStatus.Status == iStatus.AuthenticationFailed)
            {
                Logger.Error("RESTGetPrinterList() : Failed to get the printer list or authentication failed.");
                restRequest = new RESTRequest(_context, ippUri, ref security);
                returnStatus = await restRequest.ExecuteRequest(typeof(RESTPrinterV2Dto[]));
            }

            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("RESTGetPrinterList() : Successfully got printer list");

                // Printers are appended to the caller's list, so entries already in it are kept,
                // and a failure part way leaves the printers added so far.
                if (DataPopulator.RestPopulatePrinterList(restRequest.GetResponse().responseObject as RESTPrinterV2Dto[], printerList) == iResult.N_FAILURE)
                {
                    Logger.Error("RESTGetPrinterList() : Failed to populate printer list");
                    returnStatus.SetStatus(iStatus.RESTError);
                }
            }

            return returnStatus;
        }

        /// <summary>
        /// Refreshes one printer's details from its per-printer URI, built from its ServerName and
        /// PrinterShortName, the name the server lists it under.
        /// </summary>
        internal async Task<iReturnStatus> RESTGetPrinterStatus(IPPPrinter printer)
        {
            if (printer == null)
            {
                Logger.Error("RESTGetPrinterStatus() : Printer is null");
                return iReturnStatus.ErrorStatus();
            }

            IppUri ippUri = new IppUri($"https://{printer.ServerName}/iprint/v2/printers/{printer.PrinterShortName}");

            HttpSecurity security = null;

            // Uses the context but a fresh null security, as the list request does.
            RESTRequest restRequest = new RESTRequest(_context, ippUri, ref security);

            iReturnStatus returnStatus = await restRequest.ExecuteRequest(typeof(RESTPrinterV2Dto));

            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("RESTGetPrinterStatus() : Successfully got the printer status for printer - {0}", printer.PrinterUri);

                // The untyped response object is passed on; the cast to RESTPrinterV2Dto happens
                // inside DataPopulator.
                if (DataPopulator.RestPopulatePrinter(restRequest.GetResponse().responseObject, printer) == iResult.N_FAILURE)
                {
                    Logger.Error("RESTGetPrinterStatus() : Failed to populate the printer status");
                    returnStatus.SetStatus(iStatus.RESTError);
                }
            }

            return returnStatus;
        }

        internal async Task<iReturnStatus> RESTGetPrintingOptions(string hostAddressOrName, ServerPrintingOptions printingOptions)
        {
            if (string.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTGetPrintingOptions() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            IppUri ippUri = new IppUri($"https://{hostAddressOrName}/iprint/config");

            HttpSecurity security = null;

            // Like RESTGetServer, the configuration is fetched without context or security.
            RESTRequest restRequest = new RESTRequest(null, ippUri, ref security);

            iReturnStatus returnStatus = await restRequest.ExecuteRequest(typeof(RESTServerConfigDto));

            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("RESTGetPrintingOptions() : Successfully got print options.");

                if (DataPopulator.RestPopulatePrintingOptions(restRequest.GetResponse().responseObject as RESTServerConfigDto, printingOptions) == iResult.N_FAILURE)
                {
                    Logger.Error("RESTGetPrintingOptions() : Failed to populate print options.");
                    returnStatus.SetStatus(iStatus.RESTError);
                }
            }

            return returnStatus;
        }

        /// <summary>
        /// Runs ExecuteRequest with the security stored in the context, deserializes into T and
        /// hands the result to ResponseCopyFunc. A null callback just discards the result. For
        /// example Execute&lt;RESTSystemInfoDto&gt;(url, dto =&gt; ...) passes the parsed system
        /// info to the lambda.
        /// </summary>
        internal async Task<iReturnStatus> Execute<T>(string sRestUrl, Action<T> ResponseCopyFunc)
        {
            if(string.IsNullOrEmpty(sRestUrl))
            {
                Logger.Error("REST::Execute() : Empty URL");
                return iReturnStatus.ErrorStatus();
            }

            IppUri ippUri = new IppUri(sRestUrl);

            // Read from the context on each call, so the security stored by the most recent
            // RESTLogin applies.
            HttpSecurity security = _context.security;

            RESTRequest restRequest = new RESTRequest(_context, ippUri, ref security);

            iReturnStatus returnStatus = await restRequest.ExecuteRequest(typeof(T));

            if(returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("REST::Execute() : REST EXECUTE SUCCESS.");

                if(ResponseCopyFunc != null)
                {
                    // Runs only after a successful request, so the callback never sees a failed
                    // request's response.
                    ResponseCopyFunc(((T)restRequest.GetResponse().responseObject));
                }
            }
            else
            {
                Logger.Error("REST::Execute() : REST EXECUTE FAILED.");
            }

            return returnStatus;
        }

        /// <summary>
        /// Same flow as Execute, except that requestDto is sent as the request body through
        /// SendRequest instead of ExecuteRequest, and the reply is deserialized into T.
        /// </summary>
        internal async Task<iReturnStatus> Request<T>(string sRestUrl, object requestDto, Action<T> ResponseCopyFunc)
        {
            if (string.IsNullOrEmpty(sRestUrl))
            {
                Logger.Error("REST::Request() : Empty URL");
                return iReturnStatus.ErrorStatus();
            }

            IppUri ippUri = new IppUri(sRestUrl);

            HttpSecurity security = _context.security;

            RESTRequest restRequest = new RESTRequest(_context, ippUri, ref security);

            iReturnStatus returnStatus = await restRequest.SendRequest(requestDto, typeof(T));

            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("REST::Request() : REST REQUEST SUCCESS.");

                if (ResponseCopyFunc != null)
                {
                    ResponseCopyFunc(((T)restRequest.GetResponse().responseObject));
                }
            }
            else
            {
                Logger.Error("REST::Request() : REST REQUEST FAILED.");
            }

            return returnStatus;
        }
    }
}
