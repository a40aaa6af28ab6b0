/*
 * Models the rack end as a device instance with no hardware object, giving it the fixed name "End
 * of Rack".
 */
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.HWModel
{
	public class EndOfRack : DevInst
	{
		public EndOfRack () : base((HWObject) null)
		{
			ModName = "End of Rack";
			Name = ModName;
		}
	}
}
