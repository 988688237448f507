// Replacement for the parts of System.DirectoryServices.Protocols that the library calls; Mono's
// own copy throws NotImplementedException. The work is handed on to Novell.Directory.Ldap, which
// Mono ships.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
    public delegate bool VerifyServerCertificateCallback(LdapConnection connection, X509Certificate certificate);

    public enum AuthType { Basic = 1 }

    public enum SearchScope { Subtree = 2 }

    public enum DereferenceAlias { Never = 0 }

    public class LdapSessionOptions
    {
        public int ProtocolVersion { get; set; } = 3;
        public bool SecureSocketLayer { get; set; }
        public VerifyServerCertificateCallback VerifyServerCertificate { get; set; }
    }

    public abstract class DirectoryRequest { }

    public abstract class DirectoryResponse { }

    public class SearchRequest : DirectoryRequest
    {
        public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
        {
            DistinguishedName = distinguishedName;
            Filter = ldapFilter;
            Scope = searchScope;
            Attributes = attributeList;
        }

        public string DistinguishedName { get; }
        public string Filter { get; }
        public SearchScope Scope { get; }
        public string[] Attributes { get; }
        public DereferenceAlias Aliases { get; set; }
    }

    public class SearchResponse : DirectoryResponse
    {
        internal SearchResponse(IList<SearchResultEntry> entries)
        {
            Entries = new SearchResultEntryCollection(entries);
        }

        public SearchResultEntryCollection Entries { get; }
    }

    public class SearchResultEntryCollection : ReadOnlyCollection<SearchResultEntry>
    {
        internal SearchResultEntryCollection(IList<SearchResultEntry> entries) : base(entries) { }
    }

    public class SearchResultEntry
    {
        internal SearchResultEntry(LdapEntry entry)
        {
            DistinguishedName = entry.DN;
            foreach (LdapAttribute attribute in entry.getAttributeSet())
            {
                Attributes.Add(new DirectoryAttribute(attribute));
            }
        }

        public string DistinguishedName { get; }
        public SearchResultAttributeCollection Attributes { get; } = new SearchResultAttributeCollection();
    }

    public class SearchResultAttributeCollection
    {
        private readonly Dictionary<string, DirectoryAttribute> attributes =
            new Dictionary<string, DirectoryAttribute>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Null when the entry has no attribute of that name.</summary>
        public DirectoryAttribute this[string attributeName]
        {
            get { return attributes.TryGetValue(attributeName, out DirectoryAttribute a) ? a : null; }
        }

        public ICollection Values { get { return attributes.Values; } }

        internal void Add(DirectoryAttribute attribute)
        {
            attributes[attribute.Name] = attribute;
        }
    }

    public class DirectoryAttribute
    {
        private readonly List<byte[]> values = new List<byte[]>();

        internal DirectoryAttribute(LdapAttribute attribute)
        {
            Name = attribute.Name;
            foreach (sbyte[] value in attribute.ByteValueArray)
            {
                byte[] bytes = new byte[value.Length];
                Buffer.BlockCopy(value, 0, bytes, 0, value.Length);
                values.Add(bytes);
            }
        }

        public string Name { get; }

        /// <summary>The values as byte arrays, the form the library asks for.</summary>
        public object[] GetValues(Type valuesType)
        {
            // valuesType is ignored and byte arrays are always returned.
            // System.DirectoryServices.Protocols gives strings for typeof(string), byte arrays for
            // typeof(byte[]), and throws ArgumentException for any other type.
            return values.ToArray();
        }
    }

    public class LdapConnection : IDisposable
    {
        private readonly Novell.Directory.Ldap.LdapConnection connection = new Novell.Directory.Ldap.LdapConnection();
        private readonly string host;
        private readonly int port = 389;

        /// <param name="server">"host" or "host:port".</param>
        public LdapConnection(string server)
        {
            string[] parts = server.Split(':');
            host = parts[0];
            if (parts.Length > 1)
            {
                port = int.Parse(parts[1]);
            }
        }

        public LdapSessionOptions SessionOptions { get; } = new LdapSessionOptions();

        /// <summary>
        /// AuthType is stored but never read. Bind always does a simple bind with UserName and
        /// Password, ignoring Domain, whereas the real class chooses the bind method from AuthType.
        /// </summary>
        public AuthType AuthType { get; set; }

        public void Bind(NetworkCredential newCredential)
        {
            Connect();
            connection.Bind(SessionOptions.ProtocolVersion, newCredential.UserName, newCredential.Password);
        }

        public DirectoryResponse SendRequest(DirectoryRequest request)
        {
            // Only searches are handled. Any other DirectoryRequest, which the real class sends as
            // its own operation, fails with InvalidCastException.
            SearchRequest search = (SearchRequest)request;
            Connect();
            LdapSearchConstraints constraints = new LdapSearchConstraints(connection.SearchConstraints);
            constraints.Dereference = (int)search.Aliases;
            LdapSearchResults results = connection.Search(search.DistinguishedName, (int)search.Scope,
                search.Filter, search.Attributes, false, constraints);

            List<SearchResultEntry> entries = new List<SearchResultEntry>();
            while (results.hasMore())
            {
                entries.Add(new SearchResultEntry(results.next()));
            }
            return new SearchResponse(entries);
        }

        /// <summary>
        /// Novell's Disconnect disposes the stream under its own reader thread, whose
        /// ObjectDisposedException would end the process: the reader is stopped first.
        /// </summary>
        public void Dispose()
        {
            if (!connection.Connected)
            {
                return;
            }
            object state = Field(connection, "conn");
            Thread reader = Field(state, "reader") as Thread;
            if (reader != null && reader != Thread.CurrentThread)
            {
                reader.Abort();
                reader.Join(1000);
            }
            connection.Disconnect();
        }

        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Connects on the first request, so a search may come before the bind.</summary>
        private void Connect()
        {
            if (!connection.Connected)
            {
                if (SessionOptions.SecureSocketLayer && SessionOptions.VerifyServerCertificate != null)
                {
                    VerifyCertificate();
                }
                connection.SecureSocketLayer = SessionOptions.SecureSocketLayer;
                connection.Connect(host, port);
            }
        }

        /// <summary>
        /// Novell's SSL applies only the system's own checks, so the server's certificate is fetched
        /// here first and handed to the caller's VerifyServerCertificate.
        /// </summary>
        private void VerifyCertificate()
        {
            // Unlike the real class, which calls VerifyServerCertificate during the handshake of
            // the session's own connection, this stub checks the certificate of a separate earlier
            // connection.
            X509Certificate certificate = null;
            using (TcpClient client = new TcpClient(host, port))
            using (SslStream ssl = new SslStream(client.GetStream(), false, (s, c, chain, errors) => (certificate = new X509Certificate(c.GetRawCertData())) != null))
            {
                ssl.AuthenticateAsClient(host);
            }
            if (!SessionOptions.VerifyServerCertificate(this, certificate))
            {
                throw new LdapException("The server's certificate was refused.", LdapException.CONNECT_ERROR, host);
            }
        }
    }
}
