/*
 * Behaves as DeleteUserCommand; since Export is not overridden, it exports with Type
 * "DeleteUserCommand".
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class RTDeleteUserCommand : DeleteUserCommand
    {
        public RTDeleteUserCommand(string username) : base(username) { }
        public RTDeleteUserCommand(IXmlElement elem) : base(elem) { }
    }
}
