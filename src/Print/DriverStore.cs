using System;
using System.Collections.Generic;

using System.Threading.Tasks;

namespace iPrint.Common.Print
{
 
    // the DriverStore class represents the state of the resource store on the iPrint/IDS server.
    // it describes the printer drivers available as device or vendor installed recources.
    //
    public class DriverStore : IPPObject
    {
        /// <summary>
        /// Process-wide cache that Get searches linearly by host. Entries are added but never
        /// removed here, so the first store built for a host, with its context and config, is
        /// returned on every later call for that host.
        /// </summary>
        private static List<DriverStore> _listDriverStore = new List<DriverStore>();

        const string IDS_IPP_URI = "ipp://{0}/ids";

        private PrintServiceConfig _idsServiceConfig;

        private IPPIDSRepository _repository_Linux;
        private IPPIDSRepository _repository_Mac;
        private IPPIDSRepository _repository_Win10_32;
        private IPPIDSRepository _repository_Win10_64;

        private string _idsUri;
        private Net.IppUri _ippUri;

        public PrintServiceConfig IDSServiceConfig
        {
            get { return _idsServiceConfig; }
        }

        public string IDSUri
        {
            get { return _idsUri; }
        }

        public Net.IppUri IppUri { get { return _ippUri; } }


        /// <summary>
        /// Returns the cached store whose IppUri host equals idsServiceConfig.ServiceHostName by
        /// case-sensitive string equality; on a miss it constructs one and caches it. A later call
        /// with a different context or config for the same host gets the old store unchanged.
        /// </summary>
        public static DriverStore Get(Net.iPrintContext context, PrintServiceConfig idsServiceConfig)
        {
            var ipp_host = idsServiceConfig.ServiceHostName;

            foreach (var ds in _listDriverStore)
            {
                if (ds.IppUri.HostOrServerName.Equals(ipp_host))
                {
                    return ds;
                }
            }

            DriverStore driverStore = new DriverStore(context, idsServiceConfig);
            _listDriverStore.Add(driverStore);
            return driverStore;
        }

        /// <summary>
        /// Private so that stores are created only through Get and its cache. The four repositories
        /// are built eagerly here, so every store always holds all four.
        /// </summary>
        private DriverStore(Net.iPrintContext context, PrintServiceConfig idsServiceConfig)
            : base(context)
        {
            _idsServiceConfig = idsServiceConfig;

            string ipp_host = idsServiceConfig.ServiceHostName;
            // The URI is kept as a string for the repositories and parsed again into _ippUri,
            // whose host Get compares against.
            _idsUri = String.Format(IDS_IPP_URI, ipp_host);

            Logging.Logger.Debug("DriverStore() : Constructed _idsUri : '{0}'", _idsUri);

            _ippUri = new Net.IppUri(_idsUri);

            // Each repository appends its own OS-specific path to the same base URI, so all four
            // address the same server.
            _repository_Linux = IPPIDSRepository.Create(context, _idsUri, Application.OSTypeId.OS_TYPE_LINUX);
            _repository_Mac = IPPIDSRepository.Create(context, _idsUri, Application.OSTypeId.OS_TYPE_MAC_OS_X);
            _repository_Win10_32 = IPPIDSRepository.Create(context, _idsUri, Application.OSTypeId.OS_TYPE_WINNT6_2_X86_32);
            _repository_Win10_64 = IPPIDSRepository.Create(context, _idsUri, Application.OSTypeId.OS_TYPE_WINNT6_2_X86_64);
        }

        // Get the repository object associated with a given os type
        private IPPIDSRepository getRepository(Application.OSTypeId osTypeId)
        {
            IPPIDSRepository repo = null;
            // Maps only the four OS types created in the constructor; any other value leaves repo
            // null, which is then returned.
            switch (osTypeId)
            {
                case Application.OSTypeId.OS_TYPE_LINUX:
                    repo = _repository_Linux;
                    break;
                case Application.OSTypeId.OS_TYPE_MAC_OS_X:
                    repo = _repository_Mac;
                    break;
                case Application.OSTypeId.OS_TYPE_WINNT6_2_X86_32:
                    repo = _repository_Win10_32;
                    break;
                case Application.OSTypeId.OS_TYPE_WINNT6_2_X86_64:
                    repo = _repository_Win10_64;
                    break;
            }
            return repo;
        }

