/*
 * Looks up a single user of one application by an exact match on LoweredUserName, through the
 * stored procedure named in the attribute. MaxRows=1 in that attribute limits the load to one row.
 * GetResults sets both conditions and loads immediately, and nn_SaveQueryData passes them to the
 * serializer by name. GetUserByNameQry_TB is the toolbox entry for the hidden query type.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
	
namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// GetUserByNameQry.
	/// </summary>
	[QueryProcedure("GetUserByNameQry", ProcedureName="telerik_GetUserByName", MaxRows=1)]
	[ToolboxItem(false)]
	public class GetUserByNameQry: QueryProcedure<User>
	{
			private Guid _fld__Application = default(Guid);
			private string _fld__UserName;

		
         /// <summary>
        /// Default constructor
        /// </summary>
		public GetUserByNameQry()
		{
		}
	
				[QueryCondition(QueryCondition.Equal, ConditionField="ApplicationId")]
				[GuidValue]
		public virtual Guid Application
		{
			get {
				return _fld__Application;
			}
			set {
				_fld__Application = value;
				}
		}
		
				/// <summary>
				/// Equal, not Like, so the value is compared exactly: "ann" does not match a stored
				/// "anna". No case folding happens here.
				/// </summary>
				[QueryCondition(QueryCondition.Equal, ConditionField="LoweredUserName")]
				[StringValue(Length=250)]
		public virtual string UserName
		{
			get {
				return _fld__UserName;
				}
			set {
				_fld__UserName = value;
				}
		}

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);

			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application),
				GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
			serInfo.SetValue("UserName", this, _fld__UserName, _fld__UserName, typeof(string));
		}

		/// <summary>
		/// Creates and returns an GetUserByNameQry instance
		/// </summary>
		public static GetUserByNameQry GetResults(Guid p__Application, string p__UserName)
		{
			GetUserByNameQry qry = new GetUserByNameQry();
			qry.Application = p__Application;
			qry.UserName = p__UserName;

			// Load the data now
			qry.LoadAll();
			
			// Callers receive the query, not a User; an empty result means no user with that name
			// in that application.
			return qry;
		}

	}

	/// <summary>
	/// GetUserByNameQry_TB.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetUserByNameQry_TB: Query
	{
		public override Type ActualType()
		{
			return typeof(GetUserByNameQry);
		}
	}
}
