/*
 * Looks up an Application by lowered name through the stored procedure telerik_GetApplication,
 * with at most one row returned. Application.GetApplication sets Provider and Name, then loads.
 * GetResults is a static shortcut that loads all rows without setting a provider.
 */
namespace Telerik.DataAccess.AspnetProviders {
   using Nolics.ORMapper.Base;
   
   
   /// <summary>The query class GetApplicationQry.<br />
   ///  </summary>
   [QueryProcedure("GetApplicationQry", ProcedureName="telerik_GetApplication", MaxRows=1)]
   [System.ComponentModel.ToolboxItem(false)]
   public class GetApplicationQry : QueryProcedure<Application> {
      
      private string _fld__Name;
      
      /// <summary>Constructs a new GetApplicationQry.<br />
      ///  </summary>
      public GetApplicationQry() {
      }
      
      /// <summary>The actual Get value for Name.<br />
      ///  </summary>
      [QueryCondition(QueryCondition.Equal, ConditionField="LoweredApplicationName")]
      [StringValue(Length=250)]
      public virtual string Name {
         get {
            return _fld__Name;
         }
         set {
            _fld__Name = value;
         }
      }
      
      /// <summary>Saves the data on the serInfo object.<br />
      ///  </summary>
      protected override void nn_SaveQueryData(OdbQuerySerialization serInfo) {
         base.nn_SaveQueryData(serInfo);
         // Name is written as both the current value and the original value.
         serInfo.SetValue("Name", this, _fld__Name, _fld__Name, typeof(string));
      }
      
      public static GetApplicationQry GetResults(string p__Name) {
         GetApplicationQry query = new GetApplicationQry();
         query.Name = p__Name;
         query.LoadAll();
         return query;
      }
   }
}
