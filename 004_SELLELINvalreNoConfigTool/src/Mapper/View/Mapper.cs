using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;
using SELLELIN.Tools;
using static SELLELIN.Tools.DragDropUtility;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Commands;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.StaticFunctoidConfig;
using SELLELIN.valreNo.ConfigTool.Popups;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Content coordinates ("absolute") are viewport coordinates plus HorizontalOffset and
    /// VerticalOffset; most state, such as the press point and action points, is kept in absolute
    /// form and turned back into relative form only for drawing.
    /// </summary>
    public abstract class Mapper : FrameworkElement, IScrollInfo
    {
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // MAP FIELDS
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        public const double FUNCTOID_OFFSET = 6;
        /// <summary>
        /// Distance in pixels the pointer must move from the press point before a drag counts: it
        /// starts box selection, enables auto-scroll, starts a move action and cancels a deferred
        /// click selection.
        /// </summary>
        public const double INACTIVE = 5;
        /// <summary>
        /// Width of the band just inside each viewport edge where auto-scroll runs slowly; once the
        /// pointer is past the edge itself, scrolling runs fast.
        /// </summary>
        public const double AUTO_SCROLL_OFFSET = 16;

        /// <summary>
        /// Default 50; it is registered with UniDirMapView as owner type and flagged to affect
        /// measure and arrange, so setting it lays the map out again. It is not read in this class.
        /// </summary>
        public static DependencyProperty ConnectionSpaceProperty
            = DependencyProperty.Register("ConnectionSpace", typeof(double), typeof(UniDirMapView), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Default 22 pixels; every row calculation here divides or multiplies by it. For example,
        /// an absolute y of 50 falls in row floor(50 / 22) = 2, and row 5 starts at y = 110.
        /// </summary>
        public static DependencyProperty RowHeightProperty
            = DependencyProperty.Register("RowHeight", typeof(double), typeof(UniDirMapView), new FrameworkPropertyMetadata(22.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// When true, the next left click in edit mode opens a constant editor at that point. Any
        /// change runs OnCursorChanged so the pointer shape updates at once.
        /// </summary>
        public static readonly DependencyProperty AddConstantProperty
            = DependencyProperty.Register("AddConstant", typeof(bool), typeof(Mapper), new UIPropertyMetadata(false, OnCursorChanged));

        /// <summary>
        /// Also runs OnCursorChanged, so replacing the cursor image while constant mode is on takes
        /// effect without moving the mouse.
        /// </summary>
        public static readonly DependencyProperty ConstCursorProperty
            = DependencyProperty.Register("ConstCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnCursorChanged));

        /// <summary>
        /// Name of a macro waiting to be placed by a click; the empty string means none is pending.
        /// Changes run OnMacroChanged to refresh the pointer shape.
        /// </summary>
        public static readonly DependencyProperty AddMacroProperty
            = DependencyProperty.Register("AddMacro", typeof(string), typeof(Mapper), new UIPropertyMetadata("", OnMacroChanged));

        /// <summary>
        /// This and the other macro cursor properties below share OnMacroChanged, so replacing any
        /// cursor image refreshes the current pointer shape.
        /// </summary>
        public static readonly DependencyProperty TimestampCursorProperty
            = DependencyProperty.Register("TimestampCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnMacroChanged));

        public static readonly DependencyProperty TriggerPathCursorProperty
            = DependencyProperty.Register("TriggerPathCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnMacroChanged));

        public static readonly DependencyProperty VariableCursorProperty
            = DependencyProperty.Register("VariableCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnMacroChanged));

        public static readonly DependencyProperty ReferenceCursorProperty
            = DependencyProperty.Register("ReferenceCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnMacroChanged));

        public static readonly DependencyProperty SequenceNoCursorProperty
            = DependencyProperty.Register("SequenceNoCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnMacroChanged));

        public static readonly DependencyProperty RowCountCursorProperty
            = DependencyProperty.Register("RowCountCursor", typeof(Cursor), typeof(Mapper), new UIPropertyMetadata(null, OnMacroChanged));

        /// <summary>
        /// NONE keeps the timer stopped; SLOW ticks every SlowTimer (200 ms) and FAST every
        /// FastTimer (50 ms), each tick scrolling one step in the current direction.
        /// </summary>
        public enum AutoScrollSpeed { NONE, SLOW, FAST }
        public enum AutoScrollXDirection { LEFT, RIGHT }
        public enum AutoScrollYDirection { UP, DOWN }

        /// <summary>
        /// Absolute point of the last press on the background or on an item; box selection,
        /// auto-scroll and click-versus-drag checks all measure distance from it.
        /// </summary>
        private Point m_start;
        /// <summary>
        /// Absolute pointer position during box selection; Mapper_Scrolling shifts it by each
        /// scroll delta, because the content moves under a pointer that stays still.
        /// </summary>
        private Point m_cur;
        /// <summary>
        /// Dashed outline of the selection box; it is a visual child only while m_boxSelect is
        /// true.
        /// </summary>
        private Path m_boxPath;
        private bool m_boxSelect;
        /// <summary>
        /// Geometry of the selection box in viewport-relative coordinates; on release the same
        /// geometry is the hit-test region for picking items.
        /// </summary>
        private RectangleGeometry m_selBox;

        /// <summary>
        /// Set once a pressed pointer has moved more than INACTIVE from m_start and cleared on any
        /// mouse-up, so a plain click never starts auto-scroll.
        /// </summary>
        private bool m_allowScroll;
        /// <summary>
        /// Tick intervals used for SLOW and FAST auto-scroll; GotoAutoScrollSpeed copies one of
        /// them into the matching timer.
        /// </summary>
        public readonly TimeSpan SlowTimer = TimeSpan.FromMilliseconds(200);
        public readonly TimeSpan FastTimer = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Anchor of a shift-click range; it is only ever a MapElementViewModel, so after clicking
        /// a functoid or connection it becomes null and shift-click falls back to normal selection.
        /// </summary>
        private MapElementViewModel m_active;
        /// <summary>
        /// Item that was already selected when pressed; the choice between keeping the
        /// multi-selection and collapsing it is left to mouse-up, and moving past INACTIVE clears
        /// this so a drag keeps the selection.
        /// </summary>
        private MapItemViewModel m_target;
        /// <summary>
        /// One timer per axis, so horizontal and vertical auto-scroll run at independent speeds and
        /// directions.
        /// </summary>
        private DispatcherTimer m_scrollXTimer;
        private DispatcherTimer m_scrollYTimer;

        /// <summary>
        /// Both start at 0 x 0; UpdateViewport and UpdateExtent replace them and clamp the offsets
        /// whenever they change.
        /// </summary>
        private Size m_viewport = new Size(0, 0);
        private Size m_extent = new Size(0, 0);

        /// <summary>
        /// While true, queued virtualization passes do nothing, so views are not unloaded during
        /// box selection; see AreViewsLocked.
        /// </summary>
        private bool m_viewsLocked;

        /// <summary>
        /// Action returned by the pressed item view; it lives from press to release, or only to the
        /// press itself when that press is a double-click.
        /// </summary>
        private MouseMapAction m_curAction;
        private Point m_startAction;
        /// <summary>
        /// True after the pointer moved past INACTIVE with an action active; it makes release call
        /// FinishMove instead of Click.
        /// </summary>
        private bool m_moving;

        /// <summary>
        /// Raised by SetHorizontalOffset and SetVerticalOffset with the change in offset; box
        /// selection subscribes to it to keep the box anchored.
        /// </summary>
        public event EventHandler<ScrollingEventArgs> Scrolling;

        /// <summary>
        /// Called from MeasureOverride after MeasureChildren, so column widths are already known
        /// when the extent is worked out.
        /// </summary>
        protected abstract void CalculateExtent();
        
        protected abstract void MeasureChildren();
        /// <summary>
        /// Each returns true when realization is finished; ArrangeOverride ANDs the results and
        /// leaves Realize true for the next pass if any reports false.
        /// </summary>
        protected abstract bool RealizeElements();
        protected abstract bool RealizeFunctoids();
        protected abstract bool RealizeConnections();

        /// <summary>
        /// Called on every ArrangeOverride after ArrangeObjects is cleared; an implementation must
        /// call ArrangeObject for each view it wants shown, or that view drops out of the visual
        /// children for the pass.
        /// </summary>
        protected abstract void ArrangeElements();
        protected abstract void ArrangeFunctoids();
        protected abstract void ArrangeConnections();

        public Mapper()
        {
            // Map Fields
            ArrangeObjects = new List<ArrangeObject>();
            // Starting with Realize true makes the first arrange pass realize views instead of
            // arranging an empty list.
            Realize = true;

            // Each cursor comes from an application pack resource; setting the dependency property
            // also runs its change callback, which reads the current mouse position.
            StreamResourceInfo sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/ConstCursor.cur"));
            ConstCursor = new Cursor(sri.Stream);

            sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/TimestampCursor.cur"));
            TimestampCursor = new Cursor(sri.Stream);

            sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/TriggerPathCursor.cur"));
            TriggerPathCursor = new Cursor(sri.Stream);

            sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/VariableCursor.cur"));
            VariableCursor = new Cursor(sri.Stream);

            sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/ReferenceCursor.cur"));
            ReferenceCursor = new Cursor(sri.Stream);

            sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/SequenceNoCursor.cur"));
            SequenceNoCursor = new Cursor(sri.Stream);

            sri = Application.GetResourceStream(new Uri("pack://application:,,,/Images/RowCountCursor.cur"));
            RowCountCursor = new Cursor(sri.Stream);

            // Background mouse handling: left press and release drive box selection, and the
            // preview handlers drive auto-scroll for any drag, including drags that start on item
            // views.
            MouseLeftButtonDown += Mapper_MouseLeftButtonDown;
            MouseMove += Mapper_MouseMove;
            MouseLeftButtonUp += Mapper_MouseLeftButtonUp;
            PreviewMouseMove += Mapper_PreviewMouseMove;
            PreviewMouseUp += Mapper_PreviewMouseUp;

            // Input priority keeps ticks ahead of rendering; the timers stay stopped until
            // GotoAutoScrollSpeed moves an axis out of NONE.
            m_scrollXTimer = new DispatcherTimer(DispatcherPriority.Input);
            m_scrollXTimer.Tick += OnAutoScrollX;

            m_scrollYTimer = new DispatcherTimer(DispatcherPriority.Input);
            m_scrollYTimer.Tick += OnAutoScrollY;

            // Any button press focuses the mapper, so keyboard input and the command bindings
            // below start from this element.
            MouseDown += delegate(object sender, MouseButtonEventArgs args)
            {
                Keyboard.Focus(this);
            };

            // DataContextChanged moves the view-model subscriptions; Loaded and Unloaded add and
            // remove the drag-drop targets.
            DataContextChanged += Mapper_DataContextChanged;
            Loaded += Mapper_Loaded;
            Unloaded += Mapper_Unloaded;

            // Box Select
            m_boxPath = new System.Windows.Shapes.Path();
            // No fill, a thin black stroke and a 10-on, 15-off dash make the outline; the ZIndex
            // of 2 sorts it after lower-z children in GetVisualChild, so it draws on top of them.
            m_boxPath.Fill = null;
            m_boxPath.Stroke = new SolidColorBrush(Colors.Black);
            DoubleCollection col = new DoubleCollection();
            col.Add(10.0);
            col.Add(15.0);
            m_boxPath.StrokeDashArray = col;
            m_boxPath.StrokeThickness = 0.5;
            m_selBox = new RectangleGeometry();
            m_boxPath.Data = m_selBox;
            m_boxPath.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_boxPath.VerticalAlignment = VerticalAlignment.Stretch;
            System.Windows.Controls.Canvas.SetZIndex(m_boxPath, 2);

            // Each CanExecute handler decides availability from edit mode and the command
            // parameter: a point for creating a constant, a view for the two edit commands.
            CommandBinding createConstCmd = new CommandBinding(MapperCommands.CreateConstCmd, CreateConstCmd_Executed, CreateConstCmd_CanExecute);
            CommandBinding editConstCmd = new CommandBinding(MapperCommands.EditConstCmd, EditConstCmd_Executed, EditConstCmd_CanExecute);
            CommandBindings.Add(createConstCmd);
            CommandBindings.Add(editConstCmd);

            CommandBinding editFunctoidCmd = new CommandBinding(MapperCommands.EditFunctoidCmd, EditFunctoidCmd_Executed, EditFunctoidCmd_CanExecute);
            CommandBindings.Add(editFunctoidCmd);

            // Keyboard.Focus on this element only succeeds when it is focusable.
            Focusable = true;
        }

        /// <summary>
        /// Detaching from the old view model first stops it from driving refreshes, updates and
        /// scrolls on this view after the DataContext has moved on.
        /// </summary>
        private void Mapper_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is MapViewModel oldContext)
            {
                oldContext.RequestRefresh -= Refresh;
                oldContext.RequestUpdate -= Update;
                oldContext.RequestScrollToPosition -= ScrollToPosition;
            }
            if (HasViewModel)
            {
                ViewModel.RequestRefresh += Refresh;
                ViewModel.RequestUpdate += Update;
                ViewModel.RequestScrollToPosition += ScrollToPosition;
            }
        }

        private void Mapper_Loaded(object sender, RoutedEventArgs e)
        {
            // All four drop targets are subscribed together, so checking for the SchemaDragObj
            // subscription alone keeps a second Loaded from adding duplicates.
            if (!AppContainer.dragDropManager.IsTypeDropSubscribed(this, typeof(SchemaDragObj)))
            {
                AppContainer.dragDropManager.SubscribeDrop(this, typeof(SchemaDragObj), OnDropElements, OnAllowDropElements);
                AppContainer.dragDropManager.SubscribeDrop(this, typeof(MacroEntry), OnDropMacro, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(this, typeof(FunctoidViewModel), OnDropFunctoid, OnAllowDrop);
                AppContainer.dragDropManager.SubscribeDrop(this, typeof(MapElementViewModel), OnDropParameter, OnAllowDropParameter);
            }

            // A scroll request made before the view was loaded is replayed here; the flag is
            // cleared first so the request is used only once.
            if(HasViewModel && ViewModel.ScrollRequestMade)
            {
                ViewModel.ScrollRequestMade = false;
                ScrollToPosition(ViewModel.RequestIndex);
            }
        }

        private void Mapper_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes every drop subscription for this element, so the next Loaded event
            // subscribes again.
            AppContainer.dragDropManager.UnsubscribeDrop(this);
        }

        /// <summary>
        /// Set through LockViews and UnlockViews; unlocking calls Update, which lets the queued
        /// virtualization that was skipped while locked be scheduled again.
        /// </summary>
        public bool AreViewsLocked
        {
            get { return m_viewsLocked; }
            private set
            {
                m_viewsLocked = value;
                if (!m_viewsLocked)
                {
                    Update();
                }
            }
        }

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // MAPPER FIELDS
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        #region Properties

        public double ConnectionSpace
        {
            get { return (double)GetValue(ConnectionSpaceProperty); }
            set { SetValue(ConnectionSpaceProperty, value); }
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public bool HasViewModel
        {
            // Nearly every handler checks this first, because ViewModel is null whenever the
            // DataContext is not a MapViewModel.
            get { return ViewModel != null; }
        }

        public MapViewModel ViewModel
        {
            // The 'as' cast gives null rather than throwing when some other object is the
            // DataContext.
            get { return DataContext as MapViewModel; }
        }

        /// <summary>
        /// Falls back to false when there is no view model.
        /// </summary>
        public bool RightToLeftMap
        {
            get { return HasViewModel ? ViewModel.RightToLeftMap : false; }
        }

        public bool Realize
        {
            // True asks the next arrange pass to run the realize steps; ArrangeOverride clears it
            // only when every realize call reports done, and Update sets it again.
            get;
            protected set;
        }

        public bool ArrangeDirty
        {
            // Set during arrange and whenever ArrangeObjects changes; ArrangeOverride resets it
            // once the pass is complete.
            get;
            private set;
        }

        protected int FirstRow
        {
            // First and last visible row indexes, both inclusive, recomputed at the start of each
            // ArrangeOverride and used by the realize methods to decide what to show.
            get;
            set;
        }

        protected int LastRow
        {
            get;
            set;
        }
        #endregion

        #region Drag Drop Events

        private DragDropEffects OnAllowDrop(DropArgs e)
        {
            // Used for macros and functoids; any position is accepted in edit mode, and the drop
            // handler itself decides where the item goes.
            if (HasViewModel && ViewModel.EditBehavior.IsEditing)
            {
                return DragDropEffects.Copy;
            }

            return DragDropEffects.None;
        }

        private DragDropEffects OnAllowDropElements(DropArgs e)
        {
            if (HasViewModel && ViewModel.EditBehavior.IsEditing)
            {
                SchemaDragObj dataObj = e.Data as SchemaDragObj;
                // A drag with no entries is refused; the target column must accept drops and
                // ValidateSchema must return null or empty, which means no error for the dragged
                // schema.
                if (dataObj != null && dataObj.Entries != null && dataObj.Entries.Any())
                {
                    // GetAbsolutePoint adds both offsets, so GetColumn receives a content X, the
                    // same as in the drop handlers.
                    Point relativePos = GetAbsolutePoint(e.GetMousePosition(e.SubscribedElement));
                    MapColumn column = GetColumn(relativePos.X);
                    if (ViewModel.AllowDrop(column) && String.IsNullOrEmpty(ViewModel.ValidateSchema(column, dataObj.ParentSchema)))
                    {
                        return DragDropEffects.Copy;
                    }
                }
            }

            return DragDropEffects.None;
        }

        public void OnDropElements(DropArgs args)
        {
            SchemaDragObj dataObj = args.Data as SchemaDragObj;
            if (HasViewModel && dataObj != null && dataObj.Entries != null && dataObj.Entries.Any())
            {
                // Only X gets the horizontal offset here because GetRow adds VerticalOffset
                // itself; for example, a drop at (40, 30) with offsets (100, 44) gives column X
                // 140 and row floor(74 / 22) = 3.
                Point relativePos = args.GetMousePosition(args.SubscribedElement);
                relativePos.X += HorizontalOffset;
                ViewModel.DropElements(dataObj.ParentSchema, dataObj.Entries, GetColumn(relativePos.X), GetRow(relativePos.Y));
            }
        }

        public void OnDropMacro(DropArgs args)
        {
            MacroEntry dataObj = args.Data as MacroEntry;
            if (HasViewModel && dataObj != null)
            {
                // The point becomes column and row the same way as in OnDropElements.
                Point relativePos = args.GetMousePosition(args.SubscribedElement);
                relativePos.X += HorizontalOffset;
                ViewModel.DropMacro(dataObj, GetColumn(relativePos.X), GetRow(relativePos.Y));
            }
        }

        public void OnDropFunctoid(DropArgs args)
        {
            FunctoidViewModel functoid = args.Data as FunctoidViewModel;
            if (HasViewModel && functoid != null)
            {
                // The functoid type's static parameters decide whether the configuration popup has
                // to be shown before the drop.
                IFunctoidType type = functoid.Functoid.LookUpType();

                Point relativePos = args.GetMousePosition(args.SubscribedElement);
                relativePos.X += HorizontalOffset;

                double relativeX;
                // relativeX is the X position inside the functoid column that GetFunctoidColumn
                // reports, and it is passed on as the functoid's X.
                MapColumn col = GetFunctoidColumn(relativePos.X, out relativeX);
                int row = Math.Max(0, GetRow(relativePos.Y));

                // If any static parameter has no default, the functoid cannot be placed until the
                // user fills it in, so the drop waits for the popup and happens only if the
                // changes are accepted.
                if (type.StaticParms.Any((param) => param.DefaultValue == null))
                {
                    DisplayFunctoidConfig(functoid, relativePos, (result) =>
                    {
                        if (result)
                        {
                            ViewModel.DropFunctoid(functoid, col, relativeX, row, RowHeight);
                        }
                    });
                }
                else
                {
                    ViewModel.DropFunctoid(functoid, col, relativeX, row, RowHeight);
                }
            }
        }

        private DragDropEffects OnAllowDropParameter(DropArgs e)
        {
            if (HasViewModel && ViewModel.EditBehavior.IsEditing)
            {
                MapElementViewModel dataObj = e.Data as MapElementViewModel;
                if (dataObj != null)
                {
                    Point relativePos = GetAbsolutePoint(e.GetMousePosition(e.SubscribedElement));
                    MapColumn column = GetColumn(relativePos.X);
                    // A parameter may only be dropped back into the column it came from, which
                    // makes this a reordering drag inside one column.
                    if (dataObj.Column == column)
                    {
                        return DragDropEffects.Copy;
                    }
                }
            }

            return DragDropEffects.None;
        }

        public void OnDropParameter(DropArgs args)
        {
            MapElementViewModel dataObj = args.Data as MapElementViewModel;
            if (HasViewModel && dataObj != null)
            {
                // An absolute point with GetAbsoluteRow gives the same row as a relative point
                // with GetRow, since each adds VerticalOffset only once.
                Point absolutePos = GetAbsolutePoint(args.GetMousePosition(args.SubscribedElement));
                ViewModel.DropParameter(dataObj, GetColumn(absolutePos.X), GetAbsoluteRow(absolutePos.Y));
            }
        }

        public void DisplayFunctoidConfig(FunctoidViewModel functoid, Point location, Action<bool> callback)
        {
            // The StaticParamsVM edits the functoid's static parameters; the popup is a fixed 310
            // by 320, centered and resizable.
            StaticParamsVM paramConfig = new StaticParamsVM(functoid);

            DisplayArgs args = new DisplayArgs();
            args.HorizontalAlignment = HorizontalAlignment.Center;
            args.VerticalAlignment = VerticalAlignment.Center;
            args.AutoSize = false;
            args.Width = 310;
            args.Height = 320;
            args.AutoPosition = false;
            args.AllowResize = true;

            if (callback != null)
            {
                // ChangesAccepted is nullable; a null value, for a popup closed without a
                // decision, counts as rejection, so the callback gets false.
                AppContainer.layout.DisplayContent(paramConfig, (vm, obj) => callback(paramConfig.ChangesAccepted ?? false), args);
            }
            else
            {
                AppContainer.layout.DisplayContent(paramConfig, args);
            }
        }

        private void ScrollToPosition(int index)
        {
            // Row index to offset: index 10 with RowHeight 22 asks for 220, and SetVerticalOffset
            // clamps that to the scrollable range.
            SetVerticalOffset(index * RowHeight);
        }

        private void Refresh(object sender)
        {
            Refresh();
        }

        public void Refresh()
        {
            // Only invalidates arrange, so realized views are positioned again without any new
            // views being realized.
            InvalidateArrange();
        }

        public void Update(object sender)
        {
            Update();
        }

        public void Update()
        {
            // Forces the realize steps on the next arrange; invalidating measure also leads to a
            // new arrange pass.
            Realize = true;

            InvalidateMeasure();
        }
        #endregion

        #region  Mouse and Scroll Events

        private void Mapper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!HasViewModel)
            {
                return;
            }
            // Marking the press handled keeps it from bubbling further; m_start is kept in
            // absolute form so later scrolling does not move it.
            e.Handled = true;

            //GET START POINT
            m_start = GetAbsolutePoint(e.GetPosition(this));

            //CLEAR SELECTION
            Keyboard.Focus(this);
            // Clears the active item before anything else, so a background click always drops the
            // previous active item.
            ViewModel.Active = null;

            //CREATE CONSTANT IF NEEDED
            if (ViewModel.EditBehavior.IsEditing && (AddConstant || e.ClickCount > 1))
            {
                // Creating a constant ends the press handling here, so no mouse capture or box
                // selection starts.
                CreateItem(m_start);
                return;
            }
            // A double-click in edit mode is already taken by the constant branch above, so in
            // practice this branch runs when a macro name is pending.
            if (ViewModel.EditBehavior.IsEditing && (!String.IsNullOrEmpty(AddMacro) || e.ClickCount > 1))
            {
                CreateMacro(m_start);
                return;
            }

            //START BOX SELECT
            CaptureMouse();
        }

        private void Mapper_MouseMove(object sender, MouseEventArgs e)
        {
            // CALCULATE POINTS
            m_cur = GetAbsolutePoint(e.GetPosition(this));
            // Offset from the press point decides whether the movement has become a drag.
            Vector offset = Point.Subtract(m_cur, m_start);

            //UPDATE CURSOR
            if (AddConstant)
            {
                // While placing a constant or macro, the pointer shape follows the column under
                // the mouse.
                UpdateCursor(m_cur);
            }

            if (!String.IsNullOrEmpty(AddMacro))
            {
                UpdateMacroCursor(m_cur);
            }

            //CHECK IF CAPTURE NEEDED
            if (!m_boxSelect && IsMouseCaptured && offset.Length > INACTIVE)
            {
                // A box select starts only when the background press captured the mouse and the
                // pointer moved more than INACTIVE; views are locked so queued virtualization
                // cannot unload items that the box may cover, the outline is added as a child
                // filling the viewport, and Scrolling is subscribed so auto-scroll stretches the
                // box.
                LockViews();

                ArrangeToFill(m_boxPath);
                AddVisualChild(m_boxPath);
                InvalidateArrange();
                m_boxSelect = true;
                Scrolling += new EventHandler<ScrollingEventArgs>(Mapper_Scrolling);
            }

            //BOX SELECT
            if (m_boxSelect)
            {
                // The box is drawn in viewport coordinates between the two corners; for example,
                // start (100, 40) and current (60, 90) give x 60, y 40, width 40 and height 50.
                Point relStart = GetRelativePoint(m_start);
                Point relCur = GetRelativePoint(m_cur);
                m_selBox.Rect = new Rect(Math.Min(relStart.X, relCur.X), Math.Min(relStart.Y, relCur.Y), Math.Abs(offset.X), Math.Abs(offset.Y));

                e.Handled = true;
            }
        }

        private void Mapper_Scrolling(object sender, ScrollingEventArgs e)
        {
            // Keeps the box's start corner fixed on the content while the viewport scrolls; the
            // pointer does not move, so the current corner stays where it is on screen and m_cur
            // follows the content by the scroll delta.
            double xPos = m_selBox.Rect.X, yPos = m_selBox.Rect.Y, xWidth = m_selBox.Rect.Width, yHeight = m_selBox.Rect.Height;

            // With the pointer right of the start, the start is the box's left edge: scrolling
            // right by 10 moves x from 100 to 90 and width from 60 to 70, so the right edge stays
            // at 160.
            if (m_cur.X > m_start.X)
            {
                m_cur.X += e.HorizontalOffsetChange;
                xPos -= e.HorizontalOffsetChange;
                xWidth += e.HorizontalOffsetChange;
            }
            else
            {
                // With the pointer left of or level with the start, the left edge is the pointer
                // and stays; only the width shrinks, so x 100, width 60 and a scroll of 10 give
                // width 50, moving the start edge from 160 to 150.
                m_cur.X += e.HorizontalOffsetChange;
                xWidth -= e.HorizontalOffsetChange;
            }

            if (m_cur.Y > m_start.Y)
            {
                m_cur.Y += e.VerticalOffsetChange;
                yPos -= e.VerticalOffsetChange;
                yHeight += e.VerticalOffsetChange;
            }
            else
            {
                m_cur.Y += e.VerticalOffsetChange;
                yHeight -= e.VerticalOffsetChange;
            }

            // If the pointer side crosses the start, the width goes negative; it is folded back,
            // so x 100 and width -20 become x 80 and width 20.
            if(xWidth < 0)
            {
                xPos += xWidth;
                xWidth = Math.Abs(xWidth);
            }

            if(yHeight < 0)
            {
                yPos += yHeight;
                yHeight = Math.Abs(yHeight);
            }

            m_selBox.Rect = new Rect(xPos, yPos, xWidth, yHeight);
        }

        private void Mapper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press on the background captures the mouse, so presses on item views never
            // get here.
            if (IsMouseCaptured)
            {
                e.Handled = true;
                ReleaseMouseCapture();


                if (ViewModel == null)
                {
                    return;
                }
                // Without Ctrl or Shift, every release of a background press clears the selection,
                // so a plain click deselects and a plain box select replaces the selection.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                {
                    ViewModel.DeselectAll();
                }

                //BOX SELECT
                if (m_boxSelect)
                {
                    // Tear-down order: stop following scrolls, unlock views (which schedules an
                    // update), remove the outline from the children, then hit-test with the final
                    // box so the outline itself is not hit.
                    Scrolling -= new EventHandler<ScrollingEventArgs>(Mapper_Scrolling);
                    m_boxSelect = false;

                    UnlockViews();

                    RemoveVisualChild(m_boxPath);
                    UnarrangeObject(m_boxPath);
                    InvalidateArrange();

                    // Geometry hit testing in this element's coordinates; with Ctrl or Shift held,
                    // the hits add to the existing selection.
                    VisualTreeHelper.HitTest(this, BoxSelectFilter, BoxSelectItems, new GeometryHitTestParameters(m_selBox));
                }
            }
        }

        private HitTestFilterBehavior BoxSelectFilter(DependencyObject o)
        {
            // An item view is reported as a single hit and its children are skipped; any other
            // visual is not reported, but its children are still searched.
            if (o is IMapItemView)
            {
                return HitTestFilterBehavior.ContinueSkipChildren;
            }
            return HitTestFilterBehavior.ContinueSkipSelf;
        }

        private HitTestResultBehavior BoxSelectItems(HitTestResult result)
        {
            // Each item view the box touches is selected, and Continue lets the test go on to
            // collect every hit.
            IMapItemView view = result.VisualHit as IMapItemView;
            if (view.ItemViewModel != null)
            {
                ViewModel.SetSelected(view.ItemViewModel, true);
            }

            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Speed and direction are kept per axis; the OnAutoScroll tick handlers read the
        /// direction, and IsAutoScrolling reports whether the axis timer is running.
        /// </summary>
        public AutoScrollSpeed AutoScrollingXSpeed
        {
            get;
            private set;
        }

        public AutoScrollSpeed AutoScrollingYSpeed
        {
            get;
            private set;
        }

        public AutoScrollXDirection AutoScrollingXDirection
        {
            get;
            private set;
        }

        public AutoScrollYDirection AutoScrollingYDirection
        {
            get;
            private set;
        }

        public bool IsAutoScrollingX
        {
            get { return AutoScrollingXSpeed != AutoScrollSpeed.NONE; }
        }

        public bool IsAutoScrollingY
        {
            get { return AutoScrollingYSpeed != AutoScrollSpeed.NONE; }
        }

        private void Mapper_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Auto-scroll only applies while the left button is held, whether the drag started on
            // the background or on an item view.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // Before auto-scroll is allowed, the pointer has to move more than INACTIVE from
            // m_start; this stops a click near an edge from scrolling.
            if (!m_allowScroll)
            {
                Point absolutePos = GetAbsolutePoint(e.GetPosition(this));
                Vector panelVec = Point.Subtract(absolutePos, m_start);
                if (panelVec.Length > INACTIVE)
                {
                    m_allowScroll = true;
                }
            }

            if (m_allowScroll)
            {
                // Viewport-relative position, which may lie outside the element while the mouse is
                // captured; for example, with a viewport 500 wide, x 490 scrolls right slowly, x
                // 520 fast, and x 250 stops horizontal scrolling.
                Point pos = e.GetPosition(this);

                if (pos.X < 0)
                {
                    AutoScrollingXDirection = AutoScrollXDirection.LEFT;
                    GotoAutoScrollXSpeed(AutoScrollSpeed.FAST);
                }
                else if (pos.X < AUTO_SCROLL_OFFSET)
                {
                    AutoScrollingXDirection = AutoScrollXDirection.LEFT;
                    GotoAutoScrollXSpeed(AutoScrollSpeed.SLOW);
                }
                else if (pos.X > ViewportWidth)
                {
                    AutoScrollingXDirection = AutoScrollXDirection.RIGHT;
                    GotoAutoScrollXSpeed(AutoScrollSpeed.FAST);
                }
                else if (pos.X > ViewportWidth - AUTO_SCROLL_OFFSET)
                {
                    AutoScrollingXDirection = AutoScrollXDirection.RIGHT;
                    GotoAutoScrollXSpeed(AutoScrollSpeed.SLOW);
                }
                else
                {
                    GotoAutoScrollXSpeed(AutoScrollSpeed.NONE);
                }

                // The same bands on the vertical axis, using ViewportHeight.
                if (pos.Y < 0)
                {
                    AutoScrollingYDirection = AutoScrollYDirection.UP;
                    GotoAutoScrollYSpeed(AutoScrollSpeed.FAST);
                }
                else if (pos.Y < AUTO_SCROLL_OFFSET)
                {
                    AutoScrollingYDirection = AutoScrollYDirection.UP;
                    GotoAutoScrollYSpeed(AutoScrollSpeed.SLOW);
                }
                else if (pos.Y > ViewportHeight)
                {
                    AutoScrollingYDirection = AutoScrollYDirection.DOWN;
                    GotoAutoScrollYSpeed(AutoScrollSpeed.FAST);
                }
                else if (pos.Y > ViewportHeight - AUTO_SCROLL_OFFSET)
                {
                    AutoScrollingYDirection = AutoScrollYDirection.DOWN;
                    GotoAutoScrollYSpeed(AutoScrollSpeed.SLOW);
                }
                else
                {
                    GotoAutoScrollYSpeed(AutoScrollSpeed.NONE);
                }
            }
        }

        private void Mapper_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button release stops both axes and requires a new drag distance before
            // auto-scroll can start again.
            m_allowScroll = false;
            GotoAutoScrollXSpeed(AutoScrollSpeed.NONE);
            GotoAutoScrollYSpeed(AutoScrollSpeed.NONE);
        }

        public void GotoAutoScrollXSpeed(AutoScrollSpeed speed)
        {
            // The old speed is passed in before it is overwritten, so GotoAutoScrollSpeed can tell
            // whether the timer was running.
            GotoAutoScrollSpeed(speed, AutoScrollingXSpeed, m_scrollXTimer);
            AutoScrollingXSpeed = speed;
        }

        public void GotoAutoScrollYSpeed(AutoScrollSpeed speed)
        {
            GotoAutoScrollSpeed(speed, AutoScrollingYSpeed, m_scrollYTimer);
            AutoScrollingYSpeed = speed;
        }

        /// <summary>
        /// Does nothing when the speed is unchanged; going to NONE stops the timer, SLOW or FAST
        /// sets the interval, and the timer starts only when coming from NONE. A change between
        /// SLOW and FAST only changes the interval of the running timer.
        /// </summary>
        private void GotoAutoScrollSpeed(AutoScrollSpeed newSpeed, AutoScrollSpeed oldSpeed, DispatcherTimer timer)
        {
            if (newSpeed != oldSpeed)
            {
                switch (newSpeed)
                {
                    case AutoScrollSpeed.NONE:
                        timer.Stop();
                        break;
                    case AutoScrollSpeed.SLOW:
                        timer.Interval = SlowTimer;
                        break;
                    case AutoScrollSpeed.FAST:
                        timer.Interval = FastTimer;
                        break;
                    default:
                        break;
                }

                if (oldSpeed == AutoScrollSpeed.NONE)
                {
                    timer.Start();
                }
            }
        }

        private void OnAutoScrollX(Object sender, EventArgs e)
        {
            // Each horizontal tick moves 10 pixels through LineLeft or LineRight.
            switch (AutoScrollingXDirection)
            {
                case AutoScrollXDirection.LEFT:
                    LineLeft();
                    break;
                case AutoScrollXDirection.RIGHT:
                    LineRight();
                    break;
                default:
                    break;
            }
        }

        private void OnAutoScrollY(Object sender, EventArgs e)
        {
            // Each vertical tick moves one row through LineUp or LineDown.
            switch (AutoScrollingYDirection)
            {
                case AutoScrollYDirection.UP:
                    LineUp();
                    break;
                case AutoScrollYDirection.DOWN:
                    LineDown();
                    break;
                default:
                    break;
            }
        }
        #endregion

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // ACTIONS FOR NEW TABLE ITEMS
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        #region Create New Items

        public void CreateItem(Point pos)
        {
            // pos is absolute: GetColumn uses the content X, GetAbsoluteRow gives the index, and
            // the relative point positions the editor on screen.
            Point relative = GetRelativePoint(pos);
            MapColumn column = GetColumn(pos.X);
            if (HasViewModel && ViewModel.IsConstantAllowed(column))
            {
                // The new element is a string constant with an empty name, given the column and
                // map settings; its edit is begun before the box is shown.
                ConstantBox box = new ConstantBox(ViewModel.ValidateConstant);
                MapElement el = new MapElement(true, false, "", DataType.STRING, ItemValueType.Constant);
                el.Index = GetAbsoluteRow(pos.Y);
                MapElementViewModel container = new MapElementViewModel(el) { Column = column, RightToLeftMap = ViewModel.RightToLeftMap, Gen2UI = ViewModel.Gen2UI };
                ((IEditableObject)container.EditBehavior).BeginEdit();
                box.Element = container;
                // Constant mode ends when the box closes, whatever the result; only an accepted
                // result copies name and type and adds the element through an AddElementAction
                // executed by the view model.
                box.EditsComplete += ((object sender, RoutedEventArgs e) =>
                {
                    AddConstant = false;
                    ConstantBox c = sender as ConstantBox;
                    if (c.Result ?? false)
                    {
                        container.Name = c.Value;
                        container.Type = c.Type;

                        AddElementAction act = new AddElementAction(ViewModel, column, container);
                        ViewModel.Execute(act);
                    }
                });
                box.Open(this, relative);
            }
        }

        public void CreateMacro(Point pos)
        {
            // Macros are offered by column side: the input column lists the source schema's input
            // macros and the output column lists the destination schema's output macros.
            Point relative = GetRelativePoint(pos);
            UniDirMapColumn column = GetColumn(pos.X) as UniDirMapColumn;
            if (HasViewModel && column != null)
            {
                if (column.Column == UniDirMapColumn.ItemColumn.INPUT)
                {
                    // If the schema does not resolve, or no macro has the pending name, nothing is
                    // dropped and AddMacro stays set, so the next click tries again.
                    UISchema input = AppContainer.Config.ResolveUISchema(ViewModel.Map.SrcSchemaPath, ViewModel.Map.SrcSchemaType);
                    if (input != null)
                    {
                        foreach (MacroEntry entry in input.GetInputMacros())
                        {
                            if (entry.Name == AddMacro)
                            {
                                // pos is already absolute here, so GetAbsoluteRow is used, not
                                // GetRow.
                                ViewModel.DropMacro(entry, GetColumn(pos.X), GetAbsoluteRow(pos.Y));
                                AddMacro = "";
                                return;
                            }
                        }
                    }
                }
                else if (column.Column == UniDirMapColumn.ItemColumn.OUTPUT)
                {
                    UISchema tgtSchema = AppContainer.Config.ResolveUISchema(ViewModel.Map.DestSchemaPath, ViewModel.Map.DestSchemaType);
                    if (tgtSchema != null)
                    {
                        foreach (MacroEntry entry in tgtSchema.GetOutputMacros())
                        {
                            if (entry.Name == AddMacro)
                            {
                                // Dropping clears AddMacro, which runs OnMacroChanged and sets the
                                // pointer back to the arrow.
                                ViewModel.DropMacro(entry, GetColumn(pos.X), GetAbsoluteRow(pos.Y));
                                AddMacro = "";
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works out the pointer shape again at the current mouse position, so toggling constant
        /// mode updates the cursor at once.
        /// </summary>
        private static void OnCursorChanged(Object depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as Mapper).UpdateCursor(Mouse.GetPosition((Mapper)(depObj as Mapper)));
        }

        public bool AddConstant
        {
            get { return (bool)GetValue(AddConstantProperty); }
            set { SetValue(AddConstantProperty, value); }
        }

        public Cursor ConstCursor
        {
            get { return (Cursor)GetValue(ConstCursorProperty); }
            set { SetValue(ConstCursorProperty, value); }
        }

        private void UpdateCursor(Point pos)
        {
            // In constant mode the pointer shows ConstCursor over a column that allows constants
            // and the No cursor elsewhere; outside that mode it is the arrow.
            if (AddConstant)
            {
                if (ViewModel.IsConstantAllowed(GetColumn(pos.X)))
                {
                    Cursor = ConstCursor;
                }
                else
                {
                    Cursor = Cursors.No;
                }
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        public string AddMacro
        {
            get { return (string)GetValue(AddMacroProperty); }
            set { SetValue(AddMacroProperty, value); }
        }

        /// <summary>
        /// Works out the macro pointer again at the current mouse position whenever the pending
        /// macro or any macro cursor changes.
        /// </summary>
        private static void OnMacroChanged(Object depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as Mapper).UpdateMacroCursor(Mouse.GetPosition((Mapper)(depObj as Mapper)));
        }

        public Cursor TimestampCursor
        {
            get { return (Cursor)GetValue(TimestampCursorProperty); }
            set { SetValue(TimestampCursorProperty, value); }
        }

        public Cursor TriggerPathCursor
        {
            get { return (Cursor)GetValue(TriggerPathCursorProperty); }
            set { SetValue(TriggerPathCursorProperty, value); }
        }

        public Cursor VariableCursor
        {
            get { return (Cursor)GetValue(VariableCursorProperty); }
            set { SetValue(VariableCursorProperty, value); }
        }

        public Cursor ReferenceCursor
        {
            get { return (Cursor)GetValue(ReferenceCursorProperty); }
            set { SetValue(ReferenceCursorProperty, value); }
        }

        public Cursor SequenceNoCursor
        {
            get { return (Cursor)GetValue(SequenceNoCursorProperty); }
            set { SetValue(SequenceNoCursorProperty, value); }
        }

        public Cursor RowCountCursor
        {
            get { return (Cursor)GetValue(RowCountCursorProperty); }
            set { SetValue(RowCountCursorProperty, value); }
        }

        private void UpdateMacroCursor(Point pos)
        {
            // Repeats the lookup CreateMacro does, so the pointer shows a macro cursor exactly
            // where a click would place the macro and No elsewhere; with no pending macro it is
            // the arrow.
            if (!String.IsNullOrEmpty(AddMacro) && HasViewModel)
            {
                UniDirMapColumn column = GetColumn(pos.X) as UniDirMapColumn;
                if (column != null)
                {
                    if (column.Column == UniDirMapColumn.ItemColumn.INPUT)
                    {
                        UISchema input = AppContainer.Config.ResolveUISchema(ViewModel.Map.SrcSchemaPath, ViewModel.Map.SrcSchemaType);
                        if (input != null)
                        {
                            foreach (MacroEntry entry in input.GetInputMacros())
                            {
                                if (entry.Name == AddMacro)
                                {
                                    SetMacroCursor();
                                    return;
                                }
                            }
                        }
                    }
                    else if (column.Column == UniDirMapColumn.ItemColumn.OUTPUT)
                    {
                        UISchema tgtSchema = AppContainer.Config.ResolveUISchema(ViewModel.Map.DestSchemaPath, ViewModel.Map.DestSchemaType);
                        if (tgtSchema != null)
                        {
                            foreach (MacroEntry entry in tgtSchema.GetOutputMacros())
                            {
                                if (entry.Name == AddMacro)
                                {
                                    SetMacroCursor();
                                    return;
                                }
                            }
                        }
                    }
                }
                // Reached for non-unidirectional columns, unresolved schemas and macros the column
                // does not offer.
                Cursor = Cursors.No;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void SetMacroCursor()
        {
            // Each of the six known macro names has its own cursor; any other name keeps the arrow
            // even though the macro can still be placed.
            if (AddMacro == "TIMESTAMP")
            {
                Cursor = TimestampCursor;
            }
            else if (AddMacro == "TRIGGERPATH")
            {
                Cursor = TriggerPathCursor;
            }
            else if (AddMacro == "VARIABLE")
            {
                Cursor = VariableCursor;
            }
            else if (AddMacro == "REFERENCE")
            {
                Cursor = ReferenceCursor;
            }
            else if (AddMacro == "SEQUENCENO")
            {
                Cursor = SequenceNoCursor;
            }
            else if (AddMacro == "ROWCOUNT")
            {
                Cursor = RowCountCursor;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }
        #endregion

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // PERIPHERAL SELECT METHODS
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        #region Select Items
        internal Point GetAbsolutePoint(Point point)
        {
            // Adds the scroll offsets; for example, with offsets (30, 220), viewport point (10, 5)
            // becomes content point (40, 225).
            return new Point(point.X + HorizontalOffset, point.Y + VerticalOffset);
        }

        internal Point GetRelativePoint(Point point)
        {
            // Inverse of GetAbsolutePoint, used to draw absolute positions inside the viewport.
            return new Point(point.X - HorizontalOffset, point.Y - VerticalOffset);
        }

        /// <summary>
        /// Attached to every item view's left and right press by LoadView; it runs before
        /// MouseDown_PerformAction, so an item is selected before any action on it begins.
        /// </summary>
        internal void MouseDown_HandleSelect(object sender, MouseButtonEventArgs args)
        {
            bool shiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            bool ctrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            MapViewModel vm = ViewModel;
            if (vm == null)
            {
                return;
            }


            IMapItemView item = sender as IMapItemView;

            // The item view may refuse selection at the pressed point, given in its own
            // coordinates; in that case selection and m_start stay unchanged.
            if (item == null || !item.CanSelect(this, args.GetPosition((IInputElement)item)))
            {
                return;
            }

            m_start = GetAbsolutePoint(args.GetPosition(this));
            m_target = null;

            MapItemViewModel itemVM = item.ItemViewModel;

            // The pressed item always becomes active, even when its selection state does not
            // change.
            vm.Active = itemVM;
            MapElementViewModel mapElementVM = itemVM as MapElementViewModel;

            // Shift-click selects an inclusive index range in the anchor's column; with anchor 7
            // and click 3 the range is 3 to 7. Ctrl with Shift adds the range to the selection,
            // and Shift alone replaces it. The anchor is not moved, so ranges keep growing from
            // the same item.
            if (shiftPressed && mapElementVM != null && m_active != null && m_active.Column == mapElementVM.Column)
            {
                if (!ctrlPressed)
                {
                    vm.DeselectAll();
                }

                int ind1, ind2;
                if (m_active.Index > mapElementVM.Index)
                {
                    ind1 = mapElementVM.Index;
                    ind2 = m_active.Index;
                }
                else
                {
                    ind1 = m_active.Index;
                    ind2 = mapElementVM.Index;
                }

                foreach (MapElementViewModel otherItem in vm.GetElementCollection(mapElementVM.Column).Where(el => el.Index >= ind1 && el.Index <= ind2))
                {
                    vm.SetSelected(otherItem, true);
                }
            }
            else
            {
                // A press on an unselected item selects it, clearing others unless Shift or Ctrl
                // is held. A press on an already selected item waits for mouse-up, so dragging a
                // multi-selection does not collapse it.
                if (!((ISelectable)itemVM.SelectableBehavior).IsSelected)
                {
                    if (!shiftPressed && !ctrlPressed)
                    {
                        vm.DeselectAll();
                    }

                    vm.SetSelected(itemVM, true);
                }
                else
                {
                    m_target = itemVM;
                }

                // The anchor moves to the pressed item; for functoids and connections the cast
                // gives null, which disables shift ranges until an element is pressed again.
                m_active = mapElementVM;
            }
        }

        internal void MouseMove_HandleSelect(object sender, MouseEventArgs args)
        {
            if (ViewModel == null)
            {
                return;
            }

            Point curPos = GetAbsolutePoint(args.GetPosition(this));
            // Moving more than INACTIVE turns the press into a drag and cancels the deferred
            // selection change.
            if (Point.Subtract(curPos, m_start).Length > INACTIVE)
            {
                m_target = null;
            }
        }

        internal void MouseUp_HandleSelect(object sender, MouseButtonEventArgs args)
        {
            MapViewModel vm = ViewModel;
            if (vm == null)
            {
                return;
            }

            // A deferred click without drag: with Ctrl or Shift it deselects that item; otherwise
            // it collapses the selection to that item. m_target is reset by the next press, not
            // here.
            if (m_target != null)
            {
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
                {
                    vm.SetSelected(m_target, false);
                }
                else
                {
                    vm.DeselectAll();
                    vm.SetSelected(m_target, true);
                }
            }
        }
        #endregion

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // PERIPHERAL EDIT METHODS
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        #region Item Actions
        private void MouseDown_PerformAction(object sender, MouseButtonEventArgs e)
        {
            // The item view picks an action from where it was pressed, in its own coordinates, or
            // returns null when that spot has no action. Capture goes to the item so its move and
            // release handlers finish the action, and the view model applies the action when it
            // reports Finished.
            IMapItemView item = sender as IMapItemView;
            if (HasViewModel && item != null && ViewModel.EditBehavior.IsEditing)
            {
                IInputElement ele = item as IInputElement;
                m_startAction = GetAbsolutePoint(e.GetPosition(this));
                m_curAction = item.GetAction(this, e.GetPosition(ele));
                if (m_curAction != null)
                {
                    ele.CaptureMouse();

                    e.Handled = true;
                    m_curAction.Finished += (action) => ViewModel.Apply(action as MouseMapAction);
                    // A double-click is sent as DoubleClick and the action is dropped, so no move
                    // or click follows for that press.
                    if (e.ClickCount > 1)
                    {
                        m_curAction.DoubleClick(m_startAction);
                        m_curAction = null;
                    }
                }
            }
        }

        private void MouseMove_PerformAction(object sender, MouseEventArgs e)
        {
            if (m_curAction != null)
            {
                Point curPos = GetAbsolutePoint(e.GetPosition(this));
                // The move starts at the original press point once the drag passes INACTIVE; after
                // that every move sends the absolute pointer position.
                if (Point.Subtract(curPos, m_startAction).Length > INACTIVE && !m_moving)
                {
                    m_curAction.StartMove(m_startAction);
                    m_moving = true;
                }

                if (m_moving)
                {
                    m_curAction.DoMove(curPos);
                    e.Handled = true;
                }
            }
        }

        private void MouseUp_PerformAction(object sender, MouseButtonEventArgs e)
        {
            IInputElement ele = sender as IInputElement;
            // Capture is released even when no action is active, because MouseDown_PerformAction
            // captured on this same element.
            ele.ReleaseMouseCapture();
            if (m_curAction != null)
            {
                Point curPos = GetAbsolutePoint(e.GetPosition(this));
                // A release after a drag finishes the move; a release without one counts as a
                // click at the release point.
                if (m_moving)
                {
                    m_curAction.FinishMove(curPos);
                    m_moving = false;
                }
                else
                {
                    m_curAction.Click(curPos);
                }
                m_curAction = null;

                e.Handled = true;
            }
        }
        #endregion

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // ARRANGE AND MEASURE OVERRIDES
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        #region Size Overrides
        protected override Size MeasureOverride(Size constraint)
        {
            // The viewport follows the constraint, and the whole constraint is returned as the
            // desired size, so the mapper takes all the space it is given and scrolls its content
            // inside it.
            UpdateViewport(constraint);

            MeasureChildren();
            CalculateExtent();

            return constraint;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            UpdateViewport(arrangeBounds);

            // Visible rows in whole indexes; with offset 50, viewport height 200 and RowHeight 22,
            // FirstRow is floor(2.27) = 2 and LastRow is ceil(11.36) = 12.
            FirstRow = Convert.ToInt32(Math.Floor(VerticalOffset / RowHeight));
            LastRow = Convert.ToInt32(Math.Ceiling((VerticalOffset + ViewportHeight) / RowHeight));

            bool realized = true;
            // Elements and functoids are realized before arranging, because arranging only
            // positions views that already exist.
            if (Realize)
            {
                realized = RealizeElements();
                realized &= RealizeFunctoids();
            }

            // The visual children are rebuilt from scratch on every pass; the selection outline is
            // added first whenever a box select is in progress.
            ArrangeObjects.Clear();
            ArrangeDirty = true;
            if (m_boxSelect)
            {
                ArrangeToFill(m_boxPath);
            }

            ArrangeElements();
            ArrangeFunctoids();
            // Connections are realized after elements and functoids are arranged, because their
            // end points come from translating points on those arranged views.
            if (Realize)
            {
                realized &= RealizeConnections();
            }
            ArrangeConnections();

            // If any realize step reports it is unfinished, Realize stays true so the next arrange
            // pass tries again.
            Realize = !realized;
            ArrangeDirty = false;

            return arrangeBounds;
        }
        #endregion

        #region Visual Manipulation

        /// <summary>
        /// Shared backing list: VisualChildrenCount and GetVisualChild read it, so whatever is
        /// arranged in a pass is exactly what is rendered and hit-tested.
        /// </summary>
        private IList<ArrangeObject> ArrangeObjects
        {
            get; set;
        }

        protected bool UnarrangeObject(UIElement elem)
        {
            // Removes only the first entry for the element; returns false if the element was not
            // arranged in this pass.
            ArrangeObject obj = ArrangeObjects.FirstOrDefault(o => o.Object == elem);
            if (obj != null)
            {
                ArrangeObjects.Remove(obj);
                ArrangeDirty = true;
                return true;
            }

            return false;
        }

        protected void ArrangeObject(UIElement elem, Rect area)
        {
            // The element is arranged at once into the given rectangle, in viewport coordinates.
            ArrangeObject(new ArrangeObject(elem, area));
            ArrangeDirty = true;
        }

        protected void ArrangeObject(ArrangeObject obj)
        {
            ArrangeObjects.Add(obj);
            obj.Arrange();
            ArrangeDirty = true;
        }

        protected void ArrangeToFill(UIElement elem)
        {
            // Covers the whole viewport from (0, 0); used for the selection outline and for
            // connection views, which draw in this element's coordinates.
            ArrangeObject(elem, new Rect(0, 0, m_viewport.Width, m_viewport.Height));
        }

        protected override int VisualChildrenCount
        {
            // The count comes from ArrangeObjects, so a view added with AddVisualChild but not
            // arranged in the current pass is not enumerated.
            get { return ArrangeObjects.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Children are sorted by ZIndex on every call; OrderBy is a stable sort, so children
            // with equal z keep their arrange order.
            return ArrangeObjects.OrderBy(obj => obj.Object.GetValue(System.Windows.Controls.Panel.ZIndexProperty)).ElementAt(index).Object;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point inside the element counts as a hit on the mapper itself, so empty
            // background areas still receive mouse input for box selection and drops.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
        #endregion

        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // CREATE, REALIZE, AND ARRANGE OVERRIDES
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        #region Column Virtualization

        protected void MeasureItemColumn(ItemColumnView col)
        {
            // Returns without a view model or column; views are measured with unlimited width and
            // fixed RowHeight height.
            if (ViewModel == null || col.Column == null)
            {
                return;
            }

            Size maxSize = new Size(Double.PositiveInfinity, RowHeight);
            foreach (MapElementView view in col.RealizedItems.Values)
            {
                view.Measure(maxSize);
            }

            // The column is as wide as the widest realized view, or 0 with none; keeping Widest
            // realized keeps the column width steady while its rows scroll.
            if (col.RealizedItems.Any())
            {
                col.Column.Width = col.RealizedItems.Values.Max((item) => item.DesiredSize.Width);
            }
            else
            {
                col.Column.Width = 0;
            }
        }

        protected void RealizeItemColumn(ItemColumnView col, IEnumerable<MapElementViewModel> items)
        {
            if (ViewModel == null || col.Column == null)
            {
                return;
            }

            // The widest item is found once with a temporary view and queued for realization
            // whether or not it is visible; it stays fixed until a collection change forgets it.
            if (col.Widest == null)
            {
                MapElementView view = new MapElementView();
                double width;
                MapElementViewModel iter = view.GetWidest(items, out width);
                if (iter != null)
                {
                    col.Widest = iter;
                    col.ItemsToRealize.Add(iter);
                }
            }

            // The column is visible if it overlaps the horizontal window between HorizontalOffset
            // and ViewportRight in content X; a column from 300 to 450 with offset 400 and width
            // 500 overlaps.
            if (col.Column.Left <= ViewportRight && col.Column.Right >= HorizontalOffset)
            {
                foreach (KeyValuePair<ViewID, MapElementView> view in col.RealizedItems)
                {
                    MapElementViewModel el = view.Value.ViewModel;
                    if (el == null)
                    {
                        break;
                    }

                    // A realized view stays if its item is view-locked or its row lies between
                    // FirstRow and LastRow; otherwise it is queued for unloading.
                    if (el.IsViewLocked || (el.Index >= FirstRow && el.Index <= LastRow))
                    {
                        col.ItemsToVirtualize.Remove(view.Key);
                    }
                    else
                    {
                        col.ItemsToVirtualize.Add(view.Key, view.Value);
                    }
                }

                foreach (MapElementViewModel item in items)
                {
                    // Visible or locked items that are not yet viewed are queued for realization;
                    // others are taken off the queue, so an item scrolled away before its turn is
                    // never built.
                    if ((item.IsViewLocked || (item.Index >= FirstRow && item.Index <= LastRow)) && !item.Viewing)
                    {
                        col.ItemsToRealize.Add(item);
                    }
                    else
                    {
                        col.ItemsToRealize.Remove(item);
                    }
                }
            }
            else
            {
                // With the column off screen, every unlocked view is queued for unloading and only
                // locked items are queued for realization.
                foreach (KeyValuePair<ViewID, MapElementView> pair in col.RealizedItems.Where(pair => !pair.Value.ViewModel.IsViewLocked))
                {
                    col.ItemsToVirtualize.Add(pair.Key, pair.Value);
                    col.ItemsToRealize.Remove(pair.Value.ViewModel);
                }

                foreach (MapElementViewModel item in items.Where(item => item.IsViewLocked && !item.Viewing))
                {
                    col.ItemsToRealize.Add(item);
                }
            }

            // Realizing runs at Render priority and virtualizing at Background, so new views are
            // built before old ones are torn down.
            if (col.ItemsToVirtualize.Any())
            {
                this.Dispatcher.BeginInvoke((Action<ItemColumnView>)VirtualizeItems, DispatcherPriority.Background, col);
            }
            if (col.ItemsToRealize.Any())
            {
                this.Dispatcher.BeginInvoke((Action<ItemColumnView>)RealizeItems, DispatcherPriority.Render, col);
            }
        }

        private void VirtualizeItems(ItemColumnView wrapper)
        {
            // While views are locked, nothing is unloaded and nothing is reposted; the Update that
            // follows unlocking queues the work again.
            if (!AreViewsLocked && wrapper.ItemsToVirtualize.Any())
            {
                // A false return means work is left, so the pass reposts itself and unloads in
                // steps.
                if (!wrapper.VirtualizeItems(UnloadView))
                {
                    this.Dispatcher.BeginInvoke((Action<ItemColumnView>)VirtualizeItems, DispatcherPriority.Background, wrapper);
                }
            }
        }

        private void RealizeItems(ItemColumnView wrapper)
        {
            if (wrapper.ItemsToRealize.Any())
            {
                // Realizing reposts itself until done; once finished, Update remeasures and
                // arranges the new views.
                if (!wrapper.RealizeItems(LoadView))
                {
                    this.Dispatcher.BeginInvoke((Action<ItemColumnView>)RealizeItems, DispatcherPriority.Render, wrapper);
                }
                else
                {
                    Update();
                }
            }
        }

        protected void ArrangeItemColumn(ItemColumnView col)
        {
            if (col.Column == null)
            {
                return;
            }

            // Each view is placed at its row: column left minus HorizontalOffset, index times
            // RowHeight minus VerticalOffset, column width by RowHeight. Index 5 with offsets
            // (100, 44) and column left 300 gives (200, 66).
            foreach (MapElementView item in col.RealizedItems.Values)
            {
                MapElementViewModel itemVM = item.ViewModel;
                if (itemVM == null)
                {
                    return;
                }
                Rect rect = new Rect(col.Column.Left, GetRelativeY(itemVM.Index), col.Column.Width, RowHeight);
                rect.X -= HorizontalOffset;
                ArrangeObject(item, rect);
            }
        }

        protected void MeasureFunctoidColumn(FunctoidColumnView col)
        {
            if (ViewModel == null || col.Column == null)
            {
                return;
            }

            // Functoids are measured with no limit in either direction, since they can span
            // several rows.
            Size maxSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

            foreach (FunctoidView view in col.RealizedItems.Values)
            {
                view.Measure(maxSize);
                // The measured width is written back to the view model and marked as known, which
                // lets later realize passes test the functoid's full horizontal extent.
                if (view.ViewModel != null)
                {
                    view.ViewModel.ViewWidth = view.DesiredSize.Width;
                    view.ViewModel.IsSizeInit = true;
                }
            }
        }

        protected void RealizeFunctoidColumn(FunctoidColumnView col, IEnumerable<FunctoidViewModel> functoids)
        {
            if (ViewModel == null || col.Column == null)
            {
                return;
            }

            // As with item columns, the widest functoid is found once and queued for realization
            // to keep the column width steady.
            if (col.Widest == null)
            {
                FunctoidView view = new FunctoidView();
                FunctoidViewModel iter = view.GetWidest(functoids);
                if (iter != null)
                {
                    col.Widest = iter;
                    col.ItemsToRealize.Add(iter);
                }
            }

            if (col.Column.Left <= ViewportRight && col.Column.Right >= HorizontalOffset)
            {
                foreach (KeyValuePair<ViewID, FunctoidView> view in col.RealizedItems)
                {
                    FunctoidViewModel el = view.Value.ViewModel;
                    if (el == null)
                    {
                        break;
                    }

                    // A functoid's X is relative to its column, so its content X adds the column's
                    // left edge.
                    double absX = el.X + col.Column.Left;

                    // A realized functoid stays if it is locked or if its rectangle overlaps the
                    // viewport: horizontally from absX to absX plus ViewWidth, and vertically
                    // across rows Index to LastIndex.
                    if (el.IsViewLocked || (absX + el.ViewWidth >= HorizontalOffset && absX <= ViewportRight && el.LastIndex >= FirstRow && el.Index <= LastRow))
                    {
                        col.ItemsToVirtualize.Remove(view.Key);
                    }
                    else
                    {
                        col.ItemsToVirtualize.Add(view.Key, view.Value);
                    }
                }

                foreach (FunctoidViewModel functoid in functoids)
                {
                    bool show;

                    double absX = functoid.X + col.Column.Left;

                    // Until a functoid has been measured, its width is unknown, so only its left
                    // edge is tested; one that starts left of the view is still realized so it can
                    // be measured.
                    if (functoid.IsSizeInit)
                    {
                        show = (absX + functoid.ViewWidth >= HorizontalOffset && absX <= ViewportRight && functoid.LastIndex >= FirstRow && functoid.Index <= LastRow);
                    }
                    else
                    {
                        show = (absX <= ViewportRight && functoid.LastIndex >= FirstRow && functoid.Index <= LastRow);
                    }
                    
                    // Locked functoids are always wanted, whatever their position.
                    show = show || functoid.IsViewLocked;

                    if (show && !functoid.Viewing)
                    {
                        col.ItemsToRealize.Add(functoid);
                    }
                    else
                    {
                        col.ItemsToRealize.Remove(functoid);
                    }
                }
            }
            else
            {
                // With the column off screen, every unlocked functoid view is queued for unloading
                // and only locked functoids are queued for realization.
                foreach (KeyValuePair<ViewID, FunctoidView> pair in col.RealizedItems.Where(pair => !pair.Value.ViewModel.IsViewLocked))
                {
                    col.ItemsToVirtualize.Add(pair.Key, pair.Value);
                }

                foreach (FunctoidViewModel functoid in functoids.Where(functoid => functoid.IsViewLocked && !functoid.Viewing))
                {
                    col.ItemsToRealize.Add(functoid);
                }
            }

            // Same dispatcher scheduling as for item columns, at the same priorities.
            if (col.ItemsToVirtualize.Any())
            {
                this.Dispatcher.BeginInvoke((Action<FunctoidColumnView>)VirtualizeFunctoids, DispatcherPriority.Background, col);
            }
            if (col.ItemsToRealize.Any())
            {
                this.Dispatcher.BeginInvoke((Action<FunctoidColumnView>)RealizeFunctoids, DispatcherPriority.Render, col);
            }
        }

        private void VirtualizeFunctoids(FunctoidColumnView wrapper)
        {
            // Locked views suspend unloading, as in VirtualizeItems; an unfinished pass reposts
            // itself.
            if (!AreViewsLocked && wrapper.ItemsToVirtualize.Any())
            {
                if (!wrapper.VirtualizeItems(UnloadView))
                {
                    this.Dispatcher.BeginInvoke((Action<FunctoidColumnView>)VirtualizeFunctoids, DispatcherPriority.Background, wrapper);
                }
            }
        }

        private void RealizeFunctoids(FunctoidColumnView wrapper)
        {
            if (wrapper.ItemsToRealize.Any())
            {
                // Reposts until done, then calls Update so the new functoids are measured and
                // arranged.
                if (!wrapper.RealizeItems(LoadView))
                {
                    this.Dispatcher.BeginInvoke((Action<FunctoidColumnView>)RealizeFunctoids, DispatcherPriority.Render, wrapper);
                }
                else
                {
                    Update();
                }
            }
        }

        protected void ArrangeFunctoidColumn(FunctoidColumnView col)
        {
            if (col.Column == null)
            {
                return;
            }

            // The rectangle left is column left plus FUNCTOID_OFFSET plus X, minus
            // HorizontalOffset; its height is RowCount rows. X 40 in a column at 300 with no
            // scroll, Index 2 and RowCount 3 give (346, 44, ViewWidth, 66).
            foreach (FunctoidView func in col.RealizedItems.Values)
            {
                FunctoidViewModel funcVM = func.ViewModel;
                if (funcVM == null)
                {
                    return;
                }

                double top_dist = GetRelativeY(funcVM.Index);
                double height_inc = RowHeight * funcVM.RowCount;

                Rect rect = new Rect(col.Column.Left + FUNCTOID_OFFSET + funcVM.X, top_dist, funcVM.ViewWidth, height_inc);
                rect.X -= HorizontalOffset;
                ArrangeObject(func, rect);
            }
        }

        protected void RealizeConnectionColumn(ConnectionColumnView col, IEnumerable<MapEntryViewModel> connections)
        {
            if (ViewModel == null || col.Column == null)
            {
                return;
            }

            // The viewport rectangle starts at (0, 0) because connection end points are translated
            // into this element's viewport coordinates, not content coordinates.
            RectangleGeometry viewportRect = new RectangleGeometry(new Rect(0, 0, ViewportWidth, ViewportHeight));
            foreach (KeyValuePair<ViewID, MapEntryView> pair in col.RealizedItems)
            {
                MapEntryViewModel entry = pair.Value.ViewModel;
                if (entry == null)
                {
                    break;
                }

                // GetView returns null for an end whose item has no realized view; the branches
                // below handle zero, one or two visible ends.
                IConnectItemView inView = GetView(entry.Input);
                IConnectItemView outView = GetView(entry.Output);

                // With neither end realized, the connection has nothing to attach to and is queued
                // for unloading.
                if (inView == null && outView == null)
                {
                    col.ItemsToVirtualize.Add(pair.Key, pair.Value);
                    break;
                }
                else if (inView == null)
                {
                    // With only the output end shown, the line collapses to a point at that end;
                    // an end the user is currently adjusting keeps its dragged position.
                    if (!entry.AdjustingOutput)
                    {
                        entry.EndPoint = TranslateToView(outView as UIElement, outView.GetInPoint());
                    }
                    if (!entry.AdjustingInput)
                    {
                        entry.StartPoint = entry.EndPoint;
                    }
                }
                else if (outView == null)
                {
                    // With only the input end shown, the line collapses to a point at the input
                    // end.
                    if (!entry.AdjustingInput)
                    {
                        entry.StartPoint = TranslateToView(inView as UIElement, inView.GetOutPoint());
                    }
                    if (!entry.AdjustingOutput)
                    {
                        entry.EndPoint = entry.StartPoint;
                    }
                }
                else
                {
                    // With both ends shown, each end point is recomputed unless the user is
                    // adjusting it.
                    if (!entry.AdjustingInput)
                    {
                        entry.StartPoint = TranslateToView(inView as UIElement, inView.GetOutPoint());
                    }
                    if (!entry.AdjustingOutput)
                    {
                        entry.EndPoint = TranslateToView(outView as UIElement, outView.GetInPoint());
                    }
                }

                // The connection stays realized if it is locked or its straight line touches the
                // viewport rectangle in any way.
                LineGeometry lineRect = new LineGeometry(entry.StartPoint, entry.EndPoint);
                IntersectionDetail intersectionDetail = viewportRect.FillContainsWithDetail(lineRect);

                if (entry.IsViewLocked || intersectionDetail != IntersectionDetail.Empty)
                {
                    col.ItemsToVirtualize.Remove(pair.Key);
                }
                else
                {
                    col.ItemsToVirtualize.Add(pair.Key, pair.Value);
                }
            }

            foreach (MapEntryViewModel item in connections)
            {
                IConnectItemView inView = GetView(item.Input);
                IConnectItemView outView = GetView(item.Output);
                // A connection is realized when it is locked or when at least one of its ends has
                // a realized view; otherwise it is taken off the realize queue.
                if ((item.IsViewLocked || (inView != null || outView != null)) && !item.Viewing)
                {
                    col.ItemsToRealize.Add(item);
                }
                else
                {
                    col.ItemsToRealize.Remove(item);
                }
            }

            // Same dispatcher scheduling as the other columns.
            if (col.ItemsToVirtualize.Any())
            {
                this.Dispatcher.BeginInvoke((Action<ConnectionColumnView>)VirtualizeConnections, DispatcherPriority.Background, col);
            }
            if (col.ItemsToRealize.Any())
            {
                this.Dispatcher.BeginInvoke((Action<ConnectionColumnView>)RealizeConnections, DispatcherPriority.Render, col);
            }
        }

        private void VirtualizeConnections(ConnectionColumnView wrapper)
        {
            // Connection unloading is also suspended while views are locked.
            if (!AreViewsLocked && wrapper.ItemsToVirtualize.Any())
            {
                if (!wrapper.VirtualizeItems(UnloadView))
                {
                    this.Dispatcher.BeginInvoke((Action<ConnectionColumnView>)VirtualizeConnections, DispatcherPriority.Background, wrapper);
                }
            }
        }

        private void RealizeConnections(ConnectionColumnView wrapper)
        {
            if (wrapper.ItemsToRealize.Any())
            {
                // Reposts until done, then calls Update so the new connection views are arranged.
                if (!wrapper.RealizeItems(LoadView))
                {
                    this.Dispatcher.BeginInvoke((Action<ConnectionColumnView>)RealizeConnections, DispatcherPriority.Render, wrapper);
                }
                else
                {
                    Update();
                }
            }
        }

        protected void ArrangeConnectionColumn(ConnectionColumnView col)
        {
            if (col.Column == null)
            {
                return;
            }

            foreach (MapEntryView connection in col.RealizedItems.Values)
            {
                // End points are refreshed only once realization has finished; during an
                // unfinished pass the values set by RealizeConnectionColumn are kept.
                if (Realize == false)
                {
                    MapEntryViewModel entry = connection.ViewModel;
                    if (entry == null)
                    {
                        return;
                    }

                    IConnectItemView inView = GetView(entry.Input);
                    IConnectItemView outView = GetView(entry.Output);
                    // A connection with no visible end stops the refresh here.
                    if (inView == null && outView == null)
                    {
                        return;
                    }
                    else if (inView == null)
                    {
                        if (!entry.AdjustingOutput)
                        {
                            entry.EndPoint = TranslateToView(outView as UIElement, outView.GetInPoint());
                        }
                        if (!entry.AdjustingInput)
                        {
                            entry.StartPoint = entry.EndPoint;
                        }
                    }
                    else if (outView == null)
                    {
                        if (!entry.AdjustingInput)
                        {
                            entry.StartPoint = TranslateToView(inView as UIElement, inView.GetOutPoint());
                        }
                        if (!entry.AdjustingOutput)
                        {
                            entry.EndPoint = entry.StartPoint;
                        }
                    }
                    else
                    {
                        if (!entry.AdjustingInput)
                        {
                            entry.StartPoint = TranslateToView(inView as UIElement, inView.GetOutPoint());
                        }
                        if (!entry.AdjustingOutput)
                        {
                            entry.EndPoint = TranslateToView(outView as UIElement, outView.GetInPoint());
                        }
                    }
                }
                // Every connection view fills the viewport, so its line is drawn in the same
                // coordinates as its computed end points.
                ArrangeToFill(connection);
            }
        }

        protected void ItemCollectionChanged(bool reset, ItemColumnView col, IEnumerable<MapElementViewModel> addedItems, IEnumerable<MapElementViewModel> removedItems)
        {
            // A reset forgets the widest item and unloads every realized view at once; the next
            // realize pass picks the widest again.
            if (reset)
            {
                col.Widest = null;
                col.ItemsToVirtualize.AddAll(col.RealizedItems);
                col.VirtualizeItems(UnloadView);
            }
            else
            {
                if (removedItems != null)
                {
                    foreach (MapElementViewModel remove in removedItems)
                    {
                        // Removing the widest item forgets it, so the next RealizeItemColumn
                        // measures the column again for a new widest.
                        if (remove == col.Widest)
                        {
                            col.Widest = null;
                        }
                        MapElementView view;
                        // The view of a removed item, if realized, is unloaded at once rather than
                        // waiting for a scroll.
                        if (remove.View != null && col.RealizedItems.TryGetValue(remove.View, out view))
                        {
                            col.ItemsToVirtualize.Add(remove.View, view);
                        }
                        col.VirtualizeItems(UnloadView);
                    }
                }
                // Added items replace Widest only if one is strictly wider; with a widest of 120
                // and new items of 90 and 140, the 140 item becomes widest and is realized at
                // once. With Widest null, nothing is done here, since the next realize pass
                // measures again.
                if (addedItems != null && col.Widest != null)
                {
                    MapElementView el = new MapElementView();
                    double widestWidth = el.MeasureRelativeWidth(col.Widest), maxWidth = 0, curWidth;
                    MapElementViewModel candidate = null;

                    foreach (MapElementViewModel item in addedItems)
                    {
                        curWidth = el.MeasureRelativeWidth(item);
                        if (candidate == null || curWidth > maxWidth)
                        {
                            maxWidth = curWidth;
                            candidate = item;
                        }
                    }
                    if (maxWidth > widestWidth)
                    {
                        col.Widest = candidate;
                        col.ItemsToRealize.Add(candidate);
                        col.RealizeItems(LoadView);
                    }
                }
            }

            // Every change ends with Update so the column is realized and measured again.
            Update();
        }

        protected void ConnectionCollectionChanged(bool reset, ConnectionColumnView col, IEnumerable<MapEntryViewModel> addedItems, IEnumerable<MapEntryViewModel> removedItems)
        {
            // Connections have no widest entry; a reset unloads all of them, and removed ones are
            // unloaded one by one. Added connections appear through the realize pass that Update
            // triggers.
            if (reset)
            {
                col.ItemsToVirtualize.AddAll(col.RealizedItems);
                col.VirtualizeItems(UnloadView);
            }
            else if (removedItems != null)
            {
                foreach (MapEntryViewModel remove in removedItems)
                {
                    MapEntryView view;
                    if (remove.View != null && col.RealizedItems.TryGetValue(remove.View, out view))
                    {
                        col.ItemsToVirtualize.Add(remove.View, view);
                    }
                    col.VirtualizeItems(UnloadView);
                }
            }

            Update();
        }

        protected void FunctoidCollectionChanged(bool reset, FunctoidColumnView col, IEnumerable<FunctoidViewModel> addedItems, IEnumerable<FunctoidViewModel> removedItems)
        {
            // Same bookkeeping as ItemCollectionChanged, applied to a functoid column and its
            // widest functoid.
            if (reset)
            {
                col.Widest = null;
                col.ItemsToVirtualize.AddAll(col.RealizedItems);
                col.VirtualizeItems(UnloadView);
            }
            else
            {
                if (removedItems != null)
                {
                    foreach (FunctoidViewModel remove in removedItems)
                    {
                        if (remove == col.Widest)
                        {
                            col.Widest = null;
                        }
                        FunctoidView view;
                        if (remove.View != null && col.RealizedItems.TryGetValue(remove.View, out view))
                        {
                            col.ItemsToVirtualize.Add(remove.View, view);
                        }
                        col.VirtualizeItems(UnloadView);
                    }
                }
                if (addedItems != null && col.Widest != null)
                {
                    FunctoidView el = new FunctoidView();
                    double widestWidth = el.MeasureRelativeWidth(col.Widest), maxWidth = 0, curWidth;
                    FunctoidViewModel candidate = null;

                    foreach (FunctoidViewModel item in addedItems)
                    {
                        curWidth = el.MeasureRelativeWidth(item);
                        if (candidate == null || curWidth > maxWidth)
                        {
                            maxWidth = curWidth;
                            candidate = item;
                        }
                    }
                    if (maxWidth > widestWidth)
                    {
                        col.Widest = candidate;
                        col.ItemsToRealize.Add(candidate);
                        col.RealizeItems(LoadView);
                    }
                }
            }

            Update();
        }

        private void CreateConstCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is a viewport point, for example from a context menu, so it is
            // made absolute before CreateItem.
            if (e.Parameter is Point)
            {
                CreateItem(GetAbsolutePoint((Point)e.Parameter));
            }
        }

        private void CreateConstCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marked handled even when it stays disabled, so the query ends here instead of
            // routing further.
            e.Handled = true;
            if (HasViewModel && ViewModel.EditBehavior.IsEditing && e.Parameter is Point)
            {
                // Enabled only in edit mode and only over a column that accepts constants.
                Point absPoint = GetAbsolutePoint((Point)e.Parameter);
                if (ViewModel.IsConstantAllowed(GetColumn(absPoint.X)))
                {
                    e.CanExecute = true;
                }
            }
        }

        private void EditConstCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MapElementView el = e.Parameter as MapElementView;
            if (el != null)
            {
                // The parameter is the element view; the edit runs as an EditConstantAction
                // through the view model.
                EditConstantAction act = new EditConstantAction(ViewModel, el);
                ViewModel.Execute(act);
            }
        }

        private void EditConstCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            MapElementView el = e.Parameter as MapElementView;
            // Enabled only in edit mode and only for views whose element is a constant.
            if (HasViewModel && ViewModel.EditBehavior.IsEditing && el != null && el.ViewModel.ValueType == ItemValueType.Constant)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void EditFunctoidCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FunctoidView functoid = e.Parameter as FunctoidView;
            if (functoid != null)
            {
                // Unlike the constant edit, this action is built with the mapper itself plus the
                // functoid view.
                EditFunctoidAction act = new EditFunctoidAction(this, functoid);
                ViewModel.Execute(act);
            }

        }

        private void EditFunctoidCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FunctoidView functoid = e.Parameter as FunctoidView;
            // Enabled only in edit mode and only for functoids that have static parameters to
            // edit.
            if (HasViewModel && ViewModel.EditBehavior.IsEditing && functoid != null && functoid.ViewModel.HasStaticParams)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        protected void LoadView(MapElementView view)
        {
            // Handler order matters: focus first, then selection, then the action, so an action
            // starts on an already selected item. A right press only focuses and selects.
            view.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs args) { Keyboard.Focus(sender as IInputElement); };
            view.MouseLeftButtonDown += MouseDown_HandleSelect;
            view.MouseLeftButtonDown += MouseDown_PerformAction;
            view.MouseMove += MouseMove_HandleSelect;
            view.MouseMove += MouseMove_PerformAction;
            view.MouseLeftButtonUp += MouseUp_HandleSelect;
            view.MouseLeftButtonUp += MouseUp_PerformAction;

            view.MouseRightButtonDown += delegate(object sender, MouseButtonEventArgs args) { Keyboard.Focus(sender as IInputElement); };
            view.MouseRightButtonDown += MouseDown_HandleSelect;


            AddVisualChild(view);

            // A view asking for a refresh re-arranges the whole mapper, since positions are worked
            // out here and not in the view.
            view.RequestRefresh += delegate(object sender) { Refresh(); };
        }

        protected void UnloadView(MapElementView view)
        {
            // Clearing the DataContext detaches the view from its view model before it leaves the
            // visual tree.
            view.ClearValue(MapElementView.DataContextProperty);
            RemoveVisualChild(view);
        }

        protected void LoadView(MapEntryView view)
        {
            view.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs args) { Keyboard.Focus(sender as IInputElement); };
            view.MouseLeftButtonDown += MouseDown_HandleSelect;
            view.MouseLeftButtonDown += MouseDown_PerformAction;
            view.MouseMove += MouseMove_HandleSelect;
            view.MouseMove += MouseMove_PerformAction;
            view.MouseLeftButtonUp += MouseUp_HandleSelect;
            view.MouseLeftButtonUp += MouseUp_PerformAction;

            view.MouseRightButtonDown += delegate(object sender, MouseButtonEventArgs args) { Keyboard.Focus(sender as IInputElement); };
            view.MouseRightButtonDown += MouseDown_HandleSelect;


            // Each connected item's view is locked for as long as this connection view is loaded;
            // UnloadView undoes it for the same view model.
            MapEntryViewModel vm = view.ViewModel;
            if (vm.Input != null)
            {
                vm.Input.MapItem.LockView(vm);
            }
            if (vm.Output != null)
            {
                vm.Output.MapItem.LockView(vm);
            }

            AddVisualChild(view);
        }

        protected void UnloadView(MapEntryView view)
        {
            // Unlocks both ends, mirroring LoadView, before the DataContext is cleared.
            MapEntryViewModel vm = view.ViewModel;
            if (vm.Input != null)
            {
                vm.Input.MapItem.UnlockView(vm);
            }
            if (vm.Output != null)
            {
                vm.Output.MapItem.UnlockView(vm);
            }

            view.ClearValue(MapEntryView.DataContextProperty);
            RemoveVisualChild(view);
        }

        protected void LoadView(FunctoidView view)
        {
            // Functoid views get the same focus, selection and action wiring as element views, but
            // no refresh hook.
            view.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs args) { Keyboard.Focus(sender as IInputElement); };
            view.MouseLeftButtonDown += MouseDown_HandleSelect;
            view.MouseLeftButtonDown += MouseDown_PerformAction;
            view.MouseMove += MouseMove_HandleSelect;
            view.MouseMove += MouseMove_PerformAction;
            view.MouseLeftButtonUp += MouseUp_HandleSelect;
            view.MouseLeftButtonUp += MouseUp_PerformAction;

            view.MouseRightButtonDown += delegate(object sender, MouseButtonEventArgs args) { Keyboard.Focus(sender as IInputElement); };
            view.MouseRightButtonDown += MouseDown_HandleSelect;

            AddVisualChild(view);
        }

        protected void UnloadView(FunctoidView view)
        {
            // Detaches the functoid view's DataContext before removing it from the visual
            // children.
            view.ClearValue(FunctoidView.DataContextProperty);
            RemoveVisualChild(view);
        }
        #endregion


        #region IScrollInfo
        /// <summary>
        /// Set by the hosting ScrollViewer; offset, viewport and extent changes call
        /// InvalidateScrollInfo on it so its scroll bars follow.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }

        // Summary:
        //     Performs a render-size bring-into-view of the System.Windows.Media.Visual coordinates.
        //
        // Parameters:
        //   visual:
        //     Originating visual
        //
        //   rectangle:
        //     The rectangle relative to the visual parameter that describes what area is
        //     to be brought into view.
        //
        // Returns:
        //     The render-size rectangle that is actually made visible by this method.
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns Rect.Empty for an empty rectangle, a null visual, or a visual that is not
            // inside this element.
            if (rectangle.IsEmpty || visual == null || !this.IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            // The rectangle is moved into this element's coordinates and then made absolute, so it
            // can be compared with the absolute view rectangle on each axis.
            rectangle = visual.TransformToAncestor(this).TransformBounds(rectangle);

            Rect viewRect = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
            rectangle.X += viewRect.X;
            rectangle.Y += viewRect.Y;

            viewRect.X = CalculateNewScrollOffset(viewRect.Left, viewRect.Right, rectangle.Left, rectangle.Right);
            viewRect.Y = CalculateNewScrollOffset(viewRect.Top, viewRect.Bottom, rectangle.Top, rectangle.Bottom);

            SetHorizontalOffset(viewRect.X);
            SetVerticalOffset(viewRect.Y);

            // After scrolling, the part that is visible is returned in viewport coordinates.
            rectangle.Intersect(viewRect);
            rectangle.X -= viewRect.X;
            rectangle.Y -= viewRect.Y;

            return rectangle;
        }

        private static double CalculateNewScrollOffset(double topView, double bottomView, double topChild, double bottomChild)
        {
            // With the view from 100 to 300: a child at 320 to 360 lies below, giving 360 - 200 =
            // 160 so its bottom meets the view bottom; a child at 50 to 80 lies above, giving 50;
            // a child inside, or one covering both edges such as 80 to 350, leaves the view at
            // 100.
            bool topAbove = topChild < topView && bottomChild < bottomView;
            bool bottomBelow = bottomChild > bottomView && topChild > topView;
            bool biggerThanViewport = bottomChild - topChild > bottomView - topView;

            // Don't do anything if...
            if (!topAbove && !bottomBelow)
                return topView;

            // A child above that fits, or one below that is taller than the view, is aligned to
            // its top.
            if (topAbove && !biggerThanViewport || bottomBelow & biggerThanViewport)
                return topChild;

            // In this case, (topAbove && biggerThanViewport || bottomBelow && !biggerThanViewport).
            // Align the bottom edge of the child with the bottom edge of the viewport.
            return bottomChild - (bottomView - topView);
        }

        // Summary:
        //     Gets or sets a value that indicates whether scrolling on the horizontal axis
        //     is possible.
        //
        // Returns:
        //     true if scrolling is possible; otherwise, false. This property has no default
        //     value.
        public bool CanHorizontallyScroll { get ; set; }

        // Summary:
        //     Gets or sets a value that indicates whether scrolling on the vertical axis
        //     is possible.
        //
        // Returns:
        //     true if scrolling is possible; otherwise, false. This property has no default
        //     value.
        public bool CanVerticallyScroll { get; set; }

        private void UpdateViewport(Size availableSize)
        {
            // Runs from both measure and arrange; the change check stops each pass from scheduling
            // another one.
            if (m_viewport != availableSize)
            {
                m_viewport = availableSize;

                // Offsets are pulled back so the view never passes the end of the content; with
                // extent 1000 and a viewport growing to 800, an offset of 300 drops to 200.
                double maxXOffset = Math.Max(0, m_extent.Width - m_viewport.Width);
                double maxYOffset = Math.Max(0, m_extent.Height - m_viewport.Height);
                if (HorizontalOffset > maxXOffset)
                {
                    HorizontalOffset = maxXOffset;
                }
                if (VerticalOffset > maxYOffset)
                {
                    VerticalOffset = maxYOffset;
                }

                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }

                Update();
            }
        }


        // Summary:
        //     Gets the horizontal size of the viewport for this content.
        //
        // Returns:
        //     A System.Double representing the horizontal size of the viewport for this
        //     content. This property has no default value.
        public double ViewportWidth
        {
            get { return m_viewport.Width; }
        }

        // Summary:
        //     Gets the vertical size of the viewport for this content.
        //
        // Returns:
        //     A System.Double representing the vertical size of the viewport for this content.
        //     This property has no default value.
        public double ViewportHeight
        {
            get { return m_viewport.Height; }
        }

        public double ViewportBottom
        {
            // Absolute bottom edge of the visible area.
            get { return VerticalOffset + ViewportHeight; }
        }

        public double ViewportRight
        {
            // Absolute right edge; the realize methods compare column and functoid positions
            // against it.
            get { return HorizontalOffset + ViewportWidth; }
        }

        public Rect ViewportArea
        {
            // Visible area in content coordinates.
            get { return new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight); }
        }

        /// <summary>
        /// For subclasses to report the content size; it clamps the offsets the same way
        /// UpdateViewport does and schedules an update only when the size changes.
        /// </summary>
        protected void UpdateExtent(Size desiredSize)
        {
            if (m_extent != desiredSize)
            {
                m_extent = desiredSize;

                double maxXOffset = Math.Max(0, m_extent.Width - m_viewport.Width);
                double maxYOffset = Math.Max(0, m_extent.Height - m_viewport.Height);

                HorizontalOffset = Math.Min(maxXOffset, HorizontalOffset);
                VerticalOffset = Math.Min(maxYOffset, VerticalOffset);

                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }

                Update();
            }
        }

        public double ExtentWidth
        {
            // Extent is only changed through UpdateExtent.
            get { return m_extent.Width; }
        }

        public double ExtentHeight
        {
            get { return m_extent.Height; }
        }

        //horizontal scroll position
        public double HorizontalOffset
        {
            get;
            private set;
        }

        //vertical scroll position
        public double VerticalOffset
        {
            get;
            private set;
        }

        public void SetHorizontalOffset(double offset)
        {
            // The old offset is kept to compute the change for Scrolling. Values at or below 0, or
            // any value when the content fits, become 0; values past the end become extent minus
            // viewport, so with extent 1000 and viewport 400 a request for 700 gives 600.
            double change = HorizontalOffset;
            if (offset <= 0 || m_viewport.Width >= m_extent.Width)
            {
                offset = 0;
            }
            else if (offset + m_viewport.Width >= m_extent.Width)
            {
                offset = m_extent.Width - m_viewport.Width;
            }

            HorizontalOffset = offset;

            // With no real change, nothing is notified and no update runs, so repeated calls at a
            // limit are cheap.
            if (HorizontalOffset != change)
            {
                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }

                if (Scrolling != null)
                {
                    Scrolling(this, new ScrollingEventArgs(HorizontalOffset - change, 0));
                }
                Update();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // Same clamping and notification as SetHorizontalOffset, on the vertical axis.
            double change = VerticalOffset;
            if (offset <= 0 || m_viewport.Height >= m_extent.Height)
            {
                offset = 0;
            }
            else if (offset + m_viewport.Height >= m_extent.Height)
            {
                offset = m_extent.Height - m_viewport.Height;
            }

            VerticalOffset = offset;

            if (VerticalOffset != change)
            {
                if (ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }

                if (Scrolling != null)
                {
                    Scrolling(this, new ScrollingEventArgs(0, VerticalOffset - change));
                }
                Update();
            }
        }

        public void LineUp()
        {
            // Vertical steps are one row, horizontal steps 10 pixels, for line and wheel scrolling
            // alike.
            SetVerticalOffset(VerticalOffset - RowHeight);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + RowHeight);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - RowHeight);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + RowHeight);
        }

        public void MouseWheelLeft() 
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        public void PageUp()
        {
            // A page is the viewport height minus one row, so one row stays in view; a 440-high
            // viewport pages by 418.
            SetVerticalOffset(VerticalOffset - (m_viewport.Height - RowHeight));
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + (m_viewport.Height - RowHeight));
        }

        public void PageLeft()
        {
            // Horizontal pages keep 10 pixels of overlap.
            SetHorizontalOffset(HorizontalOffset - (m_viewport.Width - 10));
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + (m_viewport.Width - 10));
        }
        #endregion

        #region Map Helpers
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        // GENERIC COLUMN METHODS AND VARIABLES
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------

        public abstract MapColumn GetColumn(double x);

        /// <summary>
        /// Returns the functoid column at a content X and reports the X inside it in relativeX.
        /// </summary>
        public abstract MapColumn GetFunctoidColumn(double x, out double relativeX);

        /// <summary>
        /// Returns null when the item has no realized view; the connection code relies on that null
        /// to decide which ends to draw.
        /// </summary>
        protected abstract IConnectItemView GetView(IConnectItem iConnectItem);

        public Point TranslateToView(UIElement elem, Point point)
        {
            // Converts a point on a child view into this element's viewport coordinates.
            return elem.TranslatePoint(point, this);
        }

        public int GetRow(double y)
        {
            // y is viewport-relative; the offset is added before dividing, so y 30 with offset 44
            // gives floor(74 / 22) = 3, and negative results clamp to row 0.
            y += VerticalOffset;
            return Math.Max(0, Convert.ToInt32(Math.Floor(y / RowHeight)));
        }

        public int GetAbsoluteRow(double y)
        {
            // For a y that already includes the scroll offset; also clamps to 0.
            return Math.Max(0, Convert.ToInt32(Math.Floor(y / RowHeight)));
        }

        public double GetAbsoluteY(int index)
        {
            // Content Y of the top of a row.
            return index * RowHeight;
        }

        public double GetRelativeY(int index)
        {
            // Viewport Y of the top of a row; negative for rows above the view.
            return (index * RowHeight) - VerticalOffset;
        }

        internal void LockViews()
        {
            // Suspends view unloading, used while a box select is in progress.
            AreViewsLocked = true;
        }

        internal void UnlockViews()
        {
            // The AreViewsLocked setter already calls Update, so the queued unloading is scheduled
            // again.
            AreViewsLocked = false;
            Update();
        }
        #endregion

        public bool CancelLogicClick()
        {
            // Cancels one pending placement per call, constant mode first and then a pending
            // macro; it returns true if one was cancelled and false if nothing was pending.
            if (AddConstant)
            {
                AddConstant = false;
                return true;
            }
            else if (!String.IsNullOrEmpty(AddMacro))
            {
                AddMacro = "";
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
