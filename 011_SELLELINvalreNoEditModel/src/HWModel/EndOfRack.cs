/*
 * Parentless marker device named "End of Rack", which PLCRack adds after the enumerated slots.
 */
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.HWModel
{
    public class EndOfRack : DevInst
    {
        public EndOfRack() : base(null)
        {
            this.ModName = "End of Rack";
            this.Name = this.ModName;
        }
    }
}
