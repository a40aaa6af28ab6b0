/*
 * Plain data holder for a module's type, name, parent hardware object, network flags and address
 * text.
 */
namespace SELLELIN.valreNo.EditModel
{
   public class ModuleInfo
   {
      public int moduleType;
      public string moduleName;
      public HWObject parent;
      public bool isIPNetwork;
      public bool isInRack;
      public string networkAddressPrefix;
      public string networkAddressText;

      public ModuleInfo()
      {
      }
   }
}
