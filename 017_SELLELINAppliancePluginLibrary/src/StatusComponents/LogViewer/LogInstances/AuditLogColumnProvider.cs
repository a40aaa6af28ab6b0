/*
 * Supplies the audit log viewer's grid columns, its sort lookup and its filter templates, all read
 * from one resource dictionary loaded from a pack URI. Each read of the column or filter property
 * builds a new array from the shared resources. The sort lookup maps a column's header text to one
 * of the sort descriptions the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using SELLELIN.valreNo.CommBase;


namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    /// <summary>
    /// Class to provide the audit log columns
    /// </summary>
    public class AuditLogColumnProvider : ILogColumnProvider
    {
        /// <summary>
        /// Created once for the type and shared by every instance. Each lookup below uses "as", so
        /// a missing key or a resource of another type gives null instead of throwing.
        /// </summary>
        public static readonly ResourceDictionary _logResources = new ResourceDictionary() { Source = new System.Uri("pack://application:,,,/AppliancePluginLibrary;component/StatusComponents/LogViewer/LogInstances/LogResources.xaml") };

        /// <summary>
        /// Returns the log columns for the audit log
        /// </summary>
        public IEnumerable<GridColumnInformation> LogColumns
        {
            get
            {
                // The timestamp column comes first, then the message column. Both use the same
                // small, left-aligned header templates for ascending and descending sorts.
                return (new[] { new GridColumnInformation(_logResources["TimestampColumn"] as GridViewColumn,
                                                     _logResources["HeaderSmallLeftAscending"] as DataTemplate,
                                                     _logResources["HeaderSmallLeftDescending"] as DataTemplate),
                                new GridColumnInformation(_logResources["MessageColumn"] as GridViewColumn,
                                                        _logResources["HeaderSmallLeftAscending"] as DataTemplate,
                                                        _logResources["HeaderSmallLeftDescending"] as DataTemplate)
                               });

            }            
        }

        /// <summary>
        /// Gets the default sort for a given set of sot descriptions and a column
        /// </summary>
        /// <param name="column"></param>
        /// <param name="availableSorts"></param>
        /// <returns></returns>
        public System.ComponentModel.SortDescription GetColumnSort(System.Windows.Controls.GridViewColumn column, IEnumerable<System.ComponentModel.SortDescription> availableSorts)
        {
            // The match is on the header's text, so any header whose ToString differs from these
            // two names falls to the default case.
            switch (column.Header.ToString())
            {                
                case "Timestamp":
                {
                    // The timestamp column sorts by LogOrder, not by the timestamp text.
                    // FirstOrDefault gives an empty SortDescription when the caller offers no such
                    // sort.
                    return availableSorts.FirstOrDefault(sort => sort.PropertyName == "LogOrder");
                }
                case "Message":
                {
                    return availableSorts.FirstOrDefault(sort => sort.PropertyName == "Message");
                }
                default:
                {
                    // Unknown headers get an empty SortDescription, with a null property name and
                    // ascending direction.
                    return default(System.ComponentModel.SortDescription);
                }
            }
        }

        /// <summary>
        /// Returns the applied filter templates
        /// </summary>
        public IEnumerable<Tuple<Type, DataTemplate>> FilterTemplates
        {
            get 
            {
                // Four pairs, each keyed by a filter type and holding that filter's editor
                // template from the shared resources.
                return (new[] {
                                Tuple.Create<Type,DataTemplate>(typeof(DateFilter), _logResources["dateFilterTemplate"] as DataTemplate),
                                Tuple.Create<Type,DataTemplate>(typeof(TimeFilter), _logResources["timeFilterTemplate"] as DataTemplate),
                                Tuple.Create<Type,DataTemplate>(typeof(MessageFilter), _logResources["messageFilterTemplate"] as DataTemplate),
                                Tuple.Create<Type,DataTemplate>(typeof(RegexFilter), _logResources["regexFilterTemplate"] as DataTemplate)
                              });
            }
        }
    }
}
