/*
 * Drags the selected map elements of one column as a group. On drop, it either connects them to
 * items in another column or reorders them in their own column, and it can undo and redo either
 * result. StartMove gathers the selection and locks the views, DoMove and scroll events only shift
 * each item's VisualOffset, and FinishMove clears those offsets and hit-tests under each item's
 * drop position. OnUndo and OnRedo choose their path by whether Connections is empty.
 */
namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    using SELLELIN.Tools;
    using SELLELIN.valreNo.ConfigTool.Mapper.Services;
    using SELLELIN.valreNo.ConfigTool.Mapper.View;
    using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

    public class MoveElementsAction : ElementAction
    {
        /// <summary>
        /// Elements from the selection that share Element's column, filled once in StartMove.
        /// </summary>
        private List<MapElementViewModel> m_move;
        /// <summary>
        /// Handed to TryConnectItems; a non-empty list makes undo and redo detach or reattach
        /// instead of reordering.
        /// </summary>
        private List<ItemAndContainer> m_con;

        /// <summary>
        /// Set by GetHit during one hit test and read right after it in the FinishMove callback.
        /// </summary>
        private IConnectItem m_hit;
        private Point m_start;

        public IList<MapElementViewModel> MovingItems
        {
            get
            {
                if (m_move == null)
                {
                    m_move = new List<MapElementViewModel>();
                }

                return m_move;
            }
        }

        private IList<ItemAndContainer> Connections
        {
            get
            {
                if (m_con == null)
                {
                    m_con = new List<ItemAndContainer>();
                }

                return m_con;
            }
        }

        /// <summary>
        /// Set only when the drop reorders rather than connects; undo and redo read it only when
        /// Connections is empty.
        /// </summary>
        private IList<ItemChange> Changes { get; set; }

        public MoveElementsAction(Mapper mapper, MapElementView view, MapElementViewModel element)
            : base(mapper, view, element)
        {
        }

        public override void StartMove(Point startPoint)
        {
            VerifyNotComplete();
            OnStarted();

            m_start = startPoint;

            foreach (MapItemViewModel item in Map.SelectedItems)
            {
                // Selected items in other columns, and functoids, are left out and lose their
                // selection at DeselectAll.
                if (item is MapElementViewModel element && element.Column == Element.Column)
                {
                    MovingItems.Add(element);
                }
            }
            Map.DeselectAll();

            foreach (MapElementViewModel item in MovingItems)
            {
                Map.SetSelected(item, true);
                item.LockView(this);
                // Raised while dragging and reset to 0 in FinishMove.
                item.ZOrder = 1;
            }

            Mapper.LockViews();
            // Unsubscribed in FinishMove, so StartMove and FinishMove must come in pairs.
            Mapper.Scrolling += Mapper_Scrolling;
        }

        public override void DoMove(Point curPoint)
        {
            // Offsets are always measured from the start point, not the last point, e.g. start
            // (10,40) and current (10,100) give (0,60).
            Vector dif = Point.Subtract(curPoint, m_start);
            MovingItems.ForEach(item => item.VisualOffset = dif);

            Mapper.Refresh();
        }

        private void Mapper_Scrolling(object sender, ScrollingEventArgs e)
        {
            // Adds the scroll delta so the dragged items stay under the pointer while the content
            // moves.
            MovingItems.ForEach(item => item.VisualOffset = new Vector(item.VisualOffset.X + e.HorizontalOffsetChange, item.VisualOffset.Y + e.VerticalOffsetChange));
        }

        public override void FinishMove(Point endPoint)
        {
            Mapper.UnlockViews();
            Mapper.Scrolling -= Mapper_Scrolling;

            foreach (MapElementViewModel item in MovingItems)
            {
                item.VisualOffset = new Vector(0, 0);
                item.UnlockView(this);
                item.ZOrder = 0;
            }

            Complete = MapperUtility.TryConnectItems(Map, MovingItems.Cast<IConnectItem>(), item =>
            {
                // Each item is tested at its own row relative to the grabbed element, e.g.
                // Element.Index 3 and item.Index 5 give an offset of two row heights below the
                // drop point.
                int indexOffset = item.Index - Element.Index;
                Vector indexOffsetVector = new Vector(0, Mapper.RowHeight * indexOffset);
                Point top = Point.Add(Mapper.GetRelativePoint(endPoint), indexOffsetVector);

                // Cleared before each test so a hit from an earlier item is not reused.
                m_hit = null;

                HitTestFilterCallback HitTest = FilterHits;
                HitTestResultCallback Hit = GetHit;

                VisualTreeHelper.HitTest(Mapper, HitTest, Hit, new PointHitTestParameters(top));

                // A hit in the item's own column is ignored, so only another column counts as a
                // connection target.
                if (m_hit != null && m_hit.MapItem.Column != item.MapItem.Column)
                    return m_hit;

                return null;
            }, Connections);

            if (Complete && !Connections.Any())
            {
                // E.g. a drop on absolute row 7 with Element.Index 4 gives 3, which moves the
                // group three rows down.
                int difference = Mapper.GetAbsoluteRow(endPoint.Y) - Element.Index;

                // Dropping on the same row changes nothing, so the action is left incomplete.
                if (difference == 0)
                {
                    Complete = false;
                    OnFinished();
                    return;
                }

                Changes = Map.GetElementCollection(Element.Column).RepositionItems(difference, MovingItems);
                Mapper.Update();
            }

            OnFinished();
        }

        private HitTestFilterBehavior FilterHits(DependencyObject o)
        {
            // Reports the connect view itself but skips its children.
            if (o is IConnectItemView)
            {
                return HitTestFilterBehavior.ContinueSkipChildren;
            }
            else
            {
                // Other visuals are not reported, but their children are still searched.
                return HitTestFilterBehavior.ContinueSkipSelf;
            }
        }

        private HitTestResultBehavior GetHit(HitTestResult result)
        {
            // The filter only reports IConnectItemView visuals, so VisualHit is one of them here.
            IConnectItem hit = (result.VisualHit as IConnectItemView).ConnectItem;

            if (hit != null)
            {
                m_hit = hit;
                return HitTestResultBehavior.Stop;
            }
            else
            {
                return HitTestResultBehavior.Continue;
            }
        }

        protected override void OnUndo()
        {
            // Once ConstEdited is set, the base class handles undo instead of this move's records.
            if (ConstEdited)
            {
                base.OnUndo();
                return;
            }

            if (Connections.Any())
            {
                foreach (ItemAndContainer connection in Connections)
                {
                    // Undoes a connection by removing each item from its container and detaching
                    // it; OnRedo does the reverse in the same order.
                    connection.Container.Remove(connection.Item);
                    connection.Item.Detach();
                }
            }
            else
            {
                foreach (ItemChange change in Changes)
                {
                    change.Undo();
                }
                
                Mapper.Update();
            }
        }

        protected override void OnRedo()
        {
            if (ConstEdited)
            {
                base.OnRedo();
                return;
            }

            if (Connections.Any())
            {
                foreach (ItemAndContainer connection in Connections)
                {
                    connection.Container.Add(connection.Item);
                    connection.Item.Attach();
                }
            }
            else
            {
                foreach (ItemChange change in Changes)
                {
                    change.Apply();
                }

                Mapper.Update();
            }
        }
    }
}
