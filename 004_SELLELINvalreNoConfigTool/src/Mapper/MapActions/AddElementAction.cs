using System;
using System.Collections.Generic;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// An action that represents adding an element to a <see cref="MapViewModel"/>.
    /// </summary>
    public class AddElementAction : SimpleMapAction {
        /// <summary>
        /// The new element that was created.
        /// </summary>
        public MapElementViewModel NewElement { get; private set; }
        /// <summary>
        /// The column that the new element should be inserted in.
        /// </summary>
        public MapColumn Column { get; private set; }
        /// <summary>
        /// Remembers the element and its collection so undo and redo can remove and re-add it
        /// without looking the collection up again.
        /// </summary>
        private ItemAndContainer newItem;
        private IList<ItemChange> Changes { get; set; }
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        /// <param name="column">The column to insert into.</param>
        /// <param name="elem">The item that should be inserted.</param>
        public AddElementAction(MapViewModel map, MapColumn column, MapElementViewModel elem) : base(map) {
            Column = column;
            NewElement = elem;
        }

        /// <summary>
        /// Inserts the item into the <see cref="MapViewModel"/>.
        /// </summary>
        public override void Do() {
            VerifyNotComplete();
            // The container is resolved from Column, the column insertion is performed into.
            newItem = new ItemAndContainer(NewElement, Map.GetCollection(Column));
            // The returned changes record index shifts made to other items; undo and redo replay
            // them after removing or re-adding the element.
            Changes = MapperUtility.InsertItem(Map, Column, NewElement.Index, NewElement);
            Complete = true;
        }
        /// <summary>
        /// Undoes the insertion of an element into the <see cref="MapViewModel"/>.
        /// </summary>
        protected override void OnUndo() {
            // Element is removed before its index changes are reverted, and on redo re-added
            // before they are reapplied; order mirrors Do.
            newItem.Container.Remove(newItem.Item);
            foreach (ItemChange c in Changes)
                c.Undo();
        }
        /// <summary>
        /// Applies the undone action.
        /// </summary>
        protected override void OnRedo() {
            newItem.Container.Add(newItem.Item);
            foreach (ItemChange c in Changes)
                c.Apply();
        }
        /// <summary>
        /// Disposes of the added item.
        /// </summary>
        public override void Dispose() {
            // Only an undone element is out of the map, so only then is it owned by this action
            // and disposed.
            if (Undone)
                newItem.Item.Dispose();
            base.Dispose();
        }
    }
}
