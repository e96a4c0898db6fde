/*
 * Loads every user row for one application, with Application as the sole condition on the stored
 * procedure named in the attribute. GetResults sets it and loads at once, and GetAllUsersQry_TB
 * exposes the type in the designer toolbox.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
	
namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// GetAllUsersQry.
	/// </summary>
	[QueryProcedure("GetAllUsersQry", ProcedureName="telerik_GetAllUsers")]
	[ToolboxItem(false)]
	public class GetAllUsersQry: QueryProcedure<User>
	{
			/// <summary>
			/// Stays default(Guid) until set, so a query loaded without assigning Application
			/// filters on that empty Guid.
			/// </summary>
			private Guid _fld__Application = default(Guid);

		
         /// <summary>
        /// Default constructor
        /// </summary>
		public GetAllUsersQry()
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

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);

			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application),
				GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
		}

		/// <summary>
		/// Creates and returns an GetAllUsersQry instance
		/// </summary>
		public static GetAllUsersQry GetResults(Guid p__Application)
		{
			// Application is set before LoadAll so the load filters on it, and the query object
			// itself is returned with its rows.
			GetAllUsersQry qry = new GetAllUsersQry();
			qry.Application = p__Application;

			// Load the data now
			qry.LoadAll();
			
			return qry;
		}

	}

	/// <summary>
	/// GetAllUsersQry_TB.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetAllUsersQry_TB: Query
	{
		public override Type ActualType()
		{
			return typeof(GetAllUsersQry);
		}
	}
}
