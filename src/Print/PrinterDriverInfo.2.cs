using iPrint.Common.File;
using System.DirectoryServices.Protocols;

namespace iPrint.Common.Print
{
    /// <summary>
    /// A driver resource kept in the driver store. It has no members beyond those of IDSResource.
    /// </summary>
    public class PrinterDriverInfo : IDSResource
    {
        public PrinterDriverInfo() : base()
        {
        }

    }

}
