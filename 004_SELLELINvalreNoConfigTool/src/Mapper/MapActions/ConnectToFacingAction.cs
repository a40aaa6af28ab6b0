using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// An action to create connections between facing columns of the same name: IN->IN or OUT->FUNC(OUT).
    /// </summary>
    public class ConnectToFacingAction : SimpleMapAction {
        /// <summary>
        /// Should this action find connections for all eligible, or only current selected.
        /// </summary>
        public Boolean All { get; set; }
        /// <summary>
        /// The direction to connect items from.
        /// </summary>
        public Facing Direction { get; private set; }
        private IList<ItemAndContainer> m_con;
        /// <summary>
        /// Created lazily so Undo, Redo and Dispose always see a list even if Do found nothing.
        /// </summary>
        private IList<ItemAndContainer> Connections {
            get {
                if (m_con == null)
                    m_con = new List<ItemAndContainer>();
                return m_con;
            }
        }
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="map">The map to operate on.</param>
        /// <param name="dir">The direction to connect items from.</param>
        public ConnectToFacingAction(MapViewModel map, Facing dir) : base(map) {
            Direction = dir;
        }

        /// <summary>
        /// Finds facing connections of the provided direction and adds them to the column.
        /// </summary>
        public override void Do() {
            VerifyNotComplete();
            // All switches the source between every map child and only the current selection.
            var connectedItems = from child
                                 in (All ? (IEnumerable<MapItemViewModel>)Map.Children : (IEnumerable<MapItemViewModel>)Map.SelectedItems)
                                 from item
                                 in child.GetConnectItems(Direction)
                                 select item;
            // Complete is true only when at least one connection was actually made; FindFace
            // returning null skips an item.
            if (MapperUtility.TryConnectItems(Map, connectedItems, FindFace, Connections))
                Complete = Connections.Any();
        }

        private IConnectItem FindFace(IConnectItem elem) {
            // we're only going this far into the "direction" loop, because it's less expensive than directly calling getByIndex
            //  we don't know where the pairing functoid/item is (they aren't "linked"), so we have to hunt for them. letting it run through the actual direction (we'd only be actually changing the target collections)
            //  means we aren't really speeding anything up
            // if we are using functoids
            MapColumn funcColumn = elem.MapItem.Column.GetFacingFunctoids(Direction);
            // A facing functoid column is tried first; item columns are used only when none exists
            // or no functoid spans the index.
            if (funcColumn != null
                && Map.ColumnExists(funcColumn)) {
                // find the functoids with a span containing this elem's index
                IEnumerable<FunctoidViewModel> options = from func
                                                         in Map.GetFunctoidCollection(funcColumn)
                                                         where
                                                         elem.Index >= func.Index &&
                                                         elem.Index <= func.LastIndex
                                                         select func;
                FunctoidViewModel target = null;
                Double bestParam = 0;
                foreach (FunctoidViewModel func in options) {
                    // and go from there - keeping the last one to minimize tightness of bounds
                    if (func != (MapItemViewModel)elem.MapItem)
                        // we want the map direction or the opposite direction depending on settings
                        if ((Direction == Facing.INPUT && !Map.RightToLeftMap) ||
                            (Direction == Facing.OUTPUT && Map.RightToLeftMap)) {
                            // Keeps the spanning functoid with the greatest X that lies before the
                            // element, i.e. the nearest one on that side.
                            if (func.ThisIsBefore(elem.MapItem) && (target == null || func.X > bestParam)) {
                                target = func;
                                bestParam = func.X;
                            }
                        } else {
                            // Mirror case: the nearest functoid after the element, by smallest X.
                            if (func.ThisIsAfter(elem.MapItem) && (target == null || func.X < bestParam)) {
                                target = func;
                                bestParam = func.X;
                            }
                        }
                }
                if (target != null) {
                    // The target must have a parameter at exactly the same index on the opposite
                    // side, otherwise no face is returned and items are not tried.
                    IConnectItem face = target.GetConnectItems(MapItemViewModel.GetOpposite(Direction)).FirstOrDefault(param => param.Index == elem.Index);
                    if (face != null)
                        return face;
                    else return null;
                }
            }
            // or we are facing with items
            MapColumn itemColumn = elem.MapItem.Column.GetFacingItems(Direction);
            if (itemColumn != null && Map.ColumnExists(itemColumn))
                return Map.GetElementCollection(itemColumn).FirstOrDefault(other => other.Index == elem.Index);
            // any other condition and we can't face
            return null;
        }

        /// <summary>
        /// Removes the connections after having added them.
        /// </summary>
        protected override void OnUndo() {
            foreach (ItemAndContainer connection in Connections) {
                // Each connection is detached after removal and attached after re-adding, keeping
                // both endpoints' links in step with the collection.
                connection.Container.Remove(connection.Item);
                connection.Item.Detach();
            }
        }
        /// <summary>
        /// Re-applies the removed connections.
        /// </summary>
        protected override void OnRedo() {
            foreach (ItemAndContainer connection in Connections) {
                connection.Container.Add(connection.Item);
                connection.Item.Attach();
            }
        }
        /// <summary>
        /// Disposes of connections that are not re-applied.
        /// </summary>
        public override void Dispose() {
            if (Undone)
                Connections.ForEach(connection => { connection.Item.Dispose(); });
            base.Dispose();
        }
    }
}
