/*
 * Numeric codes for the Internet Printing Protocol message encoding. ValueTag holds the one-byte
 * tags that mark the type of each attribute value. IppStatusCode holds the two-byte status codes.
 * Neither enum has behavior, and the trailing ValueTag members are aliases of earlier values
 * rather than new tags.
 */
using iPrint.Common.Print;

namespace iPrint.Common.Net.Ipp
{
	/// <summary>
	/// Backed by sbyte, so each tag is one signed byte. Tags group by high nibble: 0x1 out-of-band,
	/// 0x2 integer, 0x3 octet string, 0x4 character string. Every value here is at most 0x4a, and a
	/// tag above 0x7f would not fit this type.
	/// </summary>
	public enum ValueTag : sbyte
	{
		// out-of-band (used as delimiter)
		OUTOFBAND_UNSUPPORTED = 0x10,
		OUTOFBAND_DEFAULT = 0x11,
		OUTOFBAND_UNKNOWN = 0x12,
		OUTOFBAND_NO_VALUE = 0x13,
		OUTOFBAND_NOT_SETTABLE = 0x15,
		OUTOFBAND_DELETE_ATTRIBUTE = 0x16,
		OUTOFBAND_ADMIN_DEFINE = 0x17,
		// Integer Types
		INTEGER_RESERVED = 0x20,
		INTEGER_INTEGER = 0x21,
		INTEGER_BOOLEAN = 0x22,
		INTEGER_ENUM = 0x23,
		// Octet-string types
		OCTETSTRING_UNSPECIFIEDFORMAT = 0x30,
		OCTETSTRING_DATETIME = 0x31,
		OCTETSTRING_RESOLUTION = 0x32,
		OCTETSTRING_RANGEOFINTEGER = 0x33,
		OCTETSTRING_BEGIN_COLLECTION = 0x34,
		OCTETSTRING_TEXT_WITH_LANG = 0x35,
		OCTETSTRING_NAME_WITH_LANG = 0x36,
		/// <summary>
		/// Named out-of-band, but 0x37 has high nibble 3, so a test on the nibble alone places it
		/// with the octet-string tags.
		/// </summary>
		OUTOFBAND_END_COLLECTION = 0x37,
		// Character-string types
		CHARACTERSTRING_RESERVED = 0x40,
		CHARACTERSTRING_TEXT_NO_LANG = 0x41,
		CHARACTERSTRING_NAME_NO_LANG = 0x42,
		CHARACTERSTRING_RESERVED2 = 0x43,
		CHARACTERSTRING_KEYWORD = 0x44,
		CHARACTERSTRING_URI = 0x45,
		CHARACTERSTRING_URISCHEME = 0x46,
		CHARACTERSTRING_CHARSET = 0x47,
		CHARACTERSTRING_NATURAL_LANG = 0x48,
		CHARACTERSTRING_MIMEMEDIATYPE = 0x49,
		CHARACTERSTRING_MEMBER_ATTR_NAME = 0x4a,
		// Shorter names the requests use for the same tags.
		INTEGER = INTEGER_INTEGER,
		BOOLEAN = INTEGER_BOOLEAN,
		ENUM = INTEGER_ENUM,
		OCTET_STRING = OCTETSTRING_UNSPECIFIEDFORMAT,
		TEXT_WITHOUT_LANG = CHARACTERSTRING_TEXT_NO_LANG,
		TEXTWITHOUTLANGUAGE = CHARACTERSTRING_TEXT_NO_LANG,
		NAME = CHARACTERSTRING_NAME_NO_LANG,
		NAME_WITHOUT_LANG = CHARACTERSTRING_NAME_NO_LANG,
		NAME_WITHOUT_LANGUAGE = CHARACTERSTRING_NAME_NO_LANG,
		TAG_NAME = CHARACTERSTRING_NAME_NO_LANG,
		KEYWORD = CHARACTERSTRING_KEYWORD,
		TAG_KEYWORD = CHARACTERSTRING_KEYWORD,
		URI = CHARACTERSTRING_URI,
		TAG_URI = CHARACTERSTRING_URI,
		CHARSET = CHARACTERSTRING_CHARSET,
		TAG_CHARSET = CHARACTERSTRING_CHARSET,
		NATURAL_LANG = CHARACTERSTRING_NATURAL_LANG,
		NATURAL_LANGUAGE = CHARACTERSTRING_NATURAL_LANG,
		NATURALLANGUAGE = CHARACTERSTRING_NATURAL_LANG,
		TAG_LANGUAGE = CHARACTERSTRING_NATURAL_LANG,
		MIME_MEDIA_TYPE = CHARACTERSTRING_MIMEMEDIATYPE,
	}

	/// <summary>
	/// Backed by short to hold the two-byte status. The high byte gives the group: for example,
	/// 0x040a &gt;&gt; 8 is 4, a client error, and 0x050a &gt;&gt; 8 is 5, a server error.
	/// </summary>
	public enum IppStatusCode : short
	{
		/// <summary>
		/// -1 shifts to -1, outside every group, so a high-byte range check never counts it as
		/// success or error.
		/// </summary>
		STATUS_UNKNOWN = -1,

