/*
 * Install-type, printer-status and compression enums, plus the IPrinter contract of four bool
 * operations. COMPRESS_UNKNOWN is pinned at 0xa, while the other compression values run from 0 to
 * 3.
 */
namespace iPrint.Common.Print
{
    public enum IPPInstallType
    {
        INSTALL_TYPE_NONE,
        INSTALL_TYPE_PRINTER_DRIVER,
        INSTALL_TYPE_DRIVER_PROFILE
    }

    interface IPrinter
    {
        bool Install();
        bool UnInstall();
        bool RefreshStatus();
        bool PrintJob();
    }

    public enum iPrinterStatus
    {
        PrinterReady = 0,
        PrinterNotReady,
        PrinterAuthenticationFailed,
        PrinterNotAuthorized,
        PrinterStatusNotAvailable,
    }

    public enum IPPCompression
    {
        COMPRESS_NONE,
        COMPRESS_COMPRESS,
        COMPRESS_DEFLATE,
        COMPRESS_GZIP,
        COMPRESS_UNKNOWN = 0xa
    }
}
