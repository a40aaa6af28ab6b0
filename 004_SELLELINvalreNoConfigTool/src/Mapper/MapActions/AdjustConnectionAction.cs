using System;
using System.Windows;
using System.Windows.Media;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions {
    /// <summary>
    /// An action used to adjust the connection of a <see cref="MapEntryViewModel"/>.
    /// </summary>
    public class AdjustConnectionAction : MouseMapAction {
        /// <summary>
        /// Is this adjusting the connection of the input or the output side?
        /// </summary>
        public Boolean AdjustInput { get; private set; }
        /// <summary>
        /// The entry to adjust.
        /// </summary>
        public MapEntryViewModel Entry { get; private set; }
        private IConnectItem m_hit;
        private IConnectItem m_old;
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="mapper">The mapper to track for movements.</param>
        /// <param name="entry">The entry to move.</param>
        /// <param name="adjustInput">Are we adjusting the input rope or the output rope?</param>
        public AdjustConnectionAction(View.Mapper mapper, MapEntryViewModel entry, Boolean adjustInput) : base(mapper) {
            AdjustInput = adjustInput;
            Entry = entry;
        }

        /// <summary>
        /// Starts moving the entry's end or start point.
        /// </summary>
        /// <param name="startPoint">The start of the movement.</param>
        public override void StartMove(Point startPoint) {
            VerifyNotComplete();
            OnStarted();
            // The entry's debug value is cleared during the drag and restored only if the
            // adjustment is not completed.
            debug = Entry.FullInputDebugValue;
            Entry.SetInputDebugValue(null);
            m_hit = null;
            Map.DeselectAll();
            Map.SetSelected(Entry, true);
            if (AdjustInput)
                Entry.AdjustingInput = true;
            else
                Entry.AdjustingOutput = true;
            // Locked with this action as owner so other updates leave the rope alone while it
            // follows the mouse; ZOrder 1 draws it above others.
            Entry.LockView(this);
            Entry.ZOrder = 1;
        }
        /// <summary>
        /// Moves the entry's end or start point.
        /// </summary>
        /// <param name="curPoint">The current location of the mouse.</param>
        public override void DoMove(Point curPoint) {
            VerifyNotComplete();
            // Mouse points arrive in another coordinate space and are converted to mapper
            // coordinates before moving the rope end.
            curPoint = this.Mapper.GetRelativePoint(curPoint);
            if (AdjustInput)
                Entry.StartPoint = curPoint;
            else
                Entry.EndPoint = curPoint;
        }
        /// <summary>
        /// Hit tests for a connection point and connects the rope.
        /// </summary>
        /// <param name="endPoint">The end point of the drag action.</param>
        public override void FinishMove(Point endPoint) {
            VerifyNotComplete();
            endPoint = Mapper.GetRelativePoint(endPoint);
            // The filter skips non-connect visuals but still searches their children; GetHit keeps
            // the first connect item found.
            VisualTreeHelper.HitTest(Mapper, FilterHits, GetHit, new PointHitTestParameters(endPoint));
            if (m_hit != null) {
                String msg = "";
                if (AdjustInput) {
                    // Dropping back on the same input does nothing and leaves Complete false.
                    if (!Object.ReferenceEquals(m_hit, Entry.Input)) {
                        // Input side is validated as (hit, current output); the output branch
                        // below validates (current input, hit) with the flag reversed.
                        if (Map.ValidateConnection(m_hit, Entry.Output, false, out msg)) {
                            // A non-empty message from a successful validation is a warning; the
                            // user is asked only when a query service exists, otherwise it
                            // proceeds.
                            if (String.IsNullOrEmpty(msg) || ((ICanQuery)Map.QueryBehavior).QueryService == null || ((ICanQuery)Map.QueryBehavior).QueryService.Query(QueryType.YESNO, "Type Conversion Warning", "Warning: " + msg + Environment.NewLine + "Proceed with connection?")) {
                                // The previous endpoint is kept so undo can swap it back.
                                m_old = Entry.Input;
                                Entry.ClearInput();
                                Entry.SetInput(m_hit);
                                Complete = true;
                            }
                        } else {
                            Map.NotifyBehavior.OnNotify(false, "Connection Failed", msg);
                        }
                    }
                } else {
                    if (!Object.ReferenceEquals(m_hit, Entry.Output)) {
                        if (Map.ValidateConnection(Entry.Input, m_hit, true, out msg)) {
                            if (String.IsNullOrEmpty(msg) || ((ICanQuery)Map.QueryBehavior).QueryService == null || ((ICanQuery)Map.QueryBehavior).QueryService.Query(QueryType.YESNO, "Type Conversion Warning", "Warning: " + msg + Environment.NewLine + "Proceed with connection?")) {
                                m_old = Entry.Output;
                                Entry.ClearOutput();
                                Entry.SetOutput(m_hit);
                                Complete = true;
                            }
                        } else {
                            Map.NotifyBehavior.OnNotify(false, "Connection Failed", msg);
                        }
                    }
                }
            }
            // Cleanup runs whether or not a connection was made, so a failed or cancelled drop
            // still releases the lock and z-order.
            if (AdjustInput)
                Entry.AdjustingInput = false;
            else
                Entry.AdjustingOutput = false;
            Entry.UnlockView(this);
            Entry.ZOrder = 0;
            Mapper.Refresh();
            if (!Complete)
                Entry.SetInputDebugValue(debug);
            OnFinished();
        }
        private String debug;
        private HitTestFilterBehavior FilterHits(DependencyObject o) {
            if (o is IConnectItemView) return HitTestFilterBehavior.ContinueSkipChildren;
            else return HitTestFilterBehavior.ContinueSkipSelf;
        }
        private HitTestResultBehavior GetHit(HitTestResult result) {
            // Safe to cast because the filter only lets IConnectItemView visuals through as hits.
            IConnectItem hit = ((IConnectItemView)result.VisualHit).ConnectItem;
            if (hit != null) {
                m_hit = hit;
                return HitTestResultBehavior.Stop;
            }
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Backs up the original connection and places the old one back.
        /// </summary>
        protected override void OnUndo() {
            // Undo swaps current and stored endpoints, so calling it again restores the other one;
            // that is why redo just calls undo.
            IConnectItem swap = m_old;
            if (AdjustInput) {
                m_old = Entry.Input;
                Entry.ClearInput();
                Entry.SetInput(swap);
            } else {
                m_old = Entry.Output;
                Entry.ClearOutput();
                Entry.SetOutput(swap);
            }
            Mapper.Refresh();
        }
        /// <summary>
        /// Restores the old connection.
        /// </summary>
        protected override void OnRedo() {
            OnUndo();
        }
    }
}