        public async Task<Net.iReturnStatus> GetPrinterDrivers(Application.OSTypeId osTypeId, List<PrinterDriverInfo> printerDrivers)
        {
            // Results are appended to the caller's list, which is not cleared first; on a failed
            // request nothing is added and the status tells why.
            return await getRepository(osTypeId).ListResources<PrinterDriverInfo>(printerDrivers);
        }

        public async Task<Net.iReturnStatus> UploadPrinterResource(Application.OSTypeId osTypeId, UploadResourceInfo resourceInfo, string resourceFilePath)
        {
            IPPIDSRepository repository = getRepository(osTypeId);
            // Overwrites the caller's CompressionType before the request is built, so the
            // "driver-compression" attribute sent by AddResource is always "deflate" whatever the
            // caller set.
            resourceInfo.CompressionType = "deflate"; // Always Deflate;
            Net.iReturnStatus status = await repository.AddResource(resourceInfo, resourceFilePath);
            if (status.IsSuccess)
            {
                Logging.Logger.Info("UploadPrinterResource() : Uploaded printer driver successfully.");
            }
            else
            {
                Logging.Logger.Error("UploadPrinterResource() : Failed to uploaded printer driverwith error {0}", status.Status);
            }
            return status;
        }

        // Delete printer driver from DriverStore
        public async Task<Net.iReturnStatus> DeletePrinterDriver(Application.OSTypeId osTypeId, PrinterDriverInfo driver_info)
        {
            IPPIDSRepository repository = getRepository(osTypeId);
            string resourceUri = driver_info.ResourceURI;
            // null means no extra attributes; DeleteResource then sends only the repository and
            // resource URIs.
            Net.iReturnStatus status = await repository.DeleteResource(resourceUri, null);
            if (status.IsSuccess)
            {
                Logging.Logger.Info("DeletePrinterDriver() : Deleted printer driver successfully.");
            }
            else
            {
                Logging.Logger.Error("DeletePrinterDriver() : Failed to delete printer driver with error {0}", status.Status);
            }
            return status;
        }

        // Delete Mac Driver Package from DriverStore
        public async Task<Net.iReturnStatus> DeleteMacDriverPackage(Application.OSTypeId osTypeId, PrinterDriverInfo driver_package, List<PrinterDriverInfo> associatedDrivers)
        {
            IPPIDSRepository repository = getRepository(osTypeId);
            string resourceUri = driver_package.ResourceURI;

            List<Net.Ipp.IPPParameter> additionalParameters = new List<Net.Ipp.IPPParameter>();

            if (associatedDrivers != null && associatedDrivers.Count > 0)
            {
                // A name of a single space is the same placeholder AssociateMacPPDToPDE sends when
                // there is no PDE; only the first entry is tested this way, later entries are
                // always added.
                if (!associatedDrivers[0].DriverName.Equals(" "))
                {
                    additionalParameters.Add
                        (new Net.Ipp.IPPParameter
                        (Net.Ipp.ValueTag.TAG_NAME, "driver-ppds-associated", associatedDrivers[0].ResourceURI));
                }

                // In IPP encoding, a value with no attribute name is an additional value of the
                // attribute just before it. So the URIs from index 1 on extend
                // "driver-ppds-associated" into a multi-valued attribute; when the first entry
                // was skipped, the next one carries the name. Their order must be kept.
                if (associatedDrivers.Count > 1)
                {
                    for (int i = 1; i < associatedDrivers.Count; i++)
                    {
                        // Example with three drivers whose first name is real: the list becomes
                        // named uri0, unnamed uri1, unnamed uri2. If the first name is " ", uri1
                        // takes the name and uri2 follows unnamed.
                        additionalParameters.Add
                        (new Net.Ipp.IPPParameter
                        (Net.Ipp.ValueTag.TAG_NAME, additionalParameters.Count == 0 ? "driver-ppds-associated" : null, associatedDrivers[i].ResourceURI));
                    }
                }
            }


            // DeleteResource places these parameters after "resource-uri" and before the end tag,
            // in the order built above.
            Net.iReturnStatus status =
                await repository.DeleteResource(resourceUri, additionalParameters);
            if (status.IsSuccess)
            {
                Logging.Logger.Info("DeleteMacDriverPackage() : Deleted Mac Driver Package successfully.");
            }
            else
            {
                Logging.Logger.Error("DeleteMacDriverPackage() : Failed to delete Mac Driver Package with error {0}", status.Status);
            }
            return status;
        }

