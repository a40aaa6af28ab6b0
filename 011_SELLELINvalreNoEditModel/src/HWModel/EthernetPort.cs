using SELLELIN.valreNo.EditModel.Comm;

using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.HWModel
{
    /// <summary>
    /// Holds the Ethernet drivers; device updates and name checks are passed to each of them.
    /// </summary>
    public class EthernetPort : DrvInst
    {
        //there is only 1 instance of this class in the config, so it doesn't need to be modified very often
        //make it public so that external classed can access these values
        public static uint nPorts = 0;

		public ObsConfigObjCollection<DrvInst> DrvInsts { get { return drvInsts; } }
		
		private ObsConfigObjCollection<DrvInst> drvInsts = new ObsConfigObjCollection<DrvInst>();
        #region Constructors
        public EthernetPort(string name) : base(name)
        {
		}
		
        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            foreach (var drvInst in DrvInsts)
            {
                drvInst.UpdateDevices(commInterfaceInfo);
            }
        }

        /// <summary>
        /// A name is unique only if no child driver reports it as taken.
        /// </summary>
        public override bool IsDeviceNameUnique(string name)
        {
            foreach (DrvInst drvInst in DrvInsts)
            {
                if (!drvInst.IsDeviceNameUnique(name)) return false;
            }

            return true;
        }

        #endregion
    }
}
