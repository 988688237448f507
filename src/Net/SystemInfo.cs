/*
 * Plain holder for a server's name and version details; RESTGetServerInfo passes one to the REST
 * service.
 */
using System;

namespace iPrint.Common.Net
{
    public class SystemInfo
    {
        public string ServerName { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string Version { get; set; }

        public SystemInfo() {
        }
    }
}
