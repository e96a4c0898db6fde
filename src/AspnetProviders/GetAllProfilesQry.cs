namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;

	/// <summary>
	/// QueryProcedure "GetAllProfilesQry" maps procedure "telerik_GetAllProfiles".
	/// </summary>
	[QueryProcedure("GetAllProfilesQry", ProcedureName="telerik_GetAllProfiles")]
	[ToolboxItem(false)]
	public class GetAllProfilesQry : QueryProcedure<Profile>
	{
		/// <summary>
		/// Only Application is required. IsAnonymous and ActivityDate are marked Optional in their
		/// conditions.
		/// </summary>
		private System.Guid _fld__Application;
		private System.Boolean? _fld__IsAnonymous;
		private System.DateTime _fld__ActivityDate;	

		/// <summary>
		/// The query constructor.
		/// </summary>
		public GetAllProfilesQry()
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
		/// Public property to hold value for parameter 'IsAnonymous'.
		/// </summary>
		[QueryCondition(QueryCondition.Equal, ConditionField="User_lnk.IsAnonymous", Optional=true)]
		[BooleanValue()]
		public virtual System.Boolean IsAnonymous
		{
			get { return this._fld__IsAnonymous.GetValueOrDefault(); }
			set { this._fld__IsAnonymous = value; }
		}
		
		/// <summary>
		/// Public property to hold value for parameter 'ActivityDate'.
		/// </summary>
		[QueryCondition(QueryCondition.LessOrEqual, ConditionField="User_lnk.LastActivityDate", Optional=true)]
		[DateValue()]
		public virtual System.DateTime ActivityDate
		{
			get { return this._fld__ActivityDate; }
			set { this._fld__ActivityDate = value; }
		}
		
		/// <summary>
		/// Saves the query parameter values for the query procedure.
		/// </summary>
		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData (serInfo);
			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application), GuidValueAttribute.ValueToDS(_fld__Application), typeof(System.Guid));
			// An IsAnonymous left unset goes as null, which leaves its optional condition out; a set
			// one is converted through SaveAsBool.
			serInfo.SetValue("IsAnonymous", this, _fld__IsAnonymous.HasValue ? BooleanValueAttribute.SaveAsBool(_fld__IsAnonymous.Value) : null, _fld__IsAnonymous.HasValue ? BooleanValueAttribute.SaveAsBool(_fld__IsAnonymous.Value) : null, typeof(System.Boolean));
			serInfo.SetValue("ActivityDate", this, DateValueAttribute.ValueToDS(_fld__ActivityDate), DateValueAttribute.ValueToDS(_fld__ActivityDate), typeof(System.DateTime));
		}
		
		/// <summary>
		/// Static method for the query to execute query procedure.
		/// </summary>
		public static GetAllProfilesQry GetResults(System.Guid p__Application, System.Boolean p__IsAnonymous, System.DateTime p__ActivityDate)
		{
			GetAllProfilesQry qry = new GetAllProfilesQry();
			qry.Application = p__Application;
			qry.IsAnonymous = p__IsAnonymous;
			qry.ActivityDate = p__ActivityDate;
			// LoadAll runs the procedure at once, so the query is returned with its results
			// already filled.
			qry.LoadAll();
			return qry;
		}		

	}
}
