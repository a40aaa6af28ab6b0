/*
 * Adds nothing to DrvInst: each constructor passes its arguments unchanged to the base, so XML
 * loading follows DrvInst.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.HWModel {
	public class GenericDriver : DeviceModel.DrvInst {
		public GenericDriver(string name)
			: base(name) {
		}

		public GenericDriver(IXmlElement elem, DeviceModel.IDeviceConfigObjectFactory factory)
			: base(elem, factory) {
		}
	}
}
