/*
 * attributes-charset and attributes-natural-language are the two attributes that RFC 8011 requires
 * first in the operation group of every IPP request.
 */
namespace iPrint.Common.Extensions
{
    /// <summary>
    /// IPP attribute names used by the management requests.
    /// </summary>
    internal static class Name
    {
        internal const string ATTRIBUTES_CHARSET = "attributes-charset";
        internal const string ATTRIBUTES_NATURAL_LANGUAGE = "attributes-natural-language";
        internal const string SERVICE_URI = "service-uri";
        internal const string OPERATION_NAME = "operation-name";
        internal const string REQUESTED_ATTRIBUTES = "requested-attributes";
        internal const string PROFILE_NAME = "profile-name";
        internal const string IDS_URI = "ids-uri";
        internal const string PRINTER_URI = "printer-uri";
    }
}
