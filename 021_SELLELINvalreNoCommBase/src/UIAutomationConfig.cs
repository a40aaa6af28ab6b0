/*
 * Holds a collection of driver instances and answers whether a device name is unused across all of
 * them, asking each one in turn and stopping at the first that reports a clash.
 */
using log4net;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class UIAutomationConfig
    {
        private ObsConfigObjCollection<DrvInst> m_HWPorts = new ObsConfigObjCollection<DrvInst>();
        
        public UIAutomationConfig() { }
        
        public ObsConfigObjCollection<DrvInst> HWPorts
        {
            get { return m_HWPorts; }
        }

        /// <summary>
        /// Returns true when the collection is empty; otherwise the answer rests entirely on each
        /// DrvInst's own check.
        /// </summary>
        public bool IsDeviceNameUnique(string name)
        {
            for (int i = 0; i < m_HWPorts.Count; i++)
            {
                if (m_HWPorts[i].IsDeviceNameUnique(name) == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
