/*
 * Finds the users of one application whose LoweredUserName column matches a given value, using the
 * stored procedure named in the QueryProcedure attribute. Application and UserName are the only
 * conditions. GetResults sets them and loads at once, and nn_SaveQueryData writes them to the
 * serializer under the names "Application" and "UserName". FindUsersByNameQry_TB is the visible
 * toolbox entry for this otherwise hidden query type.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
	
namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// FindUsersByNameQry.
	/// </summary>
	[QueryProcedure("FindUsersByNameQry", ProcedureName="telerik_FindUsersByName")]
	[ToolboxItem(false)]
	public class FindUsersByNameQry: QueryProcedure<User>
	{
			private Guid _fld__Application = default(Guid);
			private string _fld__UserName;

		
         /// <summary>
        /// Default constructor
        /// </summary>
		public FindUsersByNameQry()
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
				/// This is a Like match, unlike the Equal match GetUserByNameQry uses on the same
				/// column, so several users can come back.
				/// </summary>
				[QueryCondition(QueryCondition.Like, ConditionField="LoweredUserName")]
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
		/// Creates and returns an FindUsersByNameQry instance
		/// </summary>
		public static FindUsersByNameQry GetResults(Guid p__Application, string p__UserName)
		{
			// The conditions are assigned before LoadAll so the load runs with them, and the
			// object returned is the query itself, holding the loaded rows.
			FindUsersByNameQry qry = new FindUsersByNameQry();
			qry.Application = p__Application;
			qry.UserName = p__UserName;

			// Load the data now
			qry.LoadAll();
			
			return qry;
		}

	}

	/// <summary>
	/// FindUsersByNameQry_TB.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class FindUsersByNameQry_TB: Query
	{
		public override Type ActualType()
		{
			return typeof(FindUsersByNameQry);
		}
	}
}
