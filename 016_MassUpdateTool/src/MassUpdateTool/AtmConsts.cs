using SELLELIN.valreNo.EditModel.ManagerObjects;

namespace MassUpdateTool
{
    /// <summary>
    /// The appliance's listening ports the tool connects to.
    /// </summary>
    public static class AtmConsts
    {
        /// <summary>The appliance's TLS command port (EditModel's Subnet.CommandPort, 4221).</summary>
        public const int AtmListenPort = Subnet.CommandPort;
    }
}
