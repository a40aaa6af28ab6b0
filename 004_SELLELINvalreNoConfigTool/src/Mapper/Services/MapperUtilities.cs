using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// Convenience class containing shared logic that needs to be performed from different parts of the
    /// application.  This allows actions to arrange map items in a consistant way.
    /// </summary>
    public static class MapperUtility
    {
        /// <summary>
        /// This function takes an item that is not currently in the map and inserts it at the
        /// position closest to the desiredRow.  It may cause other map rows to reposition or resize.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="newElem"></param>
        /// <exception cref="ArgumentException">thrown if the column provided is invalid</exception>
        /// <returns>list of items that were shuffled around during this operation</returns>
        public static IList<ItemChange> InsertItem(MapViewModel map, MapColumn column, int row, MapElementViewModel newElem)
        {
            // A null collection means the map has no element list for this column.
            IList<MapElementViewModel> col = map.GetElementCollection(column);
            if (col == null)
            {
                throw new ArgumentException("column does not point to a valid map column.");
            }
            // The element is placed at the nearest free row, then the others are shifted by the
            // gap between the asked row and that free row.
            int desiredRow = GetNearestEmptyRow(col, row);
            newElem.Index = desiredRow;
            col.Add(newElem);
            // With row 5 and a free row 7, the offset is -2, so the new element is moved toward
            // row 5 and the rows it takes are cleared.
            IList<ItemChange> changes = RepositionItems(col, row - desiredRow, newElem);
            return changes;
        }

        /// <summary>
        /// For a set of MapElements, returns the index of the closest empty row
        /// </summary>
        /// <param name="items"></param>
        /// <param name="desiredRow"></param>
        /// <returns></returns>
        public static int GetNearestEmptyRow(IEnumerable<MapElementViewModel> items, int desiredRow)
        {
            // Assumes no two items share an Index; a shared index is read as an occupied row with
            // no gap.
            items = items.OrderBy(item => item.Index);
            int lastEmptyRowBefore = -1;
            int firstEmptyRowAfter = -1;

            int lastOccupiedRow = -1;
            var iterItems = items.GetEnumerator();
            bool remain = true;

            // try to find the first occupied row before and the first occupied row after the desired row
            remain = iterItems.MoveNext();
            // Scans rows above desiredRow, remembering the last gap just before each occupied row.
            while (remain && iterItems.Current.Index < desiredRow)
            {
                int newLastOccupiedRow = iterItems.Current.Index;
                if (newLastOccupiedRow - lastOccupiedRow > 1)
                {
                    lastEmptyRowBefore = newLastOccupiedRow - 1;
                }
                lastOccupiedRow = newLastOccupiedRow;
                remain = iterItems.MoveNext();
            }

            // if the desired row is not occupied
            if (!remain || iterItems.Current.Index != desiredRow)
            {
                return desiredRow;
            }

            // check to see if there is a space before the desired row
            if (desiredRow - lastOccupiedRow > 1)
            {
                lastEmptyRowBefore = desiredRow - 1;
            }

            lastOccupiedRow = desiredRow;
            remain = iterItems.MoveNext();
            while (remain)
            {
                int newLastOccupiedRow = iterItems.Current.Index;
                if (newLastOccupiedRow - lastOccupiedRow > 1)
                {
                    firstEmptyRowAfter = lastOccupiedRow + 1;
                    break;
                }
                lastOccupiedRow = newLastOccupiedRow;
                remain = iterItems.MoveNext();
            }

            // if no space was found after, choose the first at the end of the list
            if (firstEmptyRowAfter < 0)
            {
                // With no gap after, the row after the last item is used; with items at rows 4 to
                // 6 and desiredRow 4, that is 7.
                firstEmptyRowAfter = items.Last().Index + 1;
            }

            // if there are no spaces before, it doesn't matter
            if (lastEmptyRowBefore < 0)
            {
                return firstEmptyRowAfter;
            }

            // Distances to the free rows above and below; on a tie the row above wins. With free
            // rows 2 and 6 and desiredRow 4, row 2 is chosen.
            int sr = desiredRow - lastEmptyRowBefore;
            int fr = firstEmptyRowAfter - desiredRow;

            if (sr <= fr)
            {
                return lastEmptyRowBefore;
            }

            return firstEmptyRowAfter;
        }

        /// <summary>
        /// For a collection of items whose row possitions are to be taken, moves them to the position
        /// rowOffset without allowing rows to overlap between map items.  This is a convenience method
        /// to allow a list of optional items to be passed in that should be repositioned last.
        /// 
        /// May cause some items to resize, this method is not smart enough to decide which item is best
        /// to resize so, once this function is called, it will select a best candidate.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="rowOffset"></param>
        /// <param name="reposition"></param>
        /// <returns>A list of repositioned MapElements</returns>
        public static IList<ItemChange> RepositionItems(this IList<MapElementViewModel> items, int rowOffset, params MapElementViewModel[] reposition)
        {
            return RepositionItems(items, rowOffset, (IEnumerable<MapElementViewModel>)reposition);
        }

        /// <summary>
        /// For a collection of items whose row possitions are to be taken, moves them to the position
        /// rowOffset without allowing rows to overlap between map items.
        /// 
        /// May cause some items to resize, this method is not smart enough to decide which item is best
        /// to resize so, once this function is called, it will select a best candidate.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="rowOffset"></param>
        /// <param name="reposition"></param>
        /// <returns>A list of repositioned MapElements</returns>
        public static IList<ItemChange> RepositionItems(this IList<MapElementViewModel> items, int rowOffset, IEnumerable<MapElementViewModel> reposition)
        {
            List<ItemChange> changes = new List<ItemChange>();
            if (rowOffset != 0)
            {
                // Displaced items move against rowOffset, back toward where the repositioned items
                // came from.
                int offsetDir;

                if (rowOffset < 0)
                {
                    offsetDir = 1;
                }
                else
                {
                    offsetDir = -1;
                }

                // move non repositioning items into a array to allow quick access
                int maxIndex = items.Max(item => item.Index);
                // The array covers both the current rows and the shifted rows, so actualRow stays
                // in bounds for a positive offset.
                MapElementViewModel[] map = new MapElementViewModel[Math.Max(maxIndex + 1, maxIndex + rowOffset + 1)];
                bool[] available = new bool[map.Length];

                for (int i = 0; i < map.Length; i++)
                {
                    map[i] = null;
                    available[i] = false;
                }

                // Assumes each index is used once; a second item on the same index overwrites the
                // first in the array.
                foreach (MapElementViewModel item in items)
                {
                    map[item.Index] = item;
                }

                /* move the repositioning items into the next free locations */

                List<int> usedRows = new List<int>();

                // keep the repositioned items from moving above the first row
                foreach (MapElementViewModel item in reposition)
                {
                    int desiredRow = item.Index;
                    // The offset is clamped once for all repositioned items, so they keep their
                    // spacing and none goes below row 0.
                    if (desiredRow + rowOffset < 0)
                    {
                        rowOffset = -desiredRow;
                    }
                }

                foreach (MapElementViewModel item in reposition)
                {
                    int desiredRow = item.Index;
                    int actualRow = desiredRow + rowOffset;
                    item.Index = actualRow; // may cause some items to resize
                    changes.Add(new ItemChange() { Item = item, Offset = rowOffset });
                    usedRows.Add(actualRow);

                    map[desiredRow] = null;
                    // Rows freed by this move are marked so displaced items can land in them
                    // before moving further.
                    available[actualRow] = true;
                }


                /* move any items in the desired location into the next free location */

                foreach (int row in usedRows)
                {
                    MapElementViewModel source = map[row];
                    int current = row;
                    // The item that had the row is pulled out and pushed one step at a time until
                    // it reaches a free, available row.
                    map[current] = null;
                    while (source != null)
                    {
                        ItemChange ci = new ItemChange() { Item = source, Offset = 0 };

                        do
                        {
                            // decrement the offset to leverage any gaps that were created
                            ci.Offset += offsetDir;
                            current += offsetDir;
                        }
                        while (available[current] && map[current] == null);

                        changes.Add(ci);

                        MapElementViewModel next = map[current];
                        map[current] = source;
                        source.Index = current;

                        source = next;
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Tries to connect the passed in collection of items.  
        /// The input and output of each connection are chosen from the column order and the map's layout direction.
        /// </summary>
        public static bool TryConnectItems(MapViewModel m, IEnumerable<IConnectItem> items, Func<IConnectItem, IConnectItem> GetOtherElem, IList<ItemAndContainer> connections)
        {
            // The caller's list is cleared first and is left holding only the entries to add, so
            // it is not valid after a false return.
            connections.Clear();

            List<string> warnings = new List<string>();
            foreach (IConnectItem elem in items)
            {
                IConnectItem input, output;
                IConnectItem other = GetOtherElem(elem);
                if (other == null)
                {
                    continue;
                }

                // The earlier column is the input in a left to right map and the output in a right
                // to left map.
                if (other.MapItem.ThisIsBefore(elem.MapItem))
                {
                    if (m.RightToLeftMap)
                    {
                        input = elem;
                        output = other;
                    }
                    else
                    {
                        input = other;
                        output = elem;
                    }
                }
                else
                {
                    if (m.RightToLeftMap)
                    {
                        input = other;
                        output = elem;
                    }
                    else
                    {
                        input = elem;
                        output = other;
                    }
                }

                MapEntryViewModel newEntry = new MapEntryViewModel(new MapEntry(), null, null, null);  // no model to start
                // The entry lives in the connection column facing output from the input item's
                // column.
                newEntry.Column = input.MapItem.Column.GetFacingConnections(Facing.OUTPUT);
                newEntry.RightToLeftMap = m.RightToLeftMap;
                newEntry.Input = input;
                newEntry.Output = output;

                string msg;

                var container = m.GetEntryCollection(newEntry.Column);
                // A pair already linked in this container is skipped without a warning.
                if (!container.Any(e => e.Input == input && e.Output == output))
                {
                    // One failed validation cancels the whole batch; nothing has been added to any
                    // container at that point.
                    if (m.ValidateConnection(input, output, true, out msg))
                    {
                        if (!string.IsNullOrEmpty(msg))
                        {
                            msg = $"The connection from {input.Name} to {output.Name} has a warning: {msg}";
                            warnings.Add(msg);
                        }
                        connections.Add(new ItemAndContainer(newEntry, container as IList));
                    }
                    else
                    {
                        m.NotifyBehavior.OnNotify(false, "Connection Failed", $"One or more map items are incompatible. {msg}");
                        return false;
                    }
                }
            }

            if (warnings.Any())
            {
                StringBuilder warningString = new StringBuilder();
                warningString.AppendLine("The connections you are trying to make have the following warnings:");
                warningString.AppendLine();

                int i = 0;
                foreach (string warning in warnings)
                {
                    // Only MaxMapConnectionWarnings warnings are listed; an ellipsis stands for
                    // the rest.
                    if (i < SystemLimits.Instance.MaxMapConnectionWarnings)
                    {
                        warningString.AppendLine(warning);
                    }
                    else
                    {
                        warningString.AppendLine("...");
                        break;
                    }
                    i++;
                }

                warningString.AppendLine();
                warningString.AppendLine("Would you like to ignore these warnings?");

                Tools.Services.ICanQuery queryBehavior = m.QueryBehavior;
                // With no query service, warnings are accepted without asking the user.
                if (queryBehavior.QueryService != null && !queryBehavior.QueryService.Query(Tools.Services.QueryType.YES_NO, "Connection Warning", warningString.ToString()))
                {
                    return false;
                }
            }

            // add the connections since they are ok
            foreach (var pair in connections)
            {
                pair.Container.Add(pair.Item);
                pair.Item.Attach();
            }

            return true;
        }
    }
    /// <summary>
    /// Optional data that contains functoid navigation functionality.  This class
    /// should only be used to navigate between planned functoids, since there is no
    /// functoidEdit to unregister itself when its edit is closed.
    /// </summary>
    public class NavigableUserFunctoid : INavigable<NavigableUserFunctoid>
    {
        private Config m_config;

        public UserFunctoid Functoid { get; private set; }

        public NavigableUserFunctoid(Config config, UserFunctoid functoid)
        {
            m_config = config;
            Functoid = functoid;
        }

        public INavigator<NavigableUserFunctoid> GetNavigator()
        {
            return new FunctoidNavigator(m_config, this);
        }
    }
}
