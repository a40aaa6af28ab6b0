using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using log4net;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.valreNoManager.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// View for a single <see cref="NetworkRouteVM"/> object in <see cref="NetworkRoutingView"/>.
    /// </summary>
    public partial class NetworkRouteView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkRouteView()
        {
            InitializeComponent();
            DataContextChanged += NetworkRouteView_DataContextChanged;

            // Handle focus after this item is loaded.
            Loaded += NetworkRouteView_Loaded;
        }

        /// <summary>
        /// This event is raised whenever the DataContext becomes available.
        /// </summary>
        private void NetworkRouteView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unregister from previous model.
            NetworkRouteVM prevVm = e.OldValue as NetworkRouteVM;
            // Detach from the old model so a replaced route no longer drives this view's busy
            // overlay.
            if (prevVm != null)
            {
                prevVm.EditBehavior.InProgressChanged -= InProgressChanged;
            }

            // Register for new model.
            NetworkRouteVM curVm = e.NewValue as NetworkRouteVM;
            if (curVm != null)
            {
                curVm.EditBehavior.InProgressChanged += InProgressChanged;
            }
        }

        /// <summary>
        /// An edit of the route is in progress.
        /// We will display blocking while in a commit operation.
        /// </summary>
        /// <param name="obj">The <see cref="DataEditBehavior"/> instance.</param>
        /// <param name="inProgress">True if a commit operation is in progress.</param>
        private void InProgressChanged(object obj, bool inProgress)
        {
            // The sender is expected to be the route's edit behavior, whose parent is the
            // NetworkRouteVM bound here.
            DataEditBehavior behavior = obj as DataEditBehavior;
            if (inProgress)
            {
                // Get the edit model.
                NetworkRouteVM vm = behavior.Parent as NetworkRouteVM;

                // Only add, change and delete start blocking; any other edit type leaves the
                // overlay as it is, while the end of a commit always clears it.
                switch (vm.EditType)
                {
                    case EditRouteCommand.EditTypeEnum.Add:
                        busy.StartBlocking("Adding route...");
                        break;

                    case EditRouteCommand.EditTypeEnum.Change:
                        busy.StartBlocking("Changing route...");
                        break;

                    case EditRouteCommand.EditTypeEnum.Delete:
                        busy.StartBlocking("Deleting route...");
                        break;
                }
            }
            else
            {
                // Either finish or cancel.
                busy.StopBlocking();
            }
        }

        /// <summary>
        /// On loaded, set focus on the destination box or gateway box depending
        /// on the current mode.
        /// </summary>
        private void NetworkRouteView_Loaded(object sender, RoutedEventArgs e)
        {
            // The destination box is disabled when the destination cannot be edited, so focus
            // falls to the gateway, the first editable field.
            if (DestBox.IsEnabled)
            {
                DestBox.Focus();
            }
            else
            {
                GatewayBox.Focus();
            }
        }
    }
}
