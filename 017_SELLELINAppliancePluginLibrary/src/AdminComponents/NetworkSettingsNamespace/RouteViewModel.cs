/*
 * Describes the route diagnostic. Its name is Route, and Arguments reads and writes the Args of
 * the RouteCommandInfo that Info exposes.
 */
#region Using Directives

using SELLELIN.valreNo.CommBase;

#endregion

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
   public class RouteViewModel : DiagnosticInfoViewModel
   {
      public override string Name
      {
         get { return "Route"; }
      }

      public string Arguments
      {
         get { return m_info.Args; }
         set { m_info.Args = value; }
      }

      public override DiagCommandInfo Info 
      {
         get { return m_info; }
      }

      public RouteViewModel()
      {
         // Created before InitBase, so Info already returns it while InitBase runs.
         m_info = new RouteCommandInfo();

         InitBase();

         //
         // don't apply timeout to this diagnostic command right now
         //
         HostTimeoutUsed = false;
      }

      private RouteCommandInfo m_info;
   }
}
