namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Base.Designer;

	/// <summary>
	/// ORMapper QTB class for "FindProfilesByUserNameQry".
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class FindProfilesByUserNameQry_TB : Query
	{
		/// <summary>
		/// Return the type of the actual query FindProfilesByUserNameQry.
		/// </summary>
		public override Type ActualType() { return typeof(FindProfilesByUserNameQry); }
	}
}
