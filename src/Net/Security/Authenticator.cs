/*
 * Decides whether a request needs credentials and writes the resulting Authorization line into the
 * caller's HttpSecurity. A cached login credential is reused if one exists. Otherwise a fresh
 * credential is marked as coming from the UI prompt. The Status field carries a failure from one
 * call to the next, so that a later prompt asks before retrying.
 */
using System;
using System.Text;
using iPrint.Common.Logging;
using iPrint.Common.Net.Security;
using System.Windows;

namespace iPrint.Common.Net.Security {
    public class Authenticator
    {
        /// <summary>
        /// Shared across calls. The UI path replaces it, and IsCredentialExists checks its source
        /// and user name.
        /// </summary>
        internal Credential currentCredential;
        internal iStatus Status = iStatus.Default;

        /// <summary>
        /// Needs a matching source and a non-empty user name. Password and token are not checked
        /// here; IsValid checks them.
        /// </summary>
        internal bool IsCredentialExists(CredentialSource source) {
            if (currentCredential != null && currentCredential.Source == source && !string.IsNullOrEmpty(currentCredential.UserName)) {
                Logger.Debug("IsCredentialExists() : Credentials present.");
                return true;
            }
            Logger.Debug("IsCredentialExists() : Credentials not present.");
            return false;
        }

        // client side server security core
        internal iResult GetAuthCredential(ref HttpSecurity security) {

            // Both locals stay at failure unless a credential is found or accepted.
            iResult retval = iResult.N_FAILURE;
            bool isValidCredential = false;

            // With no Basic or Digest challenge and no wire protocol, no credential is needed. A
            // set wire protocol goes on to the credential step even without a challenge.
            if (security.AuthChallengeType != HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC &&
                security.AuthChallengeType != HTTPAuthChallengeEnum.AUTH_CHALLENGE_DIGEST &&
                security.WireProtocolType == HTTPSecurityWireProtocolEnum.SECURITY_WIRE_PROTOCOL_NONE) {
                Logger.Debug("GetAuthCredential() : End (did not need a credential)");
                return iResult.N_SUCCESS;
            }

            // Check if cached credential is present from login 
            if (IsCredentialExists(CredentialSource.LoginRequest)) {
                // A login credential with neither password nor token can't build the header that
                // a Basic or Digest challenge asks for; with no challenge the request goes without.
                if (!currentCredential.IsValid) {
                    if (security.AuthChallengeType == HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE)
                        return iResult.N_SUCCESS;
                    Status = iStatus.AuthenticationFailed;
                    return iResult.N_FAILURE;
                }

                // A valid login credential with no challenge yet is sent up front by switching the
                // challenge to Basic, so GetAuthToken builds a header.
                if (security.AuthChallengeType == HTTPAuthChallengeEnum.AUTH_CHALLENGE_NONE) {
                    security.AuthChallengeType = HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC;
                }

                isValidCredential = true;
                Logger.Debug("GetAuthCredential() : Got credentials.");
            }
            else {
                // UI display
                Credential tmpCredential = new Credential();
                // set the type
                tmpCredential.CredTypeRequested = security.ServerCredType;
                // get the credential from UI
                if (GetCredentialFromUI(ref tmpCredential) == iResult.N_SUCCESS) {
                    Logger.Debug("GetAuthCredential() : Got credentials from UI");

                    // set this object as credentials
                    currentCredential = tmpCredential;
                    isValidCredential = true;
                }
            }

            // if valid credential then build authchallenge header
            if (isValidCredential) {
                // based on cred type build authorization header
                security.AuthorizationLine = GetAuthToken(ref currentCredential, security.AuthChallengeType);
                retval = iResult.N_SUCCESS;
            }

            return retval;
        }

        /// <summary>
        /// Only Basic yields a header, and any other challenge gives an empty string. A token gives
        /// "Basic Bearer." plus the token. Otherwise user "ann" with password "pw" encodes "ann:pw"
        /// as UTF-8 base64, giving "Basic YW5uOnB3".
        /// </summary>
        private string GetAuthToken(ref Credential credential, HTTPAuthChallengeEnum authChallengeType) {
            if (authChallengeType == HTTPAuthChallengeEnum.AUTH_CHALLENGE_BASIC) {
                if (!string.IsNullOrEmpty(credential.AccessToken)) {
                    return "Basic Bearer." + credential.AccessToken;
                }
                else {
                    // basic authentication header
                    return "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.PassWord));
                }
            }

            return "";
        }

        private iResult GetCredentialFromUI(ref Credential tmpCredential) {
            // Asks only after an AuthenticationFailed status while the cached credential came from
            // the UI. Answering No sets UserCancelled and fails the call.
            if (Status == iStatus.AuthenticationFailed && IsCredentialExists(CredentialSource.UIPrompt)) {
                if (MessageBox.Show("Authentication Failed. Do you want to try again?", "Login Error", MessageBoxButton.YesNo) != MessageBoxResult.Yes) {
                    Status = iStatus.UserCancelled;
                    return iResult.N_FAILURE;
                }
            }
            tmpCredential.Source = CredentialSource.UIPrompt;
            return iResult.N_SUCCESS;
        }
    }
}
