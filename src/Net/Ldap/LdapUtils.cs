/*
 * Opens an LDAPS connection on port 636 and binds as a user, first resolving a plain user name to
 * a distinguished name. GetLdapConnection sets LDAP v3 with SSL and a certificate check. It uses
 * the name as the DN when it begins with cn=; otherwise it escapes the name and calls FindFirstDN
 * with a filter that requires both uid and cn to match. Any failure closes the connection through
 * CloseConnection and rethrows; on success the caller owns the bound connection.
 */
using iPrint.Common.Logging;
using System;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace iPrint.Common.Net.Ldap
{
    public static class LdapUtils
    {
        public static LdapConnection GetLdapConnection(string hostAddress, string username, string password) 
        {
            // Process-wide setting, the same one iPrintHttpRequest makes, limiting later
            // connections to TLS 1.1 or 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            LdapConnection connection = new LdapConnection(hostAddress + ":636");
            LdapSessionOptions sessionOptions = connection.SessionOptions;
            sessionOptions.ProtocolVersion = 3;
            sessionOptions.SecureSocketLayer = true;
            // The server certificate is accepted only if X509Certificate2.Verify builds a valid
            // chain for it.
            sessionOptions.VerifyServerCertificate += (LdapConnection l, X509Certificate c) => new X509Certificate2(c).Verify();
            connection.AuthType = AuthType.Basic;
            string userDN = null;

            // The prefix test ignores case, so CN=user1,o=org is used as given.
            if (username.ToLower().StartsWith("cn="))
            {
                userDN = username;
            }
            else
            {
                string escapedUsername = EscapeFilterValue(username);
                // The same escaped value fills both attributes, so only an entry whose uid and cn
                // both equal the name matches.
                string filter = string.Format("(&(uid={0})(cn={1}))", escapedUsername, escapedUsername);
                // This search runs before any bind, over the whole subtree from the empty base. If
                // nothing matches, userDN is null and the bind below is refused.
                userDN = FindFirstDN(connection, "", filter);
            }

            NetworkCredential networkCredential = new NetworkCredential(userDN, password);

            try
            {
                // A null name or an empty password would make the bind anonymous or
                // unauthenticated, which a server may accept without checking anyone.
                if (string.IsNullOrEmpty(userDN) || string.IsNullOrEmpty(password))
                    throw new InvalidCredentialException("LdapUtils::GetLdapConnection(): unknown user name or empty password.");
                connection.Bind(networkCredential);
                if (sessionOptions.SecureSocketLayer)
                {
                    Logger.Debug("SSL for encryption is enabled - SSL information:");
                }

                return connection;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "LDapConnection::GetLdapConnection(): Exception: ");
                CloseConnection(connection);
                throw ex;
            }

        }

        /// <summary>
        /// Replaces the five characters that are special in LDAP search filters with a backslash
        /// and their two-digit hex code; for example a*b becomes a\2ab.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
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
 

        /// <summary>
        /// Searches the whole subtree under searchBase without dereferencing aliases. Returns the
        /// DN of the first entry, or null when nothing matches; further matches are ignored.
        /// </summary>
        public static String FindFirstDN(LdapConnection connection, string searchBase, string filter)
        {
            SearchRequest request = new SearchRequest(searchBase, filter, SearchScope.Subtree, null);
            request.Aliases = DereferenceAlias.Never;

            SearchResponse response = (SearchResponse)connection.SendRequest(request);

            if (response.Entries.Count > 0)
                return response.Entries[0].DistinguishedName;

            return null;
        }


        /// <summary>
        /// Disposes the connection, doing nothing for null and ignoring any exception thrown while
        /// disposing.
        /// </summary>
        public static void CloseConnection(LdapConnection connection)
        {
            try
            {
                if (connection != null)
                    connection.Dispose();
            }
            catch
            {
                /* Not sure if connection gets destroyed internally if close fails */
            }
        }
    }
}
