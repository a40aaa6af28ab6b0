/*
 * Records one functoid's shift in row index and X as offsets. Apply adds them and Undo subtracts
 * them, so for example index 2 with an IndexOffset of 3 goes to 5 and back to 2.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    internal class FunctoidChange
    {
        #region Properties
        public FunctoidViewModel Functoid { get; set; }
        public int IndexOffset { get; set; }
        public double XOffset { get; set; }
        #endregion

        #region Methods
        public void Apply()
        {
            Functoid.Index += IndexOffset;
            Functoid.X += XOffset;
        }

        public void Undo()
        {
            Functoid.Index -= IndexOffset;
            Functoid.X -= XOffset;
        }
        #endregion
    }
}
