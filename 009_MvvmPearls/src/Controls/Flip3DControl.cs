/*
 * Shows a front and a back element and flips between them with a 3D rotation. The control's single
 * visual child is a Grid loaded from XAML. That Grid holds two ContentControls that show the live
 * elements and a Viewport3D whose rectangle model is painted with VisualBrushes of the same
 * elements. Changing ShowFront after initialization either swaps the containers' visibility
 * directly, or hides both containers, shows the viewport and animates the model's rotation angle,
 * then reveals the target container when the storyboard completes. Every render size change
 * resizes the mesh and moves the camera so the rectangle exactly fills the viewport. The fields
 * are only built in OnInitialized, so the property callbacks do nothing before then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using SELLELIN.Tools;
using Point = System.Windows.Point;

namespace MvvmPearls.Controls {
    /// <summary>
    /// Element content written between the control's tags in XAML is assigned to Front.
    /// </summary>
    [ContentProperty("Front")]
    public class Flip3DControl : FrameworkElement {
        /// <summary>
        /// The change callback rebinds the brush and container only once the control is
        /// initialized; before that, OnInitialized applies whatever value was set.
        /// </summary>
        public static readonly DependencyProperty FrontProperty 
            = DependencyProperty.Register("Front", typeof (UIElement), typeof (Flip3DControl),
                                          new FrameworkPropertyMetadata(default(UIElement),
                                                                        FrameworkPropertyMetadataOptions.
                                                                            AffectsArrange, OnFrontChanged));
        public static readonly DependencyProperty BackProperty 
            = DependencyProperty.Register("Back", typeof (UIElement), typeof (Flip3DControl),
                                          new FrameworkPropertyMetadata(default(UIElement),
                                                                        FrameworkPropertyMetadataOptions.
                                                                            AffectsArrange, OnBackChanged));
        /// <summary>
        /// Defaults to true; a change after initialization triggers a flip toward the new side.
        /// </summary>
        public static readonly DependencyProperty ShowFrontProperty 
            = DependencyProperty.Register("ShowFront", typeof (bool), typeof (Flip3DControl), new UIPropertyMetadata(true, OnShowFrontChanged));
        public static readonly DependencyProperty AnimateTransitionProperty 
            = DependencyProperty.Register("AnimateTransition", typeof(bool), typeof(Flip3DControl), new UIPropertyMetadata(true));
        public static readonly DependencyProperty FlipRightProperty 
            = DependencyProperty.Register("FlipRight", typeof(bool), typeof(Flip3DControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Each flip animation lasts this long, 400 ms by default.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = 
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(Flip3DControl), new UIPropertyMetadata(TimeSpan.FromMilliseconds(400)));

        static Flip3DControl() {
            ClipToBoundsProperty.OverrideMetadata(typeof(Flip3DControl), new PropertyMetadata(false));
        }

        public UIElement Front {
            get { return (UIElement)GetValue(FrontProperty); }
            set { SetValue(FrontProperty, value); }
        }

        private static void OnFrontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var control = d as Flip3DControl;
            // Before initialization the containers and mesh fields are still null, so the work is
            // left to OnInitialized.
            if (control.IsInitialized) {
                control.InitFront();
            }
        }

        public UIElement Back {
            get { return (UIElement)GetValue(BackProperty); }
            set { SetValue(BackProperty, value); }
        }

        private static void OnBackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var control = d as Flip3DControl;
            if (control.IsInitialized) {
                control.InitBack();
            }
        }

        public bool ShowFront {
            get { return (bool)GetValue(ShowFrontProperty); }
            set { SetValue(ShowFrontProperty, value); }
        }

        private static void OnShowFrontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var control = d as Flip3DControl;
            var showFront = (bool)e.NewValue;
            
            // Before initialization there is nothing to flip; BuildVisualTree reads ShowFront
            // instead to pick the starting side.
            if (control.IsInitialized) {
                if (showFront)
                    control.FlipToFront();
                else
                    control.FlipToBack();
            }
        }

        public bool AnimateTransition {
            get { return (bool)GetValue(AnimateTransitionProperty); }
            set { SetValue(AnimateTransitionProperty, value); }
        }

        public bool FlipRight {
            get { return (bool)GetValue(FlipRightProperty); }
            set { SetValue(FlipRightProperty, value); }
        }

        public TimeSpan Duration {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// All five fields stay null until BuildVisualTree runs in OnInitialized.
        /// </summary>
        private Panel m_root;
        private Viewport3D m_viewport;
        private ModelUIElement3D m_meshModel;
        private ContentControl m_frontChildContainer;
        private ContentControl m_backChildContainer;

        /// <summary>
        /// The tree must exist before InitFront and InitBack, which write into the mesh materials
        /// and containers it provides.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            BuildVisualTree();
            AddVisualChild(m_root);
            InitFront();
            InitBack();
            base.OnInitialized(e);
        }

        private void BuildVisualTree() {
            m_root = Application.LoadComponent(new Uri("/MvvmPearls;component/Controls/Flip3DControl.xaml", UriKind.Relative)) as Grid;
            m_viewport = m_root.FindName("Viewport") as Viewport3D;
            // Expects the viewport's first child to be a ContainerUIElement3D whose first child is
            // the model. The storyboard's PropertyPath walks the same route.
            m_meshModel = (m_viewport.Children[0] as ContainerUIElement3D).Children[0] as ModelUIElement3D;
            m_frontChildContainer = m_root.FindName("FrontChildContainer") as ContentControl;
            m_backChildContainer = m_root.FindName("BackChildContainer") as ContentControl;

            // Starting on the back side only swaps the containers; the viewport keeps the
            // visibility and angle set in the XAML.
            if (!ShowFront) {
                m_frontChildContainer.Visibility = Visibility.Hidden;
                m_backChildContainer.Visibility = Visibility.Visible;
            }
        }

        private void InitFront() {
            // The same element feeds both the brush on the 3D front face and the front container,
            // so the animated face mirrors the live content.
            var brush = new VisualBrush(Front);
            ((DiffuseMaterial)((GeometryModel3D)m_meshModel.Model).Material).Brush = brush;
            m_frontChildContainer.Content = Front;
        }

        private void InitBack() {
            var brush = new VisualBrush(Back);
            var transform = new TransformGroup();
            // The back material is seen from behind, so the brush is mirrored horizontally. ScaleX
            // -1 maps relative x in [0,1] to [-1,0], and translating by 1 brings it back. For
            // example, 0.2 becomes -0.2 and then 0.8, so the content reads correctly after a
            // 180-degree turn.
            transform.Children.Add(new ScaleTransform { ScaleX = -1 });
            transform.Children.Add(new TranslateTransform { X = 1 });
            brush.RelativeTransform = transform;
            ((DiffuseMaterial)((GeometryModel3D)m_meshModel.Model).BackMaterial).Brush = brush;
            m_backChildContainer.Content = Back;
        }

        private void AdjustViewport3D() {
            PositionCamera();
            AdjustMeshModel();
        }

        private void AdjustMeshModel() {
            // For a 400x200 element the aspect is 2. This is double division, so a zero height
            // gives infinity rather than an exception.
            double aspect = ActualWidth / ActualHeight;
            var positions = new Point3DCollection();

            // A rectangle centred at the origin in the z=0 plane, 1 unit high and aspect units
            // wide. For aspect 2 the corners run from x=-1 to 1 and from y=-0.5 to 0.5, listed
            // top-left, top-right, bottom-right, bottom-left.
            positions.Add(new Point3D(-aspect / 2, 0.5, 0));
            positions.Add(new Point3D(aspect / 2, 0.5, 0));
            positions.Add(new Point3D(aspect / 2, -0.5, 0));
            positions.Add(new Point3D(-aspect / 2, -0.5, 0));

            var model = m_meshModel.Model as GeometryModel3D;
            var geometry = model.Geometry as MeshGeometry3D;
            geometry.Positions = positions;
        }

        private void PositionCamera() {
            var camera = m_viewport.Camera as PerspectiveCamera;
            double aspect = ActualWidth / ActualHeight;
            // WPF's FieldOfView is horizontal, so placing the camera at half-width divided by
            // tan(fov/2) makes the rectangle's width fill the view exactly. With a 90-degree field
            // of view and aspect 2: 1 / tan(45°) = 1.
            double distance = aspect / (2 * Math.Tan(MathUtility.ToRadians(camera.FieldOfView / 2)));
            camera.Position = new Point3D(0, 0, distance);
        }

        private void FlipToFront() {
            if (AnimateTransition) {
                // Both containers are hidden so that only the rotating 3D projection is visible
                // during the turn.
                m_frontChildContainer.Visibility = Visibility.Hidden;
                m_backChildContainer.Visibility = Visibility.Hidden;
                m_viewport.Visibility = Visibility.Visible;

                var stb = PrepareStoryboard();
                // A fresh storyboard is built for every flip, and its Completed handler reveals
                // the target side.
                stb.Completed += OnFlipToFrontCompleted;
                stb.Begin(m_viewport);
            }
            else {
                m_backChildContainer.Visibility = Visibility.Hidden;
                m_frontChildContainer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs once the rotation has finished: the live front replaces the 3D picture.
        /// </summary>
        private void OnFlipToFrontCompleted(object sender, EventArgs args) {
            m_frontChildContainer.Visibility = Visibility.Visible;
            m_viewport.Visibility = Visibility.Hidden;
        }

        private void FlipToBack() {
            if (AnimateTransition) {
                m_frontChildContainer.Visibility = Visibility.Hidden;
                m_backChildContainer.Visibility = Visibility.Hidden;
                m_viewport.Visibility = Visibility.Visible;

                var stb = PrepareStoryboard();
                stb.Completed += OnFlipToBackCompleted;
                stb.Begin(m_viewport);
            }
            else {
                m_frontChildContainer.Visibility = Visibility.Hidden;
                m_backChildContainer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs once the rotation has finished: the live back replaces the 3D picture.
        /// </summary>
        private void OnFlipToBackCompleted(object sender, EventArgs args) {
            m_backChildContainer.Visibility = Visibility.Visible;
            m_viewport.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ShowFront already holds the new value here. Front maps to 0 degrees; back maps to 180,
        /// or to -180 when FlipRight is false. The animation has no From value, so it starts from
        /// the current angle, even in the middle of a flip.
        /// </summary>
        private Storyboard PrepareStoryboard() {
            double toValue;
            if (ShowFront) {
                toValue = 0;
            } else {
                toValue = FlipRight ? 180 : -180;
            }

            var animation = new DoubleAnimation(toValue, new Duration(Duration));
            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            // The path is resolved against m_viewport, the object the storyboard is begun on.
            var path = new PropertyPath("(Viewport3D.Children)[0].(ContainerUIElement3D.Children)[0].(ModelUIElement3D.Model).(GeometryModel3D.Transform).(RotateTransform3D.Rotation).(AxisAngleRotation3D.Angle)");
            Storyboard.SetTargetProperty(animation, path);
            return storyboard;
        }

        /// <summary>
        /// Layout is passed straight to the loaded Grid, which is the only visual child.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            m_root.Measure(availableSize);
            return m_root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            m_root.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// There is only one child, so the index is ignored, matching VisualChildrenCount of 1.
        /// </summary>
        protected override Visual GetVisualChild(int index) {
            return m_root;
        }

        /// <summary>
        /// The mesh and camera depend on ActualWidth and ActualHeight, so they are recomputed on
        /// every size change.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            AdjustViewport3D();
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override int VisualChildrenCount {
            get { return 1; }
        }
    }
}
