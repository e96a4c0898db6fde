namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;

	/// <summary>
	/// QueryProcedure "FindProfilesByUserNameQry" maps procedure "telerik_FindProfilesByUserName".
	/// </summary>
	[QueryProcedure("FindProfilesByUserNameQry", ProcedureName="telerik_FindProfilesByUserName")]
	[ToolboxItem(false)]
	public class FindProfilesByUserNameQry : QueryProcedure<Profile>
	{
		/// <summary>
		/// Username is the only Like condition. The others are equality, or on-or-before for the
		/// activity date.
		/// </summary>
		private System.Guid _fld__Application;
		private string _fld__Username;
		private System.Boolean? _fld__IsAnonymous;
		private System.DateTime _fld__ActivityDate;	

		/// <summary>
		/// The query constructor.
		/// </summary>
		public FindProfilesByUserNameQry()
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
		/// Public property to hold value for parameter 'Username'.
		/// </summary>
		[QueryCondition(QueryCondition.Like, ConditionField="User_lnk.LoweredUserName")]
		[StringValue(Length=250)]
		public virtual System.String Username
		{
			get { return this._fld__Username; }
			set { this._fld__Username = value; }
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
			// The same value is sent as both current and original, because parameters have no
			// original value to compare against.
			serInfo.SetValue("Username", this, _fld__Username, _fld__Username, typeof(System.String));
			serInfo.SetValue("IsAnonymous", this, _fld__IsAnonymous.HasValue ? BooleanValueAttribute.SaveAsBool(_fld__IsAnonymous.Value) : null, _fld__IsAnonymous.HasValue ? BooleanValueAttribute.SaveAsBool(_fld__IsAnonymous.Value) : null, typeof(System.Boolean));
			serInfo.SetValue("ActivityDate", this, DateValueAttribute.ValueToDS(_fld__ActivityDate), DateValueAttribute.ValueToDS(_fld__ActivityDate), typeof(System.DateTime));
		}
		
		/// <summary>
		/// Static method for the query to execute query procedure.
		/// </summary>
		public static FindProfilesByUserNameQry GetResults(System.Guid p__Application, System.String p__Username, System.Boolean p__IsAnonymous, System.DateTime p__ActivityDate)
		{
			FindProfilesByUserNameQry qry = new FindProfilesByUserNameQry();
			qry.Application = p__Application;
			qry.Username = p__Username;
			qry.IsAnonymous = p__IsAnonymous;
			qry.ActivityDate = p__ActivityDate;
			// The procedure runs here, before the query is returned.
			qry.LoadAll();
			return qry;
		}		

	}
}
