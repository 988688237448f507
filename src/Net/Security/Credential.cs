/*
 * Holds one set of credentials, where they came from, and the credential type the server asked
 * for. IsValid needs a user name and at least one of a password or an access token.
 */
namespace iPrint.Common.Net.Security
{
    class Credential
    {
        /// <summary>
        /// Compared by Authenticator.IsCredentialExists to tell login credentials from UI prompts.
        /// </summary>
        internal CredentialSource Source;

        private HTTPSecurityServerCredEnum _credTypeRequested;
        private string _realm;
        private string _username;
        private string _password;
        private string _accessToken;

        internal HTTPSecurityServerCredEnum CredTypeRequested { get { return _credTypeRequested; } set { _credTypeRequested = value; } }
        internal string Realm { get { return _realm; } set { _realm = value; } }
        internal string UserName { get { return _username; } set { _username = value; } }
        internal string PassWord { get { return _password; } set { _password = value; } }
        internal string AccessToken {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        internal bool IsValid { get {
                if (string.IsNullOrEmpty(_username) || (string.IsNullOrEmpty(_password) && string.IsNullOrEmpty(_accessToken))) return false;
                return true;
            } }
    }
}
