namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    /// <summary>
    /// ModuleInfo.moduleType codes of the Modbus modules; ModbusDevInst turns a Bridge into the
    /// TCP bridge and a Node into a node.
    /// </summary>
    public enum ModuleType
    {
        Bridge = 170,
        Node = 171
    }

    /// <summary>
    /// ModuleInfo.moduleType code of a GE TCP device.
    /// </summary>
    public static class DeviceType
    {
        public const int GE_TCP = 1;
    }
}
