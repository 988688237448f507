/*
 * Gives callers one entry point for the REST and IPP operations of the current Windows user. A
 * static list keeps one communicator per local user name. GetCurrent finds or creates it on the
 * default context, and the REST and IPP services are built on that same context. Most methods
 * forward to those services. Login also saves or clears the profile on the context, and the
 * generic REST helpers turn exceptions into an error status. A few synchronous methods block on
 * the async IPP calls through AsyncHelpers.RunSync.
 */
using System.Threading.Tasks;

using iPrint.Common.Logging;
using iPrint.Common.Net.Http;
using iPrint.Common.Net.Rest;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Print;
using iPrint.Common.Utils;
using System.Collections.Generic;
using log4net;
using System.Diagnostics;

namespace iPrint.Common.Net
{
    public  class iPrintCommunicator
    {
        /// <summary>
        /// Shared by all callers in the process. Entries are only added here.
        /// </summary>
        static List<iPrintCommunicator> _listCommunicator = new List<iPrintCommunicator>();
        private iPrintContext _context;

        private RESTServices rest_service;
        private IPPStack ipp_stack;

        /// <summary>
        /// Private, so instances come only from GetCurrent. Both services get the same context as
        /// this communicator.
        /// </summary>
        private iPrintCommunicator(iPrintContext context) {
            _context = context;

            rest_service = new RESTServices(context);
            ipp_stack = new IPPStack(context);
        }

        #region Global
        /// <summary>
        /// We cannot instantiate this class.
        /// Use GetCurrent() to obtained a valid instance
        /// </summary>
        /// <returns></returns>
        public static iPrintCommunicator GetCurrent()
        {
            // Matches on the LocalUser of iPrintContext.Default, which is read again on every loop
            // pass. If several match, the last one wins. If none matches, a new communicator is
            // registered on that default context, which Default itself may just have created.
            iPrintCommunicator communicator = null;

            // search for a valid communicator for current user
            foreach (var c in _listCommunicator)
            {
                if (c._context.LocalUser == iPrintContext.Default.LocalUser)
                {
                    communicator = c;
                }
            }

            // If not valid communicator found, create one.
            if (communicator == null)
            {
                communicator = new iPrintCommunicator(iPrintContext.Default);
                _listCommunicator.Add(communicator);
            }
            return communicator;
        }

        /// <summary>
        /// Expose Net Context for caller's use
        /// </summary>
        /// <returns></returns>
        public iPrintContext GetContext()
        {
            return _context;
        }
        #endregion

        #region Rest Operation

        public async Task<iReturnStatus> RESTGetServerInfo(string hostAddressOrName, SystemInfo systemInfo)
        {
            return await this.rest_service.RESTGetServer(hostAddressOrName, systemInfo);
        }

        public async Task<iReturnStatus> RESTCheckServerMobileEnabled(string hostAddressOrName)
        {
            return await this.rest_service.RESTCheckServer(hostAddressOrName);
        }

        // REST Login
        public async Task<iReturnStatus> RESTServerLogin(string serverAddress, UserProfile userProfile)
        {
            iReturnStatus returnStatus= await this.rest_service.RESTLogin(serverAddress, userProfile);
            
            // On success the context stores a copy of the profile and becomes authenticated. On
            // failure RemoveProfile also clears any profile saved by an earlier login.
            if (returnStatus.Result == iResult.N_SUCCESS)
            {
                Logger.Debug("RESTServerLogin() : Login Successful. User: {0}@{1}", userProfile.UserName, serverAddress);
                _context.SaveProfile(userProfile);
            }
            else
            {
                Logger.Error("RESTServerLogin() : Login Failed. User: {0}@{1}", userProfile.UserName, serverAddress);
                _context.RemoveProfile();
            }
            return returnStatus;            
        }

        public async Task<iReturnStatus> RESTServerLogin(string serverAddress, string username, string password)
        {
            // A user name starting with "cn=" becomes the profile's DN as well.
            UserProfile userProfile = new UserProfile(serverAddress, username, password);            
            return await RESTServerLogin(serverAddress, userProfile);
        }

        // REST Printer list
        public async Task<iReturnStatus> RESTGetPrinterListFromServer(string hostAddressOrName, List<IPPPrinter> printerList)
        {
            return await this.rest_service.RESTGetPrinterList(hostAddressOrName, printerList);
        }

        // REST Printer Status
        public async Task<iReturnStatus> RESTGetPrinterStatus(IPPPrinter printer)
        {
            return await this.rest_service.RESTGetPrinterStatus(printer);
        }

