using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.HWModel
{
    /// <summary>
    /// This class is used to define a Supervisory Controller.  The supervisory controller
    /// is used to control other modules in an environment contaning multiple deployable images.
    /// </summary>
    public class SupervisoryController : DrvInst
    {
        public SupervisoryController()
            : base("Supervisory Controller")
        {
        }
    }
}
