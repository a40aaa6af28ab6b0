/*
 * Moves the map's selected elements and functoids vertically by mouse drag as an undoable action.
 * StartMove copies the selection into the Elements and Functoids lists, locks each item's view,
 * raises its ZOrder and subscribes to the mapper's Scrolling event; DoMove and scrolling then
 * change only the items' vertical VisualOffset as a preview. FinishMove unsubscribes, clears the
 * offsets, turns the drag into a whole-row offset and, when it is not zero, records ItemChange and
 * FunctoidChange objects that OnUndo and OnRedo replay. The shared start point and lists rely on
 * the order StartMove, any number of DoMove calls, then FinishMove.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System.Collections;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    public class MoveItemsAction : MouseMapAction
    {
        /// <summary>
        /// Elements come first, then functoids; the sequence is built anew each time it is read.
        /// </summary>
        public IEnumerable<MapItemViewModel> AllItems
        {
            get { return Elements.Cast<MapItemViewModel>().Concat(Functoids.Cast<MapItemViewModel>()); }
        }

        private List<MapElementViewModel> m_elems;
        /// <summary>
        /// Created on first access, so callers never see null.
        /// </summary>
        public IList<MapElementViewModel> Elements
        {
            get
            {
                if (m_elems == null)
                {
                    m_elems = new List<MapElementViewModel>();
                }
                return m_elems;
            }
        }

        private List<FunctoidViewModel> m_functoids;
        public IList<FunctoidViewModel> Functoids
        {
            get
            {
                if (m_functoids == null)
                {
                    m_functoids = new List<FunctoidViewModel>();
                }
                return m_functoids;
            }
        }

        private List<ItemChange> m_itemChanges;
        private IList<ItemChange> ItemChanges
        {
            get
            {
                if (m_itemChanges == null)
                {
                    m_itemChanges = new List<ItemChange>();
                }
                return m_itemChanges;
            }
        }

        private List<FunctoidChange> m_funcChanges;
        private List<FunctoidChange> FunctoidChanges
        {
            get
            {
                if (m_funcChanges == null)
                {
                    m_funcChanges = new List<FunctoidChange>();
                }
                return m_funcChanges;
            }
        }

        public MoveItemsAction(View.Mapper mapper)
            : base(mapper)
        { }

        private Point m_start;
        public override void StartMove(Point startPoint)
        {
            VerifyNotComplete();
            OnStarted();
            m_start = startPoint;
            // Items that are neither functoids nor map elements are not moved, and DeselectAll
            // below leaves them unselected.
            var funcs = Map.SelectedItems.Where(item => item is FunctoidViewModel).Select(
                item => item as FunctoidViewModel);
            var elems = Map.SelectedItems.Where(item => item is MapElementViewModel).Select(
                item => item as MapElementViewModel);
            Functoids.AddAll(funcs); Elements.AddAll(elems);

            // Clearing and reselecting makes the selection exactly the moved items, and these
            // lists keep them for undo and redo.
            Map.DeselectAll();
            foreach (MapItemViewModel item in AllItems)
            {
                Map.SetSelected(item, true);
                item.LockView(this);
                // A ZOrder of 1 keeps dragged items above the others; FinishMove resets it to 0.
                item.ZOrder = 1;
            }

            // The handler adds each scroll change to the items' vertical offset, so the preview
            // follows content scrolled during the drag.
            Mapper.Scrolling += Mapper_Scrolling;
        }

        public override void DoMove(Point curPoint)
        {
            // The offset is relative to the start point, and only its Y part is used: starting at
            // (40,100) and now at (90,130), every item gets Y offset 30 and keeps its current X
            // offset.
            var dif = Point.Subtract(curPoint, m_start);
            Elements.ForEach(elem => elem.VisualOffset = new Vector(elem.VisualOffset.X, dif.Y));
            Functoids.ForEach(func => func.VisualOffset = new Vector(func.VisualOffset.X, dif.Y));
            Mapper.Refresh();
        }

        private void Mapper_Scrolling(object sender, View.ScrollingEventArgs e)
        {
            Elements.ForEach(elem => elem.VisualOffset = new Vector(elem.VisualOffset.X,
                                                                    elem.VisualOffset.Y + e.VerticalOffsetChange));
            Functoids.ForEach(func => func.VisualOffset = new Vector(func.VisualOffset.X,
                                                                     func.VisualOffset.Y + e.VerticalOffsetChange));
        }

        public override void FinishMove(Point endPoint)
        {
            Mapper.Scrolling -= Mapper_Scrolling;
            foreach (MapItemViewModel item in AllItems)
            {
                item.UnlockView(this);
                item.ZOrder = 0;
            }
            // Preview offsets are cleared before the real move so the items are drawn at their
            // model positions.
            Elements.ForEach(elem => elem.VisualOffset = new Vector(0,0));
            Functoids.ForEach(func => func.VisualOffset = new Vector(0, 0));
            // The drag is measured in rows, not pixels: if start Y falls in row 3 and end Y in row
            // 5, offset is 2; a short drag inside one row gives 0.
            var offset = Mapper.GetAbsoluteRow(endPoint.Y) - Mapper.GetAbsoluteRow(m_start.Y);
            // A drag that stays in the same row records nothing and leaves Complete false, but
            // OnFinished still runs.
            if (offset == 0)
            {
                Complete = false;
                OnFinished();
                return;
            }

            // Grouping by column lets each column's collection be repositioned once with all of
            // its moved elements; the returned changes are kept for undo and redo.
            foreach (var group in Elements.GroupBy(elem => elem.Column))
            {
                var changes = MapperUtility.RepositionItems(Map.GetElementCollection(group.Key), offset, group);
                ItemChanges.AddAll(changes);
            }

            foreach (var func in Functoids)
            {
                // Each functoid is shifted by the same row offset, and the change is applied right
                // away and kept.
                var funcChange = new FunctoidChange { Functoid = func, IndexOffset = offset };
                funcChange.Apply();
                FunctoidChanges.Add(funcChange);
            }
            Complete = true;
            Mapper.Update();
            OnFinished();
        }

        protected override void OnUndo()
        {
            // Undo and redo both handle functoid changes before item changes and then update the
            // mapper once.
            FunctoidChanges.ForEach(change => change.Undo());
            ItemChanges.ForEach(change => change.Undo());
            Mapper.Update();
        }

        protected override void OnRedo()
        {
            FunctoidChanges.ForEach(change => change.Apply());
            ItemChanges.ForEach(change => change.Apply());
            Mapper.Update();
        }
    }
}
