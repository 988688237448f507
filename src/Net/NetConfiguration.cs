/*
 * Holds proxy settings. A new instance starts with proxying off and an empty proxy URL, and code
 * in the assembly can change both.
 */
namespace iPrint.Common.Net
{
    public class NetConfiguration
    {
        private string _proxyUrl;

        internal bool UseProxy { get; set; }
        internal string ProxyUrl {
            get {
                return _proxyUrl;
            }
            set {
                _proxyUrl = value;
            }
        }

        public NetConfiguration() {
            UseProxy = false;
            ProxyUrl = "";
        }
    }
}
