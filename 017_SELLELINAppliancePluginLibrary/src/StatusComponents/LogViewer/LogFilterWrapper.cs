/*
 * Wraps an ILogFilter so it can be bound as a view model. Name, description, icons and Filter are
 * all forwarded to the wrapped filter. The Add and Remove commands hand this wrapper itself to the
 * parent LogViewerViewModel, and until Parent is set both commands do nothing.
 */
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.Navigation;
using System.Windows.Input;
using MvvmPearls.Metadata;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
  public class LogFilterWrapper : ViewModelBase, ILogFilter
  {
    public LogFilterWrapper(ILogFilter filter)
    {
      WrappedFilter = filter;
    }

    public LogViewerViewModel Parent { get; set; }
    /// <summary>
    /// Set once in the constructor; every ILogFilter member reads through it.
    /// </summary>
    public ILogFilter WrappedFilter { get; private set; }

    [Command]
    public void Add()
    {
      if (Parent != null)
        Parent.AddFilter(this);
    }

    [Command]
    public void Remove()
    {
      if (Parent != null)
        Parent.RemoveFilter(this);
    }

    /// <summary>
    /// Exposes the Add command by name, so the string has to keep matching the Add method marked
    /// with Command.
    /// </summary>
    public ICommand Command
    {
      get { return GetCommand("Add"); }
    }

    #region ILogFilter Members

    public string Name
    {
      get { return WrappedFilter.Name; }
    }

    public string Description
    {
      get { return WrappedFilter.Description; }
    }

    public bool HasIcon
    {
      get { return WrappedFilter.HasIcon; }
    }

    public bool HasSmallIcon
    {
      get { return WrappedFilter.HasSmallIcon; }
    }

    public object SmallIcon
    {
      get { return WrappedFilter.SmallIcon; }
    }

    public bool HasLargeIcon
    {
      get { return WrappedFilter.HasLargeIcon; }
    }
    
    public object LargeIcon
    {
      get { return WrappedFilter.LargeIcon; }
    }

    public bool Filter(LogEntry entry)
    {
      return WrappedFilter.Filter(entry);
    }

    #endregion
  }
}
