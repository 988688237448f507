/*
 * Splits a printer URI into host, path, query, scheme and port, and rebuilds HTTP and IPP forms of
 * it from those parts. The constructor sets every field once. The Uri property then joins the
 * host, either "/ipp/" plus the short name or the original path, and the query, so the rebuilt
 * URIs carry no port. A path that starts with "/ipp/" also yields the short name and a
 * backslash-style printer name.
 */
using System;

namespace iPrint.Common.Net
{
    public class IppUri {
        private string Uri { get { return HostOrServerName + (string.IsNullOrEmpty(PrinterShortName) ? UriPath : "/ipp/" + PrinterShortName) + QueryString; } }

        internal string OrgUri;
        internal string HostOrServerName;
        internal bool Secure;
        internal string PrinterShortName;

        // Http
        public string HttpUri { get { return (Secure ? "https://" : "http://") + Uri; } }

        // Ipp
        public string ippUri { get { return "ipp://" + Uri; } }

        // HttpPrinterName =>            \\servername\printer_short_name
        internal string HttpPrinterName;

        // Other
        private int Port;
        private string UriPath;
        private string Scheme;
        private string QueryString;

        public IppUri(string uriString) {
            System.Uri uri = new System.Uri(uriString);

            HostOrServerName = uri.Host;
            this.Port = uri.Port;
            this.UriPath = uri.LocalPath;
            this.Scheme = uri.Scheme;
            this.QueryString = uri.Query;

            // Only the https scheme sets Secure, so an ipp URI rebuilds as plain http in HttpUri.
            if (Scheme.Equals("https"))
                Secure = true;
            else
                Secure = false;

            // The ipp scheme forces port 631 whatever port the string named.
            if (Scheme.Equals("ipp"))
                Port = 631;

            if (!string.IsNullOrEmpty(UriPath) && UriPath.StartsWith("/ipp/")) {
                PrinterShortName = UriPath.Substring("/ipp/".Length);

                // format: http://ESCAPEDUrl(ServerName)
                string o = (Secure ? "https://" : "http://") + uri.GetComponents(UriComponents.Host, UriFormat.UriEscaped); // no port should be included

                HttpPrinterName = @"\\" + o + @"\" + PrinterShortName;
            }

            // Kept exactly as passed, before any parsing changes.
            OrgUri = uriString;
        }
    }
}
