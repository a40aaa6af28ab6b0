/*
 * Creates MgrProject instances, each carrying a fresh ProjectStatus as its ExtendedData.
 */
using SELLELIN.valreNo.EditModel;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerObjects
{
    public class MgrConfigObjectFactory : UIConfigObjectFactory
    {
        public override Project CreateProject(XmlElement elem)
        {
            MgrProject proj = new MgrProject(elem, this);
            // Only projects read from XML get their appliance enable bit set from the current
            // appliance mode: set when the mode is Running, cleared otherwise. The static
            // SetStateBit returns the new bits, which are written back.
            proj.StartupStateBits = ProjectStatus.SetStateBit(proj.StartupStateBits, Project.APPLIANCE_ENABLE_BIT,
                App.CurAppliance.Mode == Config.Mode.Running);
            proj.ExtendedData = new ProjectStatus();
            return proj;
        }

        public override Project CreateProject()
        {
            MgrProject proj = new MgrProject();
            proj.ExtendedData = new ProjectStatus();
            return proj;
        }
    }
}
