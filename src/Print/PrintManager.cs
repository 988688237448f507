/*
 * Manages the connection to one print service manager and keeps a process-wide cache of managers,
 * one per host address and name pair. Get fetches the service config if none is given, then
 * returns a cached manager or builds a new one. Building a manager derives the IPP, service and
 * hidden-printer URIs from the config and synchronously asks the hidden printer for its
 * printer-driver-store name. GetPrinterAttributes and SetPrinterAttributes send secured IPP
 * requests carrying the context's charset, language and user. UpdateHiddenPAAttributes uses
 * SetPrinterAttributes to write driver and profile details onto the hidden printer.
 */
using iPrint.Common.Application;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Security;
using iPrint.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace iPrint.Common.Print
{
    public class PrintManager : IPPObject
    {
        private const String HIDDEN_PA_NAME = "iPrint-driver-profile-hiddenPA";

        private PSMInfo _psmInfo;
        private PrintServiceConfig _psmServiceConfig;
        private String _psmDN;
        /// <summary>
        /// Typeless form of the manager's DN; for example, cn=PSM,ou=Servers,o=Org becomes
        /// PSM.Servers.Org. It forms the last segment of the service URI.
        /// </summary>
        private String _psmDN_typeless;
        /// <summary>
        /// Comes from the hidden printer's printer-driver-store attribute, or from the typeless
        /// PsmIDS when that attribute is not obtained.
        /// </summary>
        private String _idsObjectName;
        private String _idsObjectDN;
        private String _ippServiceUri;
        private IppUri _ippUri;
        private String _hiddenPA_URI;

        private DriverProfileService _driverProfileService;
        public PSMInfo PSMInfo { get { return _psmInfo; } }
        public PrintServiceConfig PSMServiceConfig { get { return _psmServiceConfig; } }

        public String PSMDN { get { return _psmDN; } }

        public String IDSObjectName { get { return _idsObjectName; } }
        public String IDSObjectDN { get { return _idsObjectDN; } }

        public String IppServiceUri { get { return _ippServiceUri; } }
        public IppUri IppUri { get { return _ippUri; } }

        public String HiddenPA_URI { get { return _hiddenPA_URI; } }

        public DriverProfileService DriverProfileService { get { return _driverProfileService; } }

        /// <summary>
        /// Get adds entries and nothing here removes them, so a cached manager is kept for the life
        /// of the process.
        /// </summary>
        private static List<PrintManager> _listPrintManager = new List<PrintManager>();

        /// <summary>
        /// Returns null instead of throwing on any failure, including a failed config fetch,
        /// because every exception is caught and logged. A cached match is returned as it is, so a
        /// config passed or fetched for that call is not applied to it.
        /// </summary>
        public static PrintManager Get(iPrintContext context, PSMInfo psmInfo, PrintServiceConfig psmServiceConfig)
        {
            PrintManager printManager = null;
            try
            {
                // When no config is passed, it is fetched over https from the host's /ipp path
                // before the cache lookup, so this network call happens even when a cached
                // manager exists.
                if (psmServiceConfig == null)
                {
                    Logging.Logger.Debug("PrintManager::Get(): psmServiceConfig is null.Fetching values.");
                    String ippServiceUri = String.Format("https://{0}/ipp", psmInfo.PsmHostAddress);
                    iReturnStatus status = IPPObject.Communicator.IPPGetServiceConfig(ippServiceUri, context.GetUserProfile(), psmInfo.PsmName);
                    if ((status.Result == iResult.N_SUCCESS))
                    {
                        psmServiceConfig = status.ReturnObject as PrintServiceConfig;
                        Logging.Logger.Info("PrintManager::Get(): psmServiceConfig.DSObjectName: {0} ", psmServiceConfig.DSObjectName);
                    }
                    else {
                        throw new Exception("PrintManager::Get(): Error in getting server config details. PSM_Name: " + psmInfo.PsmName);
                    }
                }

                // The lookup matches on both host address and name, ignoring case, so the same
                // host under a different name gets its own manager.
                foreach (PrintManager iter in _listPrintManager)
                {
                    if (iter.PSMInfo.PsmHostAddress.Equals(psmInfo.PsmHostAddress, StringComparison.OrdinalIgnoreCase) && iter.PSMInfo.PsmName.Equals(psmInfo.PsmName, StringComparison.OrdinalIgnoreCase))
                    {
                        Logging.Logger.Debug("PrintManager::Get(): Found matching Print manager psm.PSMInfo.PsmHostAddress: {0}  for  psmInfo.PsmHostAddress: {1}", iter.PSMInfo.PsmHostAddress, psmInfo.PsmHostAddress);

                        printManager = iter;
                        break;
                    }
                }
                if (printManager == null)
                {
                    Logging.Logger.Debug("PrintManager::Get(): Not found matching Print manager. Creating new print manager with psm :{0}", psmInfo.PsmHostAddress);
                    // The constructor makes a blocking network request through Initialize. If the
                    // constructor throws, nothing is added to the cache.
                    printManager = new PrintManager(context, psmInfo, psmServiceConfig);
                    _listPrintManager.Add(printManager);
                }


            }
            catch (Exception e)
            {
                Logging.Logger.Error(e, "PrintManager::Get(): Exception: ");
            }

            return printManager;
        }

        private PrintManager(iPrintContext context, PSMInfo psmInfo, PrintServiceConfig psmServiceConfig) : base(context)
        {
            _psmServiceConfig = psmServiceConfig;
            _psmInfo = psmInfo;

            String psm_host = psmServiceConfig.ServiceHostName;
            String psmDN = psmServiceConfig.DSObjectDN;

            String serviceUri = "ipp://" + psm_host + "/ipp";
            _ippUri = new IppUri(serviceUri);

            // PSM Object DN
            _psmDN = psmDN;

            // PSM Object DN Type less
            _psmDN_typeless = PrintUtils.ConvertToTypeless(psmDN);

            // Create service url
            _ippServiceUri = "https://" + _ippUri.HostOrServerName + "/ipps/" + _psmDN_typeless;
            _hiddenPA_URI = "ipp://" + _ippUri.HostOrServerName + "/ipp/iPrint-driver-profile-hiddenPA";
            _driverProfileService = new DriverProfileService(this);
            Initialize();
        }

        /// <summary>
        /// Asks the hidden printer for printer-driver-store and keeps that attribute's first value.
        /// The DN is always taken from PsmIDS, whatever the request returned.
        /// </summary>
        private void Initialize()
        {
            List<IPPParameter> reqParams = new List<IPPParameter>();
            reqParams.Add(new IPPParameter(ValueTag.KEYWORD, null, "printer-driver-store"));
            iReturnStatus status = AsyncHelpers.RunSync<iReturnStatus>(() => GetPrinterAttributes(_hiddenPA_URI, reqParams));
            if (status.Result == iResult.N_SUCCESS)
            {
                Common.Logging.Logger.Debug("PrintManager :: Initialize() : GPA is successful");
                // ReturnObject is only the printer attribute group when one was returned; with
                // none there is nothing to read, and the fallback below applies.
                foreach (Net.Ipp.Attribute attributeIter in status.ReturnObject as List<Net.Ipp.Attribute> ?? new List<Net.Ipp.Attribute>())
                {
                    Common.Logging.Logger.Debug("PrintManager :: Initialize() : attributeIter.name : {0}", attributeIter.name);
                    // If the attribute appears more than once, the last one wins.
                    if (attributeIter.name.Equals("printer-driver-store"))
                    {
                        _idsObjectName = attributeIter.First.GetString();
                        Common.Logging.Logger.Debug("PrintManager :: Initialize() : _idsObjectName : {0}", _idsObjectName);
                    }
                }
            }
            else {
                Logging.Logger.Error("PrintManager :: Initialize() : GPA Failed");
            }
            // Example: PsmIDS cn=IDS,o=Org gives the name IDS.Org, while the DN keeps the typed
            // form.
            if (_idsObjectName == null)
            {
                String idsObjName = PrintUtils.ConvertToTypeless(_psmInfo.PsmIDS);
                Logging.Logger.Warn("PrintManager :: Initialize() : GPA didn't give driver store. Creating from psmInfo.PSMIDS : {0}", idsObjName);
                _idsObjectName = idsObjName;
            }
            _idsObjectDN = _psmInfo.PsmIDS;
        }

        /// <summary>
        /// On success, ReturnObject is set to the printer-attributes group's list when the response
        /// has one. A null or empty URI returns an error status without any network call.
        /// </summary>
        internal async Task<iReturnStatus> GetPrinterAttributes(String printerUri, List<IPPParameter> reqAttributes)
        {

            if (String.IsNullOrEmpty(printerUri))
            {
                Common.Logging.Logger.Error("GetPrinterAttributes() : Printer is null.");
                return iReturnStatus.ErrorStatus();
            }

            IppUri tmpPrinterUri = new IppUri(printerUri);
            // The request always goes out secured: the URI copy is marked secure, and the security
            // object asks for SSL with Basic authentication challenges.
            tmpPrinterUri.Secure = true;
            HttpSecurity security = new HttpSecurity();
            security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            // printer-state is always requested. The caller's entries and user-rights are appended
            // after it, and the nameless keyword entries sit in the slot IPP uses for additional
            // values of requested-attributes.
            List<IPPParameter> uriParams = new List<IPPParameter>(new IPPParameter[] {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, "attributes-charset", Context.CharSet),
                new IPPParameter(ValueTag.NATURALLANGUAGE, "attributes-natural-language", Context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, "printer-uri", tmpPrinterUri.ippUri),
                new IPPParameter(ValueTag.NAME, "requesting-user-name", Context.LocalUser),
                new IPPParameter(ValueTag.KEYWORD, "requested-attributes", "printer-state"),
            });
            if (reqAttributes != null && reqAttributes.Count > 0)
            {
                foreach (var reqAttribute in reqAttributes)
                {
                    uriParams.Add(reqAttribute);
                }
            }
            uriParams.Add(new IPPParameter(ValueTag.KEYWORD, null, "user-rights"));
            uriParams.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            IPPRequest request = IPPRequest.Create(Context, tmpPrinterUri, ref security, IPPVersion.VERSION_1_0, IPPOperation.OPERATION_GET_PRT_ATTRS, uriParams);
            var status = await request.SendRequest();
            if (status.Result == iResult.N_SUCCESS)
            {
                Common.Logging.Logger.Debug("PrintManager :: GetPrinterAttributes() : successful for printer : {0}", printerUri);
                // If several printer-attribute groups come back, the last one is kept and other
                // groups are ignored.
                foreach (AttributeSet attrGroup in request.GetResponse().AttributeGroup)
                {
                    if (attrGroup.delimiterTag == DelimiterTag.PRINTER_ATTRIBUTES_TAG)
                    {
                        status.ReturnObject = attrGroup.attributes;
                    }
                }
            }
            else {
                Common.Logging.Logger.Error("PrintManager :: GetPrinterAttributes() : Failed for printer : {0}", printerUri);
            }
            return status;
        }
        /// <summary>
        /// Writes the driver's platform, CPU, file name and escaped URI onto the hidden printer;
        /// for example, a space in the resource URI becomes %20. When the gateway command or
        /// profile is null, the same attribute names are still sent, only without values, so the
        /// request always carries the same set of names.
        /// </summary>
        public async Task<Net.iReturnStatus> UpdateHiddenPAAttributes(PrinterDriverInfo driverInfo, DriverProfileId driverProfile, string gatewayCommand)
        {
            String driverURI = driverInfo.ResourceURI;
            driverURI = Uri.EscapeUriString(driverURI);
            List<IPPParameter> attrParams = new List<IPPParameter>(new IPPParameter[] {
                    new IPPParameter(ValueTag.TEXTWITHOUTLANGUAGE, "resource-driver-platform-os", driverInfo.OSType.OS_Name),
                    new IPPParameter(ValueTag.TEXTWITHOUTLANGUAGE, "resource-driver-cpu", driverInfo.OSType.CPUArch),
                    new IPPParameter(ValueTag.TEXTWITHOUTLANGUAGE, "driver-client-file-name", driverInfo.DriverName),
                    new IPPParameter(ValueTag.KEYWORD, "resource-uri", driverURI)
            });
            if (gatewayCommand != null)
            {
                attrParams.Add(new IPPParameter(ValueTag.TEXTWITHOUTLANGUAGE, "gateway-command", gatewayCommand));
            }
            else {
                attrParams.Add(new IPPParameter(ValueTag.TEXTWITHOUTLANGUAGE, "gateway-command"));
            }
            if (driverProfile != null)
            {
                attrParams.Add(new IPPParameter(ValueTag.NAME, "driver-profile-platform-os", driverProfile.ResourceOS.OS_Name));
                attrParams.Add(new IPPParameter(ValueTag.NAME, "profile-name", driverProfile.ProfileName));
                attrParams.Add(new IPPParameter(ValueTag.NAME, "driver-profile-uri", driverProfile.ResourceURI));
                attrParams.Add(new IPPParameter(ValueTag.NAME, "driver-profile-cpu", driverProfile.ResourceOS.CPUArch));
            }
            else {
                attrParams.Add(new IPPParameter(ValueTag.NAME, "driver-profile-platform-os"));
                attrParams.Add(new IPPParameter(ValueTag.NAME, "profile-name"));
                attrParams.Add(new IPPParameter(ValueTag.NAME, "driver-profile-uri"));
                attrParams.Add(new IPPParameter(ValueTag.NAME, "driver-profile-cpu"));
            }
            return await SetPrinterAttributes(_hiddenPA_URI, attrParams);
        }

        /// <summary>
        /// Uses IPP 1.1 for this operation, while the get uses 1.0. The caller's attributes go
        /// inside a printer-attributes group after the operation attributes. The printer-uri
        /// attribute carries the caller's string as given, while the connection uses the copy
        /// marked secure.
        /// </summary>
        internal async Task<iReturnStatus> SetPrinterAttributes(String printerUri, List<IPPParameter> attrParams)
        {

            IppUri tmpPrinterUri = new IppUri(printerUri);
            tmpPrinterUri.Secure = true;
            HttpSecurity security = new HttpSecurity();
            security.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            List<IPPParameter> uriParams = new List<IPPParameter>(new IPPParameter[] {
                    new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.CHARSET, "attributes-charset", Context.CharSet),
                    new IPPParameter(ValueTag.NATURALLANGUAGE, "attributes-natural-language", Context.NaturalLanguage),
                    new IPPParameter(ValueTag.URI, "printer-uri", printerUri),
                    new IPPParameter(ValueTag.NAME, "requesting-user-name", Context.LocalUser),
                    new IPPParameter(DelimiterTag.PRINTER_ATTRIBUTES_TAG)
            });
            if (attrParams != null && attrParams.Count > 0)
            {
                foreach (var attrParam in attrParams)
                {
                    uriParams.Add(attrParam);
                }
            }
            uriParams.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            IPPRequest request = IPPRequest.Create(Context, tmpPrinterUri, ref security, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_SET_PRINTER_ATTRIBUTES, uriParams);
            var status = await request.SendRequest();
            if (status.Result == iResult.N_SUCCESS)
            {
                Common.Logging.Logger.Debug("SetPrinterAttributes() : SetPrinterAttributes SUCCESS.");
            }
            else
            {
                Common.Logging.Logger.Error("SetPrinterAttributes() : SetPrinterAttribute FAILED. ", status.Status.ToString());
            }
            return status;

        }

    }
}
