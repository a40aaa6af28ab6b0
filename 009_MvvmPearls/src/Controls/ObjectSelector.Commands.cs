/*
 * Defines the clear-selection and edit-selected routed commands and their handlers, which the
 * ObjectSelector static constructor binds for the whole class. Each handler marks the event
 * handled, so routing stops at the selector.
 */
using System.Windows.Input;

namespace MvvmPearls.Controls
{
  public partial class ObjectSelector
  {
    static void OnExecuteClearSelection(object sender, ExecutedRoutedEventArgs e)
    {
      var objSelect = sender as ObjectSelector;
      objSelect.ClearSelection();
      e.Handled = true;
    }

    private static readonly RoutedCommand _clearSelectionCommand
      = new RoutedCommand("ClearSelection", typeof (ObjectSelector));

    /// <summary>
    ///   Command that clears the current selection.
    /// </summary>
    public static RoutedCommand ClearSelectionCommand
    {
      get { return _clearSelectionCommand; }
    }

    static void OnExecuteEditSelected(object sender, ExecutedRoutedEventArgs e)
    {
      var objSelect = sender as ObjectSelector;
      objSelect.RaiseEditObjectEvent();
      e.Handled = true;
    }

    /// <summary>
    /// Edit is enabled only while SelectedItem is non-null; for example, right after ClearSelection
    /// the command is disabled.
    /// </summary>
    static void OnCanExecuteEditSelected(object sender, CanExecuteRoutedEventArgs e)
    {
      var objSelect = sender as ObjectSelector;
      e.CanExecute = objSelect.SelectedItem != null;
      e.Handled = true;
    }

    private static readonly RoutedCommand _editSelectedCommand
      = new RoutedCommand("EditSelected", typeof (ObjectSelector));

    public static RoutedCommand EditSelectedCommand
    {
      get { return _editSelectedCommand; }
    }
  }
}
