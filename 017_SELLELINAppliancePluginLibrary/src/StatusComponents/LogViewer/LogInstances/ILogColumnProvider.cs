using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{

    /// <summary>
    /// Interface to create view columns from the log
    /// </summary>
    public interface ILogColumnProvider 
    {

        /// <summary>
        /// Columns to add to the log view
        /// </summary>
        IEnumerable<GridColumnInformation> LogColumns { get; }

        /// <summary>
        /// Called after columns are selected to determine how to sort on activating a column (for level, will sort on the
        /// underlying error enum, not the string value)
        /// </summary>
        /// <param name="column"></param>
        /// <param name="availableSorts"></param>
        /// <returns></returns>
        SortDescription GetColumnSort(GridViewColumn column, IEnumerable<System.ComponentModel.SortDescription> availableSorts);

        /// <summary>
        /// Pairing of filter types to their control templates for customization of filter UI
        /// </summary>
        IEnumerable<Tuple<System.Type, DataTemplate>> FilterTemplates { get; }

    }

}
