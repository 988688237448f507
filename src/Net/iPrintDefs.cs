/*
 * Format strings for service addresses. Slot {0} takes the host and {1} a printer segment. REST
 * and LDAP auth addresses use https, the printer list uses the ipp scheme, and the IPP and PSM
 * service addresses use http. The last two share the same pattern.
 */
namespace iPrint.Common.Net
{
    class iPrintDefs
    {

        #region REST Uri
        internal const string sRESTUriLogin = @"https://{0}/iprint/v2/login";
        internal const string sRESTSystemInfo = @"https://{0}/iprint/system";
        internal const string sRESTUriPrinterList = @"https://{0}/iprint/v2/printers";
        internal const string sRESTUriPrinter = @"https://{0}/iprint/v2/printers/{1}";
        internal const string sRESTUriPrintingOptions = @"https://{0}/iprint/config";
        #endregion

        #region Ipp Uri
        internal const string sIPPUriPrinterList = @"ipp://{0}/ipp/IppSrvr";
        internal const string sIPPServiceUri = @"http://{0}/ipp";
        internal const string sPSMServiceUri = @"http://{0}/ipp";
        #endregion

        #region Client-Auth
        internal const string sLdapAdminAuthUri = @"https://{0}/iprintauth/ldap-admin/auth";
        #endregion
    }
}
