/*
 * Designer toolbox entry whose ActualType points the designer at GetApplicationQry; that class
 * itself is hidden from the toolbox.
 */
namespace Telerik.DataAccess.AspnetProviders {
   using Nolics.ORMapper.Base.Designer;
   
   
   /// <summary>Designer toolbox item for the GetApplicationQry query.<br />
   ///  </summary>
   [System.ComponentModel.ToolboxItem(typeof(QueryToolBoxItem))]
   public class GetApplicationQry_TB : Query {
      
      public override System.Type ActualType() {
         return typeof(GetApplicationQry);
      }
      
      public GetApplicationQry_TB() {
      }
   }
}
