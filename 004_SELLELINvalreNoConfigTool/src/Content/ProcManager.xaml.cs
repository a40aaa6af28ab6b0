/*
 * Lists the stored procedures known for one database adapter and passes the chosen one to a
 * transaction. The list is rebuilt when the control loads and again whenever the application
 * reports UI schema changes; the constructor registers for those reports and pane_Closed
 * unregisters. Each entry wraps a child of the UI prototype resolved from the adapter's path and
 * is given this control, whose SetSelectedProc forwards a path and type to the parent
 * transaction's SetSchema. Closing the host pane also runs the callback set through
 * RegisterNotifyClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.InterfaceControls;


namespace SELLELIN.valreNo.ConfigTool.Content
{
  /// <summary>
  /// Picker of the stored procedures (the prototypes enumerated for a database adapter) of a
  /// procedure transaction; the chosen procedure goes to the transaction through SetSchema.
  /// </summary>
  public partial class ProcManager : UserControl, IPaneContent
  {
    public ITransaction m_parent;
    private DbAdapter m_dbAdapter;
    private ObsConfigObjCollection<ProcViewModel> procList = new ObsConfigObjCollection<ProcViewModel>();
    private Action m_notifyClosed;
    private ViewPane m_host;

    #region IPaneContent Members

    public ViewPane Host
    {
      get { return m_host; }
      set
      {
        m_host = value;
        // The pane must be non-null here; its Closed event drives the cleanup in pane_Closed.
        m_host.Closed += new RoutedEventHandler(pane_Closed);
      }
    }

    #endregion

    public ProcManager(ITransaction parent, DbAdapter dbAdapter)
    {
      // Stays registered until the host pane closes.
      AppContainer.RegisterForUISchemaNotifications(new Action(NotifyUISchemaChanges));
      m_parent = parent;
      m_dbAdapter = dbAdapter;
      InitializeComponent();
    }

    public BusyControl GetBusyControl()
    {
      return busy;
    }

    public ObsConfigObjCollection<ProcViewModel> ProcList
    {
      get { return procList; }
      set { procList = value; }
    }

    public void RegisterNotifyClosed(Action notifyClosed)
    {
      m_notifyClosed = notifyClosed;
    }

    private void pane_Closed(object sender, RoutedEventArgs e)
    {
      m_host.Closed -= new RoutedEventHandler(pane_Closed);
      // A new delegate for the same method and target compares equal, so this removes the one
      // added in the constructor.
      AppContainer.UnRegisterForUISchemaNotifications(new Action(NotifyUISchemaChanges));
      if (m_notifyClosed != null)
        m_notifyClosed.Invoke();
    }

    public void SetSelectedProc(string schemaPath, TransactionManager.SType type)
    {
      m_parent.SetSchema(schemaPath, type);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      UpdateProcList();
      // The control is its own DataContext, so the XAML binds to its properties such as ProcList.
      DataContext = this;
      procListBox.Focus();
    }

    private void NotifyUISchemaChanges()
    {
      UpdateProcList();
    }

    /// <summary>
    /// The adapter's procedures are the children of the prototype group that schema
    /// enumeration stores under the adapter's name.
    /// </summary>
    public void UpdateProcList()
    {
      // Cleared first so a rebuild after a schema change leaves no stale entries; if nothing
      // resolves for the adapter's path, the list stays empty.
      ProcList.Clear();
      UISchema procedures = AppContainer.Config.ResolveUIPrototype(m_dbAdapter.Path);

      if (procedures != null)
      {
        foreach (UISchema child in procedures.Children)
        {
          ProcList.Add(new ProcViewModel(child, this));
        }
      }
    }


    #region custom commands

    public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Select_Procedure);
    }


    #endregion
  }
}
