/*
 * Code-behind for the tag search-and-replace panel. Edits in its text boxes reach the
 * SearchReplaceModelBase in DataContext through one queued Background update per burst, and list
 * selection changes are forwarded as added and removed references. Each time the control loads,
 * the search box takes keyboard focus.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public partial class TagSRView : UserControl
    {
        /// <summary>
        /// Prevents more than one pending search update from being queued.
        /// </summary>
        bool m_processingSearch = false;
        bool m_procReplace = false;
        public TagSRView()
        {
            InitializeComponent();
            // Focus moves to ReplaceBox on every Loaded event, which can fire again if the control
            // is re-added to the visual tree.
            Loaded += TagSRView_Loaded;
        }

        private void TagSRView_Loaded(object sender, RoutedEventArgs e)
        {
            ReplaceBox.Focus();
        }

        public SearchReplaceModelBase ViewModel
        {
            get { return DataContext as SearchReplaceModelBase; }
        }
        /// <summary>
        /// Background priority runs after pending input and rendering, so several quick keystrokes
        /// end in one assignment carrying the final text.
        /// </summary>
        private void ReplaceBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_processingSearch)
            {
                m_processingSearch = true;
                Dispatcher.BeginInvoke(new Action(UpdateSearchText), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void UpdateSearchText()
        {
            if (ViewModel != null)
            {
                ViewModel.SearchText = ReplaceBox.Text;
            }
            m_processingSearch = false;
        }

        private void WithBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_procReplace)
            {
                m_procReplace = true;
                Dispatcher.BeginInvoke(new Action(UpdateReplaceText), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Clears m_procReplace after the copy, so the next WithBox edit queues a new update.
        /// </summary>
        private void UpdateReplaceText()
        {
            if (ViewModel != null)
            {
                ViewModel.ReplaceText = WithBox.Text;
            }
            m_procReplace = false;
        }

        /// <summary>
        /// Items in the list are expected to be ReferenceViewModel instances, because Cast fails on
        /// enumeration for any other type.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.UpdateSelection(e.AddedItems.Cast<ReferenceViewModel>(), e.RemovedItems.Cast<ReferenceViewModel>());
            }
        }

        /// <summary>
        /// If the view model's text differs, this assignment raises TextChanged, which queues an
        /// update that writes the same text back.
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
