/*
 * A runtime subclass of the security RemovePermissionCommand that forwards both constructors and
 * adds no behaviour of its own.
 */
namespace SELLELIN.valreNo.CommBase
{
    public class RTRemovePermissionCommand : global::SELLELIN.valreNo.CommBase.Security.RemovePermissionCommand
    {
        public RTRemovePermissionCommand(SELLELIN.valreNo.CommBase.Security.PermissionOwner ownerType, string ownerName, string permName)
            : base(ownerType, ownerName, permName) { }
        public RTRemovePermissionCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem) { }
    }
}
