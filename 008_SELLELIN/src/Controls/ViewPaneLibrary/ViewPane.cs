/*
 * Implements a WPF content control that sits in a parent panel as a floating pane the user can
 * drag, resize from eight template border parts, zoom with Ctrl+wheel, roll up to its header and
 * close with an optional template animation. Position never goes through layout: XOffset and
 * YOffset feed a TranslateTransform, and resizing writes Width or Height and, for edges the
 * alignment anchors, also shifts the offset so the opposite edge stays put. OnApplyTemplate must
 * run before rolling up works, because it finds the content part and builds the scale, fade and
 * height animations that Minimize starts, and Minimize also requires the control to be loaded.
 * Dragging and resizing share m_mouseOrigin but measure it against different references: the
 * parent for moving and the main window for resizing. A pane can host one modal child, during
 * which presses on it are swallowed and activation passes to the child, and its settings
 * round-trip through Export and Import as XML.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Xml;
using SELLELIN.Tools;

namespace SELLELIN.Controls.ViewPaneLibrary
{
    /// <summary>
    /// Provides a container for sizable windows that can be rolled up.
    /// </summary>
    [TemplatePart(Name = "PART_ContentHolder", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_TopResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_TopRightResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Header", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_LeftResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "CloseAnimation", Type = typeof(Storyboard))]
    [TemplatePart(Name = "PART_Disabled", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_TopLeftResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "RootElement", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_RightResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BottomRightResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BottomResize", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BottomLeftResize", Type = typeof(FrameworkElement))]

    public class ViewPane : ContentControl, IXMLConvertable, IXMLExportable
    {
        #region Constants
        /// <summary>
        /// Drag distance, in device-independent units, that a single pointer step must exceed
        /// before the pane switches to the SizeAll cursor; offsets follow the pointer even below
        /// it.
        /// </summary>
        public const double INACTIVE_SIZE = 4;
        /// <summary>
        /// Divisor for mouse wheel deltas when zooming: a standard notch of 120 changes ViewScale
        /// by 120 / 1200 = 0.1.
        /// </summary>
        public const double DELTA_SCALE = 1200;
        /// <summary>
        /// Shared length of the roll-up and unroll storyboards and of each animation placed in
        /// them, so scale, fade and height finish together.
        /// </summary>
        public static readonly TimeSpan ROLLUP_DURATION = TimeSpan.FromSeconds(0.2);
        #endregion

        #region Fields

        /// <summary>
        /// Header part from the template; when present, dragging can start only from it, a
        /// double-click on it rolls the pane up, and its height becomes MinHeight.
        /// </summary>
        private FrameworkElement m_header;
        private FrameworkElement m_rootElement;
        private FrameworkElement m_disabled;
        /// <summary>
        /// True while the pane is unrolled. Minimize flips it when an animation starts, not when it
        /// ends, so it can differ from IsRolledUp during the animation.
        /// </summary>
        private bool m_open = true;
        /// <summary>
        /// Render transform carrying XOffset and YOffset, so moving the pane changes where it is
        /// drawn without triggering a new layout.
        /// </summary>
        private TranslateTransform m_moveTrans;
        /// <summary>
        /// Set when a left press on the movable area captured the mouse; OnMouseMove does nothing
        /// until it is set, and OnMouseLeftButtonUp clears it.
        /// </summary>
        private bool m_readyToMove;
        /// <summary>
        /// Set once a pointer step exceeds INACTIVE_SIZE; only used to swap the cursor in and
        /// restore it on release.
        /// </summary>
        private bool m_moving;
        private Cursor m_oldCursor;
        /// <summary>
        /// Press position shared by moving and resizing. For a move it is the pointer in parent
        /// coordinates minus the offsets at the press; for a resize it is the raw pointer position
        /// relative to the main window.
        /// </summary>
        private Point m_mouseOrigin;

        /// <summary>
        /// True between a press on a resize part and its release; every edge move handler checks it
        /// before adjusting the size.
        /// </summary>
        private bool m_resizing;
        /// <summary>
        /// Size at the start of a resize, already multiplied by ViewScale so it is in the same
        /// units as pointer deltas.
        /// </summary>
        private Size m_originalSize;
        /// <summary>
        /// Lower resize bound: MinWidth by MinHeight plus MinContentHeight, scaled by ViewScale
        /// when the resize starts.
        /// </summary>
        private Size m_minSize;
        /// <summary>
        /// Upper resize bound: the parent's actual size, captured when the resize starts.
        /// </summary>
        private Size m_maxSize;
        /// <summary>
        /// Offsets at the start of a resize; edge adjusters add the size change to these for
        /// alignments that would otherwise move the fixed edge.
        /// </summary>
        private Vector m_originalOffset;
        private FrameworkElement m_contentHolder;
        /// <summary>
        /// One height animation reused by both storyboards; Minimize sets its From and To before
        /// each start, and it targets the pane because it has no target name.
        /// </summary>
        private DoubleAnimation m_heightAdjust;
        /// <summary>
        /// Remembers whether Height was auto (NaN) when the pane rolled up, so unrolling can return
        /// it to auto sizing instead of a fixed height.
        /// </summary>
        private bool m_autoSize;
        /// <summary>
        /// Height the pane had before rolling up; unroll animates back to it, and OpenHeight and
        /// Export read it while rolled up.
        /// </summary>
        private double m_openHeight;
        /// <summary>
        /// Elements whose Width receives the same change as the pane's width; the list allows
        /// duplicates, and a duplicate receives the change once per entry.
        /// </summary>
        private List<FrameworkElement> m_widthSubscribers = new List<FrameworkElement>();
        private List<FrameworkElement> m_heightSubscrbers = new List<FrameworkElement>();
        /// <summary>
        /// Roll-up and unroll storyboards are created empty in the constructor and filled in
        /// OnApplyTemplate once the content part is known.
        /// </summary>
        private Storyboard m_rollup;
        private Storyboard m_unroll;
        /// <summary>
        /// Optional storyboard taken from the root element's resources and played by Close before
        /// the pane is removed.
        /// </summary>
        private Storyboard m_closeAnimation;
        /// <summary>
        /// At most one modal child; non-null means presses on this pane are swallowed and
        /// activating it hands activation to the child.
        /// </summary>
        private ViewPane m_modalChild;
        // View scaling
        private ScaleTransform m_scale;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once for the type: the style key override makes WPF look up a default style for
        /// ViewPane rather than ContentControl.
        /// </summary>
        static ViewPane()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewPane), new FrameworkPropertyMetadata(typeof(ViewPane)));
            // Class-level binding, so every ViewPane handles MinimizeCommand without adding a
            // binding per instance.
            CommandManager.RegisterClassCommandBinding(typeof(ViewPane), new CommandBinding(_minimizeCommand, OnMinimizeCommand));
        }

        public ViewPane()
        {
            // Per-instance binding of the standard Close command; OnCloseCommand reads a bool
            // parameter as the force flag.
            CommandBinding closeBinding = new CommandBinding(ApplicationCommands.Close, OnCloseCommand);
            CommandBindings.Add(closeBinding);
            // The storyboards get their duration and name here, but their animations are only
            // added in OnApplyTemplate, when the content part can be found.
            m_rollup = new Storyboard();
            m_rollup.Duration = ROLLUP_DURATION;
            m_rollup.Name = "RollUp";

            m_unroll = new Storyboard();
            m_unroll.Duration = ROLLUP_DURATION;
            m_unroll.Name = "Unroll";

            // All dragging goes through this transform; OnOffsetChanged keeps it in step with
            // XOffset and YOffset.
            m_moveTrans = new TranslateTransform(0, 0);
            RenderTransform = m_moveTrans;

            // Pane-level handlers let the whole pane act as a drag handle when the template has no
            // header; with a header, OnMouseLeftButtonDown only starts a move when the sender is
            // the header.
            MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            PreviewMouseWheel += new MouseWheelEventHandler(ViewPane_PreviewMouseWheel);
            // Size changes are forwarded to subscribed elements as deltas by
            // ContentControl_SizeChanged.
            SizeChanged += new SizeChangedEventHandler(ContentControl_SizeChanged);

            // Focus moving into or out of the pane drives the Active property, which raises
            // Activated and Deactivated.
            GotFocus += new RoutedEventHandler(ViewPane_GotFocus);
            LostFocus += new RoutedEventHandler(ViewPane_LostFocus);
            // Without this the pane itself could not receive keyboard focus, only its children.
            Focusable = true;

            // View scaling
            m_scale = new ScaleTransform(ViewScale, ViewScale);
            // A layout transform, unlike a render transform, makes the zoom change the space the
            // pane takes up; ViewScale starts at 1.0, so the transform starts as identity.
            LayoutTransform = m_scale;
        }

        /// <summary>
        /// To handle applying template
        /// </summary>

        public override void OnApplyTemplate()
        {
            // Without a content part there is nothing to collapse, so roll-ups are switched off in
            // the else branch.
            m_contentHolder = Template.FindName("PART_ContentHolder", this) as FrameworkElement;
            if (m_contentHolder != null)
            {
                // Replacing the render transform with a ScaleTransform is what lets the property
                // path below resolve RenderTransform.ScaleY on this part.
                m_contentHolder.RenderTransform = new ScaleTransform();
                // Roll-up collapses the content part's vertical scale to 0 and unroll brings it
                // back to 1; both target the part by name, resolved against Template when the
                // storyboard is begun.
                DoubleAnimation down = new DoubleAnimation(0,ROLLUP_DURATION);
                DoubleAnimation up = new DoubleAnimation(1,ROLLUP_DURATION);
                Storyboard.SetTargetName(down, "PART_ContentHolder");
                Storyboard.SetTargetName(up, "PART_ContentHolder");
                // The path "(0).(1)" means the ScaleY property of the object held in the
                // RenderTransform property.
                PropertyPath pp = new PropertyPath("(0).(1)",
                    ContentControl.RenderTransformProperty,
                    ScaleTransform.ScaleYProperty);

                Storyboard.SetTargetProperty(down, pp);
                Storyboard.SetTargetProperty(up, pp);

                m_rollup.Children.Add(down);
                m_unroll.Children.Add(up);

                // A second pair of animations fades the same part's Opacity to 0 on roll-up and
                // back to 1 on unroll.
                down = new DoubleAnimation(0, ROLLUP_DURATION);
                up = new DoubleAnimation(1, ROLLUP_DURATION);
                Storyboard.SetTargetName(down, "PART_ContentHolder");
                Storyboard.SetTargetName(up, "PART_ContentHolder");
                PropertyPath op = new PropertyPath(OpacityProperty);
                Storyboard.SetTargetProperty(down, op);
                Storyboard.SetTargetProperty(up, op);

                m_rollup.Children.Add(down);
                m_unroll.Children.Add(up);

                // Completion handlers set IsRolledUp, write the final Height and raise the
                // RolledUp or Unrolled events.
                m_rollup.Completed += new EventHandler(RollUpCompleted);
                m_unroll.Completed += new EventHandler(UnrollCompleted);

                // Height animation for the pane itself; From and To are set by Minimize, since
                // they depend on the size at the moment of rolling.
                m_heightAdjust = new DoubleAnimation();
                m_heightAdjust.Duration = ROLLUP_DURATION;
                Storyboard.SetTargetProperty(m_heightAdjust, new PropertyPath(ViewPane.HeightProperty));
                // Stop releases the animated value when the storyboard ends, which is why the
                // completion handlers write Height explicitly to keep the final size.
                m_heightAdjust.FillBehavior = FillBehavior.Stop;
                m_rollup.Children.Add(m_heightAdjust);
                m_unroll.Children.Add(m_heightAdjust);
            }
            else
            {
                // Called before the control counts as loaded, so the setter's check does not
                // throw; setting false never throws anyway.
                AllowRollUp = false;
            }
            // When a header exists, it becomes the drag handle and its height sets MinHeight;
            // otherwise MinHeight is derived from the content part instead.
            m_header = Template.FindName("PART_Header", this) as FrameworkElement;
            if(m_header!=null)
            {
                m_header.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
                m_header.MouseMove+=new MouseEventHandler(OnMouseMove);
                m_header.MouseLeftButtonUp+=new MouseButtonEventHandler(OnMouseLeftButtonUp);
                m_header.LayoutUpdated += new EventHandler(m_header_LayoutUpdated);
            }
            else if(m_contentHolder!=null)
            {
                // Without a header, MinHeight is kept at the height of everything that is not
                // content, such as borders or padding.
                m_contentHolder.LayoutUpdated += new EventHandler(m_contentHolder_LayoutUpdated);
            }
            // RootElement and PART_Disabled are optional; a missing root means Close skips the
            // animation, a missing overlay means no visual change while a modal child is open.
            m_rootElement = GetTemplateChild("RootElement") as FrameworkElement;
            if(m_rootElement!=null)
            {
                // The cast returns null if the resource is missing or not a Storyboard, and Close
                // then removes the pane immediately.
                m_closeAnimation = m_rootElement.Resources["CloseAnimation"] as Storyboard;
            }

            m_disabled = GetTemplateChild("PART_Disabled") as FrameworkElement;

            // Each of the eight resize parts shares the press and release handlers but gets its
            // own move handler, which decides which edges follow the pointer; missing parts are
            // simply skipped.
            FrameworkElement child = Template.FindName("PART_TopLeftResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(TopLeft_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            child = Template.FindName("PART_TopResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(Top_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            child = Template.FindName("PART_TopRightResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(TopRight_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }  

            child = Template.FindName("PART_RightResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(Right_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            child = Template.FindName("PART_BottomRightResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(BottomRight_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            child = Template.FindName("PART_BottomResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(Bottom_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            child = Template.FindName("PART_BottomLeftResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(BottomLeft_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            child = Template.FindName("PART_LeftResize", this) as FrameworkElement;
            if (child != null)
            {
                child.MouseLeftButtonDown += new MouseButtonEventHandler(Resize_MouseLeftButtonDown);
                child.MouseMove += new MouseEventHandler(Left_MouseMove);
                child.MouseLeftButtonUp += new MouseButtonEventHandler(Resize_MouseLeftButtonUp);
            }

            base.OnApplyTemplate();
        }

        private void m_header_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires after any layout pass, so MinHeight tracks the header: a 24-unit
            // header keeps the pane at least 24 high, which is also the height left after rolling
            // up.
            MinHeight = m_header.ActualHeight;
        }

        private void m_contentHolder_LayoutUpdated(object sender, EventArgs e)
        {
            // Example: a 200-high pane whose content part is 170 high gets MinHeight 30, the
            // non-content chrome.
            MinHeight = ActualHeight - m_contentHolder.ActualHeight;
        }

        public bool HasModalChild
        {
            get
            {
                // True while a modal child opened through OpenModalChild has not yet raised
                // Closed.
                return m_modalChild != null;
            }
        }

        public ViewPane ModalChild
        {
            get
            {
                return m_modalChild;
            }
        }

        /// <summary>
        /// Height to use when the pane is open: while open it is the live Height; while rolled up
        /// it is the stored height that unroll will restore, so setting it then changes the
        /// unrolled size without showing it.
        /// </summary>
        public double OpenHeight
        {
            get
            {
                if (m_open)
                {
                    return Height;
                }
                else
                {
                    return m_openHeight;
                }
            }
            set
            {
                if (m_open)
                {
                    Height = value;
                }
                else
                {
                    m_openHeight = value;
                }
            }
        }

        public bool IsOnScreen
        {
            get
            {
                // The parent's actual size is read through the inherited FrameworkElement
                // properties, so any FrameworkElement parent works.
                double width = (double)Parent.GetValue(ViewPane.ActualWidthProperty);
                double height = (double)Parent.GetValue(ViewPane.ActualHeightProperty);
                // TranslatePoint includes the render transform, so XOffset and YOffset are already
                // reflected in this position.
                Point offScreenTopLeft = this.TranslatePoint(new Point(0, 0), Parent as UIElement);

                // Off screen when the top-left is past the parent's right or bottom edge, or the
                // far edges are before its left or top. Example: in an 800 by 600 parent, a
                // 250-wide pane at X = -300 ends at -50 and is off screen.
                if (offScreenTopLeft.X > width || offScreenTopLeft.Y > height)
                    return false;
                if (offScreenTopLeft.X + ActualWidth < 0 || offScreenTopLeft.Y + ActualHeight < 0)
                    return false;

                return true;
            }
        }

        public bool IsTopOffScreen
        {
            get
            {
                Point offScreenTopLeft = this.TranslatePoint(new Point(0, 0), Parent as UIElement);
                // True once the pane's top is above the parent by more than the header height, so
                // the whole header is out of view: with a 24-high header, Y = -25 is off screen
                // and Y = -20 is not.
                return offScreenTopLeft.Y < -m_header.ActualHeight;
            }
        }

        /// <summary>
        /// Returns the percentage of the pane's area that falls inside the parent's bounds, with
        /// the pane's position taken relative to the given ancestor; 0 for a pane with no area.
        /// </summary>
        public double GetVisiblePercentage(UIElement ancestor)
        {
            double width = (double)Parent.GetValue(ViewPane.ActualWidthProperty);
            double height = (double)Parent.GetValue(ViewPane.ActualHeightProperty);

            double actualwidth, actualheight;
            // An auto-sized pane has no fixed Width or Height, so it is measured against the
            // parent's size to get a size to compare.
            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                // measure the window to get its size
                Measure(new Size(width, height));
                actualwidth = DesiredSize.Width;
                actualheight = DesiredSize.Height;
            }
            else
            {
                actualwidth = Width;
                actualheight = Height;
            }

            // Pane rectangle before clipping, at its real position relative to the ancestor.
            Point topLeft = this.TranslatePoint(new Point(0, 0), ancestor);
            Rect paneBounds = new Rect(topLeft, new Size(actualwidth, actualheight));

            // Clamp the top-left into the parent's bounds; the opposite corner is clamped to the
            // parent too but kept at or beyond the top-left, so the visible rectangle never gets a
            // negative size.
            topLeft.X = Math.Max(0, topLeft.X);
            topLeft.X = Math.Min(width, topLeft.X);
            topLeft.Y = Math.Max(0, topLeft.Y);
            topLeft.Y = Math.Min(height, topLeft.Y);
            // Example: in an 800 by 600 parent, a 200 by 100 pane at (700, 550) clips to the
            // corners (700, 550) and (800, 600), a 100 by 50 rectangle, so a quarter of the pane,
            // 25 percent, is visible.
            Point visibleSummit = new Point(Math.Max(topLeft.X, Math.Min(width, paneBounds.Right)),
                Math.Max(topLeft.Y, Math.Min(height, paneBounds.Bottom)));
            Rect visibleBounds = new Rect(topLeft, visibleSummit);

            // Guards the division below against a zero-sized pane.
            if (SizeUtility.Area(paneBounds.Size) <= 0)
            {
                return 0;
            }

            return SizeUtility.Area(visibleBounds.Size) / SizeUtility.Area(paneBounds.Size) * 100;
        }
        #endregion

        #region Properties

        #region LayerProperty

        /// <summary>
        /// Identifies the Layer dependency property
        /// </summary>
        public static readonly DependencyProperty LayerProperty =
            DependencyProperty.Register("Layer", typeof(int), typeof(ViewPane),
                new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Gets or sets the Layer property.  This dependency property
        /// indicates the stacking layer to show the pane on.
        /// </summary>
        public int Layer
        {
            // Stacking layer value, default 0; the pane only stores it and writes it to XML.
            get { return (int)GetValue(LayerProperty); }
            set { SetValue(LayerProperty, value); }
        }
        #endregion

        #region ActiveProperty

        /// <summary>
        /// Identifies the Active dependency property
        /// </summary>
        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.Register("Active", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the Active property.  This dependency property
        /// indicates the current activity state of the ViewPane.
        /// </summary>
        public bool Active
        {
            get
            {
                // Defaults to false; becomes true through focus, a mouse press or a close command.
                return (bool)GetValue(ActiveProperty);
            }
            set
            {
                // Changes are ignored while closing, and events fire only on a real change: true
                // to false raises Deactivated, false to true raises Activated. Bindings and XAML
                // call SetValue directly and bypass this setter, so they raise neither event.
                if (!IsClosing)
                {
                    bool wasActive = Active;
                    if (value != wasActive)
                    {
                        SetValue(ActiveProperty, value);

                        if (wasActive)
                        {
                            RaiseEvent(new RoutedEventArgs(ViewPane.DeactivatedEvent, this));
                        }
                        else
                        {
                            RaiseEvent(new RoutedEventArgs(ViewPane.ActivatedEvent, this));
                        }
                    }
                }
            }
        }

        #endregion

        #region TitleProperty

        /// <summary>
        /// Identifies the Title dependency property
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ViewPane),
                new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Gets or sets the Title property.  This dependency property
        /// indicates the title to show on the ViewPane.
        /// </summary>
        public string Title
        {
            // Default is an empty string; Export writes it and Import reads it back.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region IconProperty
        /// <summary>
        /// Identifies the Icon dependency property
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ViewPane), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Icon property.  This dependency property
        /// holds an image source for the icon to show in the upper left
        /// corner of the ViewPane window.
        /// </summary>
        public ImageSource Icon
        {
            // Export writes the icon only when this is set, and Import rebuilds it as a bitmap
            // from the stored string treated as a URI.
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        #endregion

        #region IconWidthProperty
        /// <summary>
        /// Identifies the IconWidthHeight dependency property
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register("IconWidth", typeof(double), typeof(ViewPane), new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the IconWidth property.  This dependency property
        /// holds the width of the icon displayed in the header
        /// </summary>
        public double IconWidth
        {
            // Defaults to NaN, leaving the width to the template; only exported when an icon is
            // set.
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }
        #endregion

        #region IconHeightProperty
        /// <summary>
        /// Identifies the IconHeight dependency property
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(ViewPane), new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the IconHeight property.  This dependency property
        /// holds the height of the icon displayed in the header
        /// </summary>
        public double IconHeight
        {
            // Defaults to NaN like IconWidth; only exported when an icon is set.
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }
        #endregion

        #region IconMarginProperty
        /// <summary>
        /// Identifies the IconMargin dependency property
        /// </summary>
        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.Register("IconMargin", typeof(Thickness), typeof(ViewPane),
                new FrameworkPropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Gets or sets the IconMargin property. This dependency property
        /// holds the margin surrounding the icon in the top left of the control
        /// </summary>
        public Thickness IconMargin
        {
            // Exported as four separate attributes, and only when an icon is set.
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }
        #endregion

        #region Offset Properties and Static Callback

        /// <summary>
        /// Identifies the XOffset dependency property
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty =
            DependencyProperty.Register("XOffset", typeof(double), typeof(ViewPane),
                new FrameworkPropertyMetadata(0.0, OnOffsetChanged));

        /// <summary>
        /// Gets or sets the XOffset property.  This dependency property
        /// indicates the X offset from its SnapLocation
        /// </summary>
        public double XOffset
        {
            // Horizontal shift from the position layout gives the pane; any change is copied into
            // the move transform by OnOffsetChanged.
            get { return (double)GetValue(XOffsetProperty); }
            set { SetValue(XOffsetProperty, value); }
        }
        #endregion

        #region YOffsetProperty

        /// <summary>
        /// Identifies the YOffset dependency property
        /// </summary>
        public static readonly DependencyProperty YOffsetProperty =
            DependencyProperty.Register("YOffset", typeof(double), typeof(ViewPane),
                new FrameworkPropertyMetadata(0.0, OnOffsetChanged));

        /// <summary>
        /// Gets or sets the YOffset property.  This dependency property
        /// indicates the Y offset from its SnapLocation
        /// </summary>
        public double YOffset
        {
            // Vertical shift from the layout position; shares the callback with XOffset.
            get { return (double)GetValue(YOffsetProperty); }
            set { SetValue(YOffsetProperty, value); }
        }
        #endregion
        #region GridSizeProperty

        /// <summary>
        /// Identifies the GridSize dependency property
        /// </summary>
        public static readonly DependencyProperty GridSizeProperty =
            DependencyProperty.Register("GridSize", typeof(int), typeof(ViewPane),
                new FrameworkPropertyMetadata(10));

        /// <summary>
        /// Gets or sets the GridSize property.  This dependency property
        /// indicates the x & y spacing of the grid view. When SnapToGrid
        /// is true, movement and resizing will occur in GridSize increments.
        /// </summary>
        public int GridSize
        {
            // Grid spacing in device-independent units, default 10, passed to the rounding helpers
            // when snapping.
            get { return (int)GetValue(GridSizeProperty); }
            set { SetValue(GridSizeProperty, value); }
        }
        #endregion

        #region SnapToGridProperty

        /// <summary>
        /// Identifies the SnapToGrid dependency property
        /// </summary>
        public static readonly DependencyProperty SnapToGridProperty =
            DependencyProperty.Register("SnapToGrid", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the SnapToGrid property.  This dependency property
        /// indicates whether the pane is currently using its grid view or not.
        /// When SnapToGrid is true, movement and resizing will occur in GridSize
        /// increments.
        /// </summary>
        public bool SnapToGrid
        {
            // Defaults to true; dragging only snaps when the pane is not centered horizontally,
            // and resizing snaps on an axis only when the pane is not centered on that axis.
            get { return (bool)GetValue(SnapToGridProperty); }
            set { SetValue(SnapToGridProperty, value); }
        }
        #endregion

        #region ViewScaleProperty

        /// <summary>
        /// Identifies the ViewScale dependency property
        /// </summary>
        public static readonly DependencyProperty ViewScaleProperty =
            DependencyProperty.Register("ViewScale", typeof(double), typeof(ViewPane),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnViewScaleChanged));

        /// <summary>
        /// Gets or sets the ViewScale property.  This dependency property
        /// indicates the zoom level of the pane
        /// </summary>
        public double ViewScale
        {
            // Zoom factor, default 1.0; Ctrl+wheel keeps it between 0.25 and 2.5, but direct sets
            // and Import are not clamped.
            get { return (double)GetValue(ViewScaleProperty); }
            set { SetValue(ViewScaleProperty, value); }
        }
        #endregion

        #region MinContentHeightProperty

        /// <summary>
        /// Identifies the MinContentHeight dependency property
        /// </summary>
        public static readonly DependencyProperty MinContentHeightProperty =
            DependencyProperty.Register("MinContentHeight", typeof(double), typeof(ViewPane),
                new FrameworkPropertyMetadata(0.0,OnMinContentHeightChanged));

        /// <summary>
        /// Gets or sets the MinContentHeight property.  This dependency property
        /// indicates the minimum height of the content area, not including
        /// the header.
        /// </summary>
        public double MinContentHeight
        {
            // Extra height required below MinHeight: resizing never goes under MinHeight plus
            // this, and raising it grows an open pane that is too short.
            get { return (double)GetValue(MinContentHeightProperty); }
            set { SetValue(MinContentHeightProperty, value); }
        }
        #endregion

        #region ShowHeaderProperty

        /// <summary>
        /// Identifies the ShowHeader dependency property
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty =
            DependencyProperty.Register("ShowHeader", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the ShowHeader property.  This dependency property
        /// indicates whether the pane shows a header bar.
        /// </summary>
        public bool ShowHeader
        {
            // Stored and serialized here; the template decides what hiding the header looks like.
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
        #endregion

        #region IsRolledUpProperty

        /// <summary>
        /// Identifies the IsRolledUp dependency property
        /// </summary>
        public static readonly DependencyProperty IsRolledUpProperty =
            DependencyProperty.Register("IsRolledUp", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the IsRolledUp property.  This dependency property
        /// indicates whether the pane is currently rolled up.
        /// </summary>
        public bool IsRolledUp
        {
            // Set to true only when the roll-up animation completes, but cleared as soon as
            // unrolling starts.
            get { return (bool)GetValue(IsRolledUpProperty); }
            protected set { SetValue(IsRolledUpProperty, value); }
        }
        #endregion

        #region IsClosing Property

        /// <summary>
        /// Identifies the IsClosing depenedency property
        /// </summary>
        public static readonly DependencyProperty IsClosingProperty =
            DependencyProperty.Register("IsClosing", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the IsClosing property.  This dependency property
        /// indicates whether the pane is currently closing.
        /// </summary>
        public bool IsClosing
        {
            // True from the moment a close is accepted until Closed has been raised; blocks new
            // closes, activation changes and mouse presses.
            get { return (bool)GetValue(IsClosingProperty); }
            protected set { SetValue(IsClosingProperty, value); }
        }

        #endregion

        #region AllowResizeProperty

        /// <summary>
        /// Identifies the AllowResize dependency property
        /// </summary>
        public static readonly DependencyProperty AllowResizeProperty =
            DependencyProperty.RegisterAttached("AllowResize", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(false,OnAllowResizeChanged));

        /// <summary>
        /// Utility function : Gets the AllowResize property on 'obj', which should be a parent of a viewpane.
        /// </summary>
        public static bool GetAllowResize(DependencyObject obj)
        {
            // Reads the attached value from any element, which need not be a ViewPane.
            return (bool)obj.GetValue(AllowResizeProperty);
        }

        /// <summary>
        /// Utility function : Sets the AllowResize property on 'obj', which should be a parent of a viewpane.
        /// </summary>
        public static void SetAllowResize(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowResizeProperty, value);
        }

        /// <summary>
        /// Setting AllowResize on a pane or any element inside one sets CanResize on that pane; for
        /// an element CommonElement accepts, the update waits for WhenLoaded, otherwise it is
        /// applied at once.
        /// </summary>
        private static void OnAllowResizeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            bool resize = (bool)e.NewValue;
            CommonElement elem = new CommonElement(depObj);
            if (elem.IsValid)
            {
                elem.WhenLoaded(() =>
                    {
                        ConfigAllowResize(elem.Element, resize);
                    });
            }
            else
            {
                ConfigAllowResize(depObj, resize);
            }
        }

        private static void ConfigAllowResize(DependencyObject depObj, bool resize)
        {
            // The element itself is used if it is a pane; otherwise the nearest ViewPane up the
            // visual tree; if neither exists, nothing happens.
            ViewPane vp = depObj as ViewPane;
            if (vp == null)
            {
                vp = VisualUtility.FindVisualParent<ViewPane>(depObj);
            }
            if (vp != null)
            {
                vp.CanResize = resize;
            }
        }

        #endregion
        #region CanResizeProperty

        /// <summary>
        /// Identifies the CanResize dependency property
        /// </summary>
        public static readonly DependencyProperty CanResizeProperty =
            DependencyProperty.Register("CanResize", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the CanResize property.  This dependency property
        /// indicates whether the user can resize the pane to a different size.
        /// </summary>
        public bool CanResize
        {
            // Defaults to false; Resize_MouseLeftButtonDown ignores presses on resize parts while
            // it is false.
            get { return (bool)GetValue(CanResizeProperty); }
            set { SetValue(CanResizeProperty, value); }
        }
        #endregion

        #region CanMoveProperty
        /// <summary>
        /// Identifies the CanMove dependency property
        /// </summary>
        public static readonly DependencyProperty CanMoveProperty =
            DependencyProperty.Register("CanMove", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the CanMove property.  This dependency property
        /// indicates whether the user can move this pane using their mouse
        /// </summary>
        public bool CanMove
        {
            // Defaults to true; when false, presses on the header no longer start a drag, though a
            // double-click still rolls up.
            get { return (bool)GetValue(CanMoveProperty); }
            set { SetValue(CanMoveProperty, value); }
        }
        #endregion

        #region AllowScaleProperty
        /// <summary>
        /// Identifies the AllowScale dependency property
        /// </summary>
        public static readonly DependencyProperty AllowScaleProperty =
            DependencyProperty.Register("AllowScale", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowScale property.  This dependency property
        /// indicates whether the user can scale this pane using ctrl+mouse scroll
        /// </summary>
        public bool AllowScale
        {
            // Defaults to true; when false, Ctrl+wheel is ignored and ViewScale changes no longer
            // update the transform.
            get { return (bool)GetValue(AllowScaleProperty); }
            set { SetValue(AllowScaleProperty, value); }
        }
        #endregion

        #region AllowRollUpProperty
        /// <summary>
        /// Identifies the AllowRollUp dependency property
        /// </summary>
        public static readonly DependencyProperty AllowRollUpProperty =
            DependencyProperty.Register("AllowRollUp", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowRollUp property.  This dependency property
        /// indicates whether the user can roll up (minimize) this pane using
        /// a double mouse click or a call to the Minimize() command.
        /// </summary>
        public bool AllowRollUp
        {
            // Defaults to true, but OnApplyTemplate sets it false when the template has no content
            // part.
            get { return (bool)GetValue(AllowRollUpProperty); }
            set
            {
                // Enabling roll-ups on a loaded pane without a content part throws; before loading
                // the value is accepted and may be overridden in OnApplyTemplate.
                if (IsLoaded && value && m_contentHolder == null)
                {
                    throw new InvalidOperationException("RollUps can't be enabled unless a content area is defined to rollup.");
                }
                SetValue(AllowRollUpProperty, value);
            }
        }
        #endregion

        #region AllowCloseProperty
        /// <summary>
        /// Identifies the AllowClose dependency property
        /// </summary>
        public static readonly DependencyProperty AllowCloseProperty =
            DependencyProperty.Register("AllowClose", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowClose property.  This dependency property
        /// indicates whether the user can close this pane or not using a close
        /// command.
        /// </summary>
        public bool AllowClose
        {
            // When false, Close returns false without raising Closing, whether or not the close is
            // forced.
            get { return (bool)GetValue(AllowCloseProperty); }
            set { SetValue(AllowCloseProperty, value); }
        }
        #endregion

        #region SerializeProperty
        /// <summary>
        /// Identifies the Serialize dependency property
        /// </summary>
        public static readonly DependencyProperty SerializeProperty =
            DependencyProperty.Register("Serialize", typeof(bool), typeof(ViewPane),
                new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the Serialize property.  This dependency property
        /// indicates whether to serialize this pane using its XML import
        /// and export functions
        /// </summary>
        public bool Serialize
        {
            // Only checked by Export, which throws when this is false; callers must skip such
            // panes themselves.
            get { return (bool)GetValue(SerializeProperty); }
            set { SetValue(SerializeProperty, value); }
        }
        #endregion

        #region MinimizeCommand
        /// <summary>
        /// Static command bound to every ViewPane by the static constructor; executing it toggles
        /// between rolled up and unrolled.
        /// </summary>
        private static RoutedCommand _minimizeCommand = new RoutedCommand("MinimizeCommand", typeof(ViewPane));
        /// <summary>
        /// Gets the minimize (or "maximize") command that will set the state
        /// of the pane to rolled up (or rolled down) and run the proper
        /// storyboard animation.
        /// </summary>
        public static RoutedCommand MinimizeCommand
        {
            get { return _minimizeCommand; }
        }
        private static void OnMinimizeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The command binding is registered for the ViewPane class, so the sender is normally
            // the pane; anything else is ignored.
            ViewPane vp = sender as ViewPane;
            if (vp != null)
            {
                vp.Minimize();
            }
        }
        #endregion
        #endregion

        #region Methods

        #region Minimize
        /// <summary>
        /// Toggles the pane between open and rolled up: rolling up animates Height down to the
        /// header, unrolling animates it back to the stored open height.
        /// </summary>
        public void Minimize()
        {
            // Requires loading because the animations need the applied template; AllowRollUp is
            // false whenever no content part was found, which keeps the content part non-null
            // below.
            if (AllowRollUp && IsLoaded)
            {
                if (m_open)
                {
                    RaiseEvent(new RoutedEventArgs(RollingUpEvent, this));
                    // Remember auto sizing and the current height, so unrolling can restore either
                    // NaN or this exact height.
                    m_autoSize = double.IsNaN(Height);
                    m_openHeight = ActualHeight;
                    m_heightAdjust.From = ActualHeight;
                    // Target is the height without content. Example: a 300-high pane with a
                    // 260-high content part animates from 300 to 40.
                    m_heightAdjust.To = ActualHeight - m_contentHolder.ActualHeight;
                    // Begin resolves the named content part through Template; SnapshotAndReplace
                    // lets a new toggle take over from a half-finished one.
                    m_rollup.Begin(this, this.Template, HandoffBehavior.SnapshotAndReplace);
                }
                else
                {
                    RaiseEvent(new RoutedEventArgs(UnrollingEvent, this));
                    // Cleared at once, so templates reacting to IsRolledUp can show content as
                    // soon as unrolling starts rather than at its end.
                    IsRolledUp = false;
                    m_heightAdjust.To = m_openHeight;
                    m_unroll.Begin(this, Template, HandoffBehavior.SnapshotAndReplace);
                }
                // Flipped when the animation starts, so a second call during the animation
                // reverses direction immediately.
                m_open = !m_open;
            }
        }

        private void RollUpCompleted(object sender, EventArgs e)
        {
            // The height animation stops holding its value on completion, so the final collapsed
            // height is written as a local value here.
            IsRolledUp = true;
            Height = m_heightAdjust.To.Value;
            RaiseEvent(new RoutedEventArgs(RolledUpEvent, this));
        }

        private void UnrollCompleted(object sender, EventArgs e)
        {
            IsRolledUp = false;
            // An auto-sized pane returns to NaN so it follows its content again; otherwise the
            // stored open height is kept.
            if (m_autoSize)
            {
                Height = double.NaN;
            }
            else
            {
                Height = m_heightAdjust.To.Value;
            }
            RaiseEvent(new RoutedEventArgs(UnrolledEvent, this));
        }
        #endregion

        #region Close

        #region OnCloseCommand

        /// <summary>
        /// Handles the close command which forces the control to close
        /// its window
        /// </summary>
        private static void OnCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ViewPane vp = sender as ViewPane;
            if (vp != null)
            {
                // Activates the pane before closing it; a bool parameter is passed as the force
                // flag, and anything else means a normal, cancellable close.
                vp.Active = true;
                if (e.Parameter is bool)
                {
                    vp.Close((bool)e.Parameter);
                }
                else
                {
                    vp.Close(false);
                }
            }
        }
        #endregion

        public bool Close()
        {
            // Same as a non-forced close, which Closing handlers can cancel.
            return Close(false);
        }

        /// <summary>
        /// Starts closing and returns true if the pane is not already closing and allows closing;
        /// the pane is removed when the close animation ends, or at once without one.
        /// </summary>
        public bool Close(bool forceClose)
        {
            if (!IsClosing && AllowClose)
            {
                // Closing is raised even for a forced close, so handlers are told, but their
                // Cancel is ignored when forceClose is true.
                ClosingEventArgs args = new ClosingEventArgs(forceClose, ClosingEvent, this);
                RaiseEvent(args);
                if(forceClose || !args.Cancel)
                {
                    // Set before any animation starts, so repeated closes, activation changes and
                    // mouse presses are refused during the animation.
                    IsClosing = true;
                    if (IsLoaded && m_closeAnimation != null)
                    {
                        // A frozen storyboard cannot take a new Completed handler, so a modifiable
                        // clone is played instead.
                        if (m_closeAnimation.IsFrozen)
                        {
                            Storyboard s = m_closeAnimation.Clone();
                            s.Completed += new EventHandler(CloseAnimationCompleted);
                            s.Begin(this, Template, HandoffBehavior.SnapshotAndReplace);
                        }
                        else
                        {
                            // Here the shared storyboard itself gets the handler;
                            // CloseAnimationCompleted removes it again from the clock that
                            // completes.
                            m_closeAnimation.Completed += new EventHandler(CloseAnimationCompleted);
                            m_closeAnimation.Begin(this, Template, HandoffBehavior.SnapshotAndReplace);
                        }
                    }
                    else
                    {
                        // Not loaded or no close animation: finish synchronously, so Closed has
                        // already been raised when Close returns true.
                        CloseAnimationCompleted(this, null);
                    }
                    return true;
                }
            }
            return false;
        }

        private void CloseAnimationCompleted(object sender, EventArgs e)
        {
            // When raised by a storyboard, the sender is its clock group; the handler is detached
            // from it so it does not pile up on later runs.
            ClockGroup group = sender as ClockGroup;
            if (group != null)
            {
                group.Completed -= new EventHandler(CloseAnimationCompleted);
            }
            // Only a Panel parent is handled; with any other parent the pane stays in the tree but
            // still raises Closed.
            Panel panel = Parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(this);
            }
            // Raised after removal, so the pane no longer has a parent and the bubbling event
            // reaches only handlers on the pane itself, such as the one a modal owner attaches.
            RaiseEvent(new RoutedEventArgs(ClosedEvent, this));
            // Reset last, so a removed pane can be added again and closed again.
            IsClosing = false;
        }

        #region ClosingEvent Routed Event

        /// <summary>
        /// Identifies the Closing routed event
        /// </summary>
        public static readonly RoutedEvent ClosingEvent =
            EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble,
                typeof(RoutedClosingEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove Closing event handlers.
        /// </summary>
        public event RoutedClosingEventHandler Closing
        {
            // Handlers receive the force flag and may set Cancel to stop a non-forced close.
            add { AddHandler(ClosingEvent, value); }
            remove { RemoveHandler(ClosingEvent, value); }
        }
        #endregion

        #region ClosedEvent Routed Event
        /// <summary>
        /// Identifies the Closed routed event
        /// </summary>
        public static readonly RoutedEvent ClosedEvent =
            EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove Closed event handlers.
        /// </summary>
        public event RoutedEventHandler Closed
        {
            // Raised once the pane has been removed from a Panel parent; see
            // CloseAnimationCompleted for why ancestors do not receive it.
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        #endregion

        #endregion

        #region RollingUp Event
        /// <summary>
        /// Identifies the RollingUp routed event
        /// </summary>
        public static readonly RoutedEvent RollingUpEvent =
            EventManager.RegisterRoutedEvent("RollingUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove RollingUp event handlers
        /// </summary>
        public event RoutedEventHandler RollingUp
        {
            // Raised when a roll-up starts, before the height and scale animations begin.
            add { AddHandler(RollingUpEvent, value); }
            remove { RemoveHandler(RollingUpEvent, value); }
        }

        #endregion
        #region RolledUp Event
        /// <summary>
        /// Identifies the RolledUp routed event
        /// </summary>
        public static readonly RoutedEvent RolledUpEvent =
            EventManager.RegisterRoutedEvent("RolledUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove RolledUp event handlers
        /// </summary>
        public event RoutedEventHandler RolledUp
        {
            // Raised after the roll-up animation completes and the collapsed height is written.
            add { AddHandler(RolledUpEvent, value); }
            remove { RemoveHandler(RolledUpEvent, value); }
        }

        #endregion
        #region Unrolling Event
        /// <summary>
        /// Identifies the Unrolling routed event
        /// </summary>
        public static readonly RoutedEvent UnrollingEvent =
            EventManager.RegisterRoutedEvent("Unrolling", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove Unrolling event handlers
        /// </summary>
        public event RoutedEventHandler Unrolling
        {
            // Raised when unrolling starts, after IsRolledUp has not yet been cleared.
            add { AddHandler(UnrollingEvent, value); }
            remove { RemoveHandler(UnrollingEvent, value); }
        }

        #endregion
        #region Unrolled Event
        /// <summary>
        /// Identifies the Unrolled routed event
        /// </summary>
        public static readonly RoutedEvent UnrolledEvent =
            EventManager.RegisterRoutedEvent("Unrolled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove Unrolled event handlers
        /// </summary>
        public event RoutedEventHandler Unrolled
        {
            // Raised after the unroll animation completes and Height is restored.
            add { AddHandler(UnrolledEvent, value); }
            remove { RemoveHandler(UnrolledEvent, value); }
        }

        #endregion
        #region Activated Event
        /// <summary>
        /// Identifies the Activated routed event
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent =
            EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove Activated event handlers
        /// </summary>
        public event RoutedEventHandler Activated
        {
            // Raised by the Active setter when the value changes from false to true.
            add { AddHandler(ActivatedEvent, value); }
            remove { RemoveHandler(ActivatedEvent, value); }
        }

        #endregion
        #region Deactivated Event
        /// <summary>
        /// Identifies the Deactivated routed event
        /// </summary>
        public static readonly RoutedEvent DeactivatedEvent =
            EventManager.RegisterRoutedEvent("Deactivated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewPane));

        /// <summary>
        /// Provides access to add and remove Deactivated event handlers
        /// </summary>
        public event RoutedEventHandler Deactivated
        {
            // Raised by the Active setter when the value changes from true to false.
            add { AddHandler(DeactivatedEvent, value); }
            remove { RemoveHandler(DeactivatedEvent, value); }
        }

        #endregion

        #region Offset Static Property Callbacks
        private static void OnOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ViewPane vp = obj as ViewPane;
            if (vp != null)
            {
                // Both offsets are copied whichever changed, so the transform always matches the
                // current pair.
                vp.m_moveTrans.X = vp.XOffset;
                vp.m_moveTrans.Y = vp.YOffset;
            }
        }
        #endregion

        #region OnViewScaleChanged
        private static void OnViewScaleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ViewPane vp = obj as ViewPane;
            // View scaling
            if (vp.AllowScale)
            {
                // The transform follows ViewScale only while AllowScale is true; otherwise the
                // property changes but the displayed size does not.
                vp.m_scale.ScaleX = vp.ViewScale;
                vp.m_scale.ScaleY = vp.ViewScale;

                if (vp.Parent != null)
                {
                    double width = (double)vp.Parent.GetValue(ViewPane.ActualWidthProperty);
                    double height = (double)vp.Parent.GetValue(ViewPane.ActualHeightProperty);
                    // Parent size expressed in unscaled units. Example: an 800 by 600 parent at
                    // scale 2 leaves 400 by 300, so a pane 500 wide is narrowed to Width 400 to
                    // stay inside the parent.
                    Size relWindowSize = new Size(width / vp.ViewScale, height / vp.ViewScale);
                    if (vp.ActualWidth > relWindowSize.Width)
                    {
                        vp.Width = relWindowSize.Width;
                    }
                    if (vp.ActualHeight > relWindowSize.Height)
                    {
                        vp.Height = relWindowSize.Height;
                    }
                }
            }
        }
        #endregion

        #region OnMinContentHeightChanged

        private static void OnMinContentHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ViewPane vp = obj as ViewPane;
            // Only an open, loaded pane is adjusted; a rolled-up pane keeps its collapsed height.
            if (vp != null && vp.IsLoaded && vp.m_open)
            {
                // The pane only grows here, never shrinks. Example: MinHeight 30 and
                // MinContentHeight 100 need 130, so a 90-high pane is set to Height 130.
                double minHeight = vp.MinContentHeight + vp.MinHeight;
                if (vp.ActualHeight < minHeight)
                {
                    vp.Height = minHeight;
                }
            }
        }

        #endregion

        #region Mouse Event Handlers
        /// <summary>
        /// Handles getting focus
        /// </summary>
        private void ViewPane_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles from children, so focusing any control inside the pane activates
            // it.
            Active = true;
        }

        /// <summary>
        /// Handles losing focus
        /// </summary>
        private void ViewPane_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving between children of the same pane keeps it active; it is deactivated
            // only when focus leaves the pane entirely.
            if (!IsKeyboardFocusWithin)
            {
                Active = false;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Any press inside the pane activates it before child controls see the press.
            Active = true;
        }

        private void ViewPane_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The modifiers must be exactly Ctrl, so Ctrl+Shift with the wheel does not zoom.
            if (AllowScale && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Example: a wheel delta of 120 adds 0.1 to ViewScale and -120 subtracts 0.1; the
                // result is clamped to 0.25 through 2.5, and handling the event keeps content from
                // scrolling.
                double transValue = e.Delta / DELTA_SCALE;
                double newScale = ViewScale + transValue;
                newScale = Math.Max(0.25, newScale);
                newScale = Math.Min(2.5, newScale);
                ViewScale = newScale;
                e.Handled = true;
            }
            
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While closing or while a modal child is open, presses that reach this handler are
            // marked handled and nothing else happens.
            if (!IsClosing && !HasModalChild)
            {
                // A double-click on the header toggles roll-up instead of starting a drag;
                // Minimize itself does nothing if roll-ups are not allowed.
                if (m_header == sender && e.ClickCount > 1)
                {
                    e.Handled = true;
                    Minimize();
                    return;
                }
                // With a header, only presses on it start a drag; with none, a press anywhere on
                // the pane does.
                if (CanMove && (m_header == null || sender == m_header))
                {
                    if (CaptureMouse())
                    {
                        // Store the pointer minus the current offsets, so offset = pointer -
                        // origin keeps the grabbed point under the pointer. Example: a press at
                        // (150, 40) with offsets (100, 20) gives origin (50, 20); moving to (170,
                        // 45) gives offsets (120, 25).
                        m_mouseOrigin = e.GetPosition(Parent as IInputElement);
                        m_mouseOrigin.Offset(-XOffset, -YOffset);
                        m_readyToMove = true;
                        e.Handled = true;
                    }
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_readyToMove)
            {
                // The pointer is clamped to the parent's bounds, so dragging past the parent's
                // edge stops the offsets at that edge's value.
                Point mousePos = e.GetPosition(Parent as IInputElement);
                double width = (double)Parent.GetValue(ViewPane.ActualWidthProperty);
                double height = (double)Parent.GetValue(ViewPane.ActualHeightProperty);
                mousePos.X = Math.Max(mousePos.X, 0);
                mousePos.X = Math.Min(mousePos.X, width);
                mousePos.Y = Math.Max(mousePos.Y, 0);
                mousePos.Y = Math.Min(mousePos.Y, height);

                if (!m_moving)
                {
                    // Anchor is where the pointer would be for the current offsets; because
                    // offsets are rewritten on every move, this is about the previous pointer
                    // position, so the threshold compares single steps.
                    Vector oldPosition = new Vector(XOffset, YOffset);
                    Point anchorPoint = Point.Add(m_mouseOrigin, oldPosition);
                    Vector moveArea = Point.Subtract(mousePos, anchorPoint);
                    if (moveArea.Length > INACTIVE_SIZE)
                    {
                        m_moving = true;
                        m_oldCursor = Cursor;
                        Cursor = Cursors.SizeAll;
                    }
                }

                // The offsets follow the pointer whether or not the threshold was crossed; only
                // the cursor depends on it.
                XOffset = mousePos.X - m_mouseOrigin.X;
                YOffset = mousePos.Y - m_mouseOrigin.Y;

                // The condition checks only horizontal alignment, yet when snapping applies both
                // offsets are rounded to GridSize through MathUtility.RoundTo.
                if (SnapToGrid && HorizontalAlignment!=HorizontalAlignment.Center)
                {
                    XOffset = MathUtility.RoundTo(XOffset, GridSize);
                    YOffset = MathUtility.RoundTo(YOffset, GridSize);
                }

                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_readyToMove)
            {
                // Releasing capture also ends the drag, and the cursor saved when moving started
                // is restored.
                ReleaseMouseCapture();
                m_readyToMove = false;
                if (m_moving)
                {
                    m_moving = false;
                    Cursor = m_oldCursor;
                }
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Sets the height while the top edge follows the pointer; pointer and sizes are in scaled
        /// units, and the result is divided by ViewScale before being written.
        /// </summary>
        private void AdjustTop(double mousePosY)
        {
            double delta = mousePosY - m_mouseOrigin.Y;
            // A vertically centered pane grows on both sides, so the top edge only keeps up with
            // the pointer if the height changes by twice the pointer movement.
            if (VerticalAlignment == VerticalAlignment.Center)
            {
                delta *= 2;
            }

            // Moving the top up gives a negative delta and a larger height. Example: an original
            // scaled height of 200 and a drag of 30 upward gives 230.
            double top = m_originalSize.Height - delta;

            if (SnapToGrid && VerticalAlignment != VerticalAlignment.Center)
            {
                double offset = 0;
                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        // For a top-aligned pane the fixed edge is the bottom, at YOffset plus the
                        // scaled height; its remainder against GridSize is passed to the rounding
                        // helpers. Example: YOffset 20, height 135, scale 1 and grid 10 give 5.
                        offset = (YOffset + ActualHeight * ViewScale) % GridSize;
                        break;
                    case VerticalAlignment.Bottom:
                        // For a bottom-aligned pane the remainder of YOffset is used, taken as its
                        // distance to the next grid step. Example: YOffset -23 with grid 10 gives
                        // 3 and then 7.
                        offset = YOffset % GridSize;
                        offset = Math.Abs(offset);
                        if (offset != 0)
                        {
                            offset = GridSize - offset;
                        }
                        break;
                }
                top = MathUtility.RoundTo(top, GridSize, offset);
                // The minimum is also brought onto the grid through CeilingTo, and the maximum,
                // the parent's height, is applied after both branches.
                top = Math.Max(top, MathUtility.CeilingTo(m_minSize.Height, GridSize, offset));
            }
            else
            {
                top = Math.Max(top, m_minSize.Height);
            }
            top = Math.Min(top, m_maxSize.Height);


            // Dividing by ViewScale undoes the layout transform. Example: at scale 2 a scaled
            // height of 230 becomes Height 115.
            Height = top / ViewScale;
            // Delta is recomputed from the clamped height, so the offset below moves only by the
            // change that was actually applied.
            delta = m_originalSize.Height - top;

            // A top-aligned pane would grow downward from its layout position, so shifting it by
            // the growth keeps the bottom edge still. Example: growing by 30 moves YOffset up by
            // 30; bottom-aligned and centered panes need no shift.
            if (VerticalAlignment == VerticalAlignment.Top)
            {
                YOffset = m_originalOffset.Y + delta;
            }
        }

        /// <summary>
        /// Mirror of AdjustTop for the bottom edge: a downward drag gives a positive delta and a
        /// larger height.
        /// </summary>
        private void AdjustBottom(double mousePosY)
        {
            double delta = mousePosY - m_mouseOrigin.Y;
            if (VerticalAlignment == VerticalAlignment.Center)
            {
                delta *= 2;
            }

            double bottom = m_originalSize.Height + delta;

            if (SnapToGrid && VerticalAlignment != VerticalAlignment.Center)
            {
                double offset = 0;
                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        // For a top-aligned pane the fixed edge is the top at YOffset, so its
                        // distance to the next grid step is used as the rounding offset.
                        offset = YOffset % GridSize;
                        if (offset != 0)
                        {
                            offset = GridSize - offset;
                        }
                        break;
                    case VerticalAlignment.Bottom:
                        // For a bottom-aligned pane the fixed edge is the top, at YOffset minus
                        // the scaled height; the absolute remainder against GridSize is used.
                        offset = (YOffset - ActualHeight * ViewScale) % GridSize;
                        offset = Math.Abs(offset);
                        break;
                }
                bottom = MathUtility.RoundTo(bottom, GridSize, offset);
                bottom = Math.Max(bottom, MathUtility.CeilingTo(m_minSize.Height, GridSize, offset));
            }
            else
            {
                bottom = Math.Max(bottom, m_minSize.Height);
            }
            bottom = Math.Min(bottom, m_maxSize.Height);

            Height = bottom / ViewScale;
            delta = m_originalSize.Height - bottom;

            // A bottom-aligned pane grows upward in layout, so it is moved down by the growth to
            // keep its top still. Example: growing by 20 makes delta -20 and adds 20 to YOffset.
            if (VerticalAlignment == VerticalAlignment.Bottom)
            {
                YOffset = m_originalOffset.Y - delta;
            }
        }

        /// <summary>
        /// Mirror of AdjustTop on the horizontal axis: dragging the left edge leftward widens the
        /// pane, and a left-aligned pane is shifted so its right edge stays still.
        /// </summary>
        private void AdjustLeft(double mousePosX)
        {
            double delta = mousePosX - m_mouseOrigin.X;
            if (HorizontalAlignment == HorizontalAlignment.Center)
            {
                delta *= 2;
            }

            double left = m_originalSize.Width - delta;

            if (SnapToGrid && HorizontalAlignment != HorizontalAlignment.Center)
            {
                double offset = 0;
                switch (HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        // For a left-aligned pane the fixed edge is the right one, at XOffset plus
                        // the scaled width.
                        offset = (XOffset + ActualWidth * ViewScale) % GridSize;
                        break;
                    case HorizontalAlignment.Right:
                        offset = XOffset % GridSize;
                        offset = Math.Abs(offset);
                        if (offset != 0)
                        {
                            offset = GridSize - offset;
                        }
                        break;
                }
                left = MathUtility.RoundTo(left, GridSize, offset);
                left = Math.Max(left, MathUtility.CeilingTo(m_minSize.Width, GridSize, offset));
            }
            else
            {
                left = Math.Max(left, m_minSize.Width);
            }
            left = Math.Min(left, m_maxSize.Width);


            // Width is written in unscaled units, then delta becomes the applied change in scaled
            // units.
            Width = left / ViewScale;
            delta = m_originalSize.Width - left;


            if (HorizontalAlignment == HorizontalAlignment.Left)
            {
                XOffset = m_originalOffset.X + delta;
            }
        }

        /// <summary>
        /// Mirror of AdjustBottom on the horizontal axis: dragging the right edge rightward widens
        /// the pane, and a right-aligned pane is shifted so its left edge stays still.
        /// </summary>
        private void AdjustRight(double mousePosX)
        {
            double delta = mousePosX - m_mouseOrigin.X;
            if (HorizontalAlignment == HorizontalAlignment.Center)
            {
                delta *= 2;
            }

            double right = m_originalSize.Width + delta;

            if (SnapToGrid && HorizontalAlignment != HorizontalAlignment.Center)
            {
                double offset = 0;
                switch (HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        // For a left-aligned pane the fixed edge is the left one at XOffset, so
                        // its distance to the next grid step is the rounding offset.
                        offset = XOffset % GridSize;
                        if (offset != 0)
                        {
                            offset = GridSize - offset;
                        }
                        break;
                    case HorizontalAlignment.Right:
                        // For a right-aligned pane the fixed edge is the left one, at XOffset
                        // minus the scaled width.
                        offset = (XOffset - ActualWidth * ViewScale) % GridSize;
                        offset = Math.Abs(offset);
                        break;
                }
                right = MathUtility.RoundTo(right, GridSize, offset);
                right = Math.Max(right, MathUtility.CeilingTo(m_minSize.Width, GridSize, offset));
            }
            else
            {
                right = Math.Max(right, m_minSize.Width);
            }
            right = Math.Min(right, m_maxSize.Width);

            Width = right / ViewScale;
            delta = m_originalSize.Width - right;

            if (HorizontalAlignment == HorizontalAlignment.Right)
            {
                XOffset = m_originalOffset.X - delta;
            }
        }

        private void Resize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resizing is refused while the pane is rolled up or rolling, while CanResize is
            // false, and while a modal child is open.
            if (CanResize && m_open && !HasModalChild)
            {
                UIElement obj = sender as UIElement;
                // Capture goes to the resize part itself, so its own move handler keeps receiving
                // moves when the pointer leaves it.
                if (obj != null && obj.CaptureMouse())
                {
                    // Positions during a resize are all taken relative to the main window, so
                    // press and move coordinates share one reference; handling the press keeps the
                    // pane's drag handler from starting a move.
                    InitResize(e.GetPosition(System.Windows.Application.Current.MainWindow));
                    e.Handled = true;
                }
            }
        }


        private void InitResize(Point mousePos)
        {
            // Snapshot of the starting state; every later move computes from this snapshot rather
            // than from the previous step, so rounding does not accumulate.
            m_mouseOrigin = mousePos;
            m_originalOffset = new Vector(XOffset, YOffset);
            // Sizes are scaled to match pointer movement, which is in on-screen units; the
            // adjusters divide by ViewScale when writing Width and Height.
            m_originalSize = new Size(ActualWidth * ViewScale, ActualHeight * ViewScale);
            m_minSize = new Size(MinWidth * ViewScale, (MinHeight + MinContentHeight) * ViewScale);

            // The maximum is the parent's unscaled actual size, compared against scaled sizes, so
            // the zoomed pane is kept within the parent.
            double width = (double)Parent.GetValue(ViewPane.ActualWidthProperty);
            double height = (double)Parent.GetValue(ViewPane.ActualHeightProperty);
            m_maxSize = new Size(width, height);

            m_resizing = true;
        }

        /// <summary>
        /// Each edge handler adjusts only its own edges and ignores moves while no resize is in
        /// progress.
        /// </summary>
        private void Bottom_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustBottom(pos.Y);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Corner handlers call one vertical and one horizontal adjuster with the same pointer
        /// position; the two axes are independent.
        /// </summary>
        private void BottomLeft_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustBottom(pos.Y);
                AdjustLeft(pos.X);
                e.Handled = true;
            }
        }


        private void BottomRight_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustBottom(pos.Y);
                AdjustRight(pos.X);
                e.Handled = true;
            }
        }

        private void Left_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustLeft(pos.X);
                e.Handled = true;
            }
        }

        private void Right_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustRight(pos.X);
                e.Handled = true;
            }
        }

        private void TopLeft_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustTop(pos.Y);
                AdjustLeft(pos.X);
                e.Handled = true;
            }
        }

        private void TopRight_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustTop(pos.Y);
                AdjustRight(pos.X);
                e.Handled = true;
            }
        }

        private void Top_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_resizing)
            {
                Point pos = e.GetPosition(System.Windows.Application.Current.MainWindow);
                AdjustTop(pos.Y);
                e.Handled = true;
            }

        }

        private void Resize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the resize on release of the part that captured the mouse; the snapshot from
            // InitResize is left in place and replaced on the next press.
            if (m_resizing)
            {
                m_resizing = false;
                e.Handled = true;
                UIElement obj = sender as UIElement;
                if (obj != null)
                {
                    obj.ReleaseMouseCapture();
                }
            }
        }
        #endregion

        #region Width/Height Subscribe/Unsubscribe

        public void SubscribeWidthAdjust(FrameworkElement control)
        {
            // Duplicates are kept, so an element subscribed twice receives each change twice until
            // unsubscribed twice.
            m_widthSubscribers.Add(control);
        }

        public void UnsubscribeWidthAdjust(FrameworkElement control)
        {
            // Removes one occurrence; removing an element that was never subscribed does nothing.
            m_widthSubscribers.Remove(control);
        }

        public void SubscribeHeightAdjust(FrameworkElement control)
        {
            m_heightSubscrbers.Add(control);
        }

        public void UnsubscribeHeightAdjust(FrameworkElement control)
        {
            m_heightSubscrbers.Remove(control);
        }

        public void SubscribeWidthHeightAdjust(FrameworkElement control)
        {
            // Subscribes to both axes; the element receives width and height changes separately.
            SubscribeWidthAdjust(control);
            SubscribeHeightAdjust(control);
        }

        public void UnsubscribeWidthHeightAdjust(FrameworkElement control)
        {
            UnsubscribeWidthAdjust(control);
            UnsubscribeHeightAdjust(control);
        }

        /// <summary>
        /// Subscribers are given the same size change as the pane, so they grow and shrink with it.
        /// Auto-sized panes are skipped, and subscribed widths and heights never go below 0.
        /// </summary>
        private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (e.WidthChanged && !double.IsNaN(Width))
            {
                // Example: the pane widens from 300 to 340, so each width subscriber gains 40;
                // shrinking by more than a subscriber's width leaves it at 0.
                double width = e.NewSize.Width - e.PreviousSize.Width;
                foreach (FrameworkElement element in m_widthSubscribers)
                {
                    element.Width = Math.Max(0, element.Width + width);
                }
            }
            if (e.HeightChanged && !double.IsNaN(Height))
            {
                double height = e.NewSize.Height - e.PreviousSize.Height;
                foreach (FrameworkElement element in m_heightSubscrbers)
                {
                    element.Height = Math.Max(0, element.Height + height);
                }
            }
        }
        #endregion

        #region Modal Child Methods

        public bool OpenModalChild(ViewPane modalPane)
        {
            // Only one modal child at a time: a second call returns false and leaves the first in
            // place.
            if (!HasModalChild)
            {
                m_modalChild = modalPane;
                // Closed is attached directly to the child, which still reaches this handler after
                // the child has been removed from its parent.
                modalPane.Closed += modalPane_Closed;
                SetModal();
                return true;
            }
            return false;
        }

        private void modalPane_Closed(object sender, RoutedEventArgs e)
        {
            // The overlay is hidden and the Activated hook removed before the reference is
            // cleared, since this_Activated reads m_modalChild.
            ClearModal();
            m_modalChild.Closed -= modalPane_Closed;
            m_modalChild = null;
        }

        private void SetModal()
        {
            if (m_disabled != null)
            {
                // Shows the disabling overlay if the template has one; activation redirection
                // works with or without it.
                m_disabled.Visibility = Visibility.Visible;
            }
            Activated += this_Activated;
        }

        private void this_Activated(object sender, RoutedEventArgs e)
        {
            // Activating the owner immediately deactivates it and activates the child instead,
            // except while the child is closing, so the owner can take over as the child goes
            // away.
            if (!m_modalChild.IsClosing)
            {
                Active = false;
                m_modalChild.Active = true;
            }
        }
        private void ClearModal()
        {
            // Detached before the overlay is hidden, so activating the owner no longer redirects.
            Activated -= this_Activated;
            if (m_disabled != null)
            {
                m_disabled.Visibility = Visibility.Hidden;
            }
        }
        #endregion
        #region Static Xml Helper Functions

        public static Type GetContentType(IXmlNode node)
        {
            // Type name stored by Export on the ContentDetails child; returns null when there is
            // no such child, and throws if the named type cannot be loaded because of the throw
            // flag.
            IXmlNode childNode = node.SelectSingleNode("child::ContentDetails");
            if (childNode != null)
            {
                return Type.GetType(childNode.Attributes.GetNamedItem("Type").Value, true);
            }
            return null;
        }

        public static IXmlElement GetContentDetails(IXmlNode node)
        {
            IXmlNode childNode = node.SelectSingleNode("child::ContentDetails");
            // Export appends the key-content element before the content's own exported element, so
            // the last child is the content's element unless only the key-content one was written;
            // that case returns null.
            if (childNode != null && childNode.LastChild!=null && !childNode.LastChild.Name.Equals("KeyContent"))
            {
                return childNode.LastChild as IXmlElement;
            }
            return null;
        }
        #endregion
        #region IXMLExportable Members

        public IXmlElement Export(IXmlDocument doc)
        {
            // Invariant culture keeps numbers readable by Import on a machine with a different
            // locale.
            System.IFormatProvider ifp = System.Globalization.CultureInfo.InvariantCulture;

            // Panes marked not to serialize throw here, so callers must check Serialize before
            // exporting.
            if (!Serialize)
            {
                throw new InvalidOperationException("Attempted to serialize a view pane marked as unserializable.");
            }
            IXmlElement paneNode = doc.CreateElement("ViewPane");
            paneNode.SetAttribute("Title", Title);
            // Icon attributes are written only with an icon; Import reads them only when Icon is
            // present.
            if (Icon != null)
            {
                paneNode.SetAttribute("Icon", Icon.ToString(ifp));
                paneNode.SetAttribute("IconWidth", IconWidth.ToString(ifp));
                paneNode.SetAttribute("IconHeight", IconHeight.ToString(ifp));
                Thickness t = IconMargin;
                paneNode.SetAttribute("IconMarginTop", t.Top.ToString(ifp));
                paneNode.SetAttribute("IconMarginRight", t.Right.ToString(ifp));
                paneNode.SetAttribute("IconMarginBottom", t.Bottom.ToString(ifp));
                paneNode.SetAttribute("IconMarginLeft", t.Left.ToString(ifp));
            }
            paneNode.SetAttribute("HorizontalAlignment", HorizontalAlignment.ToString());
            paneNode.SetAttribute("VerticalAlignment", VerticalAlignment.ToString());
            paneNode.SetAttribute("Width", Width.ToString(ifp));
            // An open pane writes its current Height, which may be NaN for auto size. A rolled-up
            // pane writes its open height, or NaN if it was auto-sized, so an imported pane starts
            // at its unrolled size and rolls up again after loading.
            if (m_open)
            {
                paneNode.SetAttribute("Height", Height.ToString(ifp));
            }
            else if(m_autoSize)
            {
                paneNode.SetAttribute("Height", double.NaN.ToString(ifp));
            }
            else
            {
                paneNode.SetAttribute("Height", m_openHeight.ToString(ifp));
            }
            paneNode.SetAttribute("Layer", Layer.ToString(ifp));
            // Bools are written with their default string forms, which bool.Parse reads back in
            // Import.
            paneNode.SetAttribute("RolledUp", (!m_open).ToString());
            paneNode.SetAttribute("ShowHeader", ShowHeader.ToString());
            paneNode.SetAttribute("CanResize", CanResize.ToString());
            paneNode.SetAttribute("CanMove", CanMove.ToString());
            paneNode.SetAttribute("AllowRollUp", AllowRollUp.ToString());
            paneNode.SetAttribute("AllowClose", AllowClose.ToString());
            paneNode.SetAttribute("MinContentHeight", MinContentHeight.ToString(ifp));
            paneNode.SetAttribute("ViewScale", ViewScale.ToString(ifp));

            paneNode.SetAttribute("XOffset", XOffset.ToString(ifp));
            paneNode.SetAttribute("YOffset", YOffset.ToString(ifp));

            // The margin is written as a child element, which Import requires.
            IXmlElement marginNode = doc.CreateElement("Margin");
            marginNode.SetAttribute("Left", Margin.Left.ToString(ifp));
            marginNode.SetAttribute("Top", Margin.Top.ToString(ifp));
            marginNode.SetAttribute("Right", Margin.Right.ToString(ifp));
            marginNode.SetAttribute("Bottom", Margin.Bottom.ToString(ifp));
            paneNode.AppendChild(marginNode);

            object content = Content;
            if(content!=null)
            {
                IXmlElement content2=doc.CreateElement("ContentDetails");
                Type t = content.GetType();
                // The assembly-qualified name lets Import find the type with Type.GetType even
                // from another assembly.
                content2.SetAttribute("Type", t.AssemblyQualifiedName);

                IKeyContent kc = content as IKeyContent;
                if (kc != null)
                {
                    content2.AppendChild(KeyContentUtility.ExportKeyContent(doc, kc));
                }

                // Content that can export itself adds its own element last, where
                // GetContentDetails and Import look for it.
                IXMLExportable exportable = content as IXMLExportable;
                if (exportable != null)
                {
                    content2.AppendChild(exportable.Export(doc));
                }

                paneNode.AppendChild(content2);
            }

            return paneNode;
        }
        #endregion

        #region IXMLConvertable Members

        public void Import(IXmlElement elem)
        {
            // Any failure in parsing, a missing margin element or building content is rethrown as
            // an XmlException with the original as inner exception.
            try
            {
                System.IFormatProvider ifp = System.Globalization.CultureInfo.InvariantCulture;

                Title = elem.GetAttribute("Title");
                if (elem.HasAttribute("Icon"))
                {
                    // The icon string is parsed as an absolute URI; the size and margin attributes
                    // are each optional, and missing margin sides stay 0.
                    Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(elem.GetAttribute("Icon")));
                    if (elem.HasAttribute("IconWidth"))
                    {
                        IconWidth = double.Parse(elem.GetAttribute("IconWidth"), ifp);
                    }
                    if (elem.HasAttribute("IconHeight"))
                    {
                        IconHeight = double.Parse(elem.GetAttribute("IconHeight"), ifp);
                    }
                    Thickness t = new Thickness(0);
                    if (elem.HasAttribute("IconMarginTop"))
                    {
                        t.Top = double.Parse(elem.GetAttribute("IconMarginTop"), ifp);
                    }
                    if (elem.HasAttribute("IconMarginRight"))
                    {
                        t.Right = double.Parse(elem.GetAttribute("IconMarginRight"), ifp);
                    }
                    if (elem.HasAttribute("IconMarginBottom"))
                    {
                        t.Bottom = double.Parse(elem.GetAttribute("IconMarginBottom"), ifp);
                    }
                    if (elem.HasAttribute("IconMarginLeft"))
                    {
                        t.Left = double.Parse(elem.GetAttribute("IconMarginLeft"), ifp);
                    }
                    IconMargin = t;
                }

                // Alignments, size, layer and the boolean flags are required attributes; Width and
                // Height accept NaN for auto sizing.
                HorizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), elem.GetAttribute("HorizontalAlignment"));
                VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), elem.GetAttribute("VerticalAlignment"));
                Width = double.Parse(elem.GetAttribute("Width"), ifp);
                Height = double.Parse(elem.GetAttribute("Height"), ifp);
                Layer = int.Parse(elem.GetAttribute("Layer"), ifp);
                bool rolledUp = bool.Parse(elem.GetAttribute("RolledUp"));
                ShowHeader = bool.Parse(elem.GetAttribute("ShowHeader"));
                CanResize = bool.Parse(elem.GetAttribute("CanResize"));
                CanMove = bool.Parse(elem.GetAttribute("CanMove"));
                // Goes through the property setter, which throws if enabling roll-ups on an
                // already loaded pane without a content part.
                AllowRollUp = bool.Parse(elem.GetAttribute("AllowRollUp"));
                AllowClose = bool.Parse(elem.GetAttribute("AllowClose"));

                // Older or partial data without MinContentHeight resets it to 0, while a missing
                // ViewScale leaves the current scale unchanged.
                if (elem.HasAttribute("MinContentHeight"))
                {
                    MinContentHeight = double.Parse(elem.GetAttribute("MinContentHeight"), ifp);
                }
                else
                {
                    MinContentHeight = 0;
                }
                if (elem.HasAttribute("ViewScale"))
                {
                    ViewScale = double.Parse(elem.GetAttribute("ViewScale"), ifp);
                }
                XOffset = double.Parse(elem.GetAttribute("XOffset"), ifp);
                YOffset = double.Parse(elem.GetAttribute("YOffset"), ifp);

                // The margin element is required; without it the dereference below fails and
                // surfaces as the XmlException.
                IXmlElement marginNode = elem.SelectSingleNode("child::Margin") as IXmlElement;
                double left, top, right, bottom;
                left = double.Parse(marginNode.GetAttribute("Left"), ifp);
                top = double.Parse(marginNode.GetAttribute("Top"), ifp);
                right = double.Parse(marginNode.GetAttribute("Right"), ifp);
                bottom = double.Parse(marginNode.GetAttribute("Bottom"), ifp);
                Margin = new Thickness(left, top, right, bottom);

                IXmlElement contentNode = elem.SelectSingleNode("child::ContentDetails") as IXmlElement;

                if (contentNode != null)
                {
                    // Content is created with its public parameterless constructor; a type without
                    // one leaves the constructor lookup null and the invoke fails into the
                    // XmlException.
                    Type t = Type.GetType(contentNode.GetAttribute("Type"), true);
                    ConstructorInfo cinfo = t.GetConstructor(new Type[0]);
                    Content = cinfo.Invoke(new object[0]);
                    IXMLConvertable convert = Content as IXMLConvertable;
                    if (convert != null)
                    {
                        // Content that can import itself gets the last child of the details
                        // element, which Export filled with the content's own element.
                        convert.Import((contentNode as IXmlNode).LastChild as IXmlElement);
                    }
                }

                if (rolledUp)
                {
                    // Minimize only works on a loaded pane with an applied template, so rolling up
                    // is deferred to the Loaded event.
                    Loaded += DelayMinimize;
                }
            }
            catch (Exception e)
            {
                throw new System.Xml.XmlException("An error occured while parsing xml in ViewPane.Import(IXmlElement).", e);
            }
        }

        private void DelayMinimize(object sender, RoutedEventArgs args)
        {
            // Unhooks itself first, so the roll-up happens only on the first load after Import.
            Loaded -= DelayMinimize;
            Minimize();
        }
        #endregion
        #endregion
    }
}
