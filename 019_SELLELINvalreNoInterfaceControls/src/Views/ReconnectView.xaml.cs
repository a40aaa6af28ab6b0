/*
 * Sets the disconnect button's caption from the reconnect view model whenever the DataContext
 * changes. The caption is "Cancel" while automatic reconnect is on and "Disconnect" otherwise.
 */
using System.Windows;
using System.Windows.Controls;

using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    public partial class ReconnectView : UserControl
    {
        //---------------
        // Constructor
        //---------------

        public ReconnectView()
        {
            InitializeComponent();
        }

        //--------------------
        // DataContextChanged
        //--------------------

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads DataContext directly rather than e.NewValue. If it is not a
            // ReconnectViewModel, the button keeps its previous caption. The caption is set only
            // here, so a later change to AutoReconnect does not update it.
            ReconnectViewModel vm = this.DataContext as ReconnectViewModel;
            if (vm != null)
            {
                if (vm.AutoReconnect)
                {
                    disconnectButton.Content = "Cancel";
                }
                else
                {
                    disconnectButton.Content = "Disconnect";
                }
            }
        }
    }
}
