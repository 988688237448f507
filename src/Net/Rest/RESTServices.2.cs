/*
 * Issues the client's REST calls to a print server. Each method first checks one input. It then
 * builds or takes an https URL, sends it through a RESTRequest and, on success, copies the typed
 * response into objects the caller owns through DataPopulator or a caller-supplied callback. A
 * successful RESTLogin stores its HttpSecurity in the shared iPrintContext, and Execute and
 * Request start from that stored security. Results come back as iReturnStatus values, and a failed
 * copy step turns a success into RESTError.
 */
using System;
using System.Threading.Tasks;

namespace iPrint.Common.Net.Rest
{
    using Data;
    using Ipp;
    using Net.Security;
    using Print;

    using iPrint.Common.Logging;

    internal class RESTServices
    {
        private iPrintContext _context;

        public RESTServices( iPrintContext context )
        {
            this._context = context;
        }

        /// <summary>
        /// Probes the printers endpoint with no context and no security, and returns the request's
        /// status unchanged; nothing is copied out.
        /// </summary>
        internal async Task<iReturnStatus> RESTCheckServer(string hostAddressOrName)
        {
            // Invalid parameters validation
            if (String.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTCheckServer() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }
            // Build the rest URL for check server.
            string url = String.Format( "https://{0}/iprint/v2/printers", hostAddressOrName );
            IppUri ippUri = new IppUri( url );
            HttpSecurity httpSecurity = null;
            // httpSecurity is passed by ref and starts null, so no credentials are configured for
            // this request.
            RESTRequest restRequest = new RESTRequest( null, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest();
            return status;
        }

        internal async Task<iReturnStatus> RESTGetServer(string hostAddressOrName, SystemInfo systemInfo)
        {
            // Invalid parameters validation
            if (String.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTGetServer() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }
            // Build the rest URL for printers.
            string url = String.Format("https://{0}/iprint/system", hostAddressOrName);
            IppUri ippUri = new IppUri(url);
            HttpSecurity httpSecurity = null;
            RESTRequest restRequest = new RESTRequest( null, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(RESTSystemInfoDto));
            // Success here covers only the request and its parse. A null DTO or a null systemInfo
            // makes CopyData return false, which downgrades the status to RESTError.
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                Logger.Debug("RESTGetServer() : Successfully got printer list");
                // A response object of another type becomes null through the as-cast, so CopyData
                // returns false.
                if(!DataPopulator.CopyData((restRequest.GetResponse().responseObject as RESTSystemInfoDto), systemInfo))
                {
                    Logger.Error("RESTGetServer() : Failed to populate System Info");
                    status.SetStatus(iStatus.RESTError);
                }
                else
                {
                    Logger.Info("RESTGetServer(): Server: {0} Version: {1}", systemInfo.ServerName, systemInfo.Version);
                }
            }
            return status;
        }

        internal async Task<iReturnStatus> RESTLogin(string hostAddressOrName, UserProfile userProfile)
        {
            // Invalid parameters validation
            if (String.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTLogin() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            string url = String.Format( "https://{0}/iprint/v2/login", hostAddressOrName );
            IppUri ippUri = new IppUri( url );
            HttpSecurity security = new HttpSecurity();
            // Basic credentials over SSL are configured only when IppUri reports the URL as
            // secure.
            if (ippUri.Secure)
            {
                security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
                security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            }
            // Passed by ref, so the request may replace the object. Whatever security refers to
            // after the request is what a successful login stores in the context.
            RESTRequest restRequest = new RESTRequest( null, ippUri, ref security);
            restRequest.AddLoginCredential(userProfile.UserName, userProfile.Password);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(RESTiPrintUserDto));
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                // Stored only on success; Execute and Request read this field to authenticate
                // later calls.
                _context.security = security;
                Logger.Debug("RESTLogin() : Successfully Logged-in");
                if((userProfile != null) && !DataPopulator.CopyData(restRequest.GetResponse().responseObject as RESTiPrintUserDto, userProfile))
                {
                    Logger.Error("RESTLogin() : Failed to get UserInfo");
                    status.SetStatus(iStatus.RESTError);
                }
            }
            return status;
        }

