/*
 * Plain settings for one print service: the DS object name, DN and password, the DS server name
 * and port, and the service host name. PrintManager builds its URIs from ServiceHostName and
 * DSObjectDN.
 */
using iPrint.Common.Net;
using iPrint.Common.Utils;
using System;

namespace iPrint.Common.Print
{
    public class PrintServiceConfig
    {
        public String DSObjectName { get; set; }
        public String DSObjectDN { get; set; }
        public String DSObjectPassword { get; set; }
        public String DSServerName { get; set; }
        public String DSServerPort { get; set; }
        public String ServiceHostName { get; set; }

    }
}
