/*
 * Finds the users of one application whose LastActivityDate is later than a given moment, through
 * the stored procedure named in the attribute. GetResults sets the application and the cutoff and
 * loads at once. nn_SaveQueryData converts both values through their value attributes before
 * handing them to the serializer. GetUsersByActivityQry_TB exposes the type in the designer
 * toolbox.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
	
namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// GetUsersByActivityQry.
	/// </summary>
	[QueryProcedure("GetUsersByActivityQry", ProcedureName="telerik_GetUsersByActivity")]
	[ToolboxItem(false)]
	public class GetUsersByActivityQry: QueryProcedure<User>
	{
			private Guid _fld__Application = default(Guid);
			private DateTime _fld__ActivityDate = default(DateTime);

		
         /// <summary>
        /// Default constructor
        /// </summary>
		public GetUsersByActivityQry()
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
				/// GreaterThan is strict: with ActivityDate set to 10:00, a user last active at
				/// exactly 10:00 is excluded and one last active at 10:01 is included.
				/// </summary>
				[QueryCondition(QueryCondition.GreaterThan, ConditionField="LastActivityDate")]
				[DateValue()]
		public virtual DateTime ActivityDate
		{
			get {
				return _fld__ActivityDate;
				}
			set {
				_fld__ActivityDate = value;
				}
		}

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);

			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application),
				GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
			// DateValueAttribute.ValueToDS converts the DateTime for the data store, as
			// GuidValueAttribute does for Application, and the same converted value fills both
			// slots.
			serInfo.SetValue("ActivityDate", this, DateValueAttribute.ValueToDS(_fld__ActivityDate),
				DateValueAttribute.ValueToDS(_fld__ActivityDate), typeof(DateTime));
		}

		/// <summary>
		/// Creates and returns an GetUsersByActivityQry instance
		/// </summary>
		public static GetUsersByActivityQry GetResults(Guid p__Application, DateTime p__ActivityDate)
		{
			GetUsersByActivityQry qry = new GetUsersByActivityQry();
			qry.Application = p__Application;
			qry.ActivityDate = p__ActivityDate;

			// Load the data now
			qry.LoadAll();
			
			return qry;
		}

	}

	/// <summary>
	/// GetUsersByActivityQry_TB.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetUsersByActivityQry_TB: Query
	{
		public override Type ActualType()
		{
			return typeof(GetUsersByActivityQry);
		}
	}
}
