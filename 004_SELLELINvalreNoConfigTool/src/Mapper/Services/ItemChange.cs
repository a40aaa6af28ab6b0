using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// Records a row offset applied to a map element so it can be applied or undone
    /// </summary>
    public class ItemChange
    {
        /// <summary>
        /// The element that was moved
        /// </summary>
        public MapElementViewModel Item { get; set; }

        /// <summary>
        /// The number of rows the element was moved by
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// The index of the item after the offset is applied
        /// </summary>
        public int NewIndex
        {
            get
            {
                // NewIndex is derived from the current Index, so it only gives the target row
                // before Apply is called.
                return Item.Index + Offset;
            }
            set
            {
                // Setting NewIndex stores the offset; with Index 3, NewIndex 5 gives Offset 2.
                Offset = value - Item.Index;
            }
        }

        public void Apply()
        {
            // Apply and Undo each add or remove Offset once; calling either twice shifts the item
            // twice.
            Item.Index += Offset;
        }

        public void Undo()
        {
            Item.Index -= Offset;
        }
    }
}
