/*
 * Carries a connection's security state, which the caller passes by reference to Authenticator.
 * Authenticator reads the challenge type and wire protocol, copies the server credential type into
 * new credentials, and writes back the Authorization line.
 */
namespace iPrint.Common.Net.Security
{
    // Helper Public class to store the security info with network connection
    public class HttpSecurity
    {
        private HTTPAuthChallengeEnum _authChallengeType;
        private HTTPSecurityWireProtocolEnum _wireProtocolType;
        private HTTPSecurityServerCredEnum _serverCredType;
        private string _realm;
        private string _authorizationLine;

        internal HTTPAuthChallengeEnum AuthChallengeType { get { return _authChallengeType; } set { _authChallengeType = value; } }
        internal HTTPSecurityWireProtocolEnum WireProtocolType { get { return _wireProtocolType; } set { _wireProtocolType = value; } }
        internal HTTPSecurityServerCredEnum ServerCredType { get { return _serverCredType; } set { _serverCredType = value; } }
        internal string Realm { get { return _realm; } set { _realm = value; } }
        internal string AuthorizationLine { get { return _authorizationLine; } set { _authorizationLine = value; } }

        /// <summary>
        /// The defaults of no challenge and no wire protocol are the case Authenticator treats as
        /// needing no credential.
        /// </summary>
        public HttpSecurity() {
            _authChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE;
            _wireProtocolType = HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_NONE;
        }
    }
}
