/*
 * Subclasses ChangePasswordCommand without adding state or overrides; both constructors pass their
 * arguments straight to the base.
 */
using SELLELIN.Tools;
namespace SELLELIN.valreNo.CommBase
{
    public class RTChangePasswordCommand : ChangePasswordCommand 
    {
        public RTChangePasswordCommand(string username, string newPassword)
            : base(username, newPassword)
        {
        }

        public RTChangePasswordCommand(IXmlElement elem)
            : base(elem)
        {
        }
    }

}
