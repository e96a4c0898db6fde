namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Base.Designer;

	/// <summary>
	/// ORMapper QTB class for "GetUsersByRoleQry".
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetUsersByRoleQry_TB : Query
	{
		/// <summary>
		/// Return the type of the actual query GetUsersByRoleQry.
		/// </summary>
		public override Type ActualType() { return typeof(GetUsersByRoleQry); }
	}
}
