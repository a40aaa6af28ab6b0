/*
 * Opens an empty row by moving every element and functoid at or below a row index down by one, as
 * an undoable action. Undo and redo decrement or increment the same queries, and each step asks
 * the map to refresh.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    public class InsertRowAction : SimpleMapAction
    {
        #region Properties
        public int Row { get; private set; }
        #endregion

        #region Fields
        private IEnumerable<MapElementViewModel> m_movedItems;
        private IEnumerable<FunctoidViewModel> m_movedFunctoids;
        #endregion

        #region Constructors
        public InsertRowAction(MapViewModel map, int row)
            : base(map)
        {
            Row = row;
        }
        #endregion

        #region Methods
        public override void Do()
        {
            VerifyNotComplete();

            // Where is deferred, so each ForEach over these fields applies the Index >= Row test
            // to the indices at that moment. For example, with Row 3, items at 3 and 4 move to 4
            // and 5, while an item at 2 stays put.
            m_movedItems = Map.Elements.Where(item => item.Index >= Row);
            m_movedItems.ForEach(item => item.Index++);

            m_movedFunctoids = Map.Functoids.Where(func => func.Index >= Row);
            m_movedFunctoids.ForEach(func => func.Index++);

            // The map is asked to refresh after both sets have been shifted.
            Map.OnRequestUpdate();
            Complete = true;
        }

        protected override void OnUndo()
        {
            m_movedItems.ForEach(item => item.Index--);
            m_movedFunctoids.ForEach(func => func.Index--);

            Map.OnRequestUpdate();
        }

        protected override void OnRedo()
        {
            m_movedItems.ForEach(item => item.Index++);
            m_movedFunctoids.ForEach(func => func.Index++);

            Map.OnRequestUpdate();
        }
        #endregion
    }
}
