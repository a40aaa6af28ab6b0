/*
 * Device instance type that only passes its constructor arguments to DevInst; CreateVendorPath
 * does nothing.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.HWModel
{
    public class LogixCPUModule : DevInst
    {
        public LogixCPUModule(HWObject parent) : base(parent) {}
        public LogixCPUModule(IXmlElement elem, IDeviceConfigObjectFactory factory) : base(elem, factory) {}

        public void CreateVendorPath()
        {
        }
    }
}
