/*
 * Builds a server session for a print manager host. AdminLogin first validates the admin over
 * REST, then queries the host over IPP and fills in the user's directory details. Only then does
 * it construct the object. The constructor's Initialize takes the manager's service config over
 * IPP and lists the directory's running managers over LDAP, falling back to a one-entry list. It
 * then finds the local entry and builds its PrintManager. A second LDAP search finds the one
 * driver store serving that manager, to build DriverStore. ChangeCurrentPsm reruns Initialize for
 * another manager.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Text;
using iPrint.Common.Net;
using iPrint.Common.Net.Ldap;
using iPrint.Common.Net.Http;
using iPrint.Common.Net.Security;
using iPrint.Common.Net.Rest;
using iPrint.Common.Net.Rest.Data;

namespace iPrint.Common.Print
{
    /// <summary>
    /// Instances come only from AdminLogin, through the private constructor, so every instance has
    /// passed the IPP service query and a full Initialize.
    /// </summary>
    public class iPrintServer : IPPObject
    {
		/// <summary>
		/// Login address; it is set once in the constructor and is used for every LDAP search,
		/// including those run after ChangeCurrentPsm.
		/// </summary>
		private string _serverAddress;
        private string _serverHostname;
        /// <summary>
        /// Set from whatever manager name Initialize was last given: the IPP query result at login,
        /// or PSMInfo.PsmName after ChangeCurrentPsm.
        /// </summary>
        private string _runningPsmName;
        /// <summary>
        /// Set in Initialize's loop only when a list entry reports IsLocalRunningPSM; with several
        /// such entries the last one in the list wins.
        /// </summary>
        private PSMInfo _localRunningPSM;
        /// <summary>
        /// A new instance is made on each Initialize; the loop fills its PSMServiceConfig from the
        /// chosen PrintManager, and the driver store step fills IDSServiceConfig.
        /// </summary>
        private PrintServerInfo _serverInfo;
        private PrintManager _printManager;
        private DriverStore _driverStore;
        /// <summary>
        /// Replaced on each Initialize by the filtered LDAP list, or by a single fallback entry
        /// built from the service config when LDAP yields nothing.
        /// </summary>
        private List<PSMInfo> _psmList;

		public string ServerAddress
        {
            get { return _serverAddress; }
        }
        public string ServerHostname
        {
            get { return _serverHostname; }
        }

        public string RunningPsmName
        {
            get { return _runningPsmName; }
        }

        public PSMInfo LocalRunningPSM
        {
            get { return _localRunningPSM; }
        }

        public PrintServerInfo ServerInfo
        {
            get { return _serverInfo; }
        }

        public PrintManager PrintManager
        {
            get { return _printManager; }
        }

        public DriverStore DriverStore
        {
            get { return _driverStore; }
        }

        public List<PSMInfo> PSMList
        {
            get { return _psmList; }
        }

        /// <summary>
        /// Initialize runs before the host name is read, because ServerInfo.PSMServiceConfig is
        /// filled only inside Initialize's loop when a local entry is found.
        /// </summary>
        private iPrintServer(iPrintContext context, string serverAddress, string runningPsmName) : base(context)
        {
            _serverAddress = serverAddress;
            Initialize(runningPsmName, ServerAddress);
            // Read only here, so _serverHostname keeps the value from construction and is not
            // updated by ChangeCurrentPsm.
            _serverHostname = ServerInfo.PSMServiceConfig.ServiceHostName;
        }

        /// <summary>
        /// Both arguments come from the caller. From the constructor they are the IPP-reported
        /// manager name and the login address; from ChangeCurrentPsm they are the selected entry's
        /// name and host. RunningPsmName and ServerInfo are replaced before the first network call.
        /// If a later step throws, they already reflect the new manager, while PrintManager and
        /// DriverStore may keep earlier values.
        /// </summary>
        private void Initialize(string runningPsmName, string psmHostAddress)
        {
            _runningPsmName = runningPsmName;
            _serverInfo = new PrintServerInfo();
            UserProfile profile = Context.GetUserProfile();

            string ippUri = string.Format("https://{0}/ipp", psmHostAddress);
            try
            {
                // Query - service
                PrintServiceConfig psmServiceConfig = null;
				string psmHostServerName;
                string psmHostServerAddress;
                // The name passed here is the one just stored in RunningPsmName, so the config
                // returned is for the requested manager on the given host.
                iReturnStatus returnStatus = Communicator.IPPGetServiceConfig(ippUri, profile, RunningPsmName);

                if (returnStatus.Result == iResult.N_SUCCESS)
                {
                    // The cast uses as, so a return object of another type gives null and the next
                    // line throws; the catch below logs and rethrows it.
                    psmServiceConfig = returnStatus.ReturnObject as PrintServiceConfig;
                    psmHostServerName = psmServiceConfig.DSServerName;
                    psmHostServerAddress = psmServiceConfig.ServiceHostName;

                    Logging.Logger.Debug("iPrintServer::Initialize(): psmHostServerName: {0}, psmHostServerAddress: {1}",
                        psmHostServerName, psmHostServerAddress);

                    Logging.Logger.Debug("iPrintServer::Initialize(): Retrieved server config details successful. PSM_Name: {0}", RunningPsmName);
                    Logging.Logger.Debug("iPrintServer::Initialize(): DSObjectDN: {0}, DSObjectName: {1}",
                        psmServiceConfig.DSObjectDN, psmServiceConfig.DSObjectName);
                }
                else
                {
                    Logging.Logger.Error("iPrintServer::Initialize():  Error in getting server config details with PSM_Name:{0}. Error {1}",
                        RunningPsmName, returnStatus.Status.ToString());

                    // Past this branch psmServiceConfig has been read successfully; every later
                    // use of it relies on this throw for the failed query.
                    throw new Exception("iPrintServer::Initialize(): Error in getting server config details. PSM_Name: "+ RunningPsmName);
                }

                // Get the psmList
                List<PSMInfo> multiplePSMList = GetAllPSMs(ServerAddress);
                // GetAllPSMs catches its own errors and returns an empty list, possibly a partial
                // one, so a failed directory lookup leads here rather than out of Initialize.
                if (multiplePSMList != null && multiplePSMList.Count > 0)
                {
                    _psmList = multiplePSMList;
                }
                else
                {
                    Logging.Logger.Info("iPrintServer::Initialize(): Couldn't get PSM list from LDAP. Continuing with Local PSM only");

                    // The fallback entry is built from the service config alone, and it is marked
                    // local and running up front so the loop below can select it.
                    _psmList = new List<PSMInfo>();
                    PSMInfo psmInfo = new PSMInfo();

                    psmInfo.PsmDN = psmServiceConfig.DSObjectDN;
                    psmInfo.PsmHostAddress = psmHostServerAddress;
                    psmInfo.PsmName = runningPsmName;
                    psmInfo.PsmStatus = PSMStatus.PSMStatus_Running;
                    psmInfo.SetLocalPsm(true);
                    psmInfo.PsmIppURI = "https://"
                            + psmHostServerAddress
                            + "/ipps/"
                            + psmInfo.PsmName;

                    Logging.Logger.Info("iPrintServer::Initialize(): Local PSM details - psmInfo.PsmName: {0}", psmInfo.PsmName);

                    _psmList.Add(psmInfo);
                }

                // foreach psm check
                Logging.Logger.Debug("iPrintServer::Initialize(): psmHostServerName: {0}", psmHostServerName);
                Logging.Logger.Debug("iPrintServer::Initialize(): psmHostServerAddress: {0}", psmHostServerAddress);
                Logging.Logger.Debug("iPrintServer::Initialize(): ServerAddress: {0}", ServerAddress);

                // Each non-null entry is first tested against the current config and, on a match,
                // marked local. Then any entry reporting itself as local and running replaces
                // _printManager and _localRunningPSM.
                foreach (PSMInfo psm in PSMList)
                {
                    if (psm != null)
                    {
                        Logging.Logger.Debug("iPrintServer::Initialize(): psm.PsmHostAddress: {0}", psm.PsmHostAddress);

                        // One match is enough to mark the entry local. The entry's host can equal
                        // the config's server name, the service host name or the address asked
                        // for (the login address, or the chosen manager's after ChangeCurrentPsm),
                        // or its DN can equal the config's object DN. All comparisons ignore case.
                        if (psm.PsmHostAddress.Equals(psmHostServerName, StringComparison.OrdinalIgnoreCase)
                            || psm.PsmHostAddress.Equals(psmHostServerAddress, StringComparison.OrdinalIgnoreCase)
                            || psm.PsmHostAddress.Equals(psmHostAddress, StringComparison.OrdinalIgnoreCase)
                            || (psm.PsmDN.Equals(psmServiceConfig.DSObjectDN, StringComparison.OrdinalIgnoreCase)))
                        {
                            Logging.Logger.Info("iPrintServer::Initialize(): Local psm running. psm.PsmHostAddress: {0}, psm.PsmName: {1}, psm.PsmIDS: {2}",
                                psm.PsmHostAddress, psm.PsmName, psm.PsmIDS);
                            psm.SetLocalPsm(true);
                        }

                        // This check follows the matching block, so an entry marked just above can
                        // be selected in the same pass.
                        if (psm.IsLocalRunningPSM)
                        {
                            Logging.Logger.Info("iPrintServer::Initialize(): psm.PsmName: {0}", psm.PsmName);

                            // Passing psmServiceConfig gives the PrintManager the config fetched
                            // over IPP above, alongside the list entry's directory details.
                            _printManager = PrintManager.Get(Context, psm, psmServiceConfig);
                            _localRunningPSM = psm;

                            Logging.Logger.Info("iPrintServer::Initialize(): local psm set. _printManager.IDSObjectName: {0}",
                                _printManager.IDSObjectName);

                            // ServerInfo takes its service config from the PrintManager, not from
                            // the IPP query result, so the two may differ if PrintManager.Get
                            // changes it.
                            _serverInfo.PSMServiceConfig = _printManager.PSMServiceConfig;
                        }
                    }
                    else
                    {
                        Logging.Logger.Error("iPrintServer::Initialize(): psm is null");
                    }
                }

                // get iPP URI for driverstore
                string idsServiceUri = GetDSForPSM(ServerAddress, _printManager);

                // GetDSForPSM is given _printManager, which is null when no entry was selected.
                // The resulting exception is caught and logged inside GetDSForPSM, which returns
                // null, so Initialize ends in the throw below.
                if (idsServiceUri != null)
                {
                    Logging.Logger.Debug("iPrintServer::Initialize(): idsServiceUri: {0}, _printManager.IDSObjectName: {1}",
                       idsServiceUri, _printManager.IDSObjectName);

                    IppUri ippDSUri = new IppUri(idsServiceUri);

                    PrintServiceConfig idsServiceConfig = new PrintServiceConfig();
                    // Only the host part of the driver store's IPP URI is kept; its object name
                    // comes from the PrintManager rather than from the store's own directory
                    // entry.
                    idsServiceConfig.ServiceHostName = ippDSUri.HostOrServerName;
                    idsServiceConfig.DSObjectName = _printManager.IDSObjectName;

                    // DriverStore is rebuilt on each successful Initialize, and its
                    // IDSServiceConfig is copied into ServerInfo so both describe the same store.
                    _driverStore = DriverStore.Get(Context, idsServiceConfig);

                    _serverInfo.IDSServiceConfig = _driverStore.IDSServiceConfig;
                }
                else
                {
                    Logging.Logger.Error("iPrintServer::Initialize():  Driverstore uri is null.");

                    throw new Exception("iPrintServer::Initialize():  Exception in getting driverstore Uri.");
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "iPrintServer::Initialize(): Exception: ");
                // Every failure is logged once here and passed on, so the constructor, and through
                // it AdminLogin, or ChangeCurrentPsm, sees the exception.
                throw ex;
            }
        }

        /// <summary>
        /// The entry's host is used for the IPP config query and for matching, while the LDAP
        /// searches still go to ServerAddress; ServerAddress and ServerHostname stay unchanged.
        /// </summary>
        public void ChangeCurrentPsm(PSMInfo psm)
        {
            Initialize(psm.PsmName, psm.PsmHostAddress);
        }

        /// <summary>
        /// Binds with the profile's DN when present, else its user name, and searches the whole
        /// tree from the root for iPrintManager objects. Each entry becomes a PSMInfo, and it is
        /// kept only if it is running and has a name, host, IDS and CN. Errors are logged, not
        /// thrown, and entries gathered before the error are returned.
        /// </summary>
        private List<PSMInfo> GetAllPSMs(string serverAddress)
        {
            List<PSMInfo> psmObjectList = new List<PSMInfo>();
            LdapConnection ldapConnection = null;

            try
            {
                UserProfile profile = Context.GetUserProfile();

                string username = !string.IsNullOrEmpty(profile.UserDN) ? profile.UserDN : profile.UserName;
                ldapConnection = LdapUtils.GetLdapConnection(serverAddress, username, profile.Password);
                string[] attributesList = { "iPrintManagerIPPURI", "iPrintManagerIDS", "status", "version", "cn" };

                // An empty base DN with subtree scope searches from the directory root, and only
                // the five listed attributes are requested.
                SearchRequest searchRequest =
                    new SearchRequest("", "(objectClass=iPrintManager)", SearchScope.Subtree, attributesList);

                SearchResponse directoryResponse = (SearchResponse)ldapConnection.SendRequest(searchRequest);

                if (directoryResponse.Entries.Count > 0)
                {
                    foreach (SearchResultEntry resultEntry in directoryResponse.Entries)
                    {
                        PSMInfo psmInfo = new PSMInfo();
                        psmInfo.PsmDN = resultEntry.DistinguishedName;
                        psmInfo.PsmName = PrintUtils.ConvertToTypeless(psmInfo.PsmDN);
                        Logging.Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmDN : {0}, psmInfo.PsmName : {1}",
                            psmInfo.PsmDN, psmInfo.PsmName);

                        foreach (DirectoryAttribute attribute in resultEntry.Attributes.Values)
                        {
                            string attrName = attribute.Name;
                            // Only the first value of each attribute is read, as raw bytes decoded
                            // as UTF-8; any further values of a multi-valued attribute are
                            // ignored.
                            byte[] valueInBytes = ((byte[])attribute.GetValues(typeof(byte[]))[0]);
                            string value = Encoding.UTF8.GetString(valueInBytes);

                            switch (attrName)
                            {
                                case "iPrintManagerIPPURI":
                                    psmInfo.PsmIppURI = value;

                                    // The host stored here is what Initialize compares with the
                                    // config's names to decide which entry is local.
                                    IppUri ippUri = new IppUri(value);
                                    psmInfo.PsmHostAddress = ippUri.HostOrServerName;
                                    Logging.Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmIppURI : {0}, psmInfo.PsmHostAddress : {1}",
                                        psmInfo.PsmIppURI, psmInfo.PsmHostAddress);
                                    break;

                                case "iPrintManagerIDS":
                                    psmInfo.PsmIDS = value;
                                    Logging.Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmIDS : {0}", psmInfo.PsmIDS);
                                    break;

                                case "status":
                                    try
                                    {
                                        // Enum.Parse accepts a member name or a number; text that
                                        // is neither throws and is recorded as Unknown, and such
                                        // an entry is then dropped by the filter below.
                                        psmInfo.PsmStatus = (PSMStatus)Enum.Parse(typeof(PSMStatus), value);
                                        Logging.Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmStatus : {0}", psmInfo.PsmStatus);
                                    }
                                    catch
                                    {
                                        psmInfo.PsmStatus = PSMStatus.PSMStatus_Unknown;
                                    }
                                    break;

                                case "version":
                                    psmInfo.Version = value;
                                    break;

                                case "cn":
                                    psmInfo.CN = value;
                                    Logging.Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.CN : {0}",
                                        psmInfo.CN);
                                    break;
                            }
                        }

                        // An entry whose directory object lacks any of these attributes keeps its
                        // empty default and fails this test, so Initialize never sees it.
                        if (psmInfo.PsmStatus == PSMStatus.PSMStatus_Running
                            && !string.IsNullOrEmpty(psmInfo.PsmName)
                            && !string.IsNullOrEmpty(psmInfo.PsmHostAddress)
                            && !string.IsNullOrEmpty(psmInfo.PsmIDS)
                            && !string.IsNullOrEmpty(psmInfo.CN))
                        {
                            psmObjectList.Add(psmInfo);
                        }
                        else
                        {
                            Logging.Logger.Error("iPrintServer :: GetAllPSMs() : {0} is not added to list due to incomplete/invalid values and status",
                                psmInfo.PsmName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Returning rather than rethrowing lets Initialize fall back to the single local
                // entry when the directory cannot be reached or searched.
                Logging.Logger.Error(ex, "iPrintServer :: GetAllPSMs(): Exception: Could not get the psm list: ");
            }
            finally
            {
                LdapUtils.CloseConnection(ldapConnection);
            }

            return psmObjectList;
        }

        /// <summary>
        /// Looks for driver stores whose customer list holds the manager's DN and accepts the
        /// result only when exactly one store matches and its DN equals the manager's IDSObjectDN.
        /// Returns that store's IPP URI as normalized by IppUri, or null in any other case,
        /// including errors.
        /// </summary>
        private string GetDSForPSM(string serverAddress, PrintManager psm)
        {
            string dsIppUriToReturn = null;
            LdapConnection ldapConnection = null;

            try
            {
                UserProfile profile = Context.GetUserProfile();

                string username = !string.IsNullOrEmpty(profile.UserDN) ? profile.UserDN : profile.UserName;
                ldapConnection = LdapUtils.GetLdapConnection(serverAddress, username, profile.Password);
                string[] attributeList = { "iPrintDriverStoreIPPURI", "status", "version", "cn" };
                // The DN is escaped because it is placed inside a filter; for example, "cn=a(b)"
                // becomes "cn=a\28b\29", and unescaped brackets would end the filter value early.
                string filter = string.Format("(&(objectClass=iPrintDriverStore)(iPrintDriverStoreCustomers={0}))",
                    EscapeLdapFilterValue(psm.PSMDN));

                SearchRequest searchRequest =
                    new SearchRequest("", filter, SearchScope.Subtree, attributeList);

                SearchResponse directoryResponse = (SearchResponse)ldapConnection.SendRequest(searchRequest);

                // Zero stores, or several stores serving the same manager, both fall through to a
                // null result, which makes Initialize throw.
                if (directoryResponse.Entries.Count == 1)
                {
                    SearchResultEntry resultEntry = directoryResponse.Entries[0];

                    // This is a plain string comparison, so a DN that differs from IDSObjectDN
                    // only in letter case or spacing is treated as a mismatch.
                    if (resultEntry.DistinguishedName == psm.IDSObjectDN)
                    {
                        DirectoryAttribute attribute = resultEntry.Attributes["iPrintDriverStoreIPPURI"];

                        if (attribute != null)
                        {
                            byte[] valueInBytes = (byte[])attribute.GetValues(typeof(byte[]))[0];
                            IppUri uriObject = new IppUri(Encoding.UTF8.GetString(valueInBytes));
                            // The raw attribute text is passed through IppUri, and its ippUri form
                            // is returned, which Initialize parses again to get the host.
                            dsIppUriToReturn = uriObject.ippUri;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "iPrintServer :: GetDSForPSM(): Exception: Could not get the driver store IPP Uri for selected PSM ");
            }
            finally
            {
                LdapUtils.CloseConnection(ldapConnection);
            }

            return dsIppUriToReturn;
        }

        /// <summary>
        /// Escapes the characters given special meaning in LDAP filter values: backslash, asterisk,
        /// both brackets and NUL each become a backslash and two hex digits. For example, "a*b"
        /// becomes "a\2ab", and all other characters pass through unchanged. Null or empty input is
        /// returned as given.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }

            return escaped.ToString();
        }

        #region static functions

        /// <summary>
        /// Returns the new server, or null, and copies the outcome into the caller's returnStatus.
        /// That status is the IPP query's result, or an error status if anything in the try block
        /// throws. The profile passed in is changed in place: its password may be replaced and its
        /// DN and names filled in.
        /// </summary>
        public static async System.Threading.Tasks.Task<iPrintServer> AdminLogin(string serverAddress, UserProfile userProfile, iReturnStatus returnStatus)
        {
            iPrintServer printServer = null;
            iReturnStatus status = iReturnStatus.ErrorStatus();

            // The failed case is not fatal: the password as given stays in the profile, and the
            // IPP query below decides whether the login succeeds.
            iReturnStatus validationStatus = await ValidateLdapAdmin(serverAddress, userProfile.UserName, userProfile.Password);
            if (validationStatus.Result == iResult.N_SUCCESS)
            {
                RESTRemoteUserDto remoteUser = validationStatus.ReturnObject as RESTRemoteUserDto;
                // After a successful validation, the profile carries the password from the
                // returned user record, so that password is used for the IPP query and for every
                // later LDAP bind.
                userProfile.Password = remoteUser.localPassword;
                Logging.Logger.Info("AdminLogin() : Credential validated successfully for remote Ldap user: {0}@{1}", userProfile.UserName, serverAddress);
            }

            try
            {
                string ippUri = string.Format("https://{0}/ipp", serverAddress);
                iReturnStatus serviceQueryResult = await Communicator.IPPQueryService(ippUri, userProfile);

                // A success with no return object is treated as a failure, and no server is built,
                // though the returned status still reports success.
                if (serviceQueryResult.Result == iResult.N_SUCCESS && serviceQueryResult.ReturnObject != null)
                {
                    // The query's return object is expected to be the running manager's name,
                    // which becomes RunningPsmName and selects the config in Initialize.
                    string runningPsmName = serviceQueryResult.ReturnObject as string;

                    Logging.Logger.Debug("AdminLogin() : Login Successful. User: {0}@{1}",
                        userProfile.UserName, serverAddress);

                    iPrintContext context = iPrintContext.CreateNew();

                    // The returned status is not checked; a failed lookup only leaves the DN and
                    // names unset, and GetAllPSMs then binds with the user name.
                    await RetrieveUserDetails(userProfile);

                    context.SaveProfile(userProfile);
                    // The profile is saved to the context before construction because Initialize
                    // and the LDAP searches read credentials back through Context.GetUserProfile.
                    printServer = new iPrintServer(context, serverAddress, runningPsmName);
                }
                else
                {
                    Logging.Logger.Error("AdminLogin() : Login Failed. User: {0}@{1}. Error :{2}",
                        userProfile.UserName, serverAddress, serviceQueryResult.Status.ToString());
                }

                // If construction throws, the catch replaces this status with an error, so a
                // success status is reported only together with a built server.
                status = serviceQueryResult;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("AdminLogin(): Exception: " + ex.Message);
                printServer = null;
                status = iReturnStatus.ErrorStatus();
            }

            returnStatus.Set(status);
            return printServer;
        }

        /// <summary>
        /// For a user name that is not already a DN, this fetches the user's DN, given name and
        /// surname from the server's auth page and stores them in the profile. A name starting with
        /// "cn=", in any case, is taken as a DN and succeeds at once. The status of the last
        /// request is returned, or an error status if the request was never sent.
        /// </summary>
        internal static async System.Threading.Tasks.Task<iReturnStatus> RetrieveUserDetails(UserProfile userProfile)
        {
            iReturnStatus status = iReturnStatus.ErrorStatus();

            try
            {
                // if user is not logged-in using FQDN
                if (!userProfile.UserName.ToLower().StartsWith("cn="))
                {
                    string uri = string.Format("https://{0}/auth", userProfile.Server);

                    // Create request
                    SimpleHttpRequest request = SimpleHttpRequest.Create(null, uri);
                    // The same credentials that passed the IPP query authenticate this request;
                    // the response is read as text, not as a typed object.
                    request.AddLoginCredential(userProfile.UserName, userProfile.Password, null);

                    status = await request.ExecuteRequest();

                    if (status.Result == iResult.N_SUCCESS)
                    {
                        StringReader reader = new StringReader(request.ResponseString);
                        string line;

                        while ((line = reader.ReadLine()) != null)
                        {
                            // The line is split at its first '=', so a value may itself contain
                            // '=' characters, as DNs do.
                            int index = line.IndexOf('=');
                            char[] charsToTrim = { '"', ' ' };
                            // A line with no key=value, such as a blank one, is skipped.
                            if (index < 0)
                                continue;

                            string key = line.Substring(0, index);
                            // Only double quotes and spaces are stripped from the value ends; for
                            // example, dn="cn=admin,o=org" gives cn=admin,o=org. The key is not
                            // trimmed, so "dn =x" does not match.
                            string value = line.Substring(index + 1, line.Length - index - 1).Trim(charsToTrim);

                            // Keys are compared with exact case, and any key other than these
                            // three is ignored.
                            switch (key)
                            {
                                case "dn":
                                    userProfile.UserDN = value; break;
                                case "givenname":
                                    userProfile.GivenName = value; break;
                                case "sn":
                                    userProfile.Surname = value; break;
                            }
                        }

                        reader.Close();
                    }
                    else
                    {
                        Logging.Logger.Error("RetrieveUserDetails(): Unable to retrieve user details for: {0}@{1}. {2}", 
                            userProfile.UserName, userProfile.Server, status.ToString());
                    }
                }
                else
                {
                    Logging.Logger.Info("RetrieveUserDetails(): Not processing it. User logged-in using FQDN: " + userProfile.UserName);
                    // Success is reported here without any request, leaving the profile's DN,
                    // given name and surname as they were.
                    status = iReturnStatus.SuccessStatus();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "RetrieveUserDetails(): Exception while retrieving user details: ");
            }

            // An exception is logged but not rethrown, so the status returned is the one last
            // assigned before it.
            return status;
        }

        /// <summary>
        /// Validate LDAP administrators against the PSM.
        /// </summary>
        /// <param name="hostAddressOrName">Resolvable hostAddressOrname of the PSM</param>
        /// <param name="username"> LDAP admin's username - actual name or the fully qualified DN</param>
        /// <param name="password"> LDAP admin's login password</param>
        /// <returns>An iReturnStatus with the status representing the result of the operation</returns>
        internal static async System.Threading.Tasks.Task<iReturnStatus> ValidateLdapAdmin(string hostAddressOrName,
        string username, string password)
        {
            // Rejects a missing host before any URI is built, returning an error status without a
            // network call.
            if (string.IsNullOrEmpty(hostAddressOrName))
            {
                Logging.Logger.Error("ValidateLdapAdmin() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            {
                // Non-negotiate authentication request using standard HTTP authentication with Base Auth
                IppUri ippUri = new IppUri(string.Format(
                    "https://{0}/iprintauth/ldap-admin/auth",
                    hostAddressOrName));
                HttpSecurity httpSecurity = new HttpSecurity();

                // SSL with Basic authentication is set only when IppUri reports a secure URI;
                // otherwise httpSecurity keeps its defaults.
                if (ippUri.Secure)
                {
                    httpSecurity.WireProtocolType =
                        HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
                    httpSecurity.AuthChallengeType =
                        HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC; // For non-negotiate authentication with the PSM
                }

                // create Rest Request object
                RESTRequest request = new RESTRequest(null, ippUri, ref httpSecurity);

                // Add login credentials
                request.AddLoginCredential(username, password, null);

                // The request is given the expected response type so the body can be read back as
                // a RESTRemoteUserDto, which AdminLogin reads for its password.
                iReturnStatus status = await request.ExecuteRequest(typeof(RESTRemoteUserDto));
                if (status.Result == iResult.N_SUCCESS)
                {
                    Logging.Logger.Debug("ValidateLdapAdmin() : Successfully Logged-in user : {0}", username);
                    RESTResponse response = request.GetResponse();
                    // On success, the status is overwritten with the response's own last status,
                    // and the user record is attached; on failure, the request's status is
                    // returned unchanged.
                    status.SetStatus(response.LastStatus.Status, 0);
                    status.ReturnObject = response.responseObject as RESTRemoteUserDto;
                }
                else
                {
                    Logging.Logger.Debug("ValidateLdapAdmin() : Login failed for user : {0}. Error : {1}", username, status.Status.ToString());
                }

                return status;
            }
        }

        #endregion
    }
}
