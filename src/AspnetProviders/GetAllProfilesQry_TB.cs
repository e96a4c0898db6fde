namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Base.Designer;

	/// <summary>
	/// ORMapper QTB class for "GetAllProfilesQry".
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetAllProfilesQry_TB : Query
	{
		/// <summary>
		/// Return the type of the actual query GetAllProfilesQry.
		/// </summary>
		public override Type ActualType() { return typeof(GetAllProfilesQry); }
	}
}
