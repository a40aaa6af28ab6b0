/*
 * Builds driver, device, tag, structure-member and data-type objects from XML elements;
 * EditDevInstCommand uses it to read DevInsts.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    public interface IDeviceConfigObjectFactory
    {
        DrvInst CreateDrvInst(IXmlElement elem);
        DevInst CreateDevInst(IXmlElement elem);
        TagInst CreateTagInst(IXmlElement elem);
        StructMbr CreateStructMbr(IXmlElement elem);
        DataType CreateDataType(IXmlElement elem);
    }
}
