/*
 * Keeps SMTP profile view models in an observable keyed collection, using each item's Name as its
 * lookup key.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.Tools.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls.ViewModels
{
    public class SMTPProfileCollection : ObsKeyedCollection<string, SMTPProfileVM>
    {
        protected override string GetKeyForItem(SMTPProfileVM item)
        {
            return item.Name;
        }
    }
}
