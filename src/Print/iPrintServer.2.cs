/*
 * Defines a printer driver type built only on IDSResource's parameterless base constructor.
 */
using iPrint.Common.File;
using iPrint.Common.Logging;
using iPrint.Common.Net;
using iPrint.Common.Net.Http;
using iPrint.Common.Net.Ldap;
using iPrint.Common.Net.Rest;
using iPrint.Common.Net.Rest.Data;
using iPrint.Common.Net.Security;
using System;
using System.IO;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace iPrint.Common.Print
{
    public class iPrintServer : IPPObject
    {
        /// <summary>
        /// Set once in the constructor and used as the host for the first Initialize;
        /// ChangeCurrentPsm does not change it.
        /// </summary>
        private string _serverAddress;
        /// <summary>
        /// Copied after the first Initialize only, so later PSM changes leave it naming the first
        /// PSM's service host.
        /// </summary>
        private string _serverHostname;
        private string _runningPsmName;
        /// <summary>
        /// The PSM whose PrintManager is current; with several local running entries, the last one
        /// in list order.
        /// </summary>
        private PSMInfo _localRunningPSM;
        private PrintServerInfo _serverInfo;
        private PrintManager _printManager;
        private DriverStore _driverStore;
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
        /// Private, so instances come only from AdminLogin after the profile is saved into the
        /// context. _serverAddress is assigned first because Initialize receives it through
        /// ServerAddress.
        /// </summary>
        private iPrintServer(iPrintContext context, string serverAddress, string runningPsmName)
            : base(context)
        {
            _serverAddress = serverAddress;
            Initialize(runningPsmName, ServerAddress);
            // Initialize throws unless a PrintManager was created and a driver store found, so
            // PSMServiceConfig has been filled by the time this runs.
            _serverHostname = ServerInfo.PSMServiceConfig.ServiceHostName;
        }

        /// <summary>
        /// Any failure throws, and fields assigned before it keep their new values. When no PSM
        /// matches, _printManager and _localRunningPSM keep whatever they held before.
        /// </summary>
        private void Initialize(string runningPsmName, string psmHostAddress)
        {
            _runningPsmName = runningPsmName;
            _serverInfo = new PrintServerInfo();
            UserProfile userProfile = Context.GetUserProfile();
            string localServerUrl = string.Format("https://{0}/ipp", psmHostAddress);

            try
            {
                PrintServiceConfig ldapPsmServiceConfig = null;
                // RunningPsmName was already updated above, so the config is requested for the PSM
                // being switched to.
                iReturnStatus getServiceConfigResult = Communicator.IPPGetServiceConfig(localServerUrl, userProfile, RunningPsmName);

                if (getServiceConfigResult.Result == iResult.SUCCESS)
                {
                    ldapPsmServiceConfig = getServiceConfigResult.ReturnObject as PrintServiceConfig;
                    string psmDSServerName = ldapPsmServiceConfig.DSServerName;
                    string psmHostServerAddress = ldapPsmServiceConfig.ServiceHostName;
                    Logger.Debug("iPrintServer::Initialize(): psmDSServerName: {0}, psmHostServerAddress: {1}", psmDSServerName, psmHostServerAddress);
                    Logger.Debug("iPrintServer::Initialize(): Retrieved server config details successful. PSM_Name: {0}", RunningPsmName);
                    Logger.Debug("iPrintServer::Initialize(): DSObjectDN: {0}, DSObjectName: {1}", ldapPsmServiceConfig.DSObjectDN, ldapPsmServiceConfig.DSObjectName);
                }
                else
                {
                    Logger.Error("iPrintServer::Initialize():  Error in getting server config details with PSM_Name:{0}. Error {1}",
                        RunningPsmName, getServiceConfigResult.Status.ToString());
                    // Caught by the catch below, logged a second time and rethrown to the caller.
                    throw new Exception("iPrintServer::Initialize(): Error in getting server config details. PSM_Name: " + RunningPsmName);
                }

                //Establish LDAP connection to fetch correct PSM list
                string psmDSServer = ldapPsmServiceConfig.DSServerName;  // The logged in server
                string psmHost = ldapPsmServiceConfig.ServiceHostName;

                // GetAllPSMs swallows its own errors and returns an empty list, so this branch
                // covers both an LDAP failure and a search with no qualifying entries.
                List<PSMInfo> psmList = GetAllPSMs(psmDSServer);
                if (psmList != null && psmList.Count > 0)
                {
                    _psmList = psmList;
                }
                else
                {
                    Logger.Info("iPrintServer::Initialize(): Couldn't get PSM list from LDAP. Continuing with Local PSM only");
                    _psmList = new List<PSMInfo>();
                    PSMInfo psmInfo = new PSMInfo();

                    psmInfo.PsmDN = ldapPsmServiceConfig.DSObjectDN;
                    psmInfo.PsmHostAddress = psmHost;
                    psmInfo.PsmName = runningPsmName;
                    psmInfo.PsmStatus = PSMStatus.PSMStatus_Running;
                    psmInfo.SetLocalPsm(true);
                    psmInfo.PsmIppURI = "https://" + psmHost + "/ipps/" + psmInfo.PsmName;

                    Logger.Info("iPrintServer::Initialize(): Local PSM details - psmInfo.PsmName: {0}", psmInfo.PsmName);
                    _psmList.Add(psmInfo);
                }

                Logger.Debug("iPrintServer::Initialize(): psmDSServerName: {0}", psmDSServer);
                Logger.Debug("iPrintServer::Initialize(): psmHostServerAddress: {0}", psmHost);
                Logger.Debug("iPrintServer::Initialize(): ServerAddress: {0}", ServerAddress);

                // Need to figure out the local server PSM
                foreach (PSMInfo psm in PSMList)
                {
                    if (psm != null)
                    {
                        Logger.Debug("iPrintServer::Initialize(): psm.PsmHostAddress: {0}", psm.PsmHostAddress);
                        // DNs are compared ignoring case. A match marks the entry local so the
                        // check below selects it.
                        if (psm.PsmDN.Equals(ldapPsmServiceConfig.DSObjectDN, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Info("iPrintServer::Initialize(): Local psm running. psm.PsmHostAddress: {0}, psm.PsmName: {1}, psm.PsmIDS: {2}", psm.PsmHostAddress, psm.PsmName, psm.PsmIDS);
                            psm.SetLocalPsm(true);
                        }

                        // Each local running entry replaces _printManager and _localRunningPSM, so
                        // the last one in list order is kept.
                        if (psm.IsLocalRunningPSM)
                        {
                            Logger.Info("iPrintServer::Initialize(): psm.PsmName: {0}", psm.PsmName);
                            _printManager = PrintManager.Get(Context, psm, ldapPsmServiceConfig);
                            _localRunningPSM = psm;
                            Logger.Info("iPrintServer::Initialize(): local psm set. _printManager.IDSObjectName: {0}", _printManager.IDSObjectName);
                            // The constructor reads ServerHostname from this config after
                            // Initialize returns.
                            _serverInfo.PSMServiceConfig = _printManager.PSMServiceConfig;
                        }
                    }
                    else
                    {
                        Logger.Error("iPrintServer::Initialize(): psm is null");
                    }
                }

                // If no local PSM was found, _printManager is null here. GetDSForPSM then fails
                // inside its own try and returns null, which leads to the exception below.
                string idsServiceUri = GetDSForPSM(psmDSServer, _printManager);
                if (idsServiceUri != null)
                {
                    Logger.Debug("iPrintServer::Initialize(): idsServiceUri: {0}, _printManager.IDSObjectName: {1}", idsServiceUri, _printManager.IDSObjectName);
                    // The driver store's host comes from its LDAP IPP URI, while the DS object
                    // name and DN come from the PSM's PrintManager.
                    IppUri idsServiceUriFromLdap = new IppUri(idsServiceUri);
                    PrintServiceConfig psmServiceConfigForPrintStore = new PrintServiceConfig();
                    psmServiceConfigForPrintStore.ServiceHostName = idsServiceUriFromLdap.HostOrServerName;
                    psmServiceConfigForPrintStore.DSObjectName = _printManager.IDSObjectName;
                    psmServiceConfigForPrintStore.DSObjectDN = _printManager.PSMDN;
                    _driverStore = DriverStore.Get(Context, psmServiceConfigForPrintStore);
                    _serverInfo.IDSServiceConfig = _driverStore.IDSServiceConfig;
                }
                else
                {
                    Logger.Error("iPrintServer::Initialize():  Driverstore uri is null.");
                    throw new Exception("iPrintServer::Initialize():  Exception in getting driverstore Uri.");
                }
            }
            catch (System.Exception ex)
            {
                // Every failure in Initialize ends here and propagates, so construction or
                // ChangeCurrentPsm fails.
                Logger.Error(ex, "iPrintServer::Initialize(): Exception: ");
                throw ex;
            }
        }

        /**
         * This method is used to change the current server context if the user select a different printer from
         * different print sever.
         */
        public void ChangeCurrentPsm(PSMInfo psm)
        {
            // The service config is fetched from the selected PSM's own host rather than
            // ServerAddress. ServerAddress and ServerHostname keep their original values.
            Initialize(psm.PsmName, psm.PsmHostAddress);
        }

        /// <summary>
        /// Runs a subtree search for iPrintManager objects and returns only running entries with
        /// every required value. An exception returns whatever entries were added before it,
        /// possibly none.
        /// </summary>
        private List<PSMInfo> GetAllPSMs(string serverAddress)
        {
            List<PSMInfo> psmList = new List<PSMInfo>();
            LdapConnection connection = null;
            try
            {
                UserProfile userProfile = Context.GetUserProfile();
                string queryUserDN = null;

                // UserName is the bind identity only while UserDN is empty, for example before
                // AdminLogin has filled it in.
                if (!String.IsNullOrEmpty(userProfile.UserDN))
                {
                    queryUserDN = userProfile.UserDN;
                }
                else
                {
                    queryUserDN = userProfile.UserName;
                }

                // The connection is closed in the finally block on every path, including when this
                // call throws and the variable stays null.
                connection = LdapUtils.GetLdapConnection(serverAddress, queryUserDN, userProfile.Password);

                string[] attribs = {
                "iPrintManagerIPPURI",
                "iPrintManagerIDS",
                "status",
                "version",
                "cn"
                };

                // An empty base DN searches from the directory root, so PSMs in every container
                // are returned.
                SearchRequest searchRequest = new SearchRequest("", "(objectClass=iPrintManager)", SearchScope.Subtree, attribs);
                SearchResponse searchResponse = (SearchResponse)connection.SendRequest(searchRequest);

                // Now we might have to go through each of the returned entries to filter out the correct value to populate the psm at client
                if (searchResponse.Entries.Count > 0)
                {
                    foreach (SearchResultEntry result in searchResponse.Entries)
                    {
                        PSMInfo psmInfo = new PSMInfo();
                        psmInfo.PsmDN = result.DistinguishedName;
                        psmInfo.PsmName = PrintUtils.ConvertToTypeless(psmInfo.PsmDN);
                        Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmDN : {0}, psmInfo.PsmName : {1}", psmInfo.PsmDN, psmInfo.PsmName);

                        foreach (DirectoryAttribute attr in result.Attributes.Values)
                        {
                            string name = attr.Name;
                            // Only the first value of each attribute is read, as raw bytes decoded
                            // as UTF-8; further values of a multi-valued attribute are ignored.
                            byte[] attrValBytes = (byte[])attr.GetValues(typeof(byte[]))[0];
                            String attrVal = Encoding.UTF8.GetString(attrValBytes);

                            switch (name)
                            {
                                case "iPrintManagerIPPURI":
                                    psmInfo.PsmIppURI = attrVal;
                                    IppUri ippuri = new IppUri(attrVal);
                                    // This is the only place PsmHostAddress is set, so a non-empty
                                    // host below also means the IPP URI attribute was present.
                                    psmInfo.PsmHostAddress = ippuri.HostOrServerName;
                                    Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmIppURI : {0}, psmInfo.PsmHostAddress : {1}", psmInfo.PsmIppURI, psmInfo.PsmHostAddress);
                                    break;

                                case "iPrintManagerIDS":
                                    psmInfo.PsmIDS = attrVal;
                                    Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmIDS : {0}", psmInfo.PsmIDS);
                                    break;

                                case "status":
                                    try
                                    {
                                        // This is Enum.Parse reached through the enum type. It
                                        // accepts a member name (case-sensitive) or a numeric
                                        // string; any other text throws and falls to Unknown.
                                        psmInfo.PsmStatus = (PSMStatus)PSMStatus.Parse(typeof(PSMStatus), attrVal);
                                        Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.PsmStatus : {0}", psmInfo.PsmStatus);
                                    }
                                    catch
                                    {
                                        psmInfo.PsmStatus = PSMStatus.PSMStatus_Unknown;
                                    }

                                    break;

                                case "version":
                                    psmInfo.Version = attrVal;
                                    break;

                                case "cn":
                                    psmInfo.CN = attrVal;
                                    Logger.Debug("iPrintServer :: GetAllPSMs() : psmInfo.CN : {0}", psmInfo.CN);
                                    break;

                                default:
                                    break;
                            }
                        }

                        //
                        // Add only stable PSM entries i.e. entries with non-empty values is a must
                        //
                        if ((psmInfo.PsmStatus == PSMStatus.PSMStatus_Running) &&
                            (!String.IsNullOrEmpty(psmInfo.PsmName)) &&
                            (!String.IsNullOrEmpty(psmInfo.PsmHostAddress)) &&
                            (!String.IsNullOrEmpty(psmInfo.PsmIDS)) &&
                            (!String.IsNullOrEmpty(psmInfo.CN)))
                        {
                            // Reached only for Running entries with non-empty name, host, IDS and
                            // CN. PsmDN is not checked because every entry takes it from the
                            // result's DistinguishedName.
                            psmList.Add(psmInfo);
                        }
                        else
                        {
                            Logger.Error("iPrintServer :: GetAllPSMs() : {0} is not added to list due to incomplete/invalid values and status", psmInfo.PsmName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged but not rethrown, so Initialize sees a short or empty list and uses its
                // single-entry fallback when it is empty.
                Logger.Error(ex, "iPrintServer :: GetAllPSMs(): Exception: Could not get the psm list: ");
            }
            finally
            {
                LdapUtils.CloseConnection(connection);
            }

            return psmList;
        }

        /// <summary>
        /// Finds the driver store whose customer list names this PSM's DN and returns its IPP URI.
        /// It returns null when the search fails, matches zero or several stores, the DN differs,
        /// or the URI attribute is missing.
        /// </summary>
        private string GetDSForPSM(string serverAddress, PrintManager psm)
        {
            string driverStoreUri = null;
            LdapConnection connection = null;
            try
            {
                UserProfile userProfile = Context.GetUserProfile();
                string queryUserDN = null;

                if (!String.IsNullOrEmpty(userProfile.UserDN))
                {
                    queryUserDN = userProfile.UserDN;
                }
                else
                {
                    queryUserDN = userProfile.UserName;
                }

                connection = LdapUtils.GetLdapConnection(serverAddress, queryUserDN, userProfile.Password);

                string[] attribs = { "iPrintDriverStoreIPPURI", "status", "version", "cn" };

                // The DN is escaped so its characters cannot change the filter. For example
                // cn=PSM(1),o=org becomes cn=PSM\281\29,o=org.
                string IppDNFilter = String.Format("(&(objectClass=iPrintDriverStore)(iPrintDriverStoreCustomers={0}))",
                            EscapeLdapFilterValue(psm.PSMDN));

                // Send search request with filter
                SearchRequest searchRequest = new SearchRequest("", IppDNFilter, SearchScope.Subtree, attribs);
                SearchResponse searchResponse = (SearchResponse)connection.SendRequest(searchRequest);

                // Now we might have to go through each of the returned entries to filter out the correct value
                // to populate the psm at client
                // filter object with the filter query
                if (searchResponse.Entries.Count == 1)
                {
                    // Only a single match is accepted. Zero or several matches leave the result
                    // null, and Initialize then throws.
                    SearchResultEntry result = searchResponse.Entries[0];
                    // This is exact string equality, case-sensitive, unlike the case-insensitive
                    // DN match in Initialize.
                    if (result.DistinguishedName == psm.IDSObjectDN)
                    {
                        DirectoryAttribute attrIdsUri = result.Attributes["iPrintDriverStoreIPPURI"];
                        if (attrIdsUri != null)
                        {
                            byte[] attrValBytes = (byte[])attrIdsUri.GetValues(typeof(byte[]))[0];
                            IppUri idsUri = new IppUri(Encoding.UTF8.GetString(attrValBytes));
                            // The URI is returned as IppUri renders it, not as the raw attribute
                            // text.
                            driverStoreUri = idsUri.ippUri;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null psm, becomes a null return that Initialize treats
                // as fatal.
                Logger.Error(ex, "iPrintServer :: GetDSForPSM(): Exception: Could not get the driver store IPP Uri for selected PSM ");
            }
            finally
            {
                LdapUtils.CloseConnection(connection);
            }

            return driverStoreUri;
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filter values as backslash plus two hex
        /// digits. Null or empty input is returned unchanged, and all other characters pass through
        /// as-is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            // Each input character is mapped once, so the backslashes this method adds are never
            // escaped again.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

        #region Login & Related Methods

        /// <summary>
        /// Returns the server object, or null on failure. The outcome is copied into the caller's
        /// returnStatus because async methods cannot have out parameters.
        /// </summary>
        public async static Task<iPrintServer> AdminLogin(string serverAddress, UserProfile userProfile,
            iReturnStatus returnStatus)
        {
            iPrintServer printServer = null;
            iReturnStatus status;

            // This call sits outside the try, so an exception here leaves AdminLogin instead of
            // becoming an ErrorStatus. Its result only adjusts the profile; login goes on whatever
            // it returns.
            iReturnStatus validateStatus = await ValidateLdapAdmin(serverAddress, userProfile.UserName, userProfile.Password);
            if (validateStatus.ReturnObject == null)
            {
                Logger.Warn("AdminLogin() : ValidateLdapAdmin returned no response object. Continuing with IPPQueryService for user: {0}@{1}",
                    userProfile.UserName, serverAddress);
            }
            else
            {
                RESTRemoteUserDto remoteUser = validateStatus.ReturnObject as RESTRemoteUserDto;
                if (remoteUser != null)
                {
                    if (validateStatus.Result == iResult.SUCCESS)
                    {
                        // Only a successful, secure validation replaces the password with
                        // localPassword, so the later IPP and LDAP calls use that password.
                        if (remoteUser.connectedSecure == true)
                        {
                            userProfile.Password = remoteUser.localPassword;
                            userProfile.UserDN = remoteUser.fullName;
                            Logger.Info("AdminLogin() : Credential validated successfully for remote Ldap user: {0}@{1}", userProfile.UserName, serverAddress);
                        }
                    }
                    else
                    {
                        // A failed, non-secure validation that still carries a fullName updates
                        // only the DN and leaves the password as entered.
                        if (remoteUser.connectedSecure == false && !String.IsNullOrEmpty(remoteUser.fullName))
                        {
                            userProfile.UserDN = remoteUser.fullName;
                            Logger.Info("AdminLogin() : Updated username from LDAP error response to fullName: {0}", remoteUser.fullName);
                        }
                    }
                }
            }

            try
            {
                string serviceUrl = string.Format("https://{0}/ipp", serverAddress);
                iReturnStatus serviceQueryResult = await Communicator.IPPQueryService(serviceUrl, userProfile);

                // The query's ReturnObject is taken as the running PSM name. Without success and a
                // non-null object, no server is built.
                if (serviceQueryResult.Result == iResult.SUCCESS && serviceQueryResult.ReturnObject != null)
                {
                    string runningPsmName = serviceQueryResult.ReturnObject as string;
                    Logger.Debug("AdminLogin() : Login Successful. User: {0}@{1}", userProfile.UserName, serverAddress);

                    iPrintContext context = iPrintContext.CreateNew();
                    // Its status is ignored. It may replace UserDN, GivenName and Surname before
                    // the profile is saved below.
                    await RetrieveUserDetails(userProfile);
                    // Saved before construction, since Initialize and its LDAP lookups read
                    // credentials through Context.GetUserProfile().
                    context.SaveProfile(userProfile);
                    printServer = new iPrintServer(context, serverAddress, runningPsmName);
                }
                else
                {
                    Logger.Error("AdminLogin() : Login Failed. User: {0}@{1}. Error :{2}", userProfile.UserName, serverAddress,
                        serviceQueryResult.Status.ToString());
                }

                // The caller gets the query's own status, failure codes included.
                status = serviceQueryResult;
            }
            catch (Exception ex)
            {
                // This also catches failures thrown by the constructor's Initialize, reducing them
                // to a generic error status with a null server.
                Logger.Error("AdminLogin(): Exception: " + ex.Message);

                printServer = null;
                status = iReturnStatus.ErrorStatus();
            }

            returnStatus.Set(status);
            return printServer;
        }

        /// <summary>
        /// Looks up a user's DN and names through the server's /auth endpoint, and only when they
        /// signed in with a short name but already have a cn= DN. Exceptions, including a null
        /// UserName or UserDN, give an ErrorStatus.
        /// </summary>
        internal static async Task<iReturnStatus> RetrieveUserDetails(UserProfile userProfile)
        {
            iReturnStatus returnStatus = iReturnStatus.ErrorStatus();
            try
            {
                // Both checks lowercase the text first, so CN= and cn= are treated alike.
                if (!userProfile.UserName.ToLower().StartsWith("cn=") && userProfile.UserDN.ToLower().StartsWith("cn="))
                {
                    // Server comes from the profile, not from the address passed to AdminLogin.
                    string authUrl = "https://" + userProfile.Server + "/auth";
                    SimpleHttpRequest httpRequest = SimpleHttpRequest.Create(null, authUrl);
                    httpRequest.AddLoginCredential(userProfile.UserDN, userProfile.Password, null);
                    returnStatus = await httpRequest.ExecuteRequest();

                    if (returnStatus.Result == iResult.SUCCESS)
                    {
                        StringReader reader = new StringReader(httpRequest.ResponseString);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Lines without '=' are skipped. Splitting at the first '=' keeps
                            // later ones in the value, so dn=cn=admin,o=org gives key dn and value
                            // cn=admin,o=org.
                            int separatorIndex = line.IndexOf('=');
                            if (separatorIndex < 0)
                            {
                                continue;
                            }

                            char[] trimChars = { '"', ' ' };
                            string key = line.Substring(0, separatorIndex);
                            // Only the value is trimmed of quotes and spaces. The key is not
                            // trimmed, so a line like sn = "x" has key "sn " and matches no case.
                            string value = line.Substring(separatorIndex + 1, line.Length - separatorIndex - 1).Trim(trimChars);

                            switch (key)
                            {
                                case "dn":
                                    userProfile.UserDN = value;
                                    break;

                                case "givenname":
                                    userProfile.GivenName = value;
                                    break;

                                case "sn":
                                    userProfile.Surname = value;
                                    break;

                                default:
                                    break;
                            }
                        }

                        reader.Close();
                    }
                    else
                    {
                        Logger.Error("RetrieveUserDetails(): Unable to retrieve user details for: {0}@{1}. {2}", userProfile.UserName,
                            userProfile.Server, returnStatus.ToString());
                    }
                }
                else
                {
                    // This also covers a UserDN that is not a cn= DN. Nothing is requested, and
                    // success is reported.
                    Logger.Info("RetrieveUserDetails(): Not processing it. User logged-in using FQDN: " + userProfile.UserName);
                    returnStatus = iReturnStatus.SuccessStatus();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "RetrieveUserDetails(): Exception while retrieving user details: ");
            }

            return returnStatus;
        }

        /// <summary>
        /// Checks the credentials against the LDAP-admin REST endpoint and returns a status whose
        /// ReturnObject carries any RESTRemoteUserDto the server sent, on success and on failure.
        /// An empty host returns ErrorStatus without a request.
        /// </summary>
        internal static async Task<iReturnStatus> ValidateLdapAdmin(string hostAddressOrName, string username, string password)
        {
            if (String.IsNullOrEmpty(hostAddressOrName))
            {
                Logger.Error("ValidateLdapAdmin() : Host address or name is empty");
                return iReturnStatus.ErrorStatus();
            }

            IppUri authUri = new IppUri(string.Format("https://{0}/iprintauth/ldap-admin/auth", hostAddressOrName));
            HttpSecurity httpSecurity = new HttpSecurity();
            // SSL and a basic auth challenge are set only when the URI reports Secure.
            if (authUri.Secure)
            {
                httpSecurity.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
                httpSecurity.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
            }

            RESTRequest restRequest = new RESTRequest(null, authUri, ref httpSecurity);
            restRequest.AddLoginCredential(username, password, null);
            iReturnStatus status = await restRequest.ExecuteRequest(typeof(RESTRemoteUserDto));
            RESTResponse restResponse = restRequest.GetResponse();

            RESTRemoteUserDto remoteUser = null;
            if (restResponse != null)
            {
                remoteUser = restResponse.responseObject as RESTRemoteUserDto;
                // Attached whatever the outcome, because AdminLogin reads the user object on
                // failure too.
                status.ReturnObject = remoteUser;
            }

            if (status.Result == iResult.SUCCESS)
            {
                Logger.Debug("ValidateLdapAdmin() : Successfully Logged-in user : {0}", username);
                if (restResponse != null)
                {
                    // On success the status code is replaced by the one in the response's
                    // LastStatus.
                    status.SetStatus(restResponse.LastStatus.Status, 0);
                }
            }
            else if (remoteUser != null)
            {
                // A failure that still returned a user object is reported as an authentication
                // failure. AdminLogin then uses its fullName as the DN.
                status.Result = iResult.N_FAILURE;
                status.Status = iStatus.AuthenticationFailed;
                Logger.Debug("ValidateLdapAdmin() : Error response contains remote user object for user : {0}", username);
            }
            else
            {
                Logger.Debug("ValidateLdapAdmin() : Login failed for user : {0}. Error : {1}", username, status.Status.ToString());
            }

            return status;
        }
        #endregion
    }
}
