/*
 * IPP delimiter tags that open each attribute group in an encoded message. 0x03 ends the attribute
 * section, so END_ATTRIBUTES_TAG is an alias of END_OF_ATTRIBUTES_TAG.
 */
namespace iPrint.Common.Net.Ipp
{
    public enum DelimiterTag : byte
    {
        DELIMITER_RESERVED = 0x00,
        OPERATION_ATTRIBUTES_TAG = 0x01,
        JOB_ATTRIBUTES_TAG = 0x02,
        END_OF_ATTRIBUTES_TAG = 0x03,
        END_ATTRIBUTES_TAG = END_OF_ATTRIBUTES_TAG,
        PRINTER_ATTRIBUTES_TAG = 0x04,
        UNSUPPORTED_ATTRIBUTES_TAG = 0x05,
        SUBSCRIPTION_ATTRIBUTES_TAG = 0x06,       /* [RFC3995] */
        EVENT_NOTIFICATION_ATTRIBUTES_TAG = 0x07,     /* [RFC3995] */
        IDS_ATTRIBUTES_TAG = 0x0D,
        REPOSITORY_ATTRIBUTES_TAG = 0x0E,
        RESOURCE_ATTRIBUTES_TAG = 0x0F
    }
}
