using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Maps
{
    /// <summary>
    /// Interaction logic for MapSRView.xaml
    /// </summary>
    public partial class MapSRView : UserControl
    {
        /// <summary>
        /// Code-behind for the map search/replace panel; it mirrors the parameter panel handler for
        /// handler.
        /// </summary>
        public MapSRView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until a SearchReplaceModelBase is set as DataContext; any other DataContext type
        /// also yields null.
        /// </summary>
        public SearchReplaceModelBase ViewModel
        {
            get { return DataContext as SearchReplaceModelBase; }
        }

        /// <summary>
        /// True while an UpdateSearchText call is queued, so a burst of keystrokes queues only one
        /// update.
        /// </summary>
        private bool m_processingSearch = false;
        private void ReplaceBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Handle enter key results from search box.  Also all new searches should re-build our list of references.
            if (!m_processingSearch)
            {
                m_processingSearch = true;
                //This looks strange, but it allows us to update the VM after the opportunity for the
                // WPF binding to force the incremental input string and then send only the final string
                // to the VM.  This means that we dont have to set the update trigger to LOST FOCUS in the binding
                // and changes cascade downwards alot faster than otherwise.
                this.Dispatcher.BeginInvoke(new Action(UpdateSearchText), DispatcherPriority.Background);
            }
        }

        private void UpdateSearchText()
        {
            //Update the VM after the opportunity for the
            // WPF binding to force the incremental input string and then send only the final string
            // to the VM.  This means that we dont have to set the update trigger to LOST FOCUS in the binding
            // and changes cascade downwards alot faster than otherwise.
            if (ViewModel != null)
            {
                ViewModel.SearchText = ReplaceBox.Text;
            }
            // Cleared only after the VM has the text, so the next keystroke queues a fresh update
            // instead of being dropped.
            m_processingSearch = false;
        }

        /// <summary>
        /// Separate flag from m_processingSearch so the search and replace boxes never block each
        /// other.
        /// </summary>
        private bool m_procReplace = false;
        private void WithBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Handle enter key results from search box.  Also all new searches should re-build our list of references.
            if (!m_procReplace)
            {
                m_procReplace = true;
                //This looks strange, but it allows us to update the VM after the opportunity for the
                // WPF binding to force the incremental input string and then send only the final string
                // to the VM.  This means that we dont have to set the update trigger to LOST FOCUS in the binding
                // and changes cascade downwards alot faster than otherwise.
                this.Dispatcher.BeginInvoke(new Action(UpdateReplaceText), DispatcherPriority.Background);
            }
        }

        private void UpdateReplaceText()
        {
            //Update the VM after the opportunity for the
            // WPF binding to force the incremental input string and then send only the final string
            // to the VM.  This means that we dont have to set the update trigger to LOST FOCUS in the binding
            // and changes cascade downwards alot faster than otherwise.
            if (ViewModel != null)
            {
                ViewModel.ReplaceText = WithBox.Text;
            }
            // Reset last so a keystroke arriving during the VM update still schedules another pass
            // with the newer text.
            m_procReplace = false;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // The list items are assumed to be ReferenceViewModel; Cast throws
                // InvalidCastException on any other item type.
                ViewModel.UpdateSelection(e.AddedItems.Cast<ReferenceViewModel>(), e.RemovedItems.Cast<ReferenceViewModel>());
            }
        }

        /// <summary>
        /// Setting Text here raises TextChanged and queues a write of the same value back to the
        /// VM. ViewModel must not be null here.
        /// </summary>
        private void ReplaceBox_Loaded(object sender, RoutedEventArgs e)
        {
            ReplaceBox.Text = ViewModel.SearchText;
        }

        private void WithBox_Loaded(object sender, RoutedEventArgs e)
        {
            WithBox.Text = ViewModel.ReplaceText;
        }
    }
}
