namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    /// <summary>
    /// GE PLC family of a GE TCP device ("PlcType" attribute).
    /// </summary>
    public enum GETcpPlcType
    {
        GE_9070 = 0,
        GE_9030
    }
}
