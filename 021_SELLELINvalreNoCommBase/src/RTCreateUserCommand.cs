/*
 * A CreateUserCommand under its own type name; both constructors pass their arguments straight
 * through.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class RTCreateUserCommand : CreateUserCommand
    {
        public RTCreateUserCommand(string username, string password) : base(username, password) { }
        public RTCreateUserCommand(IXmlElement elem) : base(elem) { }
    }
}
