using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// An action that represents clearing a schema from a map, also deleting any item contained that doesn't belong to the schema.
    /// </summary>
    public class ClearSchemaAction : SimpleMapAction {
        /// <summary>
        /// The original schema. This is what is swapped out when undone.
        /// </summary>
        public UISchema Schema { get; private set; }
        /// <summary>
        /// The column in the map to clear of the schema.
        /// </summary>
        public MapColumn Column { get; private set; }
        private UISchema m_old;
        private IList<DeleteItemAction> m_deletes;
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="map">The map to remove the schema from.</param>
        /// <param name="col">The column to remove the schema from.</param>
        public ClearSchemaAction(MapViewModel map, MapColumn col) : base(map) {
            Column = col;
        }

        /// <summary>
        /// Sets the column's schema to empty.
        /// </summary>
        public override void Do() {
            m_old = Map.GetSchema(Column);
            // With no schema there is nothing to clear; Complete stays false and m_deletes stays
            // null.
            if (m_old == null)
                return;
            Map.ClearSchema(Column);
            // find schema items to be deleted, since a schema is an inlcusion list
            m_deletes = new List<DeleteItemAction>();
            // Delete actions are collected first and run afterwards so the collection is not
            // modified while being enumerated.
            foreach (MapElementViewModel item in Map.GetCollection(Column)) {
                // Items whose value type is NONE are kept; every other item in the column is
                // deleted with the schema.
                if(item.ValueType != ItemValueType.Item)
                    m_deletes.Add(new DeleteItemAction(Map, item));
            }
            m_deletes.ForEach(action => { action.Do(); });
            Complete = true;
        }
        /// <summary>
        /// Re-applies the previous schema and re-adds the items.
        /// </summary>
        protected override void OnUndo() {
            // Schema is restored before the items are re-added, and cleared before they are
            // deleted again on redo.
            Map.SetSchema(Column, m_old);
            m_deletes.ForEach(action => { action.Undo(); });
        }
        /// <summary>
        /// Replaces the old schema with an empty one and deletes the items again.
        /// </summary>
        protected override void OnRedo() {
            Map.ClearSchema(Column);
            m_deletes.ForEach(action => { action.Redo(); });
        }
        /// <summary>
        /// Gets rid of the old schema.
        /// </summary>
        public override void Dispose() {
            // While not undone the deleted items are out of the map, so their delete actions own
            // them and are disposed.
            if (!Undone && m_deletes != null)
                m_deletes.ForEach(action => { action.Dispose(); });
            base.Dispose();
        }
    }
}