        // Associate a Mac PPD file with respect to a PDE file
        public async Task<Net.iReturnStatus> AssociateMacPPDToPDE(Application.OSTypeId osTypeId, PrinterDriverInfo macPPD, PrinterDriverInfo macPDE)
        {
            IPPIDSRepository repository = getRepository(osTypeId);
            string resourceUri = macPPD.ResourceURI;
            // Without a PDE a single space is sent as the name, since the request always carries a
            // "driver-pde-file-name" value.
            string pdeAssociated = (macPDE != null) ? macPDE.DriverName : " ";

            Net.iReturnStatus status =
                await repository.AssociateMacPPDToPDE(resourceUri, pdeAssociated);

            if (status.IsSuccess)
            {
                Logging.Logger.Info("AssociateMacPPDToPDE() : Associated Mac Driver Package successfully.");
            }
            else
            {
                Logging.Logger.Error("AssociateMacPPDToPDE() : Failed to associate Mac Driver Package with error {0}", status.Status);
            }
            return status;
        }
    }

    /// <summary>
    /// One OS-specific resource repository on the server: it fixes its URI at construction and
    /// sends list, add, delete and associate requests there. Every request method builds a fresh
    /// secure URI and security settings and leaves the stored fields unchanged.
    /// </summary>
    internal class IPPIDSRepository : IPPObject
    {
        private string _repoUri;
        private Net.IppUri _ippUri;
        private Application.PlatformOSType _osType;
        private string _resourcePath;

        public string RepoUri
        {
            get { return _repoUri; }
        }

        public Net.IppUri IppUri
        {
            get { return _ippUri; }
        }

        public Application.PlatformOSType OSType
        {
            get { return _osType; }
        }

        public string ResourcePath
        {
            get { return _resourcePath; }
        }

        public static IPPIDSRepository Create(Net.iPrintContext context, string baseURI, Application.OSTypeId osTypeId)
        {
            return new IPPIDSRepository(context, baseURI, osTypeId);
        }

        private IPPIDSRepository(Net.iPrintContext context, string baseURI, Application.OSTypeId osTypeId)
            : base(context)
        {
            var pos_type = Application.PlatformOSType.Get(osTypeId);

            string res_path = "/driver_" + pos_type.OS_Name + "_" + pos_type.CPUArch + "_en";
            string repo_uri = baseURI + res_path;

            _resourcePath = res_path;
            _repoUri = repo_uri;
            _ippUri = new Net.IppUri(repo_uri);
            _osType = pos_type;
        }

