/*
 * Finds the users of one application whose LoweredEmail column matches a given value, by running
 * the stored procedure named in the QueryProcedure attribute through the ORMapper base class.
 * GetResults fills the two condition properties and loads the rows at once. nn_SaveQueryData
 * passes the same two values to the serializer as named parameters. FindUsersByEmailQry_TB only
 * exposes this query type in the designer toolbox, where the query class itself is hidden.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
	
namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// FindUsersByEmailQry.
	/// </summary>
	[QueryProcedure("FindUsersByEmailQry", ProcedureName="telerik_FindUsersByEmail")]
	[ToolboxItem(false)]
	public class FindUsersByEmailQry: QueryProcedure<User>
	{
			private Guid _fld__Application = default(Guid);
			private string _fld__Email;

		
         /// <summary>
        /// Default constructor
        /// </summary>
		public FindUsersByEmailQry()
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
				/// Matched with a Like condition against LoweredEmail, and the value is passed as
				/// given, with no case folding in this class.
				/// </summary>
				[QueryCondition(QueryCondition.Like, ConditionField="LoweredEmail")]
				[StringValue(Length=256)]
		public virtual string Email
		{
			get {
				return _fld__Email;
				}
			set {
				_fld__Email = value;
				}
		}

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);

			// Both value slots receive the same converted Guid, so the parameter carries no
			// separate original value; an unset Application goes out as default(Guid).
			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application),
				GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
			serInfo.SetValue("Email", this, _fld__Email, _fld__Email, typeof(string));
		}

		/// <summary>
		/// Creates and returns an FindUsersByEmailQry instance
		/// </summary>
		public static FindUsersByEmailQry GetResults(Guid p__Application, string p__Email)
		{
			FindUsersByEmailQry qry = new FindUsersByEmailQry();
			qry.Application = p__Application;
			qry.Email = p__Email;

			// Load the data now
			qry.LoadAll();
			
			return qry;
		}

	}

	/// <summary>
	/// FindUsersByEmailQry_TB.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class FindUsersByEmailQry_TB: Query
	{
		public override Type ActualType()
		{
			return typeof(FindUsersByEmailQry);
		}
	}
}