        internal async Task<iReturnStatus> RESTGetPrinterList(string hostAddressOrName, System.Collections.Generic.List<IPPPrinter> printerList)
        {
            // Invalid parameters validation
            if (printerList == null)
            {
                Logger.Error("RESTGetPrinterList() : Printer list null");
                return iReturnStatus.ErrorStatus();
            }
            // Build the rest URL for printers.
            string url = String.Format( "https://{0}/iprint/v2/printers", hostAddressOrName );
            IppUri ippUri = new IppUri( url );
            HttpSecurity httpSecurity = null; // we initially send request without security and try since this call not mandate to explicitely login. If needed, we authenticate using security challenge
            RESTRequest restRequest = new RESTRequest( _context, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(RESTPrinterV2Dto[]));
            // Only an authentication failure triggers a second attempt; any other failure skips
            // the success block below and is returned as it is.
            if(status.Result == iResult.N_FAILURE && status.Status == iStatus.AuthenticationFailed)
            {
                Logger.Error("RESTGetPrinterList() : Failed to get the printer list or authentication failed.") ;
                // A new request goes with the security the challenge left behind (Basic over
                // SSL); its status is the result.
                restRequest = new RESTRequest( _context, ippUri, ref httpSecurity);
                status = await restRequest.ExecuteRequest(typeof(RESTPrinterV2Dto[]));
            }
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                Logger.Debug("RESTGetPrinterList() : Successfully got printer list");
                // After a retry, restRequest refers to the second request, so the response read
                // here comes from the last attempt. Printers are appended, so entries already in
                // the caller's list are kept.
                if(DataPopulator.RestPopulatePrinterList((restRequest.GetResponse().responseObject as RESTPrinterV2Dto[]), printerList) == iResult.N_FAILURE)
                {
                    Logger.Error("RESTGetPrinterList() : Failed to populate printer list");
                    status.SetStatus(iStatus.RESTError);
                }
            }
            return status;
        }
        
        internal async Task<iReturnStatus> RESTGetPrinterStatus(IPPPrinter printer)
        {
            // Invalid parameters validation
            if (printer == null)
            {
                Logger.Error("RESTGetPrinterStatus() : Printer is null");
                return iReturnStatus.ErrorStatus();
            }
            // Build the rest URL for printers.
            string url = String.Format("https://{0}/iprint/v2/printers/{1}", printer.ServerName, printer.PrinterName);
            IppUri ippUri = new IppUri(url);
            HttpSecurity httpSecurity = null;
            // Passes the shared context but starts with null security.
            RESTRequest restRequest = new RESTRequest( _context, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(RESTPrinterV2Dto));
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                Logger.Debug("RESTGetPrinterStatus() : Successfully got the printer status for printer - {0}", printer.PrinterUri);
                // Binds to the object overload because the typed one is private. A null or
                // mismatched response is logged there, and the printer keeps its earlier values.
                if(DataPopulator.RestPopulatePrinter((restRequest.GetResponse().responseObject as RESTPrinterV2Dto), printer) == iResult.N_FAILURE)
                {
                    Logger.Error("RESTGetPrinterStatus() : Failed to populate the printer status");
                    status.SetStatus(iStatus.RESTError);
                }
            }
            return status;
        }

        internal async Task<iReturnStatus> RESTGetPrintingOptions(string hostAddressOrName, ServerPrintingOptions printingOptions)
        {
            // Invalid parameters validation
            if (String.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("RESTGetPrintingOptions() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }
            // Build the rest URL for printing options
            string url = String.Format("https://{0}/iprint/config", hostAddressOrName);
            IppUri ippUri = new IppUri(url);
            HttpSecurity httpSecurity = null;
            // Sent without context or credentials, like the server probe.
            RESTRequest restRequest = new RESTRequest( null, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(RESTServerConfigDto));
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                Logger.Debug("RESTGetPrintingOptions() : Successfully got print options.");
                // A missing config or a missing options object leaves printingOptions untouched
                // and still counts as success.
                if(DataPopulator.RestPopulatePrintingOptions((restRequest.GetResponse().responseObject as RESTServerConfigDto), printingOptions) == iResult.N_FAILURE)
                {
                    Logger.Error("RESTGetPrintingOptions() : Failed to populate print options.");
                    status.SetStatus(iStatus.RESTError);
                }
            }
            return status;
        }

        /// <summary>
        /// Generic form for any endpoint. T is both the type handed to the deserializer and the
        /// cast target for the callback, which runs only when the request succeeds and may be null
        /// to skip copying.
        /// </summary>
        internal async Task<iReturnStatus> Execute<T>(string sRestUrl, Action<T> ResponseCopyFunc )
        {
            // Invalid parameters validation
            if(string.IsNullOrEmpty(sRestUrl))
            {
                Logger.Error("REST::Execute() : Empty URL");
                return iReturnStatus.ErrorStatus();
            }
            IppUri ippUri = new IppUri(sRestUrl);
            // Starts from the security that a successful RESTLogin stored in the context, so calls
            // made after login reuse its credentials.
            HttpSecurity httpSecurity = _context.security;
            RESTRequest restRequest = new RESTRequest(_context, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(T));
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                Logger.Debug("REST::Execute() : REST EXECUTE SUCCESS." );
                if(ResponseCopyFunc != null)
                {
                    // When T is a reference type, a null responseObject passes through the cast as
                    // null, so the callback may receive null.
                    ResponseCopyFunc.Invoke((T) restRequest.GetResponse().responseObject);
                }
            }
            else
            {
                Logger.Error("REST::Execute() : REST EXECUTE FAILED." );
            }
            return status;
        }

        /// <summary>
        /// Same flow as Execute, except that requestDto is handed to SendRequest together with
        /// typeof(T) in place of ExecuteRequest.
        /// </summary>
        internal async Task<iReturnStatus> Request<T>(string sRestUrl, object requestDto, Action<T> ResponseCopyFunc)
        {
            // Invalid parameters validation
            if(string.IsNullOrEmpty(sRestUrl))
            {
                Logger.Error("REST::Request() : Empty URL");
                return iReturnStatus.ErrorStatus();
            }
            IppUri ippUri = new IppUri(sRestUrl);
            HttpSecurity httpSecurity = _context.security;
            RESTRequest restRequest = new RESTRequest(_context, ippUri, ref httpSecurity);
            // Kick off REST request
            iReturnStatus status = await restRequest.SendRequest(requestDto, typeof(T));
            if (status.Result == iResult.N_SUCCESS) // If the overall operation succeeded
            {
                Logger.Debug("REST::Request() : REST REQUEST SUCCESS." );
                if(ResponseCopyFunc != null)
                {
                    ResponseCopyFunc.Invoke((T) restRequest.GetResponse().responseObject);
                }
            }
            else
            {
                Logger.Error("REST::Request() : REST REQUEST FAILED." );
            }
            return status;
        }
    }
}
