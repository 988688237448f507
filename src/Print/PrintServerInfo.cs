/*
 * Holds two service configs, one under PSMServiceConfig and one under IDSServiceConfig, with no
 * behavior of its own.
 */
using iPrint.Common.Net;
using iPrint.Common.Net.Security;
using iPrint.Common.Utils;

namespace iPrint.Common.Print
{
    public class PrintServerInfo
    {
        public PrintServiceConfig PSMServiceConfig { get; set; }

        public PrintServiceConfig IDSServiceConfig { get; set; }

    }
}
