/*
 * Supplies the system log viewer with three grid columns (timestamp, level and message), the sort
 * to use for a chosen column header, and an editing template for each filter type. Every resource
 * comes from one shared ResourceDictionary loaded from a pack URI and looked up by key. A missing
 * or mistyped key yields null through the "as" casts rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances {
  public class SystemLogColumnProvider : ILogColumnProvider {
    /// <summary>
    /// Static, so the XAML resource file is loaded once on first use of the class and shared by
    /// every instance.
    /// </summary>
    public static readonly ResourceDictionary _logResources = new ResourceDictionary() {
      Source = new Uri("pack://application:,,,/AppliancePluginLibrary;component/StatusComponents/LogViewer/LogInstances/LogResources.xaml")
    };

    #region ILogColumnProvider Members

    /// <summary>
    /// A new array is built on each read. Timestamp and message headers use left-aligned templates,
    /// and level uses centered ones, each with an ascending and a descending variant.
    /// </summary>
    public IEnumerable<GridColumnInformation> LogColumns {
      get {
        return new GridColumnInformation[]{
          new GridColumnInformation(
            _logResources["TimestampColumn"] as GridViewColumn,
            _logResources["HeaderSmallLeftAscending"] as DataTemplate,
            _logResources["HeaderSmallLeftDescending"] as DataTemplate),
          new GridColumnInformation(
            _logResources["LevelColumn"] as GridViewColumn,
            _logResources["HeaderSmallCenterAscending"] as DataTemplate,
            _logResources["HeaderSmallCenterDescending"] as DataTemplate),
          new GridColumnInformation(
            _logResources["MessageColumn"] as GridViewColumn,
            _logResources["HeaderSmallLeftAscending"] as DataTemplate,
            _logResources["HeaderSmallLeftDescending"] as DataTemplate)
        };
      }
    }

    public SortDescription GetColumnSort(
      GridViewColumn column, 
      IEnumerable<SortDescription> availableSorts) {
      // Matching is on the header's ToString text, so a header must read exactly "Timestamp",
      // "Level" or "Message" to get a sort.
      switch(column.Header.ToString()) {
        case "Timestamp":
          // Spec indicates that we can be ok by using the first sorting
          // as a real timestamp has the same resolution as the log order.
          return availableSorts.FirstOrDefault((sort) => 
            sort.PropertyName == "LogOrder");
        case "Level":
          return availableSorts.FirstOrDefault((sort) =>
            sort.PropertyName == "Level");
        case "Message":
          return availableSorts.FirstOrDefault((sort) =>
            sort.PropertyName == "Message");
      }
      // Reached for any other header. When a listed header has no matching entry in
      // availableSorts, FirstOrDefault likewise returns an empty SortDescription whose
      // PropertyName is null.
      return new SortDescription();
    }

    /// <summary>
    /// Pairs each of the five filter types with the template used to edit it, one template per
    /// type.
    /// </summary>
    public IEnumerable<Tuple<Type, DataTemplate>> FilterTemplates {
      get {
        return new Tuple<Type, DataTemplate>[]{
           Tuple.Create(typeof(DateFilter), _logResources["dateFilterTemplate"] as DataTemplate),
           Tuple.Create(typeof(TimeFilter), _logResources["timeFilterTemplate"] as DataTemplate),
           Tuple.Create(typeof(MessageFilter), _logResources["messageFilterTemplate"] as DataTemplate),
           Tuple.Create(typeof(LevelFilter), _logResources["levelFilterTemplate"] as DataTemplate),
           Tuple.Create(typeof(RegexFilter), _logResources["regexFilterTemplate"] as DataTemplate)
         };
      }
    }

    #endregion
  }
}
