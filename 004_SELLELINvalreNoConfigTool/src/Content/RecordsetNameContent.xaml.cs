/*
 * Lets the user enter a recordset name in a pane, then checks it with Config.IsNameValid before
 * passing it to the caller's delegate. The delegate can reject the name at once, or it can accept
 * the request and report the result later through RecordsetNameComplete. On success the pane
 * closes its host. The m_closing flag is shared between these paths and the host's Closing
 * handler, so a close started by the pane itself does not prompt the user again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.ConfigTool.Content
{
  /// <summary>
  /// Interaction logic for RecordsetNameContent.xaml
  /// </summary>
  public partial class RecordsetNameContent : EditContent, IPaneContent
  {
    /// <summary>
    /// Returning false with an error rejects the name at once. Returning true means the work has
    /// started and its result will arrive later through the callback that is passed in.
    /// </summary>
    public delegate bool RecordsetNameDelegate(string name, out string error, RecordsetNameCompleteDelegate recordsetNameCompleteDelegate);
    private RecordsetNameDelegate m_recordsetNameDelegate;

    /// <summary>
    /// The endpoint paths are used only on failure, to fill the SFQ dependencies pane.
    /// </summary>
    public delegate void RecordsetNameCompleteDelegate(bool bOk, string error, IList<string> sfqNotEmptyEndpointPaths);

    /// <summary>
    /// This is true while a close started by this pane is in progress, so OnHostClosing skips its
    /// prompt. Every failure path resets it so that later closes prompt again.
    /// </summary>
    private bool m_closing = false;
    private ViewPane m_host = null;

    public RecordsetNameContent(RecordsetNameDelegate recordsetNameDelegate)
    {
      m_recordsetNameDelegate = recordsetNameDelegate;

      DisplayScope = (ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE);

      InitializeComponent();
    }

    public new void InitializeContent()
    {
      name.Focus();
    }

    #region IPaneContent Members

    public ViewPane Host
    {
      get { return m_host; }
      set
      {
        // Only a non-null host gets OnHostClosing attached. Assigning null just clears the
        // reference.
        m_host = value;
        if (value != null)
          value.Closing += OnHostClosing;
      }
    }

    private void OnHostClosing(object sender, ClosingEventArgs e)
    {
      // A forced close, or a close this pane started itself, passes through without a prompt.
      if (!e.ForceClose && !m_closing)
      {
        if (AnyChangesMade())
        {
          MessageBoxResult eRetVal = AppContainer.ShowMessageBox("Do you want to apply your changes before closing?", "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
          switch (eRetVal)
          {
            case MessageBoxResult.Yes:
              // The flag is set before DoComplete so that the later self-close is not prompted.
              // The current close is cancelled because the pane closes only once the result comes
              // back successfully.
              m_closing = true;
              DoComplete();
              e.Cancel = true;
              break;
            case MessageBoxResult.No:
              DoCancel();
              break;
            // Cancel, or dismissing the box, keeps the pane open.
            default:
              e.Cancel = true;
              break;
          }
        }
        else
          DoCancel();
      }
    }

    #endregion

    public override void CancelChanges()
    {
    }

    private void OnOK(object sender, RoutedEventArgs e)
    {
      DoComplete();
    }

    private void DoComplete()
    {
      string error;
      Config currentConfig = AppContainer.Config;

      if (!currentConfig.IsNameValid(name.Text, null, out error))
      {
        // This undoes the flag set by a Yes answer in the close prompt. The pane stays open and
        // the next close asks again.
        m_closing = false;
        AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
        return;
      }

      // With no delegate, a valid name does nothing and the pane stays open.
      if (m_recordsetNameDelegate != null)
      {
        // The busy overlay stays up until RecordsetNameComplete runs or the delegate rejects the
        // name at once.
        busy.StartBlocking("Creating recordset return...");
        bool bOk = m_recordsetNameDelegate(name.Text, out error, RecordsetNameComplete);
        if (!bOk)
        {
          // A synchronous rejection with an empty error is silent. It only clears the busy state.
          if (!String.IsNullOrEmpty(error))
          {
            name.Focus();
            AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
          }
          m_closing = false;
          busy.StopBlocking();
          return;
        }
      }
    }

    public void RecordsetNameComplete(bool bOk, string error, IList<string> sfqNotEmptyEndpointPaths)
    {
      busy.StopBlocking();

      if (bOk)
      {
        // The flag is set before Close so that OnHostClosing lets the close proceed without
        // prompting.
        m_closing = true;
        if (m_host != null)
          m_host.Close();
      }
      else
      {
        m_closing = false;
        name.Focus();
        AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);

        // The dependencies pane opens only when there are paths to show. It is filled only if its
        // content is an SFQDependencyContent.
        if (sfqNotEmptyEndpointPaths != null && sfqNotEmptyEndpointPaths.Count > 0)
        {
          ViewPane dependenciesView = AppContainer.layout.OpenSFQDependenciesPane(0, 0, HorizontalAlignment.Left, VerticalAlignment.Top);
          if (dependenciesView.Content is SFQDependencyContent)
            (dependenciesView.Content as SFQDependencyContent).FillSFQDependencyList(sfqNotEmptyEndpointPaths);
        }
      }
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
      // Does nothing when no host is assigned.
      if (m_host != null)
      {
        m_host.Close();
      }
    }

    private void DoCancel()
    {
    }

    public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, 89);
      string logMessage = "Help Page: Modbus Tag, accessed from Recordset Name Content page";
      // Logs the help access as a system log entry through the appliance's edit handler.
      LogMessageEditCommand command = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, logMessage);
      AppContainer.CurAppliance.EditHandler.ExecuteCommand(command, null, Dispatcher, null);
    }

    private void SchemaEntry_KeyDown(object sender, KeyEventArgs e)
    {
      // Return acts as OK and Escape as Cancel, and both mark the key as handled. Other keys go to
      // the base OnKeyDown.
      switch (e.Key)
      {
        case Key.Return:
          OnOK(sender, e);
          e.Handled = true;
          break;
        case Key.Escape:
          OnCancel(sender, e);
          e.Handled = true;
          break;
        default:
          base.OnKeyDown(e);
          break;
      }
    }
  }
}
