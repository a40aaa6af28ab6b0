using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELLELIN.valreNo.valreNoManager.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// This view displays a single network subnet.
    /// </summary>
    public partial class SubnetView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SubnetView()
        {
            InitializeComponent();
            DataContextChanged += SubnetView_DataContextChanged;
        }

        /// <summary>
        /// This event is raised whenever the DataContext becomes available.
        /// </summary>
        private void SubnetView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unregister from previous model.
            SubnetViewModel prevVm = e.OldValue as SubnetViewModel;
            // Unhook the old model before hooking the new one, so a view reused for another subnet
            // reacts to only one model.
            if (prevVm != null)
            {
                prevVm.SelectionChanged -= ViewModel_SelectionChanged;
            }

            // The DataContext already holds the new value here, so ViewModel refers to the new
            // model.
            if (HasViewModel)
            {
                // Register to get changes from the view model.
                ViewModel.SelectionChanged += ViewModel_SelectionChanged;
            }
        }

        private void ViewModel_SelectionChanged(SubnetViewModel vm, bool selected)
        {
            // Get animations
            Storyboard fadeNetAnim = FindResource("FadeNet") as Storyboard;

            // Run the animation.
            if (selected)
            {
                // A selected subnet jumps the fade storyboard to its end rather than playing it,
                // then sets full opacity directly.
                if (fadeNetAnim != null)
                {
                    fadeNetAnim.SkipToFill(this);
                }

                // For some reason we can't animate the actual Subnet_xaml? odd.
                Subnet_xaml.Opacity = 1;
            }
            else
            {
                // Without the storyboard the faded level of 0.5 is set directly, matching the XAML
                // default.
                if (fadeNetAnim != null)
                {
                    fadeNetAnim.Begin(this);
                }
                else
                {
                    Subnet_xaml.Opacity = 0.5;
                }
            }      
        }

        /// <summary>
        /// Returns true if this view has a view model.
        /// </summary>
        public bool HasViewModel
        {
            get
            {
                return this.DataContext is SubnetViewModel;
            }
        }

        /// <summary>
        /// Returns the view model as a <see cref="SubnetViewModel"/>.
        /// </summary>
        public SubnetViewModel ViewModel
        {
            get
            {
                return this.DataContext as SubnetViewModel;
            }
        }

        /// <summary>
        /// Fix the opacity at 1 once the fade-in ends, so it does not depend on the animation's
        /// last value.
        /// </summary>
        private void MouseEnterNet_Completed(object sender, EventArgs e)
        {
            // Make sure we are at max opacity. Since View is different, view's opacity is set to different level 
            // to align with different opacity of subnets in other views.
            Subnet_xaml.Opacity = 1;          
        }

        /// <summary>
        /// Fix the opacity at the faded level of 0.5 once the fade-out ends.
        /// </summary>
        private void MouseLeaveNet_Completed(object sender, EventArgs e)
        {
            // Make sure we are at the faded opacity. Since View is different, view's opacity is set to different level 
            // to align with different opacity of subnets in other views.
            Subnet_xaml.Opacity = 0.5;       
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // A selected subnet keeps full opacity when the mouse leaves; only unselected ones
            // fade.
            if (this.HasViewModel && this.ViewModel.IsSelected == false)
            {
                var fadeNetAnim = (Storyboard)FindResource("FadeNet");
                fadeNetAnim.Begin(this);
            }
        }
    }
}
