/*
 * Internal enums for credential type, wire protocol, authentication challenge and credential
 * source. The first three count up implicitly from zero, while CredentialSource pins explicit
 * values 0 to 5.
 */
namespace iPrint.Common.Net.Security
{
	enum HTTPSecurityServerCredEnum
	{
		SECURITY_CREDENTIAL_TYPE_UNKNOWN = 0,
		SECURITY_CREDENTIAL_TYPE_HTTPSTK,
		SECURITY_CREDENTIAL_TYPE_LDAP,
		SECURITY_CREDENTIAL_TYPE_LDAP_DN,
	}

	enum HTTPSecurityWireProtocolEnum
	{
		SECURITY_WIRE_PROTOCOL_NONE = 0,
		SECURITY_WIRE_PROTOCOL_SSL,
		SECURITY_WIRE_PROTOCOL_TLS,
	}

	enum HTTPAuthChallengeEnum
	{
		AUTH_CHALLENGE_NONE = 0,
		AUTH_CHALLENGE_BASIC,
		AUTH_CHALLENGE_DIGEST,
	};

	enum CredentialSource
	{
		Unknown = 0,
		LDAPAD = 1,
		LDAPeDirectory = 2,
		SessionManager = 3,
		UIPrompt = 4,
        LoginRequest = 5,
	}
}
