/*
 * Code-behind for a control that copies text from two boxes into the view model and forwards list
 * selection changes to it. Text changes are batched: the first change queues one update at
 * Background dispatcher priority, and later changes are dropped until it runs. The update reads
 * the box as it is at that moment, so the latest text wins. On load, each box is filled from the
 * view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for SchemaEntrySRView.xaml
    /// </summary>
    public partial class SchemaEntrySRView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True while a SearchText update is queued, so a burst of keystrokes queues only one
        /// update.
        /// </summary>
        bool m_processingSearch;
        /// <summary>
        /// Same role as m_processingSearch, for the ReplaceText update from WithBox.
        /// </summary>
        bool m_procReplace;

        public SchemaEntrySRView()
        {
            InitializeComponent();
        }

        #region Properties
        /// <summary>
        /// Null when DataContext is not a SearchReplaceModelBase; the update and selection handlers
        /// check for that and do nothing.
        /// </summary>
        public SearchReplaceModelBase ViewModel
        {
            get { return DataContext as SearchReplaceModelBase; }
        }
        #endregion

        #region Events
        private void ReplaceBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: typing "abc" quickly raises three TextChanged events, but only the first
            // queues UpdateSearchText; when it runs, it reads "abc" and assigns SearchText once.
            if(!m_processingSearch)
            {
                m_processingSearch = true;
                Dispatcher.BeginInvoke(new Action(UpdateSearchText), DispatcherPriority.Background);
            }
        }

        private void UpdateSearchText()
        {
            if(ViewModel != null)
            {
                ViewModel.SearchText = this.ReplaceBox.Text;
            }
            // Cleared after the assignment so the next edit can queue a fresh update.
            m_processingSearch = false;
        }

        private void WithBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same batching as ReplaceBox_TextChanged, feeding ReplaceText instead of SearchText.
            if(!m_procReplace)
            {
                m_procReplace = true;
                Dispatcher.BeginInvoke(new Action(UpdateReplaceText), DispatcherPriority.Background);
            }
        }

        private void UpdateReplaceText()
        {
            if(ViewModel != null)
            {
                ViewModel.ReplaceText = this.WithBox.Text;
            }
            m_procReplace = false;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(ViewModel != null)
            {
                // Cast throws InvalidCastException if the list holds items that are not
                // ReferenceViewModel.
                ViewModel.UpdateSelection(e.AddedItems.Cast<ReferenceViewModel>(), e.RemovedItems.Cast<ReferenceViewModel>());
            }
        }
        #endregion

        #region Methods
        private void ReplaceBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting Text to a different value raises TextChanged, which queues a write of this
            // same value back to SearchText.
            ReplaceBox.Text = ViewModel.SearchText;
        }

        private void WithBox_Loaded(object sender, RoutedEventArgs e)
        {
            WithBox.Text = ViewModel.ReplaceText;
        }
        #endregion
    }
}