		/*
		 * successful-ok group
		 */

		STATUS_OK = 0x0000,

		STATUS_OK_IGNORED_SUBST = 0x0001,
		STATUS_OK_CONFLICTING = 0x0002,
		STATUS_OK_IGNORED_SUBSCRIPTIONS = 0x0003,
		STATUS_OK_IGNORED_NOTIFICATIONS = 0x0004,
		STATUS_OK_TOO_MANY_EVENTS = 0x0005,
		STATUS_OK_BUT_CANCEL_SUBSCRIPTION = 0x0006,
		/*
		 * redirection-other-site group
		 */
		REDIR_OTHER_SITE = 0x0300,

		/*
		 * client-error group
		 */

		STATUS_CLNT_BAD_REQ = 0x0400,		/* bad-request */
		STATUS_CLNT_FORBIDDEN = 0x0401,		/* forbidden */
		STATUS_CLNT_NOT_AUTHENTICATED = 0x0402, /* not-authenticated */
		STATUS_CLNT_NOT_AUTHORIZED = 0x0403,	/* not-authorized */
		STATUS_CLNT_NOT_POSSIBLE = 0x0404,	/* not-possible */
		STATUS_CLNT_TIMEOUT = 0x0405,		/* timeout */
		STATUS_CLNT_NOT_FOUND = 0x0406,		/* not-found */
		STATUS_CLNT_GONE = 0x0407,		/* gone */
		STATUS_CLNT_RQST_TOO_LARGE = 0x0408,	/* request-too-large */
		STATUS_CLNT_VALUE_TOO_LONG = 0x0409,	/* request-value-too-long */
		STATUS_CLNT_DOC_FORMAT_BAD = 0x040a,	/* document-format-not-supp */
		STATUS_CLNT_ATTR_VAL_NO_SUPPORT = 0x040b,	/* attributes-or-values-not-supp */
		STATUS_CLNT_URI_NO_SUPPORT = 0x040c,	/* uri-scheme-not-supp */
		STATUS_CLNT_CHARSET_NO_SUPPORT = 0x040d,	/* charset-not-supp */
		STATUS_CLNT_CONFLICTING_ATTR = 0x040e,	/* conflicting-attrs */
		STATUS_CLNT_COMPRESSION_NOT_SUPP = 0x040f,	/* compression-not-supp */
		STATUS_CLNT_COMPRESSION_ERROR = 0x0410,	/* compression-error */
		STATUS_CLNT_DOCUMENT_FORMAT_ERROR = 0x0411,	/* document-format-error */
		STATUS_CLNT_DOCUMENT_ACCESS_ERROR = 0x0412,	/* document-access-error */
		STATUS_CLNT_ATTRIBUTES_NOT_SETTABLE = 0x0413,	/* attributes-not-settable */
		STATUS_CLNT_IGNORED_ALL_SUBSCRIPTIONS = 0x0414,	/* ignored-all-subscriptions */
		STATUS_CLNT_TOO_MANY_SUBSCRIPTIONS = 0x0415,	/* too-many subscriptions */
		STATUS_CLNT_IGNORED_ALL_NOTIFICATIONS = 0x0416,	/* ignored-all-notifications */
		STATUS_CLNT_PRT_SUPPORT_FILE_NOT_FOUND = 0x0417,	/* print-support-file-not-found */

		/// <summary>
		/// These still have high byte 4, so they fall in the client-error range.
		/// </summary>
		STATUS_CLNT_ERR_OBJECT_EXISTS = 0x0440,
		STATUS_CLNT_ERR_OBJECT_IN_USE = 0x0441,
		STATUS_CLNT_ERR_BAD_DRIVER_INFO = 0x0442,
		/*
		 * Server Error group
		 */
		STATUS_SRVR_INTERNAL_ERROR = 0x0500,	/* internal-error */
		STATUS_SRVR_OP_NO_SUPPORT = 0x0501,	/* operation not supported */
		STATUS_SRVR_SERVICE_UNAVAILABLE = 0x0502,	/* service-unavailable */
		STATUS_SRVR_VERSION_NO_SUPPORT = 0x0503,	/* version-not-supported */
		STATUS_SRVR_DEVICE_ERROR = 0x0504,	/* device-error */
		STATUS_SRVR_TEMPORARY_ERROR = 0x0505,	/* temporary-error */
		STATUS_SRVR_NOT_ACCEPT_JOBS = 0x0506,	/* not-accepting-jobs */
		STATUS_SRVR_BUSY = 0x0507,		/* busy */
		STATUS_SRVR_JOB_CANCELLED = 0x0508,	/* job-cancelled */
		STATUS_SRVR_MULTI_DOC_JOBS_NOT_SUPP = 0x0509,	/* multiple documents jobs not supported */
		STATUS_SRVR_PRINTER_IS_DEACTIVATED = 0x050a,	/* printer is deactivated */
	}
}
