using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Control for a subnet in the embedded Subnets TreeView control.<br />
    /// Contains:<ul>
    ///  <li>Fadein/out animations for the network when it's selected</li>
    ///  <li>Fadein/out animations for the network when the mouse enters or leaves it</li>
    /// </ul>
    /// </summary>
    [LogTrace]
    public partial class SubnetControl
    {
        /// <summary>
        /// Depedency property used for action when subnet is selected
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SubnetControl), new FrameworkPropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// On select, the fade is forced to its end state before full opacity is set. On deselect,
        /// it fades to 0.5, or jumps there if the storyboard resource is missing.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var subnetControl = obj as SubnetControl;
            if (subnetControl != null)
            {
                var animation = subnetControl.FindResource("FadeNet") as Storyboard;
                if ((bool)args.NewValue)
                {
                    // Force completion of the storyboard (else it does weird stuff)
                    if (animation != null)
                        animation.SkipToFill(subnetControl);
                    subnetControl.Subnet_xaml.Opacity = 1;
                }
                else
                {
                    // Else reset it to smaller opac
                    if (animation != null)
                        animation.Begin(subnetControl);
                    else
                        subnetControl.Subnet_xaml.Opacity = 0.5;
                }
            }
        }

        public SubnetControl()
        {
            InitializeComponent();
        }

        #region Mouse enter/exit animations
        /// <summary>
        /// The opacity set at the end of each mouse storyboard keeps the local value in line with
        /// where the animation finished.
        /// </summary>
        private void MouseEnterNet_Completed(object sender, EventArgs e)
        {
            Subnet_xaml.Opacity = 1;
        }

        private void MouseLeaveNet_Completed(object sender, EventArgs e)
        {
            Subnet_xaml.Opacity = 0.5;
        }
        #endregion

        /// <summary>
        /// Only fades an unselected subnet, so a selected one stays fully visible after the mouse
        /// leaves.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsSelected)
            {
                (FindResource("FadeNet") as Storyboard).Begin(this);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
