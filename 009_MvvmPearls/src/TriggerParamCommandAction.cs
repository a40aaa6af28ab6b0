using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace MvvmPearls
{
  /// <summary>
  /// A trigger action that executes a bound ICommand, passing the command any parameter
  /// supplied by the invoking framework.
  /// </summary>
  public class TriggerParamCommandAction : TriggerAction<DependencyObject>
  {
    /// <summary>
    /// DependencyProperty for the Command required by the action.
    /// </summary>
    public static readonly DependencyProperty CommandProperty
        = DependencyProperty.Register("Command", typeof(ICommand),
        typeof(TriggerParamCommandAction), new PropertyMetadata(null));

    /// <summary>
    /// Method that performs the invocation of the Command on OnTriggered.
    /// </summary>
    /// <param name="o"></param>
    protected override void Invoke(object o)
    {
      // Command has no default value, so an action with no bound command does nothing here.
      if (Command != null && Command.CanExecute(o))
        Command.Execute(o);
    }

    /// <summary>
    /// The Command that will be executed when the action is triggered.
    /// </summary>
    public ICommand Command
    {
      // Reading and writing go through the dependency property so the command can be data-bound.
      get { return (ICommand) GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }
  }
}
