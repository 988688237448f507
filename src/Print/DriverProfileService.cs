/*
 * Talks to a print-management service over IPP to list, create, modify and remove driver profiles,
 * to list the names it reports under the PSM object-name attribute, and to download a profile's
 * data from a printer. The constructor copies the context and service URIs out of a PrintManager.
 * After that, each method builds its own secure URI and HttpSecurity and assembles an ordered
 * attribute list that opens with charset and natural language and closes with the end tag. It then
 * sends the request and logs the outcome. The fields never change after construction, so the
 * methods need no call order; results come back as an iReturnStatus, with lists filled into
 * collections the caller supplies.
 */
using iPrint.Common.Application;
using iPrint.Common.Extensions;
using iPrint.Common.Logging;
using iPrint.Common.Net;
using iPrint.Common.Net.Ipp;
using iPrint.Common.Net.Security;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace iPrint.Common.Print {
    /// <summary>
    /// Every request is built from scratch per call, so one instance can serve concurrent calls as
    /// far as its own fields go; all share the Context passed to the base class.
    /// </summary>
    public class DriverProfileService : IPPObject  {
        #region << Class : Fields  >>
        /// <summary>
        /// Set in the constructor; the methods in this class do not read it.
        /// </summary>
        private PSMInfo _psmInfo;
        /// <summary>
        /// Target for the profile-management operations; ListProfiles, ModifyProfile,
        /// RemoveProfile, ListAllLocalPSM and the short CreateProfile overload all send to this
        /// value.
        /// </summary>
        private string _psmServiceUri;
        private string _hiddenPA_URI;
        #endregion

        #region << Class: Properties  >>
        public string PsmServiceUri {
            get {
                return _psmServiceUri;
            }
        }
        public string HiddenPA_URI {
            get {
                return _hiddenPA_URI;
            }
        }
        #endregion

        #region << Class : constructor & methods >>
        /// <summary>
        /// Values are taken from printManager once, here, so the URIs used later are whatever
        /// printManager returned at construction time.
        /// </summary>
        public DriverProfileService(PrintManager printManager) : base(printManager.Context) {
            _psmInfo = printManager.PSMInfo;
            _psmServiceUri = printManager.IppServiceUri;
            this._hiddenPA_URI = printManager.HiddenPA_URI;
        }
        /// <summary>
        /// Appends one DriverProfileId per complete profile record in the response to
        /// listDriverProfiles and returns the request status either way; the list is not cleared
        /// first, and on failure nothing is added.
        /// </summary>
        public async Task<iReturnStatus> ListProfiles(System.Collections.Generic.List<DriverProfileId> listDriverProfiles) {
            var psmServiceUri = this.PsmServiceUri;

            iPrint.Common.Net.IppUri uri = new IppUri(psmServiceUri);
            // Secure is set and SSL with Basic challenge is chosen for every call in this class;
            // the same three steps repeat in each method.
            uri.Secure = true;
            iPrint.Common.Net.Security.HttpSecurity httpSecurity = new HttpSecurity();
            httpSecurity.WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL;
            httpSecurity.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
            // Order matters: operation attributes must open the list and END_ATTRIBUTES_TAG, added
            // below, must close it. The entries carrying only a value sit directly after the
            // requested-attributes entry and name the further fields wanted back.
            var parameters = new System.Collections.Generic.List<IPPParameter>() {
                    new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.CHARSET, Name.ATTRIBUTES_CHARSET, Context.CharSet),
                    new IPPParameter(ValueTag.NATURAL_LANGUAGE, Name.ATTRIBUTES_NATURAL_LANGUAGE,Context.NaturalLanguage),
                    new IPPParameter(ValueTag.URI, Name.SERVICE_URI, psmServiceUri),
                    new IPPParameter(ValueTag.KEYWORD, Name.OPERATION_NAME, "list-profiles"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE,Name.REQUESTED_ATTRIBUTES, Attribute.PROFILE_NAME),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-uri"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-platform-os"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-cpu"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "profile-keyname"),
                    new IPPParameter(ValueTag.INTEGER, "profile-time"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "profile-printer-model")
                };
            parameters.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            // httpSecurity is passed by ref, so Create may change or replace the instance this
            // method holds.
            IPPRequest request = IPPRequest.Create(Context, uri, ref httpSecurity, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_NOVELL_MGMT, parameters);
            var returnStatus = await request.SendRequest();
            if (returnStatus.Result == iResult.N_SUCCESS) {
                Logger.Debug("ListProfiles() : List Driver Profiles SUCCESS.");
                // Only groups tagged as printer attributes are read, and each such group is
                // treated as one profile record; other groups, such as operation attributes, are
                // skipped.
                foreach (var attributeSet in request.GetResponse().AttributeGroup) {
                    if (attributeSet.delimiterTag == DelimiterTag.PRINTER_ATTRIBUTES_TAG) {
                        // Reset for every group so values from one profile never carry into the
                        // next.
                        string profileName = null;
                        PlatformOSType platformOS = null;
                        string keyName = null;
                        string resourceURI = null;
                        long time = 0;
                        string printerModel = null;
                        foreach (var attribute in attributeSet.attributes) {
                            // Only the first value of each attribute is read, and unknown
                            // attribute names are ignored.
                            switch (attribute.name) {
                                case Attribute.PROFILE_NAME:
                                    profileName = attribute.First.GetString();
                                    break;
                                case "driver-profile-platform-os":
                                    // The integer is cast to OSTypeId and looked up; if the lookup
                                    // yields null, the record is dropped by the check below.
                                    platformOS = PlatformOSType.Get((OSTypeId)attribute.First.GetInt32());
                                    break;
                                case "profile-keyname":
                                    keyName = attribute.First.GetString();
                                    break;
                                case "driver-profile-uri":
                                    // The URI arrives percent-escaped (the create and modify calls
                                    // escape it before sending) and is unescaped here.
                                    resourceURI = System.Uri.UnescapeDataString(attribute.First.GetString());
                                    break;
                                case "profile-time":
                                    // Read as a 32-bit integer and widened into the long; it stays
                                    // 0 when the server omits it.
                                    time = attribute.First.GetInt32();
                                    break;
                                case "profile-printer-model":
                                    printerModel = attribute.First.GetString();
                                    break;
                            }
                        }
                        // A record needs a name, an OS, a key name and a resource URI; printer
                        // model may stay null and time may stay 0. A group missing any of the four
                        // is silently skipped.
                        if (!string.IsNullOrEmpty(profileName) && platformOS != null && !string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(resourceURI)) {
                            DriverProfileId driverProfile = new DriverProfileId(profileName, platformOS, keyName, resourceURI, printerModel, time);
                            listDriverProfiles.Add(driverProfile);
                        }
                    }
                }
            } else {
                Logger.Error("ListProfiles() : Failed to get the profile list {0}", returnStatus.ToString());
            }
            return returnStatus;
        }
        /// <summary>
        /// Delegates to the overload below using the stored service URI.
        /// </summary>
        public async Task<iReturnStatus> CreateProfile(string profileName, DriverProfileId profile_info, byte[] data) {
            return await this.CreateProfile(this.PsmServiceUri, profileName, profile_info, data);
        }
        /// <summary>
        /// Uploads data as the request body together with the profile's metadata. profileName is
        /// sent as the name, while the URI, OS, CPU, driver name and model come from profile_info.
        /// </summary>
        public async Task<iReturnStatus> CreateProfile(string psmServiceUri, string profileName, DriverProfileId profile_info, byte[] data) {

            IppUri uri = new IppUri(psmServiceUri);
            uri.Secure = true;
            iPrint.Common.Net.Security.HttpSecurity httpSecurity = new HttpSecurity() {
                WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL,
                AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC
            };
            // Percent-escapes characters not allowed in a URI; ListProfiles reverses this with
            // UnescapeDataString when reading profiles back.
            string encodedUri = System.Uri.EscapeUriString(profile_info.ResourceURI);
            // Integer division truncates to whole seconds, e.g. 5,500 ms becomes 5.
            long time = PrintUtils.CurrentUnixTimeMilliseconds() / (1000);

            // The PRINTER_ATTRIBUTES_TAG entry starts a second group, so profile-keyname and
            // profile-time go out as printer attributes, not operation attributes.
            var parameters = new System.Collections.Generic.List<IPPParameter>() {
                    new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.CHARSET, Name.ATTRIBUTES_CHARSET, Context.CharSet),
                    new IPPParameter(ValueTag.NATURAL_LANGUAGE, Name.ATTRIBUTES_NATURAL_LANGUAGE, Context.NaturalLanguage),
                    new IPPParameter(ValueTag.URI, Name.SERVICE_URI, psmServiceUri),
                    new IPPParameter(ValueTag.KEYWORD, Name.OPERATION_NAME, "create-profile"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, Name.PROFILE_NAME, profileName),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-uri", encodedUri),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-platform-os", profile_info.ResourceOS.OS_Name),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-cpu", profile_info.ResourceOS.CPUArch),
                    new IPPParameter(DelimiterTag.PRINTER_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "profile-keyname", profile_info.DriverName),
                    new IPPParameter(ValueTag.INTEGER, "profile-time", System.BitConverter.GetBytes(Net.Ipp.Utils.ConvertToBigEndian((uint)time)))
                };
            // The model is optional and is added only when present; it must be appended before the
            // end tag below so it stays inside the printer-attributes group.
            if (profile_info.PrinterModel != null) {
                parameters.Add(new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "profile-printer-model", profile_info.PrinterModel));
            }
            parameters.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            // SendRequest(data) sends the profile bytes along with the attributes; the status is
            // returned whether or not it succeeded.
            var returnStatus = await IPPRequest.Create(Context, uri, ref httpSecurity, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_NOVELL_MGMT, parameters).SendRequest(data);
            if (returnStatus.Result == iResult.N_SUCCESS) {
                Logger.Debug("CreaterProfile() : Create Driver Profile [{0}] SUCCESS.", profileName);
            } else {
                Logger.Error("CreaterProfile() : Failed to create driver profile [{0}] {1}", profileName, returnStatus.Status.ToString());
            }
            return returnStatus;
        }
        /// <summary>
        /// Same request shape as CreateProfile but with operation name modify-profile and no
        /// profile-keyname, and it always targets the stored service URI.
        /// </summary>
        public async Task<iReturnStatus> ModifyProfile(string profileName, DriverProfileId profile_info, byte[] data) {
            var psmServiceUri = PsmServiceUri;
            IppUri uri = new IppUri(psmServiceUri);
            uri.Secure = true;
            iPrint.Common.Net.Security.HttpSecurity httpSecurity = new HttpSecurity() {
                WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL,
                AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC
            };
            string encodedUri = System.Uri.EscapeUriString(profile_info.ResourceURI);
            // Whole seconds since the Unix epoch, encoded below the same way as in CreateProfile.
            long time = PrintUtils.CurrentUnixTimeMilliseconds() / (1000);

            // The printer-attributes group here holds only profile-time, plus printer model when
            // present.
            var parameters = new System.Collections.Generic.List<IPPParameter>() {
                    new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.CHARSET, Name.ATTRIBUTES_CHARSET, Context.CharSet),
                    new IPPParameter(ValueTag.NATURAL_LANGUAGE, Name.ATTRIBUTES_NATURAL_LANGUAGE,Context.NaturalLanguage),
                    new IPPParameter(ValueTag.URI, Name.SERVICE_URI, psmServiceUri),
                    new IPPParameter(ValueTag.KEYWORD, Name.OPERATION_NAME, "modify-profile"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, Name.PROFILE_NAME, profileName),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-uri", encodedUri),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-platform-os", profile_info.ResourceOS.OS_Name),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-cpu", profile_info.ResourceOS.CPUArch),
                    new IPPParameter(DelimiterTag.PRINTER_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.INTEGER, "profile-time", System.BitConverter.GetBytes(Net.Ipp.Utils.ConvertToBigEndian((uint)time)))
                };
            if (profile_info.PrinterModel != null) {
                parameters.Add(new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "profile-printer-model", profile_info.PrinterModel));
            }
            parameters.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            var returnStatus = await IPPRequest.Create(Context, uri, ref httpSecurity, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_NOVELL_MGMT, parameters).SendRequest(data);
            if (returnStatus.Result == iResult.N_SUCCESS) {
                Logger.Debug("ModifyProfile() : Modify Driver Profile [{0}] SUCCESS.", profileName);
            } else {
                Logger.Error("ModifyProfile() : Failed to modify driver profile [{0}] {1}", profileName, returnStatus.Status.ToString());
            }
            return returnStatus;
        }
        /// <summary>
        /// Identifies the profile to delete by name, escaped resource URI, OS name and CPU; no body
        /// and no time are sent.
        /// </summary>
        public async Task<iReturnStatus> RemoveProfile(DriverProfileId driverProfile) {
            var psmServiceUri = this.PsmServiceUri;
            IppUri uri = new IppUri(psmServiceUri);
            uri.Secure = true;
            iPrint.Common.Net.Security.HttpSecurity httpSecurity = new HttpSecurity() {
                WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL,
                AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC
            };
            // Escaped the same way as in CreateProfile, so the URI should match what was stored.
            string encodedUri = System.Uri.EscapeUriString(driverProfile.ResourceURI);
            var parameters = new System.Collections.Generic.List<IPPParameter>() {
                    new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.CHARSET, Name.ATTRIBUTES_CHARSET, Context.CharSet),
                    new IPPParameter(ValueTag.NATURAL_LANGUAGE, Name.ATTRIBUTES_NATURAL_LANGUAGE, Context.NaturalLanguage),
                    new IPPParameter(ValueTag.URI, Name.SERVICE_URI, psmServiceUri),
                    new IPPParameter(ValueTag.KEYWORD, Name.OPERATION_NAME, "remove-profile"),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, Name.PROFILE_NAME, driverProfile.ProfileName),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-uri", encodedUri),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-platform-os", driverProfile.ResourceOS.OS_Name),
                    new IPPParameter(ValueTag.NAME_WITHOUT_LANGUAGE, "driver-profile-cpu", driverProfile.ResourceOS.CPUArch),
                };
            parameters.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            var returnStatus = await IPPRequest.Create(Context, uri, ref httpSecurity, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_NOVELL_MGMT, parameters).SendRequest();
            if (returnStatus.Result == iResult.N_SUCCESS) {
                Logger.Debug("RemoveProfile() : Remove Driver Profile [{0}] SUCCESS.", driverProfile.ProfileName);
            } else {
                Logger.Error("RemoveProfile() : Failed to remove driver profile [{0}] {1}", driverProfile.ProfileName, returnStatus.Status.ToString());
            }
            return returnStatus;
        }
        /// <summary>
        /// Appends every name the service returns to psmList, without clearing it first; on failure
        /// the list is left as it was.
        /// </summary>
        public async Task<iReturnStatus> ListAllLocalPSM(System.Collections.Generic.List<string> psmList) {
            var psmServiceUri =this.PsmServiceUri;

            IppUri uri = new IppUri(psmServiceUri);
            uri.Secure = true;
            iPrint.Common.Net.Security.HttpSecurity httpSecurity = new HttpSecurity() {
                WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL,
                AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC
            };
            var parameters = new System.Collections.Generic.List<IPPParameter>() {
                    new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                    new IPPParameter(ValueTag.CHARSET, Name.ATTRIBUTES_CHARSET, Context.CharSet),
                    new IPPParameter(ValueTag.NATURAL_LANGUAGE, Name.ATTRIBUTES_NATURAL_LANGUAGE,Context.NaturalLanguage),
                    new IPPParameter(ValueTag.URI, Name.IDS_URI, psmServiceUri),
                    new IPPParameter(ValueTag.KEYWORD, Name.OPERATION_NAME, "list-psm-all")
                };
            parameters.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            var ippRequest = IPPRequest.Create(Context, uri, ref httpSecurity, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_NOVELL_MGMT, parameters);
            var returnStatus = await ippRequest.SendRequest();
            if (returnStatus.Result == iResult.N_SUCCESS) {
                foreach (var attributeSet in  ippRequest.GetResponse().AttributeGroup) {
                    // Unlike ListProfiles, the names are read from the operation-attributes group.
                    if (attributeSet.delimiterTag == DelimiterTag.OPERATION_ATTRIBUTES_TAG) {
                        foreach (var attribute in attributeSet.attributes) {
                            if (attribute.name.Equals(Attribute.PSM_OBJECT_NAME)) {
                                // All values of the attribute are taken, not just the first, and
                                // each is unescaped before being added.
                                foreach(var val in attribute.Values) {
                                    var psmName = System.Uri.UnescapeDataString(val.GetString());
                                    psmList.Add(psmName);
                                }                               
                            }
                        }
                    }
                }
                Logger.Debug("ListAllLocalPSM() : List All PSM SUCCESS.");
            } else {
                Logger.Error("ListAllLocalPSM() : Failed to list all PSM");
            }
            return returnStatus;
        }
        
        /// <summary>
        /// Sends a different operation to printerUri instead of the stored service URI, asking for
        /// the data of driverProfile for the given driver. On success the downloaded bytes are
        /// placed in returnStatus.ReturnObject.
        /// </summary>
        public async Task<iReturnStatus> RetrieveProfileData(DriverProfileId driverProfile, PrinterDriverInfo driver, string printerUri) {
            IppUri uri = new IppUri(printerUri);
            uri.Secure = true;
            iPrint.Common.Net.Security.HttpSecurity httpSecurity = new HttpSecurity() {
                WireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_SSL,
                AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC
            };
            string infFileURI = System.Uri.EscapeUriString(driver.ResourceURI);
            // The OS is sent as the numeric value of its OS_Id.
            string osId = ((int)driver.OSType.OS_Id).ToString(); 
            // Both times are sent as 0, and the file-date-time part is appended to the query as
            // literal text.
            string clientPrintSupportQuery = $"id={osId}&inf={infFileURI}&name={driver.DriverName}&time=0&profile-name={driverProfile.ProfileName}&profile-time=0" 
                + @"<file-date-time=1970-01-01T00:00:00Z";
            var parameters = new System.Collections.Generic.List<IPPParameter>()
            {
                new IPPParameter(DelimiterTag.OPERATION_ATTRIBUTES_TAG),
                new IPPParameter(ValueTag.CHARSET, Name.ATTRIBUTES_CHARSET, Context.CharSet),
                new IPPParameter(ValueTag.NATURAL_LANGUAGE, Name.ATTRIBUTES_NATURAL_LANGUAGE,Context.NaturalLanguage),
                new IPPParameter(ValueTag.URI, Name.PRINTER_URI, printerUri),
                new IPPParameter(ValueTag.OCTET_STRING, "client-print-support-files-query", clientPrintSupportQuery)
            };
            parameters.Add(new IPPParameter(DelimiterTag.END_ATTRIBUTES_TAG));
            var ippRequest = IPPRequest.Create(Context, uri, ref httpSecurity, IPPVersion.VERSION_1_1, IPPOperation.OPERATION_NOVELL_GET_DRV_PROFILE, parameters);
            var returnStatus = await ippRequest.SendRequest();
            if (returnStatus.Result == iResult.N_SUCCESS) {
                var response = ippRequest.GetResponse();
                // The response carries its payload as a file on disk; the path and its directory
                // come from the response object.
                var dataFilePath = response.AttachmentDataFile;
                // If no file exists, the call still reports success but ReturnObject is not set by
                // this method, so callers must check it.
                if (File.Exists(dataFilePath)) {
                    var profileData = File.ReadAllBytes(dataFilePath);
                    // An empty file leaves ReturnObject unset as well.
                    if (profileData != null && profileData.Length > 0) {
                        returnStatus.ReturnObject = profileData;
                    }
                    // The whole attachment directory is deleted recursively after reading, even
                    // when the file was empty, so the path is unusable once this method returns.
                    Directory.Delete(response.AttachmentDataDir, true);
                }
                Logger.Debug("RetrieveProfileData() : Retrieve Profile Data [{0}] SUCCESS.", driverProfile.ProfileName);
            } else {
                Logger.Error("RetrieveProfileData() : Failed to retrieve data for driver profile [{0}] {1}", driverProfile.ProfileName, returnStatus.Status.ToString());
            }
            return returnStatus;
        }
        #endregion
    }
}
