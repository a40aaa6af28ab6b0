/*
 * A keyed collection of FTPProfileVM items, where each item's key is its Name.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class FTPProfileCollection : ObsKeyedCollection<string, FTPProfileVM>
    {
        protected override string GetKeyForItem(FTPProfileVM item)
        {
            return item.Name;
        }
    }
}
