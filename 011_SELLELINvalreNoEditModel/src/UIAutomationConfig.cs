#if WPFGUI

namespace SELLELIN.valreNo.EditModel
{
    namespace Adapters
    {
        public class UIAutomationConfig
        {
            public UIAutomationConfig()
            {
            }

            private ObsConfigObjCollection<DrvInst> m_HWPorts = new ObsConfigObjCollection<DrvInst>();

            public ObsConfigObjCollection<DrvInst> HWPorts { get { return m_HWPorts; } }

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

}
#endif
