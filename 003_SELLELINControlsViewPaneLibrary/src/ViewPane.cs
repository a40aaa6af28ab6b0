/*
 * Makes a WPF pane that lives inside a parent panel and can be dragged, resized from edge and
 * corner grips, zoomed with Ctrl and the mouse wheel, rolled up to its header, closed with an
 * optional animation, blocked by a modal child pane, and saved to or loaded from XML. Moving never
 * changes layout: XOffset and YOffset feed a TranslateTransform, and ViewScale feeds a
 * LayoutTransform. Drag and resize share the field m_mouseOrigin, but they read it in different
 * coordinate spaces. The template has to be applied before Minimize can run, because
 * OnApplyTemplate adds the animations to the two roll-up storyboards. m_open holds the roll state
 * that the rest of the class relies on, and it flips as soon as an animation starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELLELIN.Tools;
using System.Xml;
using System.Windows.Media.Imaging;

namespace SELLELIN.Controls.ViewPaneLibrary
{
    /// <summary>
    /// OnApplyTemplate looks up each named part and skips any that is missing. CloseAnimation is
    /// read from the resources of RootElement rather than found as a template child. If
    /// PART_ContentHolder is absent, AllowRollUp is turned off.
    /// </summary>
    [TemplatePart( Name = "PART_ContentHolder", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_Header", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "RootElement", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "CloseAnimation", Type = typeof( Storyboard ) )]
    [TemplatePart( Name = "PART_Disabled", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_TopLeftResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_TopResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_TopRightResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_RightResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_BottomRightResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_BottomResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_BottomLeftResize", Type = typeof( FrameworkElement ) )]
    [TemplatePart( Name = "PART_LeftResize", Type = typeof( FrameworkElement ) )]
    public class ViewPane : ContentControl, IXMLConvertable, IXMLExportable
    {
        /// <summary>
        /// The same name serves two jobs: FindName uses it to locate the element, and the roll-up
        /// storyboards use it as their TargetName. Storyboard.Begin resolves it inside the template
        /// namescope because the pane's Template is passed in.
        /// </summary>
        private const string CONTENT_HOLDER_TEMPLATE = "PART_ContentHolder";
        /// <summary>
        /// Every roll-up and unroll animation uses this duration, and so do both storyboards that
        /// hold them.
        /// </summary>
        public static readonly TimeSpan ROLLUP_DURATION = TimeSpan.FromSeconds( 0.2 );
        /// <summary>
        /// This is the distance, in parent units, that the mouse must travel during a drag before
        /// the cursor switches to SizeAll. The offsets follow the mouse from the first move either
        /// way.
        /// </summary>
        public const double INACTIVE_SIZE = 4;
        /// <summary>
        /// A wheel delta is divided by this value to get the change in scale. A standard notch of
        /// 120 gives 120 / 1200 = 0.1.
        /// </summary>
        public const double DELTA_SCALE = 1200;

        /// <summary>
        /// Set when PART_Header is present. Dragging and the double-click roll-up are limited to
        /// it, and its layout passes update MinHeight.
        /// </summary>
        private FrameworkElement m_header;
        private FrameworkElement m_rootElement;
        private FrameworkElement m_disabled;
        /// <summary>
        /// This is the pane's RenderTransform. OnOffsetChanged copies XOffset and YOffset into it,
        /// so moving the pane never triggers a new layout pass.
        /// </summary>
        private TranslateTransform m_moveTrans;
        /// <summary>
        /// Set when a left press has captured the mouse for a drag. OnMouseMove moves the pane only
        /// while this is true.
        /// </summary>
        private bool m_readyToMove = false;
        /// <summary>
        /// Becomes true once the drag passes INACTIVE_SIZE. It records that the cursor was swapped
        /// and must be restored on release.
        /// </summary>
        private bool m_moving = false;
        private Cursor m_oldCursor;
        /// <summary>
        /// The drag code stores the press point in parent coordinates minus the offsets at that
        /// moment. The resize code stores the raw press point in main-window coordinates. Only one
        /// of these runs at a time.
        /// </summary>
        private Point m_mouseOrigin;
        private bool m_resizing = false;
        /// <summary>
        /// Snapshots taken by InitResize. The sizes are multiplied by ViewScale so they match
        /// on-screen units. m_maxSize is the parent's actual size.
        /// </summary>
        private Size m_originalSize;
        private Size m_minSize;
        private Size m_maxSize;
        private Vector m_originalOffset;
        private FrameworkElement m_contentHolder;
        /// <summary>
        /// One animation instance sits in both storyboards. It has no target name, so it animates
        /// Height on the pane passed to Begin. Minimize sets To before each run and sets From only
        /// when rolling up.
        /// </summary>
        private DoubleAnimation m_heightAdjust;
        /// <summary>
        /// Records whether Height was NaN (auto) before rolling up, so that unrolling can return
        /// the pane to auto height instead of a fixed height.
        /// </summary>
        private bool m_autoSize;
        /// <summary>
        /// The height to restore on unroll. It is captured at roll-up and can be changed through
        /// OpenHeight while the pane is rolled up.
        /// </summary>
        private double m_openHeight;
        private Storyboard m_rollup;
        private Storyboard m_unroll;
        private Storyboard m_closeAnimation;
        /// <summary>
        /// While this is set, dragging, resizing and header double-clicks are blocked, and
        /// activating this pane passes activation to the child.
        /// </summary>
        private ViewPane m_modalChild;
        /// <summary>
        /// True while the pane is open. Minimize flips it at the start of an animation, whereas
        /// IsRolledUp changes at completion for roll-up and at the start for unroll.
        /// </summary>
        private bool m_open = true;
        /// <summary>
        /// Elements whose Width or Height is changed by the same amount as the pane's size. The
        /// lists allow duplicates, so an element added twice gets the change twice.
        /// </summary>
        private List<FrameworkElement> m_widthSubscribers = new List<FrameworkElement>();
        private List<FrameworkElement> m_heightSubscrbers = new List<FrameworkElement>();
        /// <summary>
        /// Because this is a LayoutTransform, scaling changes the space the pane occupies in its
        /// parent. A render transform would not.
        /// </summary>
        private ScaleTransform m_scale;

        /// <summary>
        /// Close raises this before closing. A handler can set Cancel to stop it, except when the
        /// close is forced.
        /// </summary>
        public event RoutedClosingEventHandler Closing
        {
            add { this.AddHandler( ClosingEvent, value ); }
            remove { this.RemoveHandler( ClosingEvent, value ); }
        }

        /// <summary>
        /// Raised after the pane has been removed from its Panel parent, if it has one.
        /// </summary>
        public event RoutedEventHandler Closed
        {
            add { this.AddHandler( ClosedEvent, value ); }
            remove { this.RemoveHandler( ClosedEvent, value ); }
        }

        /// <summary>
        /// Raised by Minimize just before the roll-up animation starts. RolledUp follows when the
        /// animation completes. Unrolling and Unrolled are the matching pair for unroll.
        /// </summary>
        public event RoutedEventHandler RollingUp
        {
            add { this.AddHandler( RollingUpEvent, value ); }
            remove { this.RemoveHandler( RollingUpEvent, value ); }
        }

        public event RoutedEventHandler RolledUp
        {
            add { this.AddHandler( RolledUpEvent, value ); }
            remove { this.RemoveHandler( RolledUpEvent, value ); }
        }

        public event RoutedEventHandler Unrolling
        {
            add { this.AddHandler( UnrollingEvent, value ); }
            remove { this.RemoveHandler( UnrollingEvent, value ); }
        }

        public event RoutedEventHandler Unrolled
        {
            add { this.AddHandler( UnrolledEvent, value ); }
            remove { this.RemoveHandler( UnrolledEvent, value ); }
        }

        /// <summary>
        /// Raised only by the Active setter, and only when the value actually changes and the pane
        /// is not closing.
        /// </summary>
        public event RoutedEventHandler Activated
        {
            add { this.AddHandler( ActivatedEvent, value ); }
            remove { this.RemoveHandler( ActivatedEvent, value ); }
        }

        public event RoutedEventHandler Deactivated
        {
            add { this.AddHandler( DeactivatedEvent, value ); }
            remove { this.RemoveHandler( DeactivatedEvent, value ); }
        }

        /// <summary>
        /// All dependency properties, routed events and the minimize command are created here,
        /// before any instance exists. The readonly static fields declared further down can only be
        /// assigned here.
        /// </summary>
        static ViewPane()
        {
            LayerProperty = DependencyProperty.Register( "Layer", typeof( int ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( 0 ) );
            TitleProperty = DependencyProperty.Register( "Title", typeof( string ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( "" ) );
            IconProperty = DependencyProperty.Register( "Icon", typeof( ImageSource ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( null ) );
            IconWidthProperty = DependencyProperty.Register( "IconWidth", typeof( double ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( double.NaN ) );
            IconHeightProperty = DependencyProperty.Register( "IconHeight", typeof( double ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( double.NaN ) );
            IconMarginProperty = DependencyProperty.Register( "IconMargin", typeof( Thickness ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( new Thickness( 0 ) ) );
            ActiveProperty = DependencyProperty.Register( "Active", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( false ) );
            XOffsetProperty = DependencyProperty.Register( "XOffset", typeof( double ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( 0d, new PropertyChangedCallback( OnOffsetChanged ) ) );
            YOffsetProperty = DependencyProperty.Register( "YOffset", typeof( double ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( 0d, new PropertyChangedCallback( OnOffsetChanged ) ) );
            GridSizeProperty = DependencyProperty.Register( "GridSize", typeof( int ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( 10 ) );
            SnapToGridProperty = DependencyProperty.Register( "SnapToGrid", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );
            // AffectsMeasure makes a new scale trigger a fresh layout pass. OnViewScaleChanged
            // updates the transform and clamps the size.
            ViewScaleProperty = DependencyProperty.Register( "ViewScale", typeof( double ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( 1d, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    new PropertyChangedCallback( OnViewScaleChanged ) ) );
            MinContentHeightProperty = DependencyProperty.Register( "MinContentHeight", typeof( double ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( 0d, new PropertyChangedCallback( OnMinContentHeightChanged ) ) );
            ShowHeaderProperty = DependencyProperty.Register( "ShowHeader", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );
            IsRolledUpProperty = DependencyProperty.Register( "IsRolledUp", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( false ) );
            IsClosingProperty = DependencyProperty.Register( "IsClosing", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( false ) );
            // Registered as attached so it can be set on any element inside a pane. Its change
            // handler finds the enclosing pane and copies the value into CanResize.
            AllowResizeProperty = DependencyProperty.RegisterAttached( "AllowResize", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( false, OnAllowResizeChanged ) );
            CanResizeProperty = DependencyProperty.Register( "CanResize", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( false ) );
            CanMoveProperty = DependencyProperty.Register( "CanMove", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );
            AllowScaleProperty = DependencyProperty.Register( "AllowScale", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );
            AllowRollUpProperty = DependencyProperty.Register( "AllowRollUp", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );
            AllowCloseProperty = DependencyProperty.Register( "AllowClose", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );
            SerializeProperty = DependencyProperty.Register( "Serialize", typeof( bool ), typeof( ViewPane ),
                new FrameworkPropertyMetadata( true ) );

            ClosingEvent = EventManager.RegisterRoutedEvent( "Closing", RoutingStrategy.Bubble,
                typeof( RoutedClosingEventHandler ), typeof( ViewPane ) );
            ClosedEvent = EventManager.RegisterRoutedEvent( "Closed", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );
            RollingUpEvent = EventManager.RegisterRoutedEvent( "RollingUp", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );
            RolledUpEvent = EventManager.RegisterRoutedEvent( "RolledUp", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );
            UnrollingEvent = EventManager.RegisterRoutedEvent( "Unrolling", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );
            UnrolledEvent = EventManager.RegisterRoutedEvent( "Unrolled", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );
                ActivatedEvent = EventManager.RegisterRoutedEvent( "Activated", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );
            DeactivatedEvent = EventManager.RegisterRoutedEvent( "Deactivated", RoutingStrategy.Bubble,
                typeof( RoutedEventHandler ), typeof( ViewPane ) );

            // The command has to exist before the class binding below is registered, because the
            // binding captures this instance.
            _minimizeCommand = new RoutedCommand( "MinimizeCommand", typeof( ViewPane ) );

            // Points the default style key at ViewPane so the theme style, and with it the control
            // template, is used.
            DefaultStyleKeyProperty.OverrideMetadata( typeof( ViewPane ),
                new FrameworkPropertyMetadata( typeof( ViewPane ) ) );
            // A class-level binding means every ViewPane handles MinimizeCommand without any
            // per-instance setup. Close, by contrast, is bound per instance in the constructor.
            CommandManager.RegisterClassCommandBinding( typeof( ViewPane ),
                new CommandBinding( _minimizeCommand, OnMinimizeCommand ) ); 
        }

        public ViewPane()
        {
            // The binding is per instance, so each pane handles ApplicationCommands.Close that is
            // routed to it or from inside it.
            CommandBinding commandBinding = new CommandBinding( ApplicationCommands.Close, OnCloseCommand );
            CommandBindings.Add( commandBinding );

            // These storyboards start empty. OnApplyTemplate adds their animations only when a
            // content holder is found.
            m_rollup = new Storyboard() { Duration = ROLLUP_DURATION, Name = "RollUp" };
            m_unroll = new Storyboard() { Duration = ROLLUP_DURATION, Name = "Unroll" };

            // Offsets start at zero. OnOffsetChanged updates this transform from now on.
            m_moveTrans = new TranslateTransform( 0, 0 );
            RenderTransform = m_moveTrans;

            // These handlers let a pane without a header be dragged from anywhere on it. When a
            // header exists, its own handlers mark the press as handled first.
            MouseLeftButtonDown += new MouseButtonEventHandler( OnMouseLeftButtonDown );
            MouseMove += new MouseEventHandler( OnMouseMove );
            MouseLeftButtonUp += new MouseButtonEventHandler( OnMouseLeftButtonUp );
            // A preview handler sees the wheel before the content does, so Ctrl plus wheel zooms
            // instead of scrolling inner content.
            PreviewMouseWheel += ViewPane_PreviewMouseWheel;
            // Passes each size change on to the subscribed child elements.
            SizeChanged += new SizeChangedEventHandler( ContentControl_SizeChanged );
            GotFocus += ViewPane_GotFocus;
            LostFocus += ViewPane_LostFocus;

            // The pane must be focusable so that GotFocus and LostFocus can drive the Active
            // state.
            Focusable = true;

            // Built from the ViewScale value current at construction, normally the default of 1.
            // Later changes are applied by OnViewScaleChanged.
            m_scale = new ScaleTransform( ViewScale, ViewScale );
            LayoutTransform = m_scale;
        }

        public override void OnApplyTemplate()
        {
            // Without a content holder there is nothing to collapse, so roll-up is disabled and
            // the setter accepts false without throwing.
            m_contentHolder = Template.FindName( CONTENT_HOLDER_TEMPLATE, this ) as FrameworkElement;
            if( m_contentHolder != null )
            {
                // Gives the holder a fresh ScaleTransform so that the (0).(1) path,
                // RenderTransform.ScaleY, always resolves. This replaces any render transform the
                // template set on the holder.
                m_contentHolder.RenderTransform = new ScaleTransform();
                // Roll-up squashes the holder to ScaleY 0 and fades it to opacity 0. Unroll takes
                // both back to 1. These animations keep their end value after finishing.
                DoubleAnimation rollAni = new DoubleAnimation( 0, ROLLUP_DURATION );
                DoubleAnimation unrollAni = new DoubleAnimation( 1, ROLLUP_DURATION );

                Storyboard.SetTargetName( rollAni, CONTENT_HOLDER_TEMPLATE );
                Storyboard.SetTargetName( unrollAni, CONTENT_HOLDER_TEMPLATE );

                // Index 0 in the path is RenderTransform and index 1 is ScaleY, which yields the
                // ScaleY of the holder's render transform.
                PropertyPath scalePath = new PropertyPath( "(0).(1)",
                    FrameworkElement.RenderTransformProperty, ScaleTransform.ScaleYProperty );

                Storyboard.SetTargetProperty( rollAni, scalePath );
                Storyboard.SetTargetProperty( unrollAni, scalePath );


                m_rollup.Children.Add( rollAni );
                m_unroll.Children.Add( unrollAni );

                DoubleAnimation opacityRoll = new DoubleAnimation( 0, ROLLUP_DURATION );
                DoubleAnimation opacityUnroll = new DoubleAnimation( 1, ROLLUP_DURATION );

                Storyboard.SetTargetName( opacityRoll, CONTENT_HOLDER_TEMPLATE );
                Storyboard.SetTargetName( opacityUnroll, CONTENT_HOLDER_TEMPLATE );

                PropertyPath opacityPath = new PropertyPath( UIElement.OpacityProperty );
                Storyboard.SetTargetProperty( opacityRoll, opacityPath );
                Storyboard.SetTargetProperty( opacityUnroll, opacityPath );

                m_rollup.Children.Add( opacityRoll );
                m_unroll.Children.Add( opacityUnroll );

                // The completion handlers commit the final Height and IsRolledUp and raise the
                // RolledUp or Unrolled event.
                m_rollup.Completed += new EventHandler( RollUpCompleted );
                m_unroll.Completed += new EventHandler( UnrollCompleted );

                // No target name is set, so this animation applies to the pane itself, the object
                // passed to Begin.
                m_heightAdjust = new DoubleAnimation() { Duration = ROLLUP_DURATION };
                Storyboard.SetTargetProperty( m_heightAdjust, new PropertyPath( FrameworkElement.HeightProperty ) );
                // Stop removes the animated value once the run ends and Height falls back to its
                // local value. For this reason both completion handlers assign Height explicitly.
                m_heightAdjust.FillBehavior = FillBehavior.Stop;

                // The same object is added to both storyboards, so whatever From and To Minimize
                // sets is shared by whichever storyboard runs next.
                m_rollup.Children.Add( m_heightAdjust );
                m_unroll.Children.Add( m_heightAdjust );

            }
            else
                AllowRollUp = false;

            // Once a header exists, drags and double-clicks only start from it, because
            // OnMouseLeftButtonDown compares the sender with m_header.
            m_header = Template.FindName( "PART_Header", this ) as FrameworkElement;
            if( m_header != null )
            {
                m_header.MouseLeftButtonDown += new MouseButtonEventHandler( OnMouseLeftButtonDown );
                m_header.MouseMove += new MouseEventHandler( OnMouseMove );
                m_header.MouseLeftButtonUp += new MouseButtonEventHandler( OnMouseLeftButtonUp );

                // LayoutUpdated fires after any layout pass. This handler keeps MinHeight equal to
                // the header's height, so the pane cannot shrink below its header.
                m_header.LayoutUpdated += new EventHandler( m_header_LayoutUpdated );
            }
            else if( m_contentHolder != null )
                m_contentHolder.LayoutUpdated += new EventHandler( m_contentHolder_LayoutUpdated );

            // May be null. It is only needed as the holder of the CloseAnimation resource.
            m_rootElement = GetTemplateChild( "RootElement" ) as FrameworkElement;
            if( m_rootElement != null )
            {
                // A null result means the pane closes immediately with no animation.
                m_closeAnimation = m_rootElement.Resources[ "CloseAnimation" ] as Storyboard;
            }

            // This overlay is shown while a modal child is open and hidden once it closes.
            m_disabled = GetTemplateChild( "PART_Disabled" ) as FrameworkElement;

            //resizers
            FrameworkElement tlResize = Template.FindName( "PART_TopLeftResize", this ) as FrameworkElement;
            // Each grip shares the press and release handlers but has its own move handler, which
            // decides which edges follow the mouse. A grip missing from the template simply gets
            // no handlers.
            if( tlResize != null )
            {
                tlResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                tlResize.MouseMove += new MouseEventHandler( TopLeft_MouseMove );
                tlResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement tResize = Template.FindName( "PART_TopResize", this ) as FrameworkElement;
            if( tResize != null )
            {
                tResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                tResize.MouseMove += new MouseEventHandler( Top_MouseMove );
                tResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement trResize = Template.FindName( "PART_TopRightResize", this ) as FrameworkElement;
            if( trResize != null )
            {
                trResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                trResize.MouseMove += new MouseEventHandler( TopRight_MouseMove );
                trResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement rResize = Template.FindName( "PART_RightResize", this ) as FrameworkElement;
            if( rResize != null )
            {
                rResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                rResize.MouseMove += new MouseEventHandler( Right_MouseMove );
                rResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement brResize = Template.FindName( "PART_BottomRightResize", this ) as FrameworkElement;
            if( brResize != null )
            {
                brResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                brResize.MouseMove += new MouseEventHandler( BottomRight_MouseMove );
                brResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement bResize = Template.FindName( "PART_BottomResize", this ) as FrameworkElement;
            if( bResize != null )
            {
                bResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                bResize.MouseMove += new MouseEventHandler( Bottom_MouseMove );
                bResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement blResize = Template.FindName( "PART_BottomLeftResize", this ) as FrameworkElement;
            if( blResize != null )
            {
                blResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                blResize.MouseMove += new MouseEventHandler( BottomLeft_MouseMove );
                blResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }
            FrameworkElement lResize = Template.FindName( "PART_LeftResize", this ) as FrameworkElement;
            if( lResize != null )
            {
                lResize.MouseLeftButtonDown += new MouseButtonEventHandler( Resize_MouseLeftButtonDown );
                lResize.MouseMove += new MouseEventHandler( Left_MouseMove );
                lResize.MouseLeftButtonUp += new MouseButtonEventHandler( Resize_MouseLeftButtonUp );
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Ties MinHeight to the header's rendered height. OnMinContentHeightChanged and InitResize
        /// add MinContentHeight on top of it.
        /// </summary>
        void m_header_LayoutUpdated( object sender, EventArgs e )
        {
            MinHeight = m_header.ActualHeight;
        }

        /// <summary>
        /// Without a header, the space outside the content holder (pane height minus holder height)
        /// becomes the minimum height. For example, 300 − 260 = 40.
        /// </summary>
        void m_contentHolder_LayoutUpdated( object sender, EventArgs e )
        {
            MinHeight = ActualHeight - m_contentHolder.ActualHeight;
        }

        public bool HasModalChild
        {
            get { return m_modalChild != null; }
        }

        public ViewPane ModalChild
        {
            get { return m_modalChild; }
        }

        /// <summary>
        /// While the pane is open this maps straight to Height. Once m_open is false, which
        /// includes the time the roll-up animation is running, it maps to the stored height used on
        /// unroll. Setting it then does not expand the collapsed pane.
        /// </summary>
        public double OpenHeight
        {
            get
            {
                if( m_open )
                    return Height;
                else
                    return m_openHeight;
            }
            set
            {
                if( m_open )
                    Height = value;
                else
                    m_openHeight = value;
            }
        }

        /// <summary>
        /// Determines if this pane is within the bounds of its parent.
        /// </summary>
        public bool IsOnScreen
        {
            // A pane that is only partly visible still counts as on screen. The result is false
            // only when the pane lies wholly beyond one edge. For example, in an 800-wide parent,
            // a pane 200 wide at X = −300 has its right edge at −100 and returns false. Parent
            // must be non-null.
            get
            {
                double width = (double)Parent.GetValue( FrameworkElement.ActualWidthProperty );
                double height = (double)Parent.GetValue( FrameworkElement.ActualHeightProperty );
                // TranslatePoint gives the pane's top-left corner in the parent's coordinates,
                // render transform included, so XOffset and YOffset are accounted for.
                Point offset = TranslatePoint( new Point( 0, 0 ), Parent as UIElement );
                if( offset.X > width || offset.Y > height )
                    return false;
                if( offset.X + ActualWidth < 0 || offset.Y + ActualHeight < 0 )
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Determines if the top of this pane is beyond the top edge of its parent. This should be used
        /// instead of IsOnScreen when dealing with ActivityLog panes.
        /// </summary>
        public bool IsTopOffScreen
        {
            get
            {
                // True only when the header has scrolled completely above the parent's top. With a
                // header 24 high, a top at −30 returns true and a top at −20 returns false.
                // m_header must exist.
                return TranslatePoint( new Point( 0, 0 ), Parent as UIElement ).Y < -m_header.ActualHeight;
            }
        }

        /// <summary>
        /// Determines the percentage of the pane currently visible.
        /// </summary>
        /// <param name="ancestor">The automation element to test against.</param>
        /// <returns></returns>
        public double GetVisiblePercentage( UIElement ancestor )
        {
            // Clamping uses the direct Parent's size, while the position is measured relative to
            // the ancestor argument.
            double width = (double)Parent.GetValue( FrameworkElement.ActualWidthProperty );
            double height = (double)Parent.GetValue( FrameworkElement.ActualHeightProperty );

            double paneWidth, paneHeight;
            // If either dimension is auto, both are taken from a fresh Measure against the
            // parent's size. Otherwise the explicit Width and Height are used.
            if( double.IsNaN( Width ) || double.IsNaN( Height ) )
            {
                Measure( new Size( width, height ) );
                paneWidth = DesiredSize.Width;
                paneHeight = DesiredSize.Height;
            }
            else
            {
                paneWidth = Width;
                paneHeight = Height;
            }

            //get the point in this pane that's furthest up and left
            Point topLeft = TranslatePoint( new Point( 0, 0 ), ancestor );
            //create the rect that contains the entire pane
            Rect paneRect = new Rect( topLeft, new Size( paneWidth, paneHeight ) );

            //clamp the pane within the bounds of the parent and store it in a second rect
            topLeft.X = Math.Max( 0, topLeft.X );
            // The top-left corner is clamped into the parent's box. For a parent of 800 by 600 and
            // a pane of 200 by 100 at (700, 550), it stays (700, 550).
            topLeft.X = Math.Min( width, topLeft.X );
            topLeft.Y = Math.Max( 0, topLeft.Y );
            topLeft.Y = Math.Min( height, topLeft.Y );
            // The far corner is clamped to the parent and never allowed before the clamped
            // top-left, so a pane entirely outside gives an empty rect instead of an inverted one.
            // In the example the corner is (800, 600), giving a 100 by 50 rect against 200 by 100.
            Point bottomRight = new Point( Math.Max( topLeft.X, Math.Min( width, paneRect.X + paneWidth ) ), Math.Max( topLeft.Y, Math.Min( height, paneRect.Y + paneHeight ) ) );
            Rect clampedRect = new Rect( topLeft, bottomRight );

            //get the relation between the areas of the two rects
            if( paneRect.Size.Area() <= 0 )
                return 0;
            // Returns the Area() of the clamped rect as a fraction of the pane rect's Area(),
            // scaled to 0 through 100. A pane whose Area() is not positive returns 0 before this
            // division.
            return ( clampedRect.Size.Area() ) / ( paneRect.Size.Area() ) * ( 100 );
        }

        public int Layer
        {
            get { return (int)GetValue( LayerProperty ); }
            set { SetValue( LayerProperty, value ); }
        }

        public bool Active
        {
            get { return (bool)GetValue( ActiveProperty ); }
            // Ignored while the pane is closing. The events fire only on a real change, after the
            // new value is stored: Deactivated when it was true, Activated when it was false.
            // Binding or calling SetValue on ActiveProperty directly skips all of this.
            set
            {
                if( !IsClosing )
                {
                    bool target = Active;
                    if( value != target )
                    {
                        SetValue( ActiveProperty, value );
                        if( target )
                            RaiseEvent( new RoutedEventArgs( DeactivatedEvent, this ) );
                        else
                            RaiseEvent( new RoutedEventArgs( ActivatedEvent, this ) );
                    }
                }
            }
        }

        public string Title
        {
            get { return (string)GetValue( TitleProperty ); }
            set { SetValue( TitleProperty, value ); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue( IconProperty ); }
            set { SetValue( IconProperty, value ); }
        }

        public double IconWidth
        {
            get { return (double)GetValue( IconWidthProperty ); }
            set { SetValue( IconWidthProperty, value ); }
        }

        public double IconHeight
        {
            get { return (double)GetValue( IconHeightProperty ); }
            set { SetValue( IconHeightProperty, value ); }
        }

        public Thickness IconMargin
        {
            get { return (Thickness)GetValue( IconMarginProperty ); }
            set { SetValue( IconMarginProperty, value ); }
        }

        /// <summary>
        /// Offset from the origin point of the parent
        /// </summary>
        public double XOffset
        {
            // Changes are pushed into m_moveTrans.X by OnOffsetChanged. Export and Import write
            // and read this value.
            get { return (double)GetValue( XOffsetProperty ); }
            set { SetValue( XOffsetProperty, value ); }
        }

        /// <summary>
        /// Offset from the origin point of the parent
        /// </summary>
        public double YOffset
        {
            get { return (double)GetValue( YOffsetProperty ); }
            set { SetValue( YOffsetProperty, value ); }
        }

        public int GridSize
        {
            get { return (int)GetValue( GridSizeProperty ); }
            set { SetValue( GridSizeProperty, value ); }
        }

        public bool SnapToGrid
        {
            get { return (bool)GetValue( SnapToGridProperty ); }
            set { SetValue( SnapToGridProperty, value ); }
        }

        /// <summary>
        /// Values set from the mouse wheel are limited to 0.25 through 2.5. Other setters are not
        /// limited.
        /// </summary>
        public double ViewScale
        {
            get { return (double)GetValue( ViewScaleProperty ); }
            set { SetValue( ViewScaleProperty, value ); }
        }

        public double MinContentHeight
        {
            get { return (double)GetValue( MinContentHeightProperty ); }
            set { SetValue( MinContentHeightProperty, value ); }
        }

        public bool ShowHeader
        {
            get { return (bool)GetValue( ShowHeaderProperty ); }
            set { SetValue( ShowHeaderProperty, value ); }
        }

        public bool IsRolledUp
        {
            get { return (bool)GetValue( IsRolledUpProperty ); }
            // Protected set, so only Minimize and the completion handlers, or subclasses, change
            // it. For roll-up it turns true at completion, and for unroll it turns false at the
            // start.
            protected set { SetValue( IsRolledUpProperty, value ); }
        }

        /// <summary>
        /// True from the moment Close accepts the request until the close animation completes.
        /// While it is true, Close and the Active setter do nothing.
        /// </summary>
        public bool IsClosing
        {
            get { return (bool)GetValue( IsClosingProperty ); }
            protected set { SetValue( IsClosingProperty, value ); }
        }

        /// <summary>
        /// Attached-property accessors. Setting the value on any element runs OnAllowResizeChanged,
        /// which resolves the pane that owns that element.
        /// </summary>
        public static bool GetAllowResize( DependencyObject obj )
        {
            return (bool)obj.GetValue( AllowResizeProperty );
        }

        public static void SetAllowResize( DependencyObject obj, bool value )
        {
            obj.SetValue( AllowResizeProperty, value );
        }

        /// <summary>
        /// When CommonElement reports the object as valid, applying the value is postponed through
        /// its WhenLoaded callback. Otherwise the value is applied at once.
        /// </summary>
        private static void OnAllowResizeChanged( DependencyObject depObj, DependencyPropertyChangedEventArgs e )
        {
            bool resize = (bool)e.NewValue;
            CommonElement elem = new CommonElement( depObj );
            if( elem.IsValid )
            {
                elem.WhenLoaded( delegate { ConfigAllowResize( elem.Element, resize ); } );
            }
            else
                ConfigAllowResize( depObj, resize );
        }

        /// <summary>
        /// The target is the object itself if it is a ViewPane, otherwise its nearest ViewPane
        /// visual ancestor. If neither exists, nothing changes.
        /// </summary>
        private static void ConfigAllowResize( DependencyObject depObj, bool resize )
        {
            ViewPane pane = depObj as ViewPane;
            if( pane == null )
                pane = depObj.FindVisualParent<ViewPane>();
            if( pane != null )
                pane.CanResize = resize;
        }

        /// <summary>
        /// Checked when a resize grip is pressed. Resizing also requires the pane to be open and
        /// free of a modal child.
        /// </summary>
        public bool CanResize
        {
            get { return (bool)GetValue( CanResizeProperty ); }
            set { SetValue( CanResizeProperty, value ); }
        }

        /// <summary>
        /// When false, a press neither captures the mouse nor starts a drag. A double-click on the
        /// header still rolls the pane up.
        /// </summary>
        public bool CanMove
        {
            get { return (bool)GetValue( CanMoveProperty ); }
            set { SetValue( CanMoveProperty, value ); }
        }

        /// <summary>
        /// When false, Ctrl plus wheel is not handled, and ViewScale changes leave the transform
        /// and size untouched.
        /// </summary>
        public bool AllowScale
        {
            get { return (bool)GetValue( AllowScaleProperty ); }
            set { SetValue( AllowScaleProperty, value ); }
        }

        public bool AllowRollUp
        {
            get { return (bool)GetValue( AllowRollUpProperty ); }
            set
            {
                // After the pane has loaded, enabling roll-up without a content holder throws.
                // Before loading the value is accepted, and OnApplyTemplate resets it to false if
                // no holder turns up.
                if( IsLoaded && value && m_contentHolder == null )
                {
                    throw new InvalidOperationException( "RollUps can't be enabled unless a content area is defined to rollup." );
                }
                SetValue( AllowRollUpProperty, value );
            }
        }

        public bool AllowClose
        {
            get { return (bool)GetValue( AllowCloseProperty ); }
            set { SetValue( AllowCloseProperty, value ); }
        }

        /// <summary>
        /// Represents whether or not this ViewPane should be serialized upon export.
        /// If this is false, Export will throw an exception.
        /// </summary>
        public bool Serialize
        {
            // Export checks this first and throws when it is false. Import does not read or write
            // it.
            get { return (bool)GetValue( SerializeProperty ); }
            set { SetValue( SerializeProperty, value ); }
        }

        public static RoutedCommand MinimizeCommand
        {
            get
            {
                return _minimizeCommand;
            }
        }

        /// <summary>
        /// A class handler, so sender is the pane that received the command.
        /// </summary>
        private static void OnMinimizeCommand( object sender, ExecutedRoutedEventArgs e )
        {
            ViewPane pane = sender as ViewPane;
            if( pane != null )
            {
                pane.Minimize();
            }
        }

        public void Minimize()
        {
            // Does nothing until the pane is loaded and roll-up is allowed, because the
            // storyboards and m_heightAdjust are only built by OnApplyTemplate.
            if( AllowRollUp && IsLoaded )
            {
                if( m_open )
                {
                    RaiseEvent( new RoutedEventArgs( RollingUpEvent, this ) );
                    // Captured before the animation writes Height, so unroll can return to auto
                    // height.
                    m_autoSize = double.IsNaN( Height );
                    m_openHeight = ActualHeight;
                    m_heightAdjust.From = ActualHeight;
                    // The collapsed height is the pane minus its content holder. For example,
                    // ActualHeight 300 with a holder of 260 animates Height from 300 to 40.
                    m_heightAdjust.To = ActualHeight - m_contentHolder.ActualHeight;
                    // Begin gets the template so PART_ContentHolder resolves. SnapshotAndReplace
                    // starts from the current animated values, so reversing halfway through an
                    // animation carries on smoothly.
                    m_rollup.Begin( this, Template, HandoffBehavior.SnapshotAndReplace );
                }
                else
                {
                    RaiseEvent( new RoutedEventArgs( UnrollingEvent, this ) );
                    // Cleared before the animation starts, so anything keyed to IsRolledUp shows
                    // the content while it grows.
                    IsRolledUp = false;
                    // Only To is set here. From keeps the value left by the preceding roll-up.
                    m_heightAdjust.To = m_openHeight;
                    m_unroll.Begin( this, Template, HandoffBehavior.SnapshotAndReplace );
                }

                // Flipped immediately rather than at completion, so a second call during an
                // animation reverses it and OpenHeight switches targets at once.
                m_open = !m_open;
            }
        }

        private void RollUpCompleted( object sender, EventArgs e )
        {
            IsRolledUp = true;
            // FillBehavior.Stop dropped the animated height, so the collapsed height is committed
            // as a local value here.
            Height = (double)m_heightAdjust.To;
            RaiseEvent( new RoutedEventArgs( RolledUpEvent, this ) );
        }

        private void UnrollCompleted( object sender, EventArgs e )
        {
            IsRolledUp = false;
            // An auto-sized pane goes back to NaN so it fits its content again. Otherwise the
            // stored open height becomes a fixed Height.
            if( m_autoSize )
                Height = double.NaN;
            else
                Height = (double)m_heightAdjust.To;
            RaiseEvent( new RoutedEventArgs( UnrolledEvent, this ) );
        }

        /// <summary>
        /// The pane is activated first. A bool CommandParameter of true forces the close; any other
        /// parameter, or none, asks politely.
        /// </summary>
        private static void OnCloseCommand( object sender, ExecutedRoutedEventArgs e )
        {
            ViewPane pane = sender as ViewPane;
            if( pane != null )
            {
                pane.Active = true;
                if( e.Parameter is bool )
                    pane.Close( (bool)e.Parameter );
                else
                    pane.Close( false );
            }
        }

        public bool Close()
        {
            return Close( false );
        }

        /// <summary>
        /// Returns false without raising anything when the pane is already closing or AllowClose is
        /// false, even if forceClose is true. Otherwise it raises Closing, and a forced close
        /// ignores the handler's Cancel.
        /// </summary>
        public bool Close( bool forceClose )
        {
            if( !IsClosing && AllowClose )
            {
                ClosingEventArgs args = new ClosingEventArgs( forceClose, ClosingEvent, this );
                RaiseEvent( args );

                if( forceClose || !args.Cancel )
                {
                    // Set before the animation so repeated Close calls and Active changes are
                    // ignored while the pane fades out.
                    IsClosing = true;
                    if( IsLoaded && m_closeAnimation != null )
                    {
                        // A frozen storyboard, such as one shared from resources, cannot take a
                        // new Completed handler, so a clone is used and the handler is attached to
                        // it.
                        if( m_closeAnimation.IsFrozen )
                        {
                            Storyboard anim = m_closeAnimation.Clone();
                            anim.Completed += new EventHandler( CloseAnimationCompleted );
                            anim.Begin( this, Template, HandoffBehavior.SnapshotAndReplace );
                        }
                        else
                        {
                            m_closeAnimation.Completed += new EventHandler( CloseAnimationCompleted );
                            m_closeAnimation.Begin( this, Template, HandoffBehavior.SnapshotAndReplace );
                        }
                    }
                    else
                        CloseAnimationCompleted( this, null );
                    // True means the close was accepted. With an animation, removal and Closed
                    // happen later, when the animation completes. Without one, or before loading,
                    // they have already happened synchronously.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs either from the animation's clock or directly from Close with a null argument. When
        /// a clock is the sender, the handler detaches from that clock.
        /// </summary>
        private void CloseAnimationCompleted( object sender, EventArgs e )
        {
            ClockGroup clock = sender as ClockGroup;
            if( clock != null )
                clock.Completed -= new EventHandler( CloseAnimationCompleted );

            // Only a Panel parent is detached from. Under any other parent the pane stays in the
            // tree.
            Panel parent = Parent as Panel;
            if( parent != null )
            {
                parent.Children.Remove( this );
            }

            // Raised after removal, so the event route ends at the pane itself. Handlers attached
            // directly to it, such as the one added by OpenModalChild, still run.
            RaiseEvent( new RoutedEventArgs( ClosedEvent, this ) );

            // Reset so the same instance can be closed again if it is added back to a panel.
            IsClosing = false;
        }

        /// <summary>
        /// Both offsets are copied on every change of either one, keeping the translation in step
        /// with the properties.
        /// </summary>
        private static void OnOffsetChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            ViewPane pane = obj as ViewPane;
            if( pane != null )
            {
                pane.m_moveTrans.X = pane.XOffset;
                pane.m_moveTrans.Y = pane.YOffset;
            }
        }

        /// <summary>
        /// When AllowScale is false the property changes but the transform and size do not.
        /// </summary>
        private static void OnViewScaleChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            ViewPane pane = obj as ViewPane;
            if( pane.AllowScale )
            {
                pane.m_scale.ScaleX = pane.ViewScale;
                pane.m_scale.ScaleY = pane.ViewScale;
                if( pane.Parent != null )
                {
                    double width = (double)pane.Parent.GetValue( FrameworkElement.ActualWidthProperty );
                    double height = (double)pane.Parent.GetValue( FrameworkElement.ActualHeightProperty );
                    // The largest unscaled size that still fits the parent once scaled. For a 1000
                    // by 800 parent at scale 2 it is 500 by 400, so a pane 600 wide gets Width
                    // 500.
                    Size maxSize = new Size( width / pane.ViewScale, height / pane.ViewScale );
                    if( pane.ActualWidth > maxSize.Width )
                        pane.Width = maxSize.Width;
                    if( pane.ActualHeight > maxSize.Height )
                        pane.Height = maxSize.Height;
                }
            }
        }

        /// <summary>
        /// MinHeight holds the header or chrome height, so the sum is the smallest total height.
        /// MinHeight 30 with MinContentHeight 100 forces the pane to at least 130. Rolled-up or
        /// unloaded panes are left alone.
        /// </summary>
        private static void OnMinContentHeightChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            ViewPane pane = obj as ViewPane;
            if( pane != null && pane.IsLoaded && pane.m_open )
            {
                double minHeight = pane.MinContentHeight + pane.MinHeight;
                if( pane.ActualHeight < minHeight )
                    pane.Height = minHeight;
            }
        }

        #region Static Dependency Properties

        /// <summary>
        /// Identifiers for every dependency property, routed event and the minimize command. All
        /// are assigned in the static constructor.
        /// </summary>
        public static readonly DependencyProperty LayerProperty;

        public static readonly DependencyProperty TitleProperty;

        public static readonly DependencyProperty IconProperty;

        public static readonly DependencyProperty IconWidthProperty;

        public static readonly DependencyProperty IconHeightProperty;

        public static readonly DependencyProperty IconMarginProperty;

        public static readonly DependencyProperty ActiveProperty;

        public static readonly DependencyProperty XOffsetProperty;

        public static readonly DependencyProperty YOffsetProperty;

        public static readonly DependencyProperty GridSizeProperty;

        public static readonly DependencyProperty SnapToGridProperty;

        public static readonly DependencyProperty ViewScaleProperty;

        public static readonly DependencyProperty MinContentHeightProperty;

        public static readonly DependencyProperty ShowHeaderProperty;

        public static readonly DependencyProperty IsRolledUpProperty;

        public static readonly DependencyProperty IsClosingProperty;

        public static readonly DependencyProperty AllowResizeProperty;

        public static readonly DependencyProperty CanResizeProperty;

        public static readonly DependencyProperty CanMoveProperty;

        public static readonly DependencyProperty AllowScaleProperty;

        public static readonly DependencyProperty AllowRollUpProperty;

        public static readonly DependencyProperty AllowCloseProperty;

        public static readonly DependencyProperty SerializeProperty;

        public static readonly RoutedEvent ClosingEvent;

        public static readonly RoutedEvent ClosedEvent;

        public static readonly RoutedEvent RollingUpEvent;

        public static readonly RoutedEvent RolledUpEvent;

        public static readonly RoutedEvent UnrollingEvent;

        public static readonly RoutedEvent UnrolledEvent;

        public static readonly RoutedEvent ActivatedEvent;

        public static readonly RoutedEvent DeactivatedEvent;

        private static RoutedCommand _minimizeCommand;

        #endregion

        #region Event Handlers

        /// <summary>
        /// GotFocus bubbles, so focus landing on any element inside the pane activates it.
        /// </summary>
        private void ViewPane_GotFocus( object sender, RoutedEventArgs e )
        {
            Active = true;
        }

        private void ViewPane_LostFocus( object sender, RoutedEventArgs e )
        {
            // LostFocus also bubbles from children. Moving focus between two text boxes inside the
            // pane raises it while focus is still within, so the pane stays active.
            if( !IsKeyboardFocusWithin )
                Active = false;
        }

        /// <summary>
        /// A preview override sees every button press anywhere in the pane before its children do,
        /// so clicking content activates the pane. The base method is not called.
        /// </summary>
        protected override void OnPreviewMouseDown( MouseButtonEventArgs e )
        {
            Active = true;
        }

        private void ViewPane_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
        {
            // Only Ctrl alone counts. Ctrl with Shift, for example, is not handled.
            if( AllowScale && Keyboard.Modifiers == ModifierKeys.Control )
            {
                // One notch up (120) moves scale 1.0 to 1.1. The result is then kept between 0.25
                // and 2.5.
                double change = e.Delta / DELTA_SCALE;
                double newScale = ViewScale + change;
                newScale = Math.Max( .25, newScale );
                newScale = Math.Min( 2.5, newScale );
                ViewScale = newScale;
                e.Handled = true;
            }
        }

        /// <summary>
        /// While the pane is closing or has a modal child, presses are swallowed so nothing under
        /// the pane reacts.
        /// </summary>
        private void OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if( !IsClosing && !HasModalChild )
            {
                // A double-click on the header toggles roll-up instead of starting a drag.
                if( m_header == sender && e.ClickCount > 1 )
                {
                    e.Handled = true;
                    Minimize();
                }
                else if( CanMove && ( m_header == null || sender == m_header ) && CaptureMouse() )
                {
                    // Stores the grab point relative to the current offsets. With offsets (100,
                    // 50) and a press at (130, 60), the origin is (30, 10), and later mouse −
                    // origin gives the new offsets.
                    m_mouseOrigin = e.GetPosition( Parent as IInputElement );
                    m_mouseOrigin.Offset( -XOffset, -YOffset );
                    m_readyToMove = true;
                    e.Handled = true;
                }
            }
            else
                e.Handled = true;
        }

        private void OnMouseMove( object sender, MouseEventArgs e )
        {
            if( m_readyToMove )
            {
                // Mouse capture keeps move events coming even outside the pane. Clamping the mouse
                // to the parent's bounds keeps the grab point inside, though the pane itself can
                // still overhang.
                Point mousePos = e.GetPosition( Parent as IInputElement );
                double width = (double)Parent.GetValue( FrameworkElement.ActualWidthProperty );
                double height = (double)Parent.GetValue( FrameworkElement.ActualHeightProperty );

                mousePos.X = Math.Max( mousePos.X, 0 );
                mousePos.X = Math.Min( mousePos.X, width );
                mousePos.Y = Math.Max( mousePos.Y, 0 );
                mousePos.Y = Math.Min( mousePos.Y, height );

                if( !m_moving )
                {
                    // Origin plus current offsets is the mouse position that produced the last
                    // applied offsets. Since the offsets are rewritten on every move, this
                    // measures movement since that position, plus any snap remainder.
                    Vector core = new Vector( XOffset, YOffset );
                    Point stickyStart = Point.Add( m_mouseOrigin, core );
                    Vector deltaOffset = Point.Subtract( mousePos, stickyStart );
                    if( deltaOffset.Length > INACTIVE_SIZE )
                    {
                        m_moving = true;
                        m_oldCursor = Cursor;
                        Cursor = Cursors.SizeAll;
                    }
                }

                // Continuing the example, the mouse at (230, 110) gives offsets (200, 100).
                XOffset = mousePos.X - m_mouseOrigin.X;
                YOffset = mousePos.Y - m_mouseOrigin.Y;

                // A horizontally centred pane skips snapping on both axes. Otherwise each offset
                // passes through MathUtility.RoundTo with GridSize.
                if( SnapToGrid && HorizontalAlignment != HorizontalAlignment.Center )
                {
                    XOffset = MathUtility.RoundTo( XOffset, GridSize );
                    YOffset = MathUtility.RoundTo( YOffset, GridSize );
                }

                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if( m_readyToMove )
            {
                ReleaseMouseCapture();
                m_readyToMove = false;
                // The cursor is restored only if the drag passed the threshold and replaced it.
                if( m_moving )
                {
                    m_moving = false;
                    Cursor = m_oldCursor;
                }
            }
            base.OnMouseLeftButtonUp( e );
        }

        /// <summary>
        /// Works in on-screen units (the snapshot sizes already include ViewScale) and divides by
        /// ViewScale only when writing Height. Dragging up, a negative delta, makes the pane
        /// taller.
        /// </summary>
        private void AdjustTop( double mousePosY )
        {
            double adjustment = mousePosY - m_mouseOrigin.Y;
            // A centred pane grows on both sides, so the mouse delta counts twice for it to track
            // the grabbed edge.
            if( VerticalAlignment == VerticalAlignment.Center )
                adjustment *= 2;
            double newHeight = m_originalSize.Height - adjustment;
            if( SnapToGrid && VerticalAlignment != VerticalAlignment.Center )
            {
                double offsetModulus = 0;
                switch( VerticalAlignment )
                {
                    // For a top-aligned pane the bottom edge, at YOffset plus the scaled height,
                    // stays fixed. Its remainder against GridSize shifts the rounding so the
                    // moving top edge lands on the grid.
                    case VerticalAlignment.Top:
                        offsetModulus = ( YOffset + ActualHeight * ViewScale ) % GridSize;
                        break;
                    case VerticalAlignment.Bottom:
                        // For a bottom-aligned pane, the complement of the offset's remainder
                        // lines the grid up with the pinned bottom edge. A remainder of 0 stays 0
                        // instead of becoming a full GridSize.
                        offsetModulus = ( YOffset ) % GridSize;
                        offsetModulus = Math.Abs( offsetModulus );
                        if( offsetModulus != 0 )
                            offsetModulus = GridSize - offsetModulus;
                        break;
                    default:
                        break;
                }
                // The minimum is raised through MathUtility.CeilingTo with the same shift, so
                // snapping cannot go below the minimum height.
                newHeight = MathUtility.RoundTo( newHeight, GridSize, offsetModulus );
                newHeight = Math.Max( newHeight, MathUtility.CeilingTo( m_minSize.Height, GridSize, offsetModulus ) );
            }
            else
                newHeight = Math.Max( newHeight, m_minSize.Height );
            // The cap is the parent's full height as recorded by InitResize.
            newHeight = Math.Min( newHeight, m_maxSize.Height );
            Height = newHeight / ViewScale;
            // Measured against the snapshot rather than the last move event, so every move event
            // computes from the same starting state.
            adjustment = m_originalSize.Height - newHeight;
            // Only a top-aligned pane needs its offset moved to keep the bottom still. Shrinking a
            // 200-high pane to 170 adds 30 to YOffset. Bottom and centre alignment reposition
            // through layout.
            if( VerticalAlignment == VerticalAlignment.Top )
                YOffset = m_originalOffset.Y + adjustment;
        }

        /// <summary>
        /// Mirrors AdjustTop for the bottom edge. Dragging down makes the pane taller, and the snap
        /// shift is taken from whichever edge stays fixed.
        /// </summary>
        private void AdjustBottom( double mousePosY )
        {
            double adjustment = mousePosY - m_mouseOrigin.Y;
            if( VerticalAlignment == VerticalAlignment.Center )
                adjustment *= 2;
            double newHeight = m_originalSize.Height + adjustment;
            if( SnapToGrid && VerticalAlignment != VerticalAlignment.Center )
            {
                double offsetModulus = 0;
                switch( VerticalAlignment )
                {
                    case VerticalAlignment.Top:
                        // Top-aligned: the top edge is fixed at YOffset, so the complement of its
                        // remainder shifts the rounding onto the grid.
                        offsetModulus = YOffset % GridSize;
                        if( offsetModulus != 0 )
                            offsetModulus = GridSize - offsetModulus;
                        break;
                    case VerticalAlignment.Bottom:
                        // Bottom-aligned: the fixed reference is YOffset minus the scaled height,
                        // taken as an absolute remainder.
                        offsetModulus = ( YOffset - ActualHeight * ViewScale ) % GridSize;
                        offsetModulus = Math.Abs( offsetModulus );
                        break;
                    default:
                        break;
                }
                newHeight = MathUtility.RoundTo( newHeight, GridSize, offsetModulus );
                newHeight = Math.Max( newHeight, MathUtility.CeilingTo( m_minSize.Height, GridSize, offsetModulus ) );
            }
            else
                newHeight = Math.Max( newHeight, m_minSize.Height );
            newHeight = Math.Min( newHeight, m_maxSize.Height );
            Height = newHeight / ViewScale;

            adjustment = m_originalSize.Height - newHeight;
            // The layout pins a bottom-aligned pane's bottom edge, so YOffset moves by the growth
            // to let that edge follow the mouse. Growing by 40 adds 40 to YOffset.
            if( VerticalAlignment == VerticalAlignment.Bottom )
                YOffset = m_originalOffset.Y - adjustment;
        }

        /// <summary>
        /// The horizontal twin of AdjustTop. Dragging left makes the pane wider, and for a
        /// left-aligned pane XOffset moves so the right edge stays still.
        /// </summary>
        private void AdjustLeft( double mousePosX )
        {
            double adjustment = mousePosX - m_mouseOrigin.X;
            if( HorizontalAlignment == HorizontalAlignment.Center )
                adjustment *= 2;
            double newWidth = m_originalSize.Width - adjustment;
            if( SnapToGrid && HorizontalAlignment != HorizontalAlignment.Center )
            {
                double offsetModulus = 0;
                switch( HorizontalAlignment )
                {
                    case HorizontalAlignment.Left:
                        // Left-aligned: the fixed right edge is XOffset plus the scaled width.
                        offsetModulus = ( XOffset + ActualWidth * ViewScale ) % GridSize;
                        break;
                    case HorizontalAlignment.Right:
                        offsetModulus = ( XOffset ) % GridSize;
                        offsetModulus = Math.Abs( offsetModulus );
                        if( offsetModulus != 0 )
                            offsetModulus = GridSize - offsetModulus;
                        break;
                    default:
                        break;
                }
                newWidth = MathUtility.RoundTo( newWidth, GridSize, offsetModulus );
                newWidth = Math.Max( newWidth, MathUtility.CeilingTo( m_minSize.Width, GridSize, offsetModulus ) );
            }
            else
                newWidth = Math.Max( newWidth, m_minSize.Width );
            newWidth = Math.Min( newWidth, m_maxSize.Width );
            Width = newWidth / ViewScale;
            adjustment = m_originalSize.Width - newWidth;
            // Shrinking a left-aligned pane from 300 to 260 wide adds 40 to XOffset.
            if( HorizontalAlignment == HorizontalAlignment.Left )
                XOffset = m_originalOffset.X + adjustment;
        }

        /// <summary>
        /// The horizontal twin of AdjustBottom. Dragging right makes the pane wider, and a
        /// right-aligned pane moves its offset to follow.
        /// </summary>
        private void AdjustRight( double mousePosX )
        {
            double adjustment = mousePosX - m_mouseOrigin.X;
            if( HorizontalAlignment == HorizontalAlignment.Center )
                adjustment *= 2;
            double newWidth = m_originalSize.Width + adjustment;
            if( SnapToGrid && HorizontalAlignment != HorizontalAlignment.Center )
            {
                double offsetModulus = 0;
                switch( HorizontalAlignment )
                {
                    case HorizontalAlignment.Left:
                        // Left-aligned: the fixed left edge is XOffset, and the complement of its
                        // remainder aligns the moving right edge.
                        offsetModulus = ( XOffset ) % GridSize;
                        if( offsetModulus != 0 )
                            offsetModulus = GridSize - offsetModulus;
                        break;
                    case HorizontalAlignment.Right:
                        offsetModulus = ( XOffset - ActualWidth * ViewScale ) % GridSize;
                        offsetModulus = Math.Abs( offsetModulus );
                        break;
                    default:
                        break;
                }
                newWidth = MathUtility.RoundTo( newWidth, GridSize, offsetModulus );
                newWidth = Math.Max( newWidth, MathUtility.CeilingTo( m_minSize.Width, GridSize, offsetModulus ) );
            }
            else
                newWidth = Math.Max( newWidth, m_minSize.Width );
            newWidth = Math.Min( newWidth, m_maxSize.Width );
            Width = newWidth / ViewScale;

            adjustment = m_originalSize.Width - newWidth;
            // Right alignment pins the right edge through layout, so XOffset has to follow the
            // growth.
            if( HorizontalAlignment == HorizontalAlignment.Right )
                XOffset = m_originalOffset.X - adjustment;
        }

        #region Resize Events

        /// <summary>
        /// Capture goes to the grip itself, so its own MouseMove handler keeps firing even when the
        /// mouse leaves it. The main window is the coordinate space for the whole resize.
        /// </summary>
        private void Resize_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if( CanResize && m_open && !HasModalChild )
            {
                UIElement element = sender as UIElement;
                if( element != null && element.CaptureMouse() )
                {
                    InitResize( e.GetPosition( Application.Current.MainWindow ) );
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Everything that later adjustments compare against is captured once here. Sizes are in
        /// scaled units, and the maximum is the parent's size.
        /// </summary>
        private void InitResize( Point mousePos )
        {
            m_mouseOrigin = mousePos;
            m_originalOffset = new Vector( XOffset, YOffset );
            m_originalSize = new Size( ActualWidth * ViewScale, ActualHeight * ViewScale );
            // The minimum height combines MinHeight (header or chrome) with MinContentHeight. For
            // example, (30 + 100) × 1.5 = 195 at scale 1.5.
            m_minSize = new Size( MinWidth * ViewScale, ( MinHeight + MinContentHeight ) * ViewScale );
            double width = (double)Parent.GetValue( FrameworkElement.ActualWidthProperty );
            double height = (double)Parent.GetValue( FrameworkElement.ActualHeightProperty );
            m_maxSize = new Size( width, height );
            m_resizing = true;
        }

        /// <summary>
        /// The edge and corner handlers act only between a grip press and its release. Corner
        /// handlers call one vertical and one horizontal adjuster, which touch separate axes, so
        /// their order does not matter.
        /// </summary>
        private void Bottom_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustBottom( mousePos.Y );
                e.Handled = true;
            }
        }

        private void BottomLeft_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustBottom( mousePos.Y );
                AdjustLeft( mousePos.X );
                e.Handled = true;
            }
        }

        private void BottomRight_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustBottom( mousePos.Y );
                AdjustRight( mousePos.X );
                e.Handled = true;
            }
        }

        private void Left_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustLeft( mousePos.X );
                e.Handled = true;
            }
        }

        private void Right_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustRight( mousePos.X );
                e.Handled = true;
            }
        }

        private void TopLeft_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustTop( mousePos.Y );
                AdjustLeft( mousePos.X );
                e.Handled = true;
            }
        }

        private void TopRight_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustTop( mousePos.Y );
                AdjustRight( mousePos.X );
                e.Handled = true;
            }
        }

        private void Top_MouseMove( object sender, MouseEventArgs e )
        {
            if( m_resizing )
            {
                Point mousePos = e.GetPosition( Application.Current.MainWindow );
                AdjustTop( mousePos.Y );
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the resize and releases capture from the grip that took it.
        /// </summary>
        private void Resize_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if( m_resizing )
            {
                m_resizing = false;
                e.Handled = true;

                UIElement element = sender as UIElement;
                if( element != null )
                    element.ReleaseMouseCapture();
            }
        }

        #endregion

        #endregion

        #region Auto Resizing

        /// <summary>
        /// Adds a framework element a child of this pane that will adjust its width by the amount this pane changed
        /// (if possible). This assumes the width of the control is non-NaN.
        /// </summary>
        /// <param name="control"></param>
        public void SubscribeWidthAdjust( FrameworkElement control )
        {
            // An element's Width must be explicit for the change to land. A NaN Width stays NaN
            // because Math.Max passes NaN through.
            m_widthSubscribers.Add( control );
        }

        public void UnsubscribeWidthAdjust( FrameworkElement control )
        {
            // Removes one occurrence. An element added twice has to be removed twice.
            m_widthSubscribers.Remove( control );
        }

        /// <summary>
        /// Adds a framework element a child of this pane that will adjust its height by the amount this pane changed
        /// (if possible). This assumes the width of the control is non-NaN.
        /// </summary>
        /// <param name="control"></param>
        public void SubscribeHeightAdjust( FrameworkElement control )
        {
            m_heightSubscrbers.Add( control );
        }

        public void UnsubscribeHeightAdjust( FrameworkElement control )
        {
            m_heightSubscrbers.Remove( control );
        }

        /// <summary>
        /// Adds a framework element a child of this pane that will adjust its size by the amount this pane changed
        /// (if possible). This assumes the width of the control is non-NaN.
        /// </summary>
        /// <param name="control"></param>
        public void SubscribeWidthHeightAdjust( FrameworkElement control )
        {
            SubscribeWidthAdjust( control );
            SubscribeHeightAdjust( control );
        }

        public void UnsubscribeWidthHeightAdjust( FrameworkElement control )
        {
            UnsubscribeWidthAdjust( control );
            UnsubscribeHeightAdjust( control );
        }

        /// <summary>
        /// Changes are forwarded only when the pane's own Width or Height is explicit. Growing the
        /// pane from 400 to 450 wide takes a 300-wide subscriber to 350.
        /// </summary>
        private void ContentControl_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            if( e.WidthChanged && !double.IsNaN( Width ) )
            {
                double delta = e.NewSize.Width - e.PreviousSize.Width;
                foreach( FrameworkElement element in m_widthSubscribers )
                {
                    // A shrink larger than the element, such as −400 on 300, is clamped to 0.
                    element.Width = Math.Max( 0, element.Width + delta );
                }
            }
            if( e.HeightChanged && !double.IsNaN( Height ) )
            {
                double delta = e.NewSize.Height - e.PreviousSize.Height;
                foreach( FrameworkElement element in m_heightSubscrbers )
                {
                    // Width and height are clamped at 0, because a negative size would throw.
                    element.Height = Math.Max( 0, element.Height + delta );
                }
            }
        }

        #endregion 

        /// <summary>
        /// Marks this pane as having a modal child (pane). The child's Closed event must raise a ClearModal event on this 
        /// pane.
        /// </summary>
        /// <param name="modalPane">The pane that should be considered modal.</param>
        public bool OpenModalChild( ViewPane modalPane )
        {
            // Returns false and leaves the current modal child in place when one is already open.
            if( !HasModalChild )
            {
                m_modalChild = modalPane;
                // The handler is attached directly to the child, so it still runs after the child
                // is removed from its panel.
                modalPane.Closed += new RoutedEventHandler( modalPane_Closed );
                SetModal();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs when the modal child closes. It removes the overlay and the activation redirect,
        /// then drops the child so the pane accepts input again.
        /// </summary>
        void modalPane_Closed( object sender, RoutedEventArgs e )
        {
            ClearModal();
            m_modalChild.Closed -= new RoutedEventHandler( modalPane_Closed );
            m_modalChild = null;
        }

        /// <summary>
        /// Shows the blocking overlay if the template has one and redirects any later activation of
        /// this pane to the child.
        /// </summary>
        private void SetModal()
        {
            if( m_disabled != null )
                m_disabled.Visibility = System.Windows.Visibility.Visible;
            Activated += new RoutedEventHandler( this_Activated );
        }

        void this_Activated( object sender, RoutedEventArgs e )
        {
            // While the child is fading out, activation is left on this pane rather than sent to
            // the closing child.
            if( !m_modalChild.IsClosing )
            {
                // Clearing Active here raises Deactivated right after Activated, and focus moves
                // on to the child.
                Active = false;
                m_modalChild.Active = true;
            }
        }

        private void ClearModal()
        {
            Activated -= new RoutedEventHandler( this_Activated );
            // Hidden, rather than Collapsed, keeps the overlay's layout space while it is not
            // shown.
            if( m_disabled != null )
                m_disabled.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Reads the assembly-qualified name that Export writes. A name that cannot be resolved
        /// throws, and a ContentDetails without a Type attribute fails on the null attribute.
        /// Returns null when there is no ContentDetails child.
        /// </summary>
        public static Type GetContentType( System.Xml.XmlNode node )
        {
            XmlNode contentDetails = node.SelectSingleNode( "child::ContentDetails" );
            if( contentDetails != null )
            {
                return Type.GetType( contentDetails.Attributes.GetNamedItem( "Type" ).Value, true );
            }
            return null;
        }

        public static XmlElement GetContentDetails( System.Xml.XmlNode node )
        {
            XmlNode content = node.SelectSingleNode( "child::ContentDetails" );
            // Export appends KeyContent first and the content's own export after it, so the last
            // child is the content's data. If only KeyContent is present, null is returned.
            if( content != null && content.LastChild != null && !content.LastChild.Name.Equals( "KeyContent" ) )
            {
                return content.LastChild as XmlElement;
            }
            return null;
        }

        #region Conversion

        public XmlElement Export( XmlDocument doc )
        {
            // Invariant culture keeps numbers such as 1.5 readable by Import regardless of the
            // current locale.
            IFormatProvider format = CultureInfo.InvariantCulture;
            if( !Serialize )
                throw new InvalidOperationException( "Attempted to serialize a view pane marked as unserializable." );
            XmlElement toReturn = doc.CreateElement( "ViewPane" );
            toReturn.SetAttribute( "Title", Title );
            if( Icon != null )
            {
                // Import turns this string back into a BitmapImage through a Uri.
                toReturn.SetAttribute( "Icon", Icon.ToString( format ) );
                toReturn.SetAttribute( "IconWidth", IconWidth.ToString( format ) );
                toReturn.SetAttribute( "IconHeight", IconHeight.ToString( format ) );
                Thickness iconMargin = IconMargin;
                toReturn.SetAttribute( "IconMarginTop", iconMargin.Top.ToString( format ) );
                toReturn.SetAttribute( "IconMarginRight", iconMargin.Right.ToString( format ) );
                toReturn.SetAttribute( "IconMarginBottom", iconMargin.Bottom.ToString( format ) );
                toReturn.SetAttribute( "IconMarginLeft", iconMargin.Left.ToString( format ) );
            }
            toReturn.SetAttribute( "HorizontalAlignment", HorizontalAlignment.ToString() );
            toReturn.SetAttribute( "VerticalAlignment", VerticalAlignment.ToString() );
            // Auto Width is written as the invariant "NaN", which double.Parse reads back as NaN.
            toReturn.SetAttribute( "Width", Width.ToString( format ) );
            // A rolled-up pane writes the height it would unroll to, or NaN when it was
            // auto-sized, never the collapsed height.
            if( m_open )
                toReturn.SetAttribute( "Height", Height.ToString( format ) );
            else if( m_autoSize )
                toReturn.SetAttribute( "Height", double.NaN.ToString( format ) );
            else
                toReturn.SetAttribute( "Height", m_openHeight.ToString( format ) );
            toReturn.SetAttribute( "Layer", Layer.ToString( format ) );
            // Written from m_open, so during an animation it records the state the pane is heading
            // to.
            toReturn.SetAttribute( "RolledUp", ( !m_open ).ToString() );
            toReturn.SetAttribute( "ShowHeader", ShowHeader.ToString() );
            toReturn.SetAttribute( "CanResize", CanResize.ToString() );
            toReturn.SetAttribute( "CanMove", CanMove.ToString() );
            toReturn.SetAttribute( "AllowRollUp", AllowRollUp.ToString() );
            toReturn.SetAttribute( "AllowClose", AllowClose.ToString() );
            toReturn.SetAttribute( "MinContentHeight", MinContentHeight.ToString( format ) );
            toReturn.SetAttribute( "ViewScale", ViewScale.ToString( format ) );
            toReturn.SetAttribute( "XOffset", XOffset.ToString( format ) );
            toReturn.SetAttribute( "YOffset", YOffset.ToString( format ) );

            // Margin goes in a child element rather than attributes. Import requires this element.
            XmlElement margin = doc.CreateElement( "Margin" );
            margin.SetAttribute( "Left", this.Margin.Left.ToString( format ) );
            margin.SetAttribute( "Top", this.Margin.Top.ToString( format ) );
            margin.SetAttribute( "Right", this.Margin.Right.ToString( format ) );
            margin.SetAttribute( "Bottom", this.Margin.Bottom.ToString( format ) );
            toReturn.AppendChild( margin );

            object content = Content;
            if( content != null )
            {
                XmlElement contentDetails = doc.CreateElement( "ContentDetails" );
                Type contentType = content.GetType();
                // The assembly-qualified name lets Import and GetContentType load the type through
                // Type.GetType.
                contentDetails.SetAttribute( "Type", contentType.AssemblyQualifiedName );

                // Key content is appended before the content's own export, so GetContentDetails
                // and Import find the export as the last child.
                IKeyContent keyContent = content as IKeyContent;
                if( keyContent != null )
                {
                    contentDetails.AppendChild( KeyContentUtility.ExportKeyContent( doc, keyContent ) );
                }

                IXMLExportable export = content as IXMLExportable;
                if( export != null )
                {
                    contentDetails.AppendChild( export.Export( doc ) );
                }

                toReturn.AppendChild( contentDetails );
            }

            return toReturn;
        }

        /// <summary>
        /// Any parse or lookup failure is rethrown as an XmlException with the original as the
        /// inner exception. Required attributes and the Margin element throw when missing. Icon
        /// settings, MinContentHeight (defaulting to 0) and ViewScale are optional.
        /// </summary>
        public void Import( XmlElement elem )
        {
            try
            {
                IFormatProvider format = CultureInfo.InvariantCulture;
                Title = elem.GetAttribute( "Title" );
                if( elem.HasAttribute( "Icon" ) )
                {
                    // Icon size and margin are only read when an Icon attribute exists, matching
                    // Export, which writes them only with an icon.
                    Icon = new BitmapImage( new Uri( elem.GetAttribute( "Icon" ) ) );
                    if( elem.HasAttribute( "IconWidth" ) )
                        IconWidth = double.Parse( elem.GetAttribute( "IconWidth" ), format );
                    if( elem.HasAttribute( "IconHeight" ) )
                        IconHeight = double.Parse( elem.GetAttribute( "IconHeight" ), format );
                    Thickness iconMargin = new Thickness( 0 );
                    if( elem.HasAttribute( "IconMarginTop" ) )
                        iconMargin.Top = double.Parse( elem.GetAttribute( "IconMarginTop" ), format );
                    if( elem.HasAttribute( "IconMarginRight" ) )
                        iconMargin.Right = double.Parse( elem.GetAttribute( "IconMarginRight" ), format );
                    if( elem.HasAttribute( "IconMarginBottom" ) )
                        iconMargin.Bottom = double.Parse( elem.GetAttribute( "IconMarginBottom" ), format );
                    if( elem.HasAttribute( "IconMarginLeft" ) )
                        iconMargin.Left = double.Parse( elem.GetAttribute( "IconMarginLeft" ), format );
                    IconMargin = iconMargin;
                }
                // Enum.Parse needs the exact member name that Export writes, such as Left or
                // Stretch.
                HorizontalAlignment = (HorizontalAlignment)Enum.Parse( typeof( HorizontalAlignment ), elem.GetAttribute( "HorizontalAlignment" ) );
                VerticalAlignment = (VerticalAlignment)Enum.Parse( typeof( VerticalAlignment ), elem.GetAttribute( "VerticalAlignment" ) );
                Width = double.Parse( elem.GetAttribute( "Width" ), format );
                // Height may be NaN, which restores an auto-sized pane.
                Height = double.Parse( elem.GetAttribute( "Height" ), format );
                Layer = int.Parse( elem.GetAttribute( "Layer" ), format );
                // Parsed now but only applied after loading, because Minimize does nothing until
                // the pane is loaded.
                bool rolledUp = bool.Parse( elem.GetAttribute( "RolledUp" ) );
                ShowHeader = bool.Parse( elem.GetAttribute( "ShowHeader" ) );
                CanResize = bool.Parse( elem.GetAttribute( "CanResize" ) );
                CanMove = bool.Parse( elem.GetAttribute( "CanMove" ) );
                // On a loaded pane with no content holder, importing true throws here and ends up
                // as an XmlException.
                AllowRollUp = bool.Parse( elem.GetAttribute( "AllowRollUp" ) );
                AllowClose = bool.Parse( elem.GetAttribute( "AllowClose" ) );
                if( elem.HasAttribute( "MinContentHeight" ) )
                    MinContentHeight = double.Parse( elem.GetAttribute( "MinContentHeight" ), format );
                else
                    MinContentHeight = 0;
                // A missing ViewScale leaves the current scale untouched.
                if( elem.HasAttribute( "ViewScale" ) )
                    ViewScale = double.Parse( elem.GetAttribute( "ViewScale" ), format );
                XOffset = double.Parse( elem.GetAttribute( "XOffset" ), format );
                YOffset = double.Parse( elem.GetAttribute( "YOffset" ), format );

                // A missing Margin element leaves this null, and the next line throws, which is
                // wrapped below.
                XmlElement margin = elem.SelectSingleNode( "child::Margin" ) as XmlElement;
                double left = double.Parse( margin.GetAttribute( "Left" ), format );
                double top = double.Parse( margin.GetAttribute( "Top" ), format );
                double right = double.Parse( margin.GetAttribute( "Right" ), format );
                double bottom = double.Parse( margin.GetAttribute( "Bottom" ), format );
                this.Margin = new Thickness( left, top, right, bottom );

                XmlElement contentDetails = elem.SelectSingleNode( "child::ContentDetails" ) as XmlElement;
                if( contentDetails != null )
                {
                    // The content type must have a public parameterless constructor. Without one
                    // GetConstructor returns null and the Invoke call fails.
                    Type contentType = Type.GetType( contentDetails.GetAttribute( "Type" ), true );
                    ConstructorInfo constructor = contentType.GetConstructor( new Type[] { } );
                    Content = constructor.Invoke( new object[] { } );
                    IXMLConvertable convert = Content as IXMLConvertable;
                    if( convert != null )
                    {
                        // The last child of ContentDetails goes to the new content's Import. Key
                        // content is not restored here.
                        convert.Import( contentDetails.LastChild as XmlElement );
                    }
                }

                // Roll-up is postponed to the Loaded event, when the template and storyboards are
                // ready.
                if( rolledUp )
                {
                    Loaded += new RoutedEventHandler( DelayMinimize );
                }

            }
            catch( Exception exc )
            {
                throw new XmlException( "An error occured while parsing xml in ViewPane.Import(XmlElement).", exc );
            }
        }

        /// <summary>
        /// A one-shot Loaded handler that applies an imported rolled-up state.
        /// </summary>
        private void DelayMinimize( object sender, RoutedEventArgs args )
        {
            // Detached first so it runs only once. A new delegate for the same method and target
            // compares equal to the one added, so it removes it.
            Loaded -= new RoutedEventHandler( DelayMinimize );
            Minimize();
        }

        #endregion
    }
}
