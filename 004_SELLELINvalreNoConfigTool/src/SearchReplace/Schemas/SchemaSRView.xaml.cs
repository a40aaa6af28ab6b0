/*
 * Code-behind for the schema search-and-replace panel. It pushes its two text boxes into the
 * SearchReplaceModelBase held in DataContext and forwards list selection changes to it. The first
 * text change in a burst sets a flag and queues one Background-priority update on the dispatcher.
 * That update copies the box's current text and clears the flag. On load, each box is filled from
 * the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace.Schemas
{
    public partial class SchemaSRView : UserControl
    {
        /// <summary>
        /// True while a search-text update is queued, so further keystrokes do not queue another.
        /// The queued update reads the latest text anyway.
        /// </summary>
        bool m_processingSearch = false;
        /// <summary>
        /// Plays the same role as m_processingSearch, but for the replacement text.
        /// </summary>
        bool m_procReplace = false;
        public SchemaSRView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is not a SearchReplaceModelBase. The text and selection handlers
        /// check for that.
        /// </summary>
        public SearchReplaceModelBase ViewModel
        {
            get { return DataContext as SearchReplaceModelBase; }
        }
		 
		/// <summary>
		/// Edits in ReplaceBox feed SearchText, while edits in WithBox feed ReplaceText.
		/// </summary>
		private void ReplaceBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_processingSearch)
            {
                m_processingSearch = true;
                Dispatcher.BeginInvoke(new Action(UpdateSearchText), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Clears the flag after assigning, so the next text change queues a fresh update.
        /// </summary>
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
