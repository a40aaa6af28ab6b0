/*
 * Code-behind for the column search-and-replace view, feeding the two text boxes and the list
 * selection into the SearchReplaceModelBase found in DataContext. Text changes are coalesced. The
 * first keystroke queues one background dispatcher call, and later keystrokes queue nothing until
 * it runs. When it runs it copies whatever text the box holds at that moment, so the latest text
 * is what reaches the model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for ColumnSRView.xaml
    /// </summary>
    public partial class ColumnSRView : UserControl
    {
        /// <summary>
        /// True while a search-text update is queued and has not run yet.
        /// </summary>
        bool m_processingSearch;
        /// <summary>
        /// Same role as m_processingSearch, for the replacement text.
        /// </summary>
        bool m_procReplace;

        public ColumnSRView()
        {
            InitializeComponent();
        }

        public SearchReplaceModelBase ViewModel => this.DataContext as SearchReplaceModelBase;

        private void ReplaceBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_processingSearch)
            {
                m_processingSearch = true;
                Dispatcher.BeginInvoke(new Action(() => UpdateSearchText()), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void UpdateSearchText()
        {
            if (ViewModel != null)
            {
                ViewModel.SearchText = this.ReplaceBox.Text;
            }

            // Cleared after the copy so the next keystroke queues a fresh update.
            m_processingSearch = false;
        }

        private void WithBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_procReplace)
            {
                m_procReplace = true;
                Dispatcher.BeginInvoke(new Action(() => UpdateReplaceText()), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void UpdateReplaceText()
        {
            if (ViewModel != null)
            {
                ViewModel.ReplaceText = this.WithBox.Text;
            }

            m_procReplace = false;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Passes only the items added and removed by this change, not the whole current
                // selection.
                ViewModel.UpdateSelection(e.AddedItems.Cast<ReferenceViewModel>(), e.RemovedItems.Cast<ReferenceViewModel>());
            }
        }

        private void ReplaceBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeds the box from the model. The TextChanged this raises queues an update that
            // writes the same text back.
            ReplaceBox.Text = ViewModel.SearchText;
        }

        private void WithBox_Loaded(object sender, RoutedEventArgs e)
        {
            WithBox.Text = ViewModel.ReplaceText;
        }
    }
}
