/*
 * AddRoleCommand subtype that changes nothing; its Export still writes Type "AddRoleCommand".
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class RTAddRoleCommand : Security.AddRoleCommand
    {
        public RTAddRoleCommand(string username, string rolename)
            : base(username, rolename)
        {
        }

        public RTAddRoleCommand(IXmlElement elem)
            : base(elem)
        {
        }
    }
}
