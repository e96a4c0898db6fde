/*
 * Runs two stored-procedure queries that return Role rows: one finds a role by application and
 * name, the other lists every role of an application. Each query keeps its parameters in private
 * fields behind properties whose attributes map them to equality conditions on database columns.
 * The static GetResults sets those properties first and then calls LoadAll, so the parameters are
 * in place when the query runs. Each _TB class only reports its query type through ActualType.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
namespace Telerik.DataAccess.AspnetProviders
{
    #region Queries
    #region GetRoleByNameQry
    /// <summary>
    /// MaxRows = 1 caps the result at one row.
    /// </summary>
    [QueryProcedure("GetRoleByNameQry", ProcedureName = "telerik_GetRoleByName", MaxRows = 1)]
    [ToolboxItem(false)]
    public class GetRoleByNameQry : QueryProcedure<Role>
    {
        
        private Guid _fld__Application;
        private string _fld__RoleName;
        public GetRoleByNameQry()
        {
        }

        [GuidValue()]
        [QueryCondition(QueryCondition.Equal, ConditionField = "ApplicationId")]
        public virtual Guid Application
        {
            get
            {
                return _fld__Application ;
            }
            set
            {
                _fld__Application  = value;
            }
        }

        /// <summary>
        /// The value is compared for equality with LoweredRoleName exactly as it is set here.
        /// Nothing in this class lowercases it.
        /// </summary>
        [QueryCondition(QueryCondition.Equal, ConditionField = "LoweredRoleName")]
        [StringValue(Length = 250)]
        public virtual string RoleName
        {
            get
            {
                return _fld__RoleName ;
            }
            set
            {
                _fld__RoleName  = value;
            }
        }

        /// <summary>
        /// Calls the base first, then adds each parameter by name, so the saved query data carries
        /// both conditions.
        /// </summary>
        protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
            base.nn_SaveQueryData(serInfo);
            // The Guid goes through GuidValueAttribute.ValueToDS before it is stored, and the
            // converted value is passed in both value slots.
            serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application), GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
            serInfo.SetValue("RoleName", this, _fld__RoleName, _fld__RoleName, typeof(string));
        }

        public static GetRoleByNameQry GetResults (System.Guid p__Application, string p__RoleName)
        {
            GetRoleByNameQry instance = new GetRoleByNameQry ();
            instance.Application = p__Application;
            instance.RoleName = p__RoleName;
            // LoadAll runs only after both parameters are set, so the procedure gets both
            // conditions.
            instance.LoadAll ();
            return instance;
        }
    }

    [ToolboxItem(typeof(QueryToolBoxItem))]
    public class GetRoleByNameQry_TB : Query
    {
        public override Type ActualType()
        {
            return typeof(GetRoleByNameQry);
        }
    }
    #endregion

    #region GetAllRolesQry
    /// <summary>
    /// Rows come back sorted by LoweredRoleName, and no row cap is set.
    /// </summary>
    [QueryProcedure("GetAllRolesQry", ProcedureName = "telerik_GetAllRoles", OrderBy = "LoweredRoleName")]
    [ToolboxItem(false)]
    public class GetAllRolesQry : QueryProcedure<Role>
    {
        
        private Guid _fld__Application;
        public GetAllRolesQry()
        {
        }

        [QueryCondition(QueryCondition.Equal, ConditionField = "ApplicationId")]
        [GuidValue()]
        public virtual Guid Application
        {
            get
            {
                return _fld__Application ;
            }
            set
            {
                _fld__Application  = value;
            }
        }

        protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
            base.nn_SaveQueryData(serInfo);
            // Only the application Guid is saved, since this query has no other condition.
            serInfo.SetValue("Application", this, GuidValueAttribute.ValueToDS(_fld__Application), GuidValueAttribute.ValueToDS(_fld__Application), typeof(Guid));
        }

        public static GetAllRolesQry GetResults (System.Guid p__Application)
        {
            GetAllRolesQry instance = new GetAllRolesQry ();
            instance.Application = p__Application;
            instance.LoadAll ();
            return instance;
        }
    }

    [ToolboxItem(typeof(QueryToolBoxItem))]
    public class GetAllRolesQry_TB : Query
    {
        public override Type ActualType()
        {
            return typeof(GetAllRolesQry);
        }
    }
    #endregion

    #endregion
}
