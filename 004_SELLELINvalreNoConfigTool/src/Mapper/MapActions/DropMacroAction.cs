/*
 * Inserts a schema macro into a map column at a given row as an undoable action. Do runs its
 * checks in order: the macro must exist in the column's schema, the direction must be valid, and
 * the name must be unique when the column forbids duplicates. It returns at the first failed
 * check, leaving m_newItem null so CanUndo is false. On success, MapperUtility.InsertItem places
 * the new element and returns the index shifts it made to other items. Undo and redo remove or
 * re-add the element and reverse or replay those shifts.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Schemas;
using System.Collections.Generic;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    public class DropMacroAction : SimpleMapAction
    {
        #region Variables

        private MacroEntry m_macro;
        private MapElementViewModel m_newItem;
        private MapColumn m_column;
        private int m_row;

        #endregion

        #region Properties
        /// <summary>
        /// Holds the index shifts returned by InsertItem; it is null until Do reaches the insert.
        /// </summary>
        private IList<ItemChange> Changes { get; set; }
        #endregion

        #region Constructor

        public DropMacroAction(MapViewModel map, MacroEntry macro, MapColumn col, int row)
            : base(map)
        {
            m_macro = macro;
            m_column = col;
            m_row = row;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A column with no schema fails the same way as a macro the schema does not know. In both
        /// cases the user is notified and false is returned.
        /// </summary>
        public bool ValidateMacro(Services.MapColumn column, MacroEntry macro)
        {
            var schema = Map.GetSchema(column);
            if (schema == null || !schema.IsMacro(macro.Name))
            {
                var msg = "The macro does not exist in the schema for this column.";
                Map.NotifyBehavior.OnNotify(false, "Validation Failed", msg);
                return false;
            }

            return true;
        }

        public override void Do()
        {
            VerifyNotComplete();

            if (!ValidateMacro(m_column, m_macro)) return;

            if (!Map.ValidateDirection(m_column, m_macro.Direction)) return;

            // The element is created before the uniqueness check because AssertUnique needs
            // element.Name.
            MapElement element = Map.CreateElement(m_column, m_macro, ItemValueType.Macro);

            if (!Map.IsDuplicateAllowed(m_column))
            {
                if (!Map.AssertUnique(m_column, element.Name)) return;
            }

            m_newItem = new MapElementViewModel(element)
            {
                Column = m_column,
                RightToLeftMap = Map.RightToLeftMap,
                Gen2UI = Map.Gen2UI
            };

            // The returned changes record every item InsertItem moved to make room at m_row.
            Changes = MapperUtility.InsertItem(Map, m_column, m_row, m_newItem);

            // m_newItem was just constructed, so Complete is true whenever this line is reached.
            Complete = m_newItem != null;
        }

        public override bool CanUndo => m_newItem != null;

        protected override void OnUndo()
        {
            Map.GetCollection(m_column).Remove(m_newItem);

            // Each change subtracts its Offset. For example, an item pushed from index 3 to 4 by
            // an offset of 1 returns to 3.
            foreach (var change in Changes)
            {
                change.Item.Index -= change.Offset;
            }
        }

        protected override void OnRedo()
        {
            Map.GetCollection(m_column).Add(m_newItem);

            // Re-adding the element and re-adding each Offset restores the layout Do produced.
            foreach (var change in Changes)
            {
                change.Item.Index += change.Offset;
            }
        }

        public override void Dispose()
        {
            if (Undone)
            {
                // Only an undone item is out of its collection, so only then is it disposed here.
                m_newItem.Dispose();
            }

            base.Dispose();
        }

        #endregion
    }
}
