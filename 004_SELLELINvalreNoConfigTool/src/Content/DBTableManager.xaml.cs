/*
 * Shows the database tables and views configured for one DbAdapter as a list of DBTableViewModel
 * items and keeps that list current. The list is rebuilt on load and whenever AppContainer signals
 * a UI schema change, by resolving the adapter's path to a UISchema and wrapping each child.
 * Choosing a table is passed to the parent ITransaction. When the hosting pane closes, both
 * subscriptions are dropped and any registered close callback runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.InterfaceControls;


namespace SELLELIN.valreNo.ConfigTool.Content
{
  /// <summary>
  /// Interaction logic for DBTableManager.xaml
  /// </summary>
  public partial class DBTableManager : UserControl, IPaneContent
  {
    public ITransaction m_parent;
    private DbAdapter m_dbAdapter;
    private ObsConfigObjCollection<DBTableViewModel> dbTableList = new ObsConfigObjCollection<DBTableViewModel>();
    private Action m_notifyClosed;
    private ViewPane m_host;

    #region IPaneContent Members

    public ViewPane Host
    {
      get { return m_host; }
      set
      {
        m_host = value;
        // The Closed handler is attached each time Host is assigned and is removed again in
        // pane_Closed.
        m_host.Closed += new RoutedEventHandler(pane_Closed);
      }
    }

    #endregion

    public DBTableManager(ITransaction parent, DbAdapter dbAdapter)
    {
      AppContainer.RegisterForUISchemaNotifications(new Action(NotifyUISchemaChanges));
      m_parent = parent;
      m_dbAdapter = dbAdapter;
      InitializeComponent();
    }

    public BusyControl GetBusyControl()
    {
      return busy;
    }

    public ObsConfigObjCollection<DBTableViewModel> DBTableList
    {
      get { return dbTableList; }
      set { dbTableList = value; }
    }

    public void RegisterNotifyClosed(Action notifyClosed)
    {
      m_notifyClosed = notifyClosed;
    }

    private void pane_Closed(object sender, RoutedEventArgs e)
    {
      m_host.Closed -= new RoutedEventHandler(pane_Closed);
      // Both subscriptions are dropped here, so a closed pane no longer rebuilds its list on
      // schema changes.
      AppContainer.UnRegisterForUISchemaNotifications(new Action(NotifyUISchemaChanges));
      if (m_notifyClosed != null)
        m_notifyClosed.Invoke();
    }

    public void SetSelectedTable(string schemaPath, TransactionManager.SType type)
    {
      // The control holds no selection state of its own; the parent transaction records the chosen
      // schema path and type.
      m_parent.SetSchema(schemaPath, type);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      UpdateDBTableList();
      // DataContext is set after the list is filled, so bindings first see a populated collection.
      DataContext = this;
      dbTableListBox.Focus();      
    }

    private void NotifyUISchemaChanges()
    {
      UpdateDBTableList();
    }

    public void UpdateDBTableList()
    {
      // Clearing first means that if the path resolves to null, the list is left empty rather than
      // stale.
      DBTableList.Clear();
      UISchema UITablesAndViews = AppContainer.Config.ResolveUITablesAndViews(m_dbAdapter.Path);

      if (UITablesAndViews != null)
      {
        foreach (UISchema child in UITablesAndViews.Children)
        {
          DBTableList.Add(new DBTableViewModel(child, this));
        }
      }
    }


    #region custom commands

    public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Select_Table);
    }


    #endregion
  }
}
