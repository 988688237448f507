/*
 * Plain record of one printing resource: its target platform, URI, names, type, format, version,
 * the time string stored when it was added, and its size. It has no behavior.
 */
using iPrint.Common.Application;
using System;

namespace iPrint.Common.Print
{
    public class IDSResource
    {
        public iPrint.Common.Application.PlatformOSType OSType { get; set; }
        public String ResourceURI { get; set; }
        public String DriverName { get; set; }
        public String ResourceType { get; set; }
        public String PDEName { get; set; }
        public String SateTimeAtAdd { get; set; }
        public String DocumentFormat { get; set; }
        public String Version { get; set; }
        public String ResourceName { get; set; }
        public int Size { get; set; }

    }
}
