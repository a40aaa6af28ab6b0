using System.Windows.Input;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// The project commands of ProjectDetails that ApplicationCommands does not have. (The XAML
    /// named them ManagerCommands.*, but SELLELIN.valreNo.valreNoManager.ManagerCommands is the
    /// namespace of the unsolicited-command classes, so the class cannot carry that name.)
    /// </summary>
    public static class ProjectCommands
    {
        public static readonly RoutedUICommand Rename = new RoutedUICommand("Rename", "Rename", typeof(ProjectCommands), new InputGestureCollection { new KeyGesture(Key.F2) });
        public static readonly RoutedUICommand Export = new RoutedUICommand("Export", "Export", typeof(ProjectCommands));
        public static readonly RoutedUICommand Start = new RoutedUICommand("Start", "Start", typeof(ProjectCommands));
        public static readonly RoutedUICommand Stop = new RoutedUICommand("Stop", "Stop", typeof(ProjectCommands));
    }
}
