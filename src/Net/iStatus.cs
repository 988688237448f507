/*
 * Detailed outcome codes that the HTTP request code stores in LastStatus. Default is -1 and
 * Success is zero. The remaining positive values name specific connection, authentication, server,
 * file, parsing and IPP failures.
 */
namespace iPrint.Common.Net
{
    public enum iStatus
    {
        Default = -1,
        Success = 0,
        ConnectionTimedOut = 1,
        CertificateError = 2,
        AuthenticationFailed = 3,
        Failure = 4,
        InvalidURI = 5,
        NoInternetConnectionAvailable = 6,
        ServerNotFound = 7,
        IncompatibleServer = 8,
        ServerAlreadyConfigured = 9,
        UserCancelled = 10,
        JsonParseError = 11,
        RESTError = 12,
        FileInvalidOrDoesNotExist = 13,
        NoPrinterFound = 14,
        UnauthorizedAccessToFile = 15,
        ServiceUnavailable = 16,
        UnsupportedServerVersion = 17,
        PrinterAlreadyExists = 18,
        IPPError = 19,
        IPPAttributeError = 20,
        IPPClientNotAuthorized = 21,
        AadAuthenticationError = 22,
    }
}
