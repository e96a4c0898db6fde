/*
 * Finds UsersInRole link rows, each joining one user to one role, filtered through the User_lnk
 * and Role_lnk links. The filters are the user's application, the role's lowered name and a
 * pattern on the user's lowered name. GetResults sets all three conditions, then loads the rows
 * through the stored procedure named in the attribute. nn_SaveQueryData passes the three values to
 * the serializer by name.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
	
namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// FindUsersInRoleQry.
	/// </summary>
	[QueryProcedure("FindUsersInRoleQry", ProcedureName="telerik_FindUsersInRole")]
	[ToolboxItem(false)]
	public class FindUsersInRoleQry: QueryProcedure<UsersInRole>
	{
			private Guid _fld__Application = default(Guid);
			private string _fld__RoleName;
			private string _fld__Username;

		
         /// <summary>
        /// Default constructor
        /// </summary>
		public FindUsersInRoleQry()
		{
		}
	
				/// <summary>
				/// The condition path goes through the User_lnk link, so the application filter
				/// applies to the linked user, not to a column of UsersInRole itself.
				/// </summary>
				[QueryCondition(QueryCondition.Equal, ConditionField="User_lnk.ApplicationId")]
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
				/// The role name must match exactly (Equal), while Username below uses Like, so one
				/// role name can return many users.
				/// </summary>
				[QueryCondition(QueryCondition.Equal, ConditionField="Role_lnk.LoweredRoleName")]
				[StringValue(Length=250)]
		public virtual string RoleName
		{
			get {
				return _fld__RoleName;
				}
			set {
				_fld__RoleName = value;
				}
		}
		
				[QueryCondition(QueryCondition.Like, ConditionField="User_lnk.LoweredUserName")]
				[StringValue(Length=250)]
		public virtual string Username
		{
			get {
				return _fld__Username;
				}
			set {
				_fld__Username = value;
				}
		}

		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);

			serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application),
				GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
			serInfo.SetValue("RoleName", this, _fld__RoleName, _fld__RoleName, typeof(string));
			serInfo.SetValue("Username", this, _fld__Username, _fld__Username, typeof(string));
		}

		/// <summary>
		/// Creates and returns an FindUsersInRoleQry instance
		/// </summary>
		public static FindUsersInRoleQry GetResults(Guid p__Application, string p__RoleName, string p__Username)
		{
			FindUsersInRoleQry qry = new FindUsersInRoleQry();
			qry.Application = p__Application;
			qry.RoleName = p__RoleName;
			qry.Username = p__Username;

			// Load the data now
			qry.LoadAll();
			
			return qry;
		}

	}
}
