/*
 * Renders one functoid parameter with a connect square on each side, of which only one pair is in
 * use. When RightToLeftMap is set, the input and output fields are repointed to input2 and
 * output2. Their visibility is then bound to CanInConnect and CanOutConnect on the current
 * DataContext; otherwise the second squares are hidden. Hit tests report the whole control as hit
 * near the parameter's connect square or over any child. GetInPoint and GetOutPoint give the
 * centre of the active squares in this control's coordinates. On a DataContext change the view
 * copies the map direction and registers itself on the view model.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for FunctoidParamView.xaml
    /// </summary>
    public partial class FunctoidParamView : UserControl, IConnectItemView
    {
        /// <summary>
        /// Margin around a connect square within which a point still counts as on it. For a 10-wide
        /// square, X from -8 to 18 in the square's coordinates passes.
        /// </summary>
        private const int HIT_OFFSET = 8;

        private bool rightToLeftMap = false;

        private bool m_hit;

        public FunctoidParamView()
        {
            InitializeComponent();
            // At construction RightToLeftMap is false, so these calls only hide input2 and
            // output2.
            SetInputVisibility();
            SetOutputVisibiltiy();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = e.NewValue as FunctoidParamVM;
            if (vm != null)
            {
                // Setting the property reruns both visibility methods, so a right-to-left map
                // swaps to the second squares here.
                RightToLeftMap = vm.RightToLeftMap;

                vm.View = this;
            }
        }

        public bool RightToLeftMap
        {
            get => rightToLeftMap;
            set
            {
                rightToLeftMap = value;
                SetInputVisibility();
                SetOutputVisibiltiy();
            }
        }

        public IConnectItem ConnectItem => DataContext as IConnectItem;

        public FunctoidParamVM ViewModel => DataContext as FunctoidParamVM;

        private void SetInputVisibility()
        {
            // After the swap, input refers to input2, so HitConnectSquare and GetInPoint use the
            // second square from then on. BooleanToVisibilityConverter shows the square when
            // CanInConnect is true and collapses it when false.
            if (RightToLeftMap)
            {
                input.Visibility = Visibility.Hidden;
                input = input2;

                Binding binding = new Binding();
                binding.Source = this.DataContext;
                binding.Path = new PropertyPath(nameof(FunctoidParamVM.CanInConnect));
                binding.Mode = BindingMode.OneWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                binding.Converter = new BooleanToVisibilityConverter();
                BindingOperations.SetBinding(input, VisibilityProperty, binding);
            }
            else
            {
                // Left to right, the primary input square keeps its XAML settings and only the
                // spare one is hidden.
                input2.Visibility = Visibility.Hidden;
            }
        }

        private void SetOutputVisibiltiy()
        {
            // Same swap as for the input side, driven by CanOutConnect, so GetOutPoint and hit
            // tests then use output2.
            if (RightToLeftMap)
            {
                output.Visibility = Visibility.Hidden;
                output = output2;

                Binding binding = new Binding();
                binding.Source = this.DataContext;
                binding.Path = new PropertyPath(nameof(FunctoidParamVM.CanOutConnect));
                binding.Mode = BindingMode.OneWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                binding.Converter = new BooleanToVisibilityConverter();
                BindingOperations.SetBinding(output, VisibilityProperty, binding);
            }
            else
            {
                output2.Visibility = Visibility.Hidden;
            }
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Reset on each test because the callback only ever sets the flag to true.
            m_hit = false;
            // The connect square is checked first, so its margin counts as a hit even where no
            // child is drawn.
            if(HitConnectSquare(hitTestParameters.HitPoint))
            {
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }

            for (int i = 0; i < this.VisualChildrenCount; i++)
            {
                // Children are tested one at a time. The callback stops at the first hit and the
                // loop returns as soon as the flag is set.
                VisualTreeHelper.HitTest(this.GetVisualChild(i), null,new HitTestResultCallback(PntHitTestResults), hitTestParameters);
                if (m_hit)
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
            }
            return null;
        }

        private HitTestResultBehavior PntHitTestResults(HitTestResult result)
        {
            if (result != null && result.VisualHit != null)
            {
                m_hit = true;
            }

            return HitTestResultBehavior.Stop;
        }

        public bool HitConnectSquare(Point mouse)
        {
            FrameworkElement side;
            // Input parameters are tested against the input square and all others against the
            // output square. On right-to-left maps these fields already point to input2 and
            // output2.
            if (this.ViewModel.InputParam)
            {
                side = input;
            }
            else
            {
                side = output;
            }

            // In the square's own coordinates the box runs from (0,0) to its actual size. For a
            // 12x12 square, a point at (-5, 6) passes because -5 ≥ -8.
            Point p = this.TranslatePoint(mouse, side);

            return p.X >= -HIT_OFFSET && p.X <= side.ActualWidth + HIT_OFFSET &&
                p.Y >= -HIT_OFFSET && p.Y <= side.ActualHeight + HIT_OFFSET;
        }

        public Point GetInPoint()
        {
            // The centre comes from the square's Width and Height and is translated into this
            // control's coordinates so connection lines can be drawn to it.
            return input.TranslatePoint(new Point(input.Width / 2, input.Height / 2), this);
        }

        public Point GetOutPoint()
        {
            return output.TranslatePoint(new Point(output.Width / 2, output.Height / 2), this);
        }

        public UIElement Me { get => this; }
    }
}
