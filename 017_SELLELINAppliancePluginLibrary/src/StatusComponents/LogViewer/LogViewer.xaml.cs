/*
 * Code-behind for a log list control. A column provider supplies the grid columns, the header sort
 * templates and the filter editor templates, and the view model from DataContext supplies the
 * entries and filters. The buttons move the selection through the list. Header clicks rebuild the
 * sort order of the entries view and swap header templates to show the direction. Context help
 * picks a topic from the model's log type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools;
using System.ComponentModel;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public partial class LogViewer : UserControl
    {
        #region Class

        public LogViewer()
        {
            InitializeComponent();
        }

        #endregion Class

        #region LogName DP

        public string LogName
        {
            get
            {
                return ( string )GetValue( LogNameProperty );
            }
            set
            {
                SetValue( LogNameProperty, value );
            }
        }

        /// <summary>
        /// The default title is "Log Viewer". WPF does not run the callback for a default value, so
        /// the text block shows its own XAML text until LogName is set.
        /// </summary>
        public static readonly DependencyProperty LogNameProperty = DependencyProperty.Register( "LogName", typeof( string ), typeof( LogViewer ),
                   new UIPropertyMetadata( "Log Viewer", new PropertyChangedCallback( OnLogNameChanged ) ) );

        private static void OnLogNameChanged( DependencyObject depObj, DependencyPropertyChangedEventArgs e )
        {
            LogViewer logView = depObj as LogViewer;
            // A null NewValue would throw here, so LogName is expected to be non-null.
            logView.logName.Text = e.NewValue.ToString();
        }

        #endregion LogName DP

        #region ColumnProvider Property

        /// <summary>
        /// Columns are appended without clearing the grid, and Resources.Add throws on a key
        /// already present, so a second assignment does not replace the first. A null provider
        /// throws.
        /// </summary>
        public ILogColumnProvider ColumnProvider
        {
            get { return m_colProvider; }
            set
            {
                m_colProvider = value;
                // This snapshot of the columns is what LogHeaderClicked searches and resets.
                m_columnInfo = value.LogColumns.ToArray();
                m_columnInfo.ForEach( ( col ) => logGrid.Columns.Add( col.Column ) );
                // Each active filter shows the editor its provider pairs with the filter's type.
                value.FilterTemplates.ForEach( ( t ) => Resources.Add( new DataTemplateKey( t.Item1 ), t.Item2 ) );
            }
        }

        #endregion ColumnProvider Property

        #region ViewModel Property

        public LogViewerViewModel ViewModel
        {
            get
            {
                // This is null until a LogViewerViewModel is set as DataContext.
                return DataContext as LogViewerViewModel;
            }
        }

        #endregion ViewModel Property

        #region Button Events

        void OnAddFilterClicked( object sender, RoutedEventArgs e )
        {
            Button addFilterButton   = sender as Button;
            ContextMenu filterOptions = FindResource( "AvailableFiltersMenu" ) as ContextMenu;
            filterOptions.PlacementTarget = addFilterButton;
            filterOptions.IsOpen = true;
        }

        void OnClearClicked( object sender, RoutedEventArgs e )
        {
            // ToList copies the filters first, because RemoveFilter changes ActiveFilters while
            // they are being walked.
            ViewModel.ActiveFilters.ToList().ForEach( ViewModel.RemoveFilter );
        }

        void OnClickGotoTop( object sender, RoutedEventArgs e )
        {
            logFileScrollViewer.ScrollToTop();
            // With an empty list, index 0 selects nothing.
            selector.SelectedIndex = 0;
            e.Handled = true;
        }

        void OnClickDown( object sender, RoutedEventArgs e )
        {
            if ( selector.SelectedIndex < selector.Items.Count - 1 )
            {
                selector.SelectedIndex++;
                // The container can be null when the row has not been generated, so scrolling it
                // into view is skipped then.
                FrameworkElement container = selector.ItemContainerGenerator.ContainerFromIndex( selector.SelectedIndex ) as FrameworkElement;
                if ( container != null )
                {
                    container.BringIntoView();
                }
                // The click is marked handled only when the selection actually moved.
                e.Handled = true;
            }
        }

        void OnClickUp( object sender, RoutedEventArgs e )
        {
            if ( selector.SelectedIndex > 0 )
            {
                selector.SelectedIndex--;
                FrameworkElement container = selector.ItemContainerGenerator.ContainerFromIndex( selector.SelectedIndex ) as FrameworkElement;
                if ( container != null )
                {
                    container.BringIntoView();
                }
                e.Handled = true;
            }
        }

        void OnClickGotoBottom( object sender, RoutedEventArgs e )
        {
            logFileScrollViewer.ScrollToBottom();
            // On an empty list the index becomes -1, which clears the selection.
            selector.SelectedIndex = selector.Items.Count - 1;
            e.Handled = true;
        }

        #endregion Button Events

        #region ColumnHeaderGripperClick()

        void LogHeaderClicked( object sender, RoutedEventArgs e )
        {
            LogViewerViewModel vm = ViewModel;
            if ( vm == null || vm.Entries == null )
                return;

            // Padding headers fill the space past the last column and have no sort.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if ( headerClicked != null )
            {
                if ( headerClicked.Role == GridViewColumnHeaderRole.Padding )
                    return;

                // The provider maps the column to its sort, given the current descriptions; an
                // empty property name ends the click with no change.
                SortDescription currSort = ColumnProvider.GetColumnSort( headerClicked.Column, vm.Entries.SortDescriptions );

                if ( String.IsNullOrEmpty( currSort.PropertyName ) )
                  return;

                bool ascending = currSort.Direction == ListSortDirection.Ascending;
                // The original description is kept so it can be removed after a possible flip.
                SortDescription oppSort = currSort;
                // if the requested sort order is the current sort order, reverse it
                if ( vm.Entries.SortDescriptions.First() == currSort )
                {
                    currSort = new SortDescription( currSort.PropertyName, ascending ? ListSortDirection.Descending : ListSortDirection.Ascending );
                    ascending = !ascending;
                }

                vm.Entries.SortDescriptions.Remove( oppSort );
                // Example: with [Date Asc, Level Asc], clicking Date flips it to Date Desc,
                // removes Date Asc and inserts at the front, giving [Date Desc, Level Asc]. If the
                // provider then returns Level Asc for a Level click, the result is [Level Asc,
                // Date Desc].
                vm.Entries.SortDescriptions.Insert( 0, currSort );
                vm.Entries.Refresh();

                // Update the header template for the sorted column.
                m_columnInfo.ForEach( ( col ) => col.Column.HeaderTemplate = col.Default );

                // Only the clicked column gets an arrow template, and only if one is defined;
                // otherwise it keeps its default.
                GridColumnInformation info   = m_columnInfo.First( ( col ) => col.Column == headerClicked.Column );
                if ( ascending )
                {
                    if ( info.AscendSort != null )
                        headerClicked.Column.HeaderTemplate = info.AscendSort;
                }
                else if ( info.DescendSort != null )
                    headerClicked.Column.HeaderTemplate = info.DescendSort;
            }
        }

        #endregion ColumnHeaderGripperClick()

        #region ContextHelp_Executed()

        public void ContextHelp_Executed( object sender, ExecutedRoutedEventArgs e )
        {
            // The help topic number depends on LogType: "SYSTEM" and "AUDIT" each have their own,
            // and any other log type uses a third.
            if ( ViewModel.Model.LogType == "SYSTEM" )
            {
                ServicesContainer.Help.ShowContextHelp( ServicesContainer.Main.GetMainWindow(), 19 );
                return;
            }

            if ( ViewModel.Model.LogType == "AUDIT" )
            {
                ServicesContainer.Help.ShowContextHelp( ServicesContainer.Main.GetMainWindow(), 20 );
                return;
            }

            ServicesContainer.Help.ShowContextHelp( ServicesContainer.Main.GetMainWindow(), 21 );
        }

        #endregion ContextHelp_Executed()

        #region Fields

        ILogColumnProvider m_colProvider;
        /// <summary>
        /// Filled by the ColumnProvider setter; null until a provider is assigned.
        /// </summary>
        GridColumnInformation[] m_columnInfo;

        #endregion Fields
    }
}
