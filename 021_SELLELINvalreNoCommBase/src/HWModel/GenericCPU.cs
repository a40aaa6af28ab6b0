/*
 * Adds no behavior to DevInst; both constructors only forward their arguments to the base.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.HWModel
{
	public class GenericCPU : DevInst
	{
		public GenericCPU(HWObject parent, string name) : base(parent, name)
		{ }

		/// <summary>
		/// Builds the object from an XML element and factory, all handled by the base.
		/// </summary>
		public GenericCPU(IXmlElement elem, IDeviceConfigObjectFactory factory) : base(elem, factory)
		{ }
	}
}
