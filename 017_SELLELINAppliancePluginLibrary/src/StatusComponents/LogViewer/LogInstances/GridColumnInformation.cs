/*
 * Pairs a grid view column with three header templates: the one it had when wrapped, plus optional
 * ascending and descending sort templates.
 */
using System.Windows;
using System.Windows.Controls;

using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
    {
    public class GridColumnInformation
        {
        /// <summary>
        /// The sort templates stay null here.
        /// </summary>
        public GridColumnInformation(GridViewColumn col)
            {
            Column = col;
            // The header template is captured once, so a later change to Column.HeaderTemplate
            // does not change Default.
            Default = Column.HeaderTemplate;
            AscendSort = null;
            DescendSort = null;
            }

        public GridColumnInformation(GridViewColumn col, DataTemplate ascendSortTemplate, DataTemplate descendSortTemplate)
            {
            Column = col;
            Default = Column.HeaderTemplate;
            AscendSort = ascendSortTemplate;
            DescendSort = descendSortTemplate;
            }

        public GridViewColumn Column
            {
            get;
            private set;
            }

        public DataTemplate Default
            {
            get;
            private set;
            }

        public DataTemplate AscendSort
            {
            get;
            private set;
            }

        public DataTemplate DescendSort
            {
            get;
            private set;
            }
        }
    }