        internal async Task<Net.iReturnStatus> ListResources<T>(List<T> listResource) where T : IDSResource, new()
        {
            var repo_uri = _repoUri;
            // A new IppUri is parsed per call and marked Secure, so the stored _ippUri keeps its
            // original settings.
            var ipp_uri = new Net.IppUri(repo_uri);
            ipp_uri.Secure = true;

            // SSL transport with a basic authentication challenge; the object is passed by ref to
            // IPPRequest.Create, which may replace it.
            Net.Security.HttpSecurity httpSecurity =
                new Net.Security.HttpSecurity();
            httpSecurity.WireProtocolType =
                Net.Security.HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            httpSecurity.AuthChallengeType =
                Net.Security.HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            // IPP expects charset and natural language as the first two operation attributes, so
            // their place at the head of the list must be kept.
            List<Net.Ipp.IPPParameter> parameters =
                new List<Net.Ipp.IPPParameter>
                {
                    new Net.Ipp.IPPParameter(Net.Ipp.DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_CHARSET,
                        "attributes-charset", this.Context.CharSet),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_LANGUAGE,
                        "attributes-natural-language", this.Context.NaturalLanguage),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_URI,
                        "repository-uri", repo_uri),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "context", "contained-objects"),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "requested-attributes", "all"),
                };
            // The end-of-attributes delimiter closes the list and must stay the last parameter.
            parameters.Add(new Net.Ipp.IPPParameter(Net.Ipp.DelimiterTag.END_OF_ATTRIBUTES_TAG));

            // This listing request is sent as IPP 1.0, while add, delete and associate use 1.1.
            Net.Ipp.IPPRequest ippRequest =
                Net.Ipp.IPPRequest.Create(this.Context, ipp_uri, ref httpSecurity,
                Net.Ipp.IPPVersion.VERSION_1_0,
                Net.Ipp.IPPOperation.OPERATION_NOVELL_RESOURCE_LIST, parameters);

            Net.iReturnStatus status = await ippRequest.SendRequest();
            // Success is judged by Result equal to N_SUCCESS; any other result is logged and
            // returned without reading the response.
            if (status.Result == Net.iResult.N_SUCCESS)
            {
                Logging.Logger.Debug("ListResources() : Listed resource successfully.");

                // Only groups tagged as resource attributes are parsed, one resource each;
                // operation and other groups are skipped.
                foreach (Net.Ipp.AttributeSet set in ippRequest.GetResponse().AttributeGroup)
                {
                    if (set.delimiterTag == Net.Ipp.DelimiterTag.RESOURCE_ATTRIBUTES_TAG)
                    {
                        // Reset for every group so a value from one resource cannot carry into the
                        // next.
                        string driverFileName = null;
                        string resourceUri = null;
                        string resourceType = null;
                        string pdeFileName = null;
                        int resourceSize = 0;
                        string driverVersion = null;

                        // Only the first value of each attribute is read; unknown names are
                        // ignored and a repeated name overwrites the earlier value.
                        foreach (var attr in set.attributes)
                        {
                            switch (attr.name)
                            {
                                case "driver-client-file-name":
                                    driverFileName = attr.First.GetString();
                                    break;
                                case "resource-uri":
                                    // Stored unescaped, so "%20" becomes a space; this form is
                                    // what callers later pass back as "resource-uri" for delete
                                    // and associate.
                                    resourceUri = Uri.UnescapeDataString(attr.First.GetString());
                                    break;
                                case "driver-file-type":
                                    resourceType = attr.First.GetString();
                                    break;
                                case "driver-pde-file-name":
                                    pdeFileName = attr.First.GetString();
                                    break;
                                case "resource-octets":
                                    // Read as a 32-bit integer; a resource without
                                    // "resource-octets" keeps size 0.
                                    resourceSize = attr.First.GetInt32();
                                    break;
                                case "driver-version":
                                    driverVersion = attr.First.GetString();
                                    break;
                            }
                        }

                        // A resource lacking a client file name, URI or file type is dropped
                        // without notice; PDE name and version may stay null.
                        if (_osType != null && driverFileName != null && resourceUri != null && resourceType != null)
                        {
                            // The new() constraint lets the generic type be created here, and the
                            // IDSResource constraint provides the fields set below.
                            T driverResource = new T();
                            driverResource.OSType = _osType;
                            driverResource.ResourceURI = resourceUri;
                            driverResource.DriverName = driverFileName;
                            driverResource.ResourceType = resourceType;
                            driverResource.PDEName = pdeFileName;
                            driverResource.Size = resourceSize;
                            driverResource.Version = driverVersion;

                            // Appended to the caller's list in response order; entries already in
                            // the list are kept.
                            listResource.Add(driverResource);
                        }
                    }
                }
            }
            else
            {
                Logging.Logger.Error("ListResources() : Failed to list resources with error {0}", status.Status);
            }
            return status;
        }

        //Function to add resource with a temp zip file with the resource file
        internal async Task<Net.iReturnStatus> AddResource(UploadResourceInfo resourceInfo, string resourceZipFilePath)
        {
            var repo_uri = _repoUri;
            var ipp_uri = new Net.IppUri(repo_uri);
            ipp_uri.Secure = true;

            

            Net.Security.HttpSecurity httpSecurity =
                new Net.Security.HttpSecurity();
            httpSecurity.WireProtocolType =
                Net.Security.HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            httpSecurity.AuthChallengeType =
                Net.Security.HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            // add the document file last
            iPrintFile printFile = new iPrintFile(resourceZipFilePath);

            // DriverName is sent as both resource name and directory, and DriverNickname as
            // "driver-client-file-name", which ListResources later reads back into DriverName.
            List<Net.Ipp.IPPParameter> parameters =
                new List<Net.Ipp.IPPParameter>
                {
                    new Net.Ipp.IPPParameter(Net.Ipp.DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_CHARSET,
                        "attributes-charset", this.Context.CharSet),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_LANGUAGE,
                        "attributes-natural-language", this.Context.NaturalLanguage),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_URI,
                        "repository-uri", repo_uri),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "resource-name", resourceInfo.DriverName),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "resource-directory", resourceInfo.DriverName),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "driver-compression", resourceInfo.CompressionType),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "driver-file-type", resourceInfo.GetDriverFileType()),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,        
                        "driver-client-file-name", resourceInfo.DriverNickname)
                };
            // Closes the operation attributes; the zip file follows as request data, not as an
            // attribute.
            parameters.Add(new Net.Ipp.IPPParameter (Net.Ipp.DelimiterTag.END_OF_ATTRIBUTES_TAG));

            Net.Ipp.IPPRequest ippRequest =
                Net.Ipp.IPPRequest.Create(this.Context, ipp_uri, ref httpSecurity,
                Net.Ipp.IPPVersion.VERSION_1_1,
                Net.Ipp.IPPOperation.OPERATION_NOVELL_RESOURCE_ADD, parameters);

            // Unlike the other requests, this send carries the file; the status is returned
            // whether or not it succeeded.
            Net.iReturnStatus status = await ippRequest.SendRequest(printFile);
            if (status.Result == Net.iResult.N_SUCCESS)
            {
                Logging.Logger.Debug("AddResource() : Added resource successfully.");
            }
            else
            {
                Logging.Logger.Error("AddResource() : Failed to add resource with error {0}", status.Status);
            }
            return status;
        }

        // Function to delete the resource
        internal async Task<Net.iReturnStatus> DeleteResource(string resourceUri, List<Net.Ipp.IPPParameter> additionalParameters)
        {
            var repo_uri = _repoUri;
            // Same per-call secure URI pattern as ListResources, so the stored URI is not
            // modified.
            var ipp_uri = new Net.IppUri(repo_uri);
            ipp_uri.Secure = true;

            Net.Security.HttpSecurity httpSecurity =
                new Net.Security.HttpSecurity();
            httpSecurity.WireProtocolType =
                Net.Security.HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            httpSecurity.AuthChallengeType =
                Net.Security.HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            List<Net.Ipp.IPPParameter> parameters =
                new List<Net.Ipp.IPPParameter>
                {
                    new Net.Ipp.IPPParameter(Net.Ipp.DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_CHARSET,
                        "attributes-charset", this.Context.CharSet),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_LANGUAGE,
                        "attributes-natural-language", this.Context.NaturalLanguage),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_URI,
                        "repository-uri", repo_uri),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "resource-uri", resourceUri),
                };
            // Extra parameters are copied in their given order after "resource-uri", so an unnamed
            // value stays right after the named attribute it extends.
            if (additionalParameters != null && additionalParameters.Count > 0)
            {
                foreach (Net.Ipp.IPPParameter parameter in additionalParameters)
                {
                    parameters.Add(parameter);
                }
            }
            // The end tag is added only after the extra parameters, keeping them inside the
            // operation group.
            parameters.Add(new Net.Ipp.IPPParameter(Net.Ipp.DelimiterTag.END_OF_ATTRIBUTES_TAG));

            Net.Ipp.IPPRequest ippRequest =
                Net.Ipp.IPPRequest.Create(this.Context, ipp_uri, ref httpSecurity,
                Net.Ipp.IPPVersion.VERSION_1_1,
                Net.Ipp.IPPOperation.OPERATION_NOVELL_RESOURCE_DEL, parameters);

            Net.iReturnStatus status = await ippRequest.SendRequest();
            if (status.Result == Net.iResult.N_SUCCESS)
            {
                Logging.Logger.Debug("DeleteResource() : Deleted resource successfully.");
            }
            else
            {
                Logging.Logger.Error("DeleteResource() : Failed to delete resource with error {0}", status.Status);
            }
            return status;
        }

        // Create an IPP Association for the Mac PPD and the Mac PDE
        internal async Task<Net.iReturnStatus> AssociateMacPPDToPDE(string resourceUri, string pdeAssociated)
        {
            var repo_uri = _repoUri;
            var ipp_uri = new Net.IppUri(repo_uri);
            ipp_uri.Secure = true;

            Net.Security.HttpSecurity httpSecurity =
                new Net.Security.HttpSecurity();
            httpSecurity.WireProtocolType =
                Net.Security.HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            httpSecurity.AuthChallengeType =
                Net.Security.HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;

            // The PDE name is sent as a name value while the resource URI goes as a keyword,
            // matching how DeleteResource sends "resource-uri".
            List<Net.Ipp.IPPParameter> parameters =
                new List<Net.Ipp.IPPParameter>
                {
                    new Net.Ipp.IPPParameter(Net.Ipp.DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_CHARSET,
                        "attributes-charset", this.Context.CharSet),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_LANGUAGE,
                        "attributes-natural-language", this.Context.NaturalLanguage),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_URI,
                        "repository-uri", repo_uri),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_KEYWORD,
                        "resource-uri", resourceUri),
                    new Net.Ipp.IPPParameter(Net.Ipp.ValueTag.TAG_NAME,
                        "driver-pde-file-name", pdeAssociated)
                };
            parameters.Add(new Net.Ipp.IPPParameter (Net.Ipp.DelimiterTag.END_OF_ATTRIBUTES_TAG));

            // The same repository URI is the request target; the PPD to link is named only by the
            // "resource-uri" attribute.
            Net.Ipp.IPPRequest ippRequest =
                Net.Ipp.IPPRequest.Create(this.Context, ipp_uri, ref httpSecurity,
                Net.Ipp.IPPVersion.VERSION_1_1,
                Net.Ipp.IPPOperation.OPERATION_NOVELL_ASSOCIATE_MAC_PPD,
                parameters);

            Net.iReturnStatus status = await ippRequest.SendRequest();
            if (status.Result == Net.iResult.N_SUCCESS)
            {
                Logging.Logger.Debug("AssociateMacPPDToPDE() : Associated resource successfully.");
            }
            else
            {
                Logging.Logger.Error("AssociateMacPPDToPDE() : Failed to associate resource with error {0}", status.Status);
            }
            return status;
        }
    }

    /// <summary>
    /// IPPObject
    /// 
    /// This class tracks the state of this IPP Object object and provides some services for it's derived classes.
    /// </summary>
    public class IPPObject
    {
        /// <summary>
        /// A static field, set once for the IPPObject type and shared by every derived object.
        /// </summary>
        protected static Net.iPrintCommunicator Communicator = Net.iPrintCommunicator.GetCurrent();
        /// <summary>
        /// Fixed by the constructor; derived classes read it for charset and language when building
        /// requests.
        /// </summary>
        public Net.iPrintContext Context { get; private set; }

        public Net.iReturnStatus LastStatus { get; protected set; }

        public IPPObject(Net.iPrintContext context)
        {
            this.Context = context;
            // A new object starts with a success status before any request has been made.
            this.LastStatus = Net.iReturnStatus.SuccessStatus();
        }
    }
}
