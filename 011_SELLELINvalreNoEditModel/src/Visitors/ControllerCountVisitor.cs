/*
 * Counts CPU device instances and records whether every CPU seen is a CompactLogix or Logix CPU.
 */
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class ControllerCountVisitor : Visitor
    {
        public int ControllerCount = 0;

        // CompactLogix installations should just use the compactIO driver
        // true until proven otherwise.
        public bool ControlCompactLogixOnly = true;

        public override void preVisit(DevInst devInst)
        {
            if (devInst.IsCPU)
            {
                ++ControllerCount;
                CLXBPDevInst clxBP = devInst as CLXBPDevInst;
                // One CPU that is not a CLXBPDevInst of the CompactLogixCPU or LogixCPU family
                // clears the flag for good; with no CPUs it stays true.
                if(clxBP == null || 
                        (clxBP.ModuleFamily != CLXBPDevInst.EModuleFamily.CompactLogixCPU && 
                        clxBP.ModuleFamily != CLXBPDevInst.EModuleFamily.LogixCPU))
                {
                    ControlCompactLogixOnly = false;
                }
            }
        }
    }
}
