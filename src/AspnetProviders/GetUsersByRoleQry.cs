namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;

	/// <summary>
	/// QueryProcedure "GetUsersByRoleQry" maps procedure "telerik_FindUsersByRole".
	/// </summary>
	[QueryProcedure("GetUsersByRoleQry", ProcedureName="telerik_FindUsersByRole")]
	[ToolboxItem(false)]
	public class GetUsersByRoleQry : QueryProcedure<UsersInRole>
	{
		/// <summary>
		/// The Application parameter matches User_lnk.ApplicationId and RoleName matches
		/// Role_lnk.LoweredRoleName. Both use equality and neither is optional.
		/// </summary>
		private System.Guid _fld__Application;
		private string _fld__RoleName;	

		/// <summary>
		/// The query constructor.
		/// </summary>
		public GetUsersByRoleQry()
		{
		}

		/// <summary>
		/// Public property to hold value for parameter 'Application'.
		/// </summary>
		[QueryCondition(QueryCondition.Equal, ConditionField="User_lnk.ApplicationId")]
		[GuidValue()]
		public virtual System.Guid Application
		{
			get { return this._fld__Application; }
			set { this._fld__Application = value; }
		}
		
		/// <summary>
		/// Public property to hold value for parameter 'RoleName'.
		/// </summary>
		[QueryCondition(QueryCondition.Equal, ConditionField="Role_lnk.LoweredRoleName")]
		[StringValue(Length=250)]
		public virtual System.String RoleName
		{
			// The condition field is the lowered role name, so callers must pass a lowercase name
			// for the equality to match.
			get { return this._fld__RoleName; }
			set { this._fld__RoleName = value; }
		}
		
		/// <summary>
		/// Saves the query parameter values for the query procedure.
		/// </summary>
		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData (serInfo);
			// The same value is passed as both current and original, because query parameters keep
			// no original value.
			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application), GuidValueAttribute.ValueToDS(_fld__Application), typeof(System.Guid));
			serInfo.SetValue("RoleName", this, _fld__RoleName, _fld__RoleName, typeof(System.String));
		}
		
		/// <summary>
		/// Static method for the query to execute query procedure.
		/// </summary>
		public static GetUsersByRoleQry GetResults(System.Guid p__Application, System.String p__RoleName)
		{
			GetUsersByRoleQry qry = new GetUsersByRoleQry();
			qry.Application = p__Application;
			qry.RoleName = p__RoleName;
			// LoadAll runs the stored procedure immediately, so the returned query already holds
			// its results.
			qry.LoadAll();
			return qry;
		}		

	}
}
