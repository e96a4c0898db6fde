namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Base.Designer;

	/// <summary>
	/// ORMapper QTB class for "FindUsersInRoleQry".
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class FindUsersInRoleQry_TB : Query
	{
		/// <summary>
		/// Return the type of the actual query FindUsersInRoleQry.
		/// </summary>
		public override Type ActualType() { return typeof(FindUsersInRoleQry); }
	}
}
