namespace iPrint.Common.Net.Ipp
{
	/// <summary>
	/// Roles are single-bit flags, so they combine by OR; 0x08 is unused and ROLE_PSM_MANAGER is
	/// 0x10.
	/// </summary>
	public enum UserRole
	{
		ROLE_PA_NONE		= 0,		/* Used to indicate no access */
		ROLE_PA_USER		= 0x01,		/* User */
		ROLE_PA_OPERATOR	= 0x02,		/* Job operator */
		ROLE_PA_ACCOUNTANT	= 0x04,		/* Access to Accounting info */
		ROLE_PSM_MANAGER	= 0x10,
	}
}