        // REST Printing Options
        public async Task<iReturnStatus> RESTGetPrintingOptions(string hostAddressOrName, ServerPrintingOptions printingOptions)
        {
            return await this.rest_service.RESTGetPrintingOptions(hostAddressOrName, printingOptions);
        }

        /// <summary>
        /// A Generic entry point different REST operation.
        /// REST operations Perform Http GET operation on uri returning a JSON  data.
        /// </summary>
        /// <typeparam name="T">JSON will be stored in a class attributes.</typeparam>
        /// <param name="sRestUrl">REST URI to perform GET operation.</param>
        /// <param name="ResponseCopyFunc">Function that will typecast and copy the returned value.</param>
        /// <returns></returns>
        protected async Task<iReturnStatus> RESTExecute<T>(string sRestUrl, System.Action<T> ResponseCopyFunc)
        {
            // Starts as an error so that a thrown exception returns a failure. The exception
            // detail goes only to the log.
            iReturnStatus returnStatus = iReturnStatus.ErrorStatus();

            try
            {
                returnStatus = await this.rest_service.Execute<T>(sRestUrl, ResponseCopyFunc);

                if (returnStatus.Result == iResult.N_SUCCESS)
                {
                    Logger.Debug("RESTExecute() : RESTExecute Successful.");
                }
                else
                {
                    Logger.Error("RESTExecute() : RESTExecute Failed.");
                }

            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Exception Occurred:");
                returnStatus = iReturnStatus.ErrorStatus();
            }
            return returnStatus;
        }

        protected async Task<iReturnStatus> RESTRequest<T>(string sRestUrl, object requestDto, System.Action<T> ResponseCopyFunc)
        {
            // Same pattern as RESTExecute, but it posts requestDto and copies the reply through
            // ResponseCopyFunc.
            iReturnStatus returnStatus;

            try
            {
                returnStatus = await this.rest_service.Request<T>(sRestUrl, requestDto, ResponseCopyFunc);

                if (returnStatus.Result == iResult.N_SUCCESS)
                {
                    Logger.Debug("RESTRequest() : RESTRequest Successful.");
                }
                else
                {
                    Logger.Error("RESTRequest() : RESTRequest Failed.");
                }

            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Exception Occurred:");
                returnStatus = iReturnStatus.ErrorStatus();
            }
            return returnStatus;
        }

        #endregion

        #region Ipp Operation
        public async Task<iReturnStatus> IPPGetPrinterStatus(IPPPrinter printer)
        {
            // Same call as IPPGetPrinterStatusAsync. IPPGetPrinterBasicStatus differs only by
            // passing false.
            return await this.ipp_stack.IPPGetPrinterStatus(printer, true);
        }

        public async Task<iReturnStatus> IPPGetPrinterBasicStatus(IPPPrinter printer)
        {
            return await this.ipp_stack.IPPGetPrinterStatus(printer, false);
        }

        public async Task<iReturnStatus> IPPGetPrinterStatusAsync(IPPPrinter printer)
        {
            return await this.ipp_stack.IPPGetPrinterStatus(printer, true);
        }

        public async Task<iReturnStatus> PrintToPrinter(IPPPrinter printer, IPPPrintJob printJob)
        {
            return await this.ipp_stack.IPPPrintJob(printer, printJob);
        }

        public iReturnStatus DownloadDriverFile(IPPPrinter printer)
        {
            // Blocks the calling thread until the async download finishes.
            return AsyncHelpers.RunSync(() => this.ipp_stack.IPPDownloadDriverFile(printer));
        }

        public async Task<iReturnStatus> IPPQueryService(string ippServiceUri, UserProfile userProfile)
        {
            return await this.ipp_stack.IPPQueryService(ippServiceUri, userProfile);
        }

        public async Task<iReturnStatus> IPPGetServiceConfigAsync(string ippServiceUri, UserProfile userProfile, string objectName)
        {
            return await this.ipp_stack.IPPGetServiceConfig(ippServiceUri, userProfile, objectName);
        }

        public iReturnStatus IPPGetServiceConfig(string ippServiceUri, UserProfile userProfile, string objectName)
        {
            // Blocking twin of IPPGetServiceConfigAsync, with the same arguments and result.
            return AsyncHelpers.RunSync(()=>this.ipp_stack.IPPGetServiceConfig(ippServiceUri, userProfile, objectName));
        }

        public async Task<iReturnStatus> IPPGetPrinterList(string hostAddressOrName, List<IPPPrinter> printerList)
        {
            return await this.ipp_stack.IppGetPrinterList(hostAddressOrName, printerList);
        }
        #endregion
    }
}
