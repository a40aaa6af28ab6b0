/*
 * Handles the map view's toolbar. The functoid button opens the toolbox through the app layout,
 * and the Debug toggle requests or clears debug output on the view model, whose completion event
 * sets the toggle back.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;


namespace SELLELIN.valreNo.ConfigTool.Mapper.View
{
    /// <summary>
    /// Interaction logic for UniDirMapView.xaml
    /// </summary>
    public partial class UniDirMapView
    {
        private void FunctoidBtn_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenFunctoidToolbox();
        }

        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM model = ViewModel;

            if (!model.ShowingDebug)
            {
                model.RequestDebug();
            }
        }

        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearDebug();
        }

        private void OnDebugComplete(object sender, DebugCompleteEventArgs e)
        {
            // A failed run unchecks the toggle, which raises Unchecked and so calls ClearDebug; a
            // successful run keeps the toggle checked.
            Debug.IsChecked = e.Success;
        }
    }


}
