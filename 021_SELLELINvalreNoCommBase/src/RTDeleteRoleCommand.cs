/*
 * Runtime-side role deletion that adds nothing to DeleteRoleCommand; both constructors pass
 * straight through to it.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class RTDeleteRoleCommand : DeleteRoleCommand
    {
        public RTDeleteRoleCommand(string name)
            : base(name)
        { 
        }

        public RTDeleteRoleCommand(IXmlElement elem)
            : base(elem)
        {
        }
    }
}
