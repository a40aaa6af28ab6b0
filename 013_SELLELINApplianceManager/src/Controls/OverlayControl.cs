/*
 * Turns a WPF content control into a floating window inside a parent panel that can be moved,
 * resized from three corners and closed. Its position lives in the X and Y dependency properties,
 * which are coerced to stay inside Container and are copied to Canvas.Left and Canvas.Top.
 * Dragging the body moves it and dragging a corner thumb resizes it. Both drags share the same
 * start-snapshot fields and only begin once the pointer passes the system drag threshold. Open and
 * Close switch between the "Open" and "Close" visual states, and reaching "Close" runs Remove,
 * which detaches the control from Container and may dispose its DataContext. Content and
 * DataContext changes wire a view model's RequestClose event to Close and hand any IOverlayContent
 * a reference back to this overlay.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MvvmPearls.Commands;
using System.Windows.Input;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using IOverlay = SELLELIN.AppliancePluginLibrary.Overlays.IOverlay;

namespace SELLELIN.ApplianceManager.Controls
{
    /// <summary>
    /// Every template part is optional: a missing PART_ContentPresenter falls back to the control
    /// itself, and a missing thumb simply gets no resize handlers.
    /// </summary>
    [TemplatePart(Name = "PART_VSMContainer", Type = typeof(FrameworkElement))]
    [TemplateVisualState(Name = "Open", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Close", GroupName = "CommonStates")]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_TLThumb", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_BLThumb", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_BRThumb", Type = typeof(UIElement))]
    public class OverlayControl : ContentControl, IOverlay
    {
        /// <summary>
        /// Pointer position relative to Container when the current move or resize began; every
        /// delta is measured from it.
        /// </summary>
        private Point m_start;
        /// <summary>
        /// Snapshot of X at press time, taken by both the body press and the thumb press.
        /// </summary>
        private double m_startX;
        private double m_startY;
        /// <summary>
        /// Width and height snapshots are only refreshed by a thumb press, so they are meaningful
        /// only during a resize.
        /// </summary>
        private double m_startW;
        private double m_startH;
        private FrameworkElement m_contentHost;

        /// <summary>
        /// Defaults to true and is checked only when a thumb is pressed, so turning it off does not
        /// stop a resize already in progress.
        /// </summary>
        public static readonly DependencyProperty AllowResizeProperty = 
            DependencyProperty.Register("AllowResize", typeof (bool), typeof (OverlayControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Set once a thumb drag exceeds the drag threshold and cleared on button up; until it is
        /// set, small jitters resize nothing.
        /// </summary>
        private bool m_resizing;

        /// <summary>
        /// Defaults to false; while true and open, any mouse press in the main window outside the
        /// overlay closes it.
        /// </summary>
        public static readonly DependencyProperty CloseOnClickAwayProperty =
            DependencyProperty.Register("CloseOnClickAway", typeof (bool), typeof (OverlayControl), new UIPropertyMetadata(false, OnCloseOnClickAwayChanged));
        /// <summary>
        /// Same threshold latch as m_resizing, but for moving the whole overlay.
        /// </summary>
        private bool m_moving;

        private Panel m_container;
        /// <summary>
        /// Built on first read of OpenCmd; m_closeCmd, in contrast, is created in the constructor
        /// so Open and Close can always invalidate it.
        /// </summary>
        private DelegateCommand m_openCmd;
        private DelegateCommand m_closeCmd;

        /// <summary>
        /// Read-only to consumers; the private CloseCmd setter writes through this key once, in the
        /// constructor.
        /// </summary>
        public static readonly DependencyPropertyKey CloseCmdPropertyKey =
            DependencyProperty.RegisterReadOnly("CloseCmd", typeof (ICommand), typeof (OverlayControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CloseCmdProperty = CloseCmdPropertyKey.DependencyProperty;

        /// <summary>
        /// X and Y are coerced into the container bounds on every set; their change callbacks apply
        /// the value as Canvas.Left and Canvas.Top.
        /// </summary>
        public static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof (double), typeof (OverlayControl), new UIPropertyMetadata(0d, OnXChanged, OnCoerceX));
        public static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof (double), typeof (OverlayControl), new UIPropertyMetadata(0d, OnYChanged, OnCoerceY));

        /// <summary>
        /// Reassigns the default style key so the themed template is used, and replaces the Width
        /// and Height metadata to add container-bound coercion while keeping NaN (Auto) as the
        /// default. It also hooks Content and DataContext changes so view models and
        /// IOverlayContent are wired up.
        /// </summary>
        static OverlayControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (OverlayControl), new FrameworkPropertyMetadata(typeof (OverlayControl)));
            WidthProperty.OverrideMetadata(typeof (OverlayControl),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, EmptyChanged, OnCoerceWidth));
            HeightProperty.OverrideMetadata(typeof (OverlayControl),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, EmptyChanged, OnCoerceHeight));
            ContentProperty.OverrideMetadata(typeof (OverlayControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, OnContentChanged));
            DataContextProperty.OverrideMetadata(typeof (OverlayControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDataContextChanged));
        }

        /// <summary>
        /// No-op change callback that fills the slot before the coercion callback in the Width and
        /// Height metadata.
        /// </summary>
        private static void EmptyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Caps Width at the room left to the right of X. With a container 800 wide, X at 600 and a
        /// requested 300, the result is 200. An Auto width (NaN) stays NaN because Math.Min returns
        /// NaN. The cap is only applied when Width itself is set, not when X changes later.
        /// </summary>
        public static object OnCoerceWidth(DependencyObject d, object v)
        {
            var overlay = d as OverlayControl;
            var value = (double) v;
            if (overlay.Container != null)
            {
                value = Math.Min(value, overlay.Container.ActualWidth - overlay.X);
            }
            return value;
        }

        /// <summary>
        /// Caps Height at the room left below Y, the vertical twin of OnCoerceWidth; NaN passes
        /// through unchanged.
        /// </summary>
        public static object OnCoerceHeight(DependencyObject d, object v)
        {
            var overlay = d as OverlayControl;
            var value = (double) v;
            if (overlay.Container != null)
            {
                value = Math.Min(value, overlay.Container.ActualHeight - overlay.Y);
            }
            return value;
        }

        /// <summary>
        /// The old and new view model is either the content itself or, when the content is an
        /// element, that element's DataContext. The old one is unhooked from RequestClose and the
        /// new one is hooked, so only the current content can close the overlay. When the content
        /// is itself a view model, no DataContext is inspected.
        /// </summary>
        private static void OnContentChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var overlay = depObj as OverlayControl;

            var oldViewModel = args.OldValue as ViewModelBase;
            if (oldViewModel == null)
            {
                var oldElement = args.OldValue as FrameworkElement;
                if (oldElement != null)
                {
                    oldViewModel = oldElement.DataContext as ViewModelBase;
                }
            }
            if (oldViewModel != null && oldViewModel.HasClosableBehavior)
            {
                oldViewModel.ClosableBehavior.RequestClose -= overlay.ClosableBehavior_RequestClose;
            }

            var newViewModel = args.NewValue as ViewModelBase;
            if (newViewModel == null)
            {
                var newElement = args.NewValue as FrameworkElement;
                if (newElement != null)
                {
                    newViewModel = newElement.DataContext as ViewModelBase;
                    // An element whose DataContext implements IOverlayContent gets this overlay
                    // assigned, letting that view model call back into it.
                    var elementContent = newElement.DataContext as IOverlayContent;
                    if (elementContent != null)
                    {
                        elementContent.Overlay = overlay;
                    }
                }
            }
            if (newViewModel != null && newViewModel.HasClosableBehavior)
            {
                newViewModel.ClosableBehavior.RequestClose += overlay.ClosableBehavior_RequestClose;
            }

            // Content that implements IOverlayContent directly is given the overlay as well; for
            // an element, this is in addition to its DataContext.
            var overlayContent = args.NewValue as IOverlayContent;
            if (overlayContent != null)
            {
                overlayContent.Overlay = overlay;
            }
        }

        /// <summary>
        /// Mirrors OnContentChanged for the overlay's own DataContext. Here only a direct
        /// ViewModelBase is considered, and the old IOverlayContent keeps its Overlay reference.
        /// </summary>
        private static void OnDataContextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            var overlay = depObj as OverlayControl;

            var oldViewModel = args.OldValue as ViewModelBase;
            if (oldViewModel != null && oldViewModel.HasClosableBehavior)
            {
                oldViewModel.ClosableBehavior.RequestClose -= overlay.ClosableBehavior_RequestClose;
            }

            var newViewModel = args.NewValue as ViewModelBase;
            if (newViewModel != null && newViewModel.HasClosableBehavior)
            {
                newViewModel.ClosableBehavior.RequestClose += overlay.ClosableBehavior_RequestClose;
            }

            var overlayContent = args.NewValue as IOverlayContent;
            if (overlayContent != null)
            {
                overlayContent.Overlay = overlay;
            }
        }

        /// <summary>
        /// Calls Close without force, so Closing handlers can still cancel a close requested by the
        /// view model.
        /// </summary>
        private void ClosableBehavior_RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Move handlers are attached to the control itself, while the resize handlers are attached
        /// to the thumbs in OnApplyTemplate. DisposeOnClose starts as true, so by default the
        /// DataContext is disposed when the overlay is removed.
        /// </summary>
        public OverlayControl()
        {
            Loaded += OverlayControl_Loaded;
            MouseLeftButtonDown += OverlayControl_MouseLeftButtonDown;
            MouseMove += OverlayControl_MouseMove;
            MouseLeftButtonUp += OverlayControl_MouseLeftButtonUp;

            // CanExecute reads IsOpen, so Open and Close call Invalidate after flipping IsOpen to
            // refresh bound buttons.
            m_closeCmd = new DelegateCommand(() => Close(), () => IsOpen, false);
            CloseCmd = m_closeCmd;
            DisposeOnClose = true;
        }

        /// <summary>
        /// Makes the overlay itself unfocusable and sends focus to its first focusable descendant.
        /// When Open ran before loading, which skips the visual state, the Open state is entered
        /// here. If that transition fails while arrange is still pending, it is retried once after
        /// the next layout pass.
        /// </summary>
        private void OverlayControl_Loaded(object sender, RoutedEventArgs e)
        {
            Focusable = false;
            MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            if (IsOpen)
            {
                bool stateChanged = VisualStateManager.GoToState(this, "Open", true);
                if (!stateChanged && !IsArrangeValid)
                {
                    LayoutUpdated += DisplayOnLayoutUpdated;
                }
            }
        }

        private void DisplayOnLayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribes first so this one-shot retry runs only once, however many layout passes
            // follow.
            LayoutUpdated -= DisplayOnLayoutUpdated;
            VisualStateManager.GoToState(this, "Open", true);
        }

        /// <summary>
        /// Hooks the CommonStates group so that finishing the Close transition triggers Remove. All
        /// three thumbs share one press handler but have their own move and release handlers,
        /// because each corner anchors different edges.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var vsmContainer = GetTemplateChild("PART_VSMContainer") as FrameworkElement;
            if (vsmContainer != null)
            {
                // Visual state groups are read from PART_VSMContainer, the element that carries
                // them in the template, not from the control.
                IList groups = VisualStateManager.GetVisualStateGroups(vsmContainer);
                foreach (VisualStateGroup group in groups)
                {
                    if (group.Name == "CommonStates")
                    {
                        group.CurrentStateChanged += CommonStates_CurrentStateChanged;
                        break;
                    }
                }
            }

            m_contentHost = GetTemplateChild("PART_ContentPresenter") as FrameworkElement;
            if (m_contentHost == null)
            {
                m_contentHost = this;
            }

            var tlThumb = GetTemplateChild("PART_TLThumb") as UIElement;
            if (tlThumb != null)
            {
                tlThumb.MouseLeftButtonDown += resize_MouseLeftButtonDown;
                tlThumb.MouseMove += tlThumb_MouseMove;
                tlThumb.MouseLeftButtonUp += tlThumb_MouseLeftButtonUp;
            }

            var blThumb = GetTemplateChild("PART_BLThumb") as UIElement;
            if (blThumb != null)
            {
                blThumb.MouseLeftButtonDown += resize_MouseLeftButtonDown;
                blThumb.MouseMove += blThumb_MouseMove;
                blThumb.MouseLeftButtonUp += blThumb_MouseLeftButtonUp;
            }

            var brThumb = GetTemplateChild("PART_BRThumb") as UIElement;
            if (brThumb != null)
            {
                brThumb.MouseLeftButtonDown += resize_MouseLeftButtonDown;
                brThumb.MouseMove += brThumb_MouseMove;
                brThumb.MouseLeftButtonUp += brThumb_MouseLeftButtonUp;
            }
        }

        public bool AllowResize
        {
            get { return (bool) GetValue(AllowResizeProperty); }
            set { SetValue(AllowResizeProperty, value); }
        }

        /// <summary>
        /// Snapshots position and current rendered size, then captures the mouse on the thumb so
        /// moves outside it still arrive. Marking the event handled stops it bubbling to the
        /// overlay's own press handler, which would otherwise start a move.
        /// </summary>
        private void resize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!AllowResize)
                return;

            var thumb = sender as UIElement;
            m_start = e.GetPosition(Container);
            m_startX = X;
            m_startW = ActualWidth;
            m_startY = Y;
            m_startH = ActualHeight;
            thumb.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Acts only while this thumb holds capture, so hovering without a press does nothing; the
        /// same pattern repeats for the other corners.
        /// </summary>
        private void tlThumb_MouseMove(object sender, MouseEventArgs e)
        {
            var thumb = sender as UIElement;
            if (thumb.IsMouseCaptured)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                TryStartResizing(difference);
                if (m_resizing)
                {
                    ResizeTL(difference);
                }
                e.Handled = true;
            }
        }

        private void blThumb_MouseMove(object sender, MouseEventArgs e)
        {
            var thumb = sender as UIElement;
            if (thumb.IsMouseCaptured)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                TryStartResizing(difference);
                if (m_resizing)
                {
                    ResizeBL(difference);
                }
                e.Handled = true;
            }
        }

        private void brThumb_MouseMove(object sender, MouseEventArgs e)
        {
            var thumb = sender as UIElement;
            if (thumb.IsMouseCaptured)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                TryStartResizing(difference);
                if (m_resizing)
                {
                    ResizeBR(difference);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Either axis exceeding its system minimum drag distance is enough; once set, the flag is
        /// not cleared here, only on button up.
        /// </summary>
        private void TryStartResizing(Vector dif)
        {
            if (Math.Abs(dif.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(dif.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                m_resizing = true;
            }
        }

        /// <summary>
        /// Moves the left and top edges while keeping the right and bottom edges fixed; newX is
        /// capped so the left edge cannot pass the point that would leave less than MinWidth.
        /// </summary>
        private void ResizeTL(Vector difference)
        {
            double newX = Math.Min(m_startX + m_startW - MinWidth, m_startX + difference.X);
            // Example: startX 10, startW 200 and a drag of -30 give newX -20, so difference.X
            // becomes -10. X is then coerced to 0 and Width becomes 210, which keeps the right
            // edge at 210.
            if (newX < 0d)
            {
                difference.X -= newX;
            }
            X = newX;
            Width = Math.Max(0d, m_startW - difference.X);

            // Same capping and clamping for the top edge against MinHeight and the container top.
            double newY = Math.Min(m_startY + m_startH - MinHeight, m_startY + difference.Y);
            if (newY < 0d)
            {
                difference.Y -= newY;
            }
            Y = newY;
            Height = Math.Max(0d, m_startH - difference.Y);
        }

        /// <summary>
        /// Left edge moves as in ResizeTL, the bottom edge follows the pointer and the top stays
        /// fixed.
        /// </summary>
        private void ResizeBL(Vector difference)
        {
            double newX = Math.Min(m_startX + m_startW - MinWidth, m_startX + difference.X);
            if (newX < 0d)
            {
                difference.X -= newX;
            }
            X = newX;
            Width = Math.Max(0d, m_startW - difference.X);
            Height = Math.Max(0d, m_startH + difference.Y);
        }

        /// <summary>
        /// Only size changes and X and Y stay put; the Width and Height coercion keeps the result
        /// inside the container.
        /// </summary>
        private void ResizeBR(Vector difference)
        {
            Width = Math.Max(0d, m_startW + difference.X);
            Height = Math.Max(0d, m_startH + difference.Y);
        }

        /// <summary>
        /// Applies the final position when a resize was active, then always releases capture, so a
        /// click without a drag also frees the mouse.
        /// </summary>
        private void tlThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var thumb = sender as UIElement;
            if (m_resizing)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                ResizeTL(difference);
                m_resizing = false;
            }
            thumb.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void blThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var thumb = sender as UIElement;
            if (m_resizing)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                ResizeBL(difference);
                m_resizing = false;
            }
            thumb.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void brThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var thumb = sender as UIElement;
            if (m_resizing)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                ResizeBR(difference);
                m_resizing = false;
            }
            thumb.ReleaseMouseCapture();
            e.Handled = true;
        }

        public bool CloseOnClickAway
        {
            get { return (bool) GetValue(CloseOnClickAwayProperty); }
            set { SetValue(CloseOnClickAwayProperty, value); }
        }

        /// <summary>
        /// Only acts while open, adding or removing the main-window hook to match the new value.
        /// While closed nothing is done, because Open subscribes when CloseOnClickAway is true. The
        /// callback fires only on real value changes, so repeating a value does not subscribe
        /// twice.
        /// </summary>
        private static void OnCloseOnClickAwayChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var overlay = depObj as OverlayControl;
            Window mainWindow = ServicesContainer.Main.GetMainWindow();
            if (overlay.IsOpen)
            {
                if (overlay.CloseOnClickAway)
                {
                    mainWindow.PreviewMouseDown += overlay.win_PreviewMouseDown;
                    return;
                }
                mainWindow.PreviewMouseDown -= overlay.win_PreviewMouseDown;
            }
        }

        /// <summary>
        /// Uses the tunneling preview event, so it runs before the clicked element handles the
        /// press; a press over the overlay is ignored.
        /// </summary>
        private void win_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseOver)
            {
                Close();
            }
        }

        /// <summary>
        /// When true, Remove disposes a DataContext that implements IDisposable.
        /// </summary>
        public bool DisposeOnClose { get; set; }

        /// <summary>
        /// Fires once the CommonStates group has entered Close, so removal waits for the close
        /// transition.
        /// </summary>
        private void CommonStates_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState.Name == "Close")
            {
                Remove();
            }
        }

        /// <summary>
        /// Starts a potential move only when no element holds capture, and brings the overlay to
        /// the top of the z-order on every such press. Width and height snapshots are left
        /// untouched.
        /// </summary>
        private void OverlayControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured == null)
            {
                BringToFront();
                m_start = e.GetPosition(Container);
                m_startX = X;
                m_startY = Y;
                CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uses the same threshold latch as resizing; the new position is the start position plus
        /// the pointer delta, and X and Y coercion keeps it inside the container.
        /// </summary>
        private void OverlayControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Point position = e.GetPosition(Container);
                Vector difference = position - m_start;
                if (Math.Abs(difference.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(difference.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    m_moving = true;
                }
                if (m_moving)
                {
                    // Example: with startX 100, a press at 50 and the pointer now at 80, X becomes
                    // 130 before clamping.
                    X = m_startX + (position.X - m_start.X);
                    Y = m_startY + (position.Y - m_start.Y);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the final position only when a move really started, and always releases capture.
        /// </summary>
        private void OverlayControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_moving)
            {
                Point position = e.GetPosition(Container);
                X = m_startX + (position.X - m_start.X);
                Y = m_startY + (position.Y - m_start.Y);
                m_moving = false;
            }
            ReleaseMouseCapture();
            e.Handled = true;
        }

        public event EventHandler<ClosingEventArgs> Closing;

        public event EventHandler Closed;

        /// <summary>
        /// The setter reads Children, so it expects a non-null panel. If this overlay is already a
        /// child, Count - 1 is the top z-index; otherwise Count is used, the index it will take
        /// once added.
        /// </summary>
        public Panel Container
        {
            get { return m_container; }
            set
            {
                m_container = value;
                if (m_container.Children.Contains(this))
                {
                    Panel.SetZIndex(this, m_container.Children.Count - 1);
                    return;
                }
                Panel.SetZIndex(this, m_container.Children.Count);
            }
        }

        /// <summary>
        /// CanExecute is true only while closed, the inverse of CloseCmd.
        /// </summary>
        public ICommand OpenCmd
        {
            get
            {
                if (m_openCmd == null)
                {
                    m_openCmd = new DelegateCommand(Open, () => !IsOpen, true);
                }
                return m_openCmd;
            }
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Before loading, the visual state is deferred to OverlayControl_Loaded. The last line
        /// reads Container.Children, so Container is expected to be set before opening.
        /// </summary>
        public void Open()
        {
            if (IsLoaded)
            {
                VisualStateManager.GoToState(this, "Open", true);
            }
            if (CloseOnClickAway)
            {
                Window mainWindow = ServicesContainer.Main.GetMainWindow();
                mainWindow.PreviewMouseDown += win_PreviewMouseDown;
            }
            IsOpen = true;
            m_closeCmd.Invalidate();
            Panel.SetZIndex(this, Container.Children.Count - 1);
        }

        public ICommand CloseCmd
        {
            get { return (ICommand) GetValue(CloseCmdProperty); }
            private set { SetValue(CloseCmdPropertyKey, value); }
        }

        /// <summary>
        /// Content is cleared only when there was a Container, and that clear runs
        /// OnContentChanged, which unhooks the old view model's RequestClose. Disposal depends only
        /// on DisposeOnClose.
        /// </summary>
        private void Remove()
        {
            if (Container != null)
            {
                Container.Children.Remove(this);
                Content = null;
            }
            if (DisposeOnClose)
            {
                var disposable = DataContext as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        public double X
        {
            get { return (double) GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        /// <summary>
        /// Canvas.Left is honoured only when Container is a Canvas.
        /// </summary>
        private static void OnXChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var overlay = depObj as OverlayControl;
            Canvas.SetLeft(overlay, (double) e.NewValue);
        }

        /// <summary>
        /// Clamps X to between 0 and the container width minus the overlay's width. A container 800
        /// wide, an overlay 300 wide and a requested 600 give 500. An overlay wider than its
        /// container is pinned at 0.
        /// </summary>
        public static object OnCoerceX(DependencyObject d, object v)
        {
            var overlay = d as OverlayControl;
            var value = (double) v;
            value = Math.Max(0d, value);
            if (overlay.Container == null)
            {
                return value;
            }
            double maxX = overlay.Container.ActualWidth - overlay.ActualWidth;
            if (maxX < 0d)
            {
                maxX = 0d;
            }
            value = Math.Min(maxX, value);
            return value;
        }

        public double Y
        {
            get { return (double) GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        private static void OnYChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var overlay = depObj as OverlayControl;
            Canvas.SetTop(overlay, (double) e.NewValue);
        }

        /// <summary>
        /// Vertical twin of OnCoerceX, using heights; a negative maximum is raised to 0.
        /// </summary>
        public static object OnCoerceY(DependencyObject d, object v)
        {
            var overlay = d as OverlayControl;
            var value = (double) v;
            value = Math.Max(0d, value);
            if (overlay.Container == null)
            {
                return value;
            }
            double maxY = overlay.Container.ActualHeight - overlay.ActualHeight;
            if (maxY < 0d)
            {
                maxY = 0d;
            }
            value = Math.Min(maxY, value);
            return value;
        }

        /// <summary>
        /// Lowers every child's z-index by one, this overlay included, then puts this overlay at
        /// Count - 1. With z-indexes 0, 1 and 2 and this overlay at 0, the others become 0 and 1
        /// and the overlay becomes 2. The relative order of the rest is kept, though repeated calls
        /// can push indexes below zero.
        /// </summary>
        public void BringToFront()
        {
            if (Container == null)
                return;

            foreach (UIElement child in Container.Children)
            {
                Panel.SetZIndex(child, Panel.GetZIndex(child) - 1);
            }
            Panel.SetZIndex(this, Container.Children.Count - 1);
        }

        /// <summary>
        /// Closing handlers may set Cancel, which is honoured only when ForceClose is false. A
        /// loaded open overlay plays the Close state and is removed when that transition completes,
        /// while an unloaded one is removed at once. Closed is raised only when the overlay was
        /// open. Closing an overlay that is not open skips the state change and just calls Remove.
        /// </summary>
        public void Close(bool forceClose = false)
        {
            var closingArgs = new ClosingEventArgs(forceClose);
            EventHandlerUtility.Raise(Closing, this, closingArgs);
            if (!closingArgs.ForceClose && closingArgs.Cancel)
                return;

            if (IsOpen)
            {
                if (IsLoaded)
                {
                    VisualStateManager.GoToState(this, "Close", true);
                }
                else
                {
                    Remove();
                }
                IsOpen = false;
                m_closeCmd.Invalidate();
                if (CloseOnClickAway)
                {
                    Window mainWindow = ServicesContainer.Main.GetMainWindow();
                    mainWindow.PreviewMouseDown -= win_PreviewMouseDown;
                }
                EventHandlerUtility.Raise(Closed, this, EventArgs.Empty);
                return;
            }
            Remove();
        }

        object IOverlay.Content
        {
            get { return Content; }
        }

        /// <summary>
        /// Uses Width rather than ActualWidth, so the result is NaN while Width is Auto; Bottom
        /// behaves the same way.
        /// </summary>
        public double Right
        {
            get { return X + Width; }
        }

        public double Bottom
        {
            get { return Y + Height; }
        }

        /// <summary>
        /// These explicit IOverlay members forward to the inherited FrameworkElement properties,
        /// exposing them through the interface.
        /// </summary>
        double IOverlay.ActualWidth
        {
            get { return ActualWidth; }
        }

        double IOverlay.ActualHeight
        {
            get { return ActualHeight; }
        }

        double IOverlay.MinWidth
        {
            get { return MinWidth; }
            set { MinWidth = value; }
        }

        double IOverlay.MinHeight
        {
            get { return MinHeight; }
            set { MinHeight = value; }
        }

        double IOverlay.MaxWidth
        {
            get { return MaxWidth; }
            set { MaxWidth = value; }
        }

        double IOverlay.MaxHeight
        {
            get { return MaxHeight; }
            set { MaxHeight = value; }
        }

        /// <summary>
        /// Forwards subscriptions directly to the element's own SizeChanged event.
        /// </summary>
        event SizeChangedEventHandler IOverlay.SizeChanged
        {
            add { SizeChanged += value; }
            remove { SizeChanged -= value; }
        }
    }
}
