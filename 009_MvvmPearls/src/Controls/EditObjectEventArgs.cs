/*
 * Routed event data that carries the object to edit; EditObject is set once by a constructor and
 * cannot be changed by callers.
 */
using System.Windows;

namespace MvvmPearls.Controls
{
  public class EditObjectEventArgs : RoutedEventArgs
  {
    public object EditObject
    {
      get;
      private set;
    }

    public EditObjectEventArgs(RoutedEvent e, object edit)
      : base(e)
    {
      EditObject = edit;
    }

    public EditObjectEventArgs(object source, RoutedEvent e, object edit)
      : base(e, source)
    {
      EditObject = edit;
    }
  }
}
