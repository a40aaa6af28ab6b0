/*
 * Subclass of RemoveRoleCommand that adds no behaviour; both constructors only forward to the
 * base.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class RTRemoveRoleCommand : RemoveRoleCommand
    {

        public RTRemoveRoleCommand(string username, string rolename)
            : base(username, rolename)
        {
            // NOP by default.
        }

        public RTRemoveRoleCommand(IXmlElement elem)
            : base(elem)
        {
            // NOP by default.
        }
    }
}
