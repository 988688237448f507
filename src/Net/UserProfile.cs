/*
 * Holds a user's login details for one server. A user name that starts with "cn=" in any case is
 * also taken as a DN, which sets CnName. The display name comes from given name and surname when
 * both are set, and from CnName otherwise. The copy constructor rebuilds the same state in a new
 * object.
 */
namespace iPrint.Common.Net
{
    public class UserProfile
    {
        private string _server;
        private string _userDN;
        private string _cnName;

        private string _username;
        private string _password;
        private string _accesstoken;
        private string _userDisplayName;

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        internal string Server { get { return _server; } }
        public string UserDN {
            get { return _userDN; }
            set {
                _userDN = value;
                // Takes the CN from the DN. "cn=ann,o=acme" and "ou=it,CN=ann,o=acme" give "ann",
                // and with no comma after it CnName is everything after "cn=". The match ignores
                // case, as the constructor does. Without "cn=", CnName keeps its old value.
                int startIndex = _userDN.IndexOf("cn=", System.StringComparison.OrdinalIgnoreCase);
                if (startIndex != -1) {
                    int tmpIndex = startIndex + 3;
                    int endIndex = _userDN.IndexOf(',', tmpIndex);
                    if (endIndex == -1)
                        _cnName = _userDN.Substring(tmpIndex);
                    else
                        _cnName = _userDN.Substring(tmpIndex, endIndex - tmpIndex);
                }
            }
        }
        /// <summary>
        /// Only the UserDN setter changes this, so it stays null until a DN containing "cn=" is
        /// assigned.
        /// </summary>
        public string CnName { get { return _cnName; } private set { _cnName = value; } }
        public string UserName { get { return _username; } }
        public string Password { get { return _password; } set { _password = value; } }
        public string AccessToken { get { return _accesstoken; } }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string UserDisplayName {
            // Recomputed on every read. GivenName "Ann" and Surname "Lee" give "Ann Lee". If
            // either is empty the result is CnName, which may be null. The setter ignores its
            // value.
            get {
                if (!string.IsNullOrEmpty(GivenName) && !string.IsNullOrEmpty(Surname)) {
                    _userDisplayName = GivenName + " " + Surname;
                }
                else {
                    // use CnName
                    _userDisplayName = CnName;
                }
                return _userDisplayName;
            }
            set { }
        }

        public UserProfile(string server, string username = null, string password = null, string accesstoken = null) {
            _server = server;
            _username = username;
            _password = password;
            _accesstoken = accesstoken;

            // User name "CN=ann,o=acme" becomes the DN, so CnName is "ann". A plain "ann" leaves
            // UserDN and CnName null.
            if (!string.IsNullOrEmpty(username) && username.ToLower().StartsWith("cn=")) {
                UserDN = username;
            }
        }

        /// <summary>
        /// The chained constructor may already set UserDN from the user name. A stored DN then
        /// overrides it, and the names are copied, so later edits to the source object do not reach
        /// this one.
        /// </summary>
        public UserProfile(UserProfile userProfile) : this(userProfile._server, userProfile._username, userProfile._password, userProfile._accesstoken) {
            if (!string.IsNullOrEmpty(userProfile.UserDN)) {
                UserDN = userProfile.UserDN;
            }
            this.GivenName = userProfile.GivenName;
            this.Surname = userProfile.Surname;
        }
    }
}
