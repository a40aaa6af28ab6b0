/*
 * Handles two mouse actions on a functoid. A double-click edits its static parameters through a
 * config popup, and a drag moves the selected functoids of its column together in whole rows and
 * in X. m_functoidMoved records which action finished, and undo and redo use it to choose between
 * replaying FunctoidChange deltas and swapping parameter lists. During a drag, StartMove records
 * each functoid's starting Index and X. DoMove and scroll events move the items live through Move,
 * and FinishMove turns the recorded values into deltas.
 */
namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using SELLELIN.valreNo.ConfigTool.Mapper.StaticFunctoidConfig;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.ConfigTool.Mapper.Services;

    public class MoveFunctoidAction : MouseMapAction
    {
        private List<FunctoidViewModel> m_move;
        private List<FunctoidChange> m_changes;
        /// <summary>
        /// Distance from the functoid's top-left to the grab point, so the functoid does not jump
        /// to the pointer.
        /// </summary>
        private Vector m_offset;
        /// <summary>
        /// Vertical scroll left over after whole rows have been applied, carried into the next
        /// scroll event.
        /// </summary>
        private double m_scrollOffset;

        /// <summary>
        /// Snapshot of the parameters before editing; after a swap in OnUndo it holds the other
        /// version.
        /// </summary>
        private List<StaticParmVM> m_oldSettings;
        private bool m_functoidMoved = true;

        private Config m_config;

        public IList<FunctoidViewModel> MovingItems
        {
            get
            {
                if (m_move == null)
                {
                    m_move = new List<FunctoidViewModel>();
                }

                return m_move;
            }
        }

        public FunctoidViewModel Functoid { get; private set; }

        private List<FunctoidChange> Changes
        {
            get
            {
                if (m_changes == null)
                {
                    m_changes = new List<FunctoidChange>();
                }

                return m_changes;
            }
        }

        private List<StaticParmVM> OldSettings
        {
            get
            {
                if (m_oldSettings == null)
                {
                    m_oldSettings = new List<StaticParmVM>();
                }

                return m_oldSettings;
            }
        }

        public MoveFunctoidAction(Mapper.View.Mapper mapper, Config config, FunctoidViewModel functoid)
            : base(mapper)
        {
            Functoid = functoid;
            m_config = config;
        }

        public override void DoubleClick(Point endPoint)
        {
            VerifyNotComplete();

            // User functoids and functoids with no static parameters open no config, and OnStarted
            // is not raised for them.
            if (m_config.UserFunctoids.ContainsKey(Functoid.TypeName))
            {
                return;
            }
            if (!Functoid.HasStaticParams)
            {
                // Functoid doesn't have any config parameters
                return;
            }

            OnStarted();

            OldSettings.Clear();
            // Stores Duplicate() of each parameter as the snapshot for comparison and undo.
            OldSettings.AddAll(Functoid.StaticParameters, param => param.Duplicate());

            Mapper.DisplayFunctoidConfig(Functoid, Mapper.GetRelativePoint(endPoint), FunctoidConfigClosed);
        }

        private void FunctoidConfigClosed(bool result)
        {
            // An edit counts only when the popup returns true and some Value differs from the
            // snapshot; otherwise the action stays incomplete.
            if (result && !OldSettings.CompareAll(Functoid.StaticParameters, (first, second) => first.Value == second.Value))
            {
                m_functoidMoved = false;
                Complete = true;
            }
            else
            {
                OldSettings.Clear();
            }

            OnFinished();
        }

        public override void StartMove(Point startPoint)
        {
            VerifyNotComplete();
            Mapper.Scrolling += Mapper_Scrolling;
            OnStarted();

            // Absolute position of the functoid: its X is relative to the column's left edge, and
            // its Y comes from its row index.
            Point functoidPos = new Point(Functoid.X + Functoid.Column.Left, Mapper.GetAbsoluteY(Functoid.Index));
            m_offset = new Vector(startPoint.X - functoidPos.X, startPoint.Y - functoidPos.Y);

            foreach (MapItemViewModel item in Map.SelectedItems)
            {
                if (item is FunctoidViewModel functoid && functoid.Column == Functoid.Column)
                {
                    MovingItems.Add(functoid);
                }
            }
            Map.DeselectAll();

            foreach (FunctoidViewModel item in MovingItems)
            {
                Changes.Add(new FunctoidChange()
                {
                    Functoid = item,
                    IndexOffset = item.Index,
                    XOffset = item.X
                });

                Map.SetSelected(item, true);
                item.LockView(this);
                item.ZOrder = 1;
            }
        }

        private void Mapper_Scrolling(object sender, Mapper.View.ScrollingEventArgs e)
        {
            MapColumn column = Functoid.Column;
            double xOffset = e.HorizontalOffsetChange;

            double yOffset = e.VerticalOffsetChange + m_scrollOffset;
            // E.g. RowHeight 20, a scroll of 45 and no carry give 2.25, which rounds to 2 rows,
            // leaving 5 to carry forward.
            int indexOffset = (yOffset / Mapper.RowHeight).RoundToInt();
            
            // save offset for next scrolling since we are moving in whole rows only
            m_scrollOffset = yOffset - (indexOffset * Mapper.RowHeight);

            Move(ref xOffset, ref indexOffset);
        }

        public override void DoMove(Point curPoint)
        {
            MapColumn column = Functoid.Column;
            // Turns the pointer position into the functoid's intended top-left.
            curPoint.Offset(-m_offset.X, -m_offset.Y);

            // Clamped to 0 so the functoid cannot be placed left of its column or above the first
            // row.
            double xOffset = Math.Max(0, curPoint.X - column.Left) - Functoid.X;
            int indexOffset = Math.Max(0, Mapper.GetAbsoluteRow(curPoint.Y)) - Functoid.Index;

            Move(ref xOffset, ref indexOffset);

            // ignore scrolling offset since we're moving the functoid to a concrete position
            m_scrollOffset = 0;
        }

        public override void FinishMove(Point endPoint)
        {
            Mapper.Scrolling -= Mapper_Scrolling;

            // Applies the drop point once more before the final positions are read.
            DoMove(endPoint);

            foreach (FunctoidViewModel item in MovingItems)
            {
                item.UnlockView(this);
                item.ZOrder = 0;
            }

            foreach (FunctoidChange change in Changes)
            {
                // Turns start values into deltas, e.g. start Index 4 and X 30 ending at Index 6
                // and X 50 give 2 and 20.
                change.IndexOffset = change.Functoid.Index - change.IndexOffset;
                change.XOffset = change.Functoid.X - change.XOffset;
            }

            // Overrides the flag a previous parameter edit may have cleared, so undo replays the
            // move.
            m_functoidMoved = true;
            Complete = true;
            OnFinished();
        }

        private void Move(ref double xOffset, ref int indexOffset)
        {
            // Reduces the offsets item by item; each step only lowers their size toward zero, so
            // the final values keep every item at X and Index of at least 0.
            foreach (var item in MovingItems)
            {
                TestAllowedMove(item, xOffset, out double allowedX, indexOffset, out int allowedIndex);
                xOffset = allowedX;
                indexOffset = allowedIndex;
            }

            foreach (var item in MovingItems)
            {
                // Every item gets the same offsets, so the group keeps its shape.
                item.X += xOffset;
                item.Index += indexOffset;
            }

            Mapper.Update();
        }

        private void TestAllowedMove(FunctoidViewModel functoid, double x, out double allowedX, int index, out int allowedIndex)
        {
            // Limits a negative offset so the result lands at 0, e.g. X 5 and offset -10 give -5.
            if (functoid.X + x >= 0)
            {
                allowedX = x;
            }
            else
            {
                allowedX = -functoid.X;
            }

            if (functoid.Index + index >= 0)
            {
                allowedIndex = index;
            }
            else
            {
                allowedIndex = -functoid.Index;
            }
        }

        protected override void OnUndo()
        {
            if (m_functoidMoved)
            {
                // Deltas are applied in reverse through FunctoidChange.
                Changes.ForEach(change => change.Undo());
                Mapper.Update();
            }
            else
            {
                // swap params
                List<StaticParmVM> tempParams = new List<StaticParmVM>();
                tempParams.AddAll(OldSettings);

                OldSettings.Clear();
                OldSettings.AddAll(Functoid.StaticParameters);

                Functoid.StaticParameters.Clear();
                Functoid.StaticParameters.AddAll(tempParams);
            }
        }

        protected override void OnRedo()
        {
            if (m_functoidMoved)
            {
                Changes.ForEach(change => change.Apply());
                Mapper.Update();
            }
            else
            {
                // Redoing a parameter edit goes through Undo(), because the swap works in both
                // directions.
                Undo();
            }
        }
    }
}
