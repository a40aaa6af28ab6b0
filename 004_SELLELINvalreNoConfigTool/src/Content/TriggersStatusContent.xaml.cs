/*
 * Lists the status of many triggers in a grid kept sorted by path, and lets the user start, stop,
 * reset, open or view logs for the selected rows. The constructor builds an AdapterStatusBase and
 * gives it AddTrigger and RemoveTrigger as delegates. Each trigger added to the grid gets periodic
 * status updates, and each removed one has them stopped. Closing the host pane closes the adapter
 * status object. Start and Stop batch one mode command per selected trigger into a
 * CompositeCommand, block the window and unblock it in ModeCallback, while command availability
 * depends on RUN permission for the focused trigger's project.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;
using Security = SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for TriggersStatusContent.xaml
	/// </summary>
	public partial class TriggersStatusContent : ConfigToolContent, IPaneContent
	{
		/// <summary>
		/// Built with the online command handler, this Dispatcher and the project, and given
		/// AddTrigger and RemoveTrigger as delegates for changing the grid's rows.
		/// </summary>
		AdapterStatusBase adapterStatus;

		private ViewPane m_host;

		public TriggersStatusContent()
		{
			DisplayScope = ProjectType.BF_ONLINE;
			InitializeComponent();
			adapterStatus = new AdapterStatusBase(AppContainer.onlineCommandHandler, Dispatcher, AppContainer.Project,
				new AdapterStatusBase.AddTriggerDelegate(AddTrigger),
				new AdapterStatusBase.RemoveTriggerDelegate(RemoveTrigger));
		}

		public ViewPane Host
		{
			get { return m_host; }
			set 
			{
				m_host = value;
				// Hooks Closing so the adapter status is closed together with the pane that hosts
				// this content.
				if (value != null)
				{
					value.Closing += OnHostClosing;
				}
			}
		}

		private void OnHostClosing(object sender, ClosingEventArgs e)
		{
			adapterStatus.Close();
		}

		public void SelectTriggers(List<object> selection)
		{
			triggerStatusGrid.SelectItems(selection);
		}

		private void AddTrigger(Trigger trigger)
		{
			bool duplicate = false;
			bool inserted = false;

			// Walks the rows in order: an equal path marks a duplicate and stops, otherwise the
			// trigger goes before the first row it compares at or below. With rows A and C and a
			// new B ordered before C, A is passed, B compares at or below C, and B is inserted at
			// index 1.
			for (int i = 0; i < triggerStatusGrid.Items.Count; ++i)
			{
				Trigger cur = triggerStatusGrid.Items[i] as Trigger;
				if (cur.Path == trigger.Path)
				{
					duplicate = true;
					break;
				}
				else if (StringUtility.CompareNumericStrings(trigger.Path, cur.Path, true) <= 0)
				{
					inserted = true;
					triggerStatusGrid.Items.Insert(i, trigger);
					break;
				}
			}
			if (!duplicate)
			{
				// If no row compared at or above the new path, the trigger is appended at the end;
				// updates start only for triggers that were actually added.
				if (!inserted)
				{
					triggerStatusGrid.Items.Add(trigger);
				}
				SubscribeToTriggerStatus(trigger);
			}
		}

		private void RemoveTrigger(Trigger trigger)
		{
			// Removes the first row with a matching path, if any; StopUpdate is called even when
			// no row matched.
			for (int i = 0; i < triggerStatusGrid.Items.Count; ++i)
			{
				Trigger cur = triggerStatusGrid.Items[i] as Trigger;
				if (cur.Path == trigger.Path)
				{
					triggerStatusGrid.Items.RemoveAt(i);
					break;
				}
			}
			AppContainer.onlineCommandHandler.StopUpdate(trigger);
		}

		private void SubscribeToTriggerStatus(Trigger trigger)
		{
			AppContainer.onlineCommandHandler.StartTriggerUpdate(trigger, AppContainer.pollPeriod, Dispatcher);
		}

		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			triggerStatusGrid.Focus();
		}

		private void TriggerSelected(object sender, CanExecuteRoutedEventArgs e)
		{
			// Handled is set only when the result is true, so when no runnable trigger is selected
			// the event keeps routing to other handlers.
			bool result = IsTriggerSelected();
			e.CanExecute = result;
			if (result)
			{
				e.Handled = true;
			}
		}

		private bool IsTriggerSelected()
		{
			if (triggerStatusGrid != null && triggerStatusGrid.SelectedItem != null)
			{
				Trigger trig = triggerStatusGrid.SelectedItem as Trigger;
				// Only the focused SelectedItem is checked, not every selected row; missing
				// UserPermissions counts as no permission.
				if (AppContainer.CurAppliance.UserPermissions == null ||
					!AppContainer.CurAppliance.UserPermissions.CheckPermission(Security.Permission.BuildName(trig.Adapter.Project,
					Security.Permission.RUN)))
				{
					return false;
				}

				return true;
			}
			return false;
		}

		private void StartTrigger_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CompositeCommand cmd = new CompositeCommand();
			foreach (Trigger t in triggerStatusGrid.SelectedItems)
			{
				SetTriggerModeCommand modeCmd = new SetTriggerModeCommand(TriggerState.Running, t.Path);
				cmd.AddCommand(modeCmd);
			}
			// The window stays blocked until ModeCallback calls StopBlocking, which the response
			// routes through this Dispatcher.
			AppContainer.configWindow.StartBlocking("Starting triggers...");
			AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, new CommCallback(ModeCallback), Dispatcher);
		}

		private void StopTrigger_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CompositeCommand cmd = new CompositeCommand();
			foreach (Trigger t in triggerStatusGrid.SelectedItems)
			{
				// Stopping a trigger means putting it in the Stopped state.
				SetTriggerModeCommand modeCmd = new SetTriggerModeCommand(TriggerState.Stopped, t.Path);
				cmd.AddCommand(modeCmd);
			}
			AppContainer.configWindow.StartBlocking("Stopping triggers...");
			AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, new CommCallback(ModeCallback), Dispatcher);
		}

		private void ResetTriggerStatistics_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AppContainer.ShowMessageBox("Are you sure you want to reset the statistics of the selected triggers?", "Confirm Clear Status",
				MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				CompositeCommand cmd = new CompositeCommand();
				foreach (Trigger t in triggerStatusGrid.SelectedItems)
				{
					ClearTriggerStatsCommand statsCmd = new ClearTriggerStatsCommand(t.Path);
					cmd.AddCommand(statsCmd);
				}

				// Unlike start and stop, the reset is sent without a callback or blocking, so
				// failures are not reported here.
				AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, null, null);
			}
		}

		private void ModeCallback(CommandResponse resp, object context)
		{
			AppContainer.configWindow.StopBlocking();
			// Any status other than Success shows one general warning for the whole batch, without
			// naming which trigger failed.
			if (resp.Status != CommandResponse.CommandStatus.Success)
			{
				AppContainer.ShowMessageBox("Failed to update mode.", "Mode Failed", MessageBoxButton.OK,
					MessageBoxImage.Warning, MessageBoxResult.OK);
			}
		}

		public void ContextHelp_Executed( object sender, ExecutedRoutedEventArgs e )
		{
			SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Trigger_Status);

			string msg = "Help Page: Trigger Status, accessed from Triggers Status Content page";
			LogMessageEditCommand cmd = new LogMessageEditCommand( AppContainer.Config.ConfigVersion, LogType.SYSTEM, msg);
			AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
		}

		private void triggerStatusGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only double-clicks whose original source is a TextBlock open an editor; PLC triggers
			// open by path in the PLC editor, and other triggers open by object.
			if (e.OriginalSource is TextBlock)
			{
				Trigger selected = triggerStatusGrid.SelectedItem as Trigger;
				if (selected != null)
				{
					if (selected is PLCTrigger)
					{
						AppContainer.layout.OpenPLCTriggerEditPane(selected.Path, true);
					}
					else
					{
						AppContainer.layout.OpenTriggerEditPane(selected, true, false);
					}
				}
			}
		}

		private void OpenTrigger_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens one editor per selected trigger, choosing the editor by PLCTrigger type just
			// as the double-click does.
			foreach (Trigger t in triggerStatusGrid.SelectedItems)
			{
				if (t is PLCTrigger)
				{
					AppContainer.layout.OpenPLCTriggerEditPane(t.Path, true);
				}
				else
				{
					AppContainer.layout.OpenTriggerEditPane(t, true, false);
				}
			}
		}

		private void ViewTriggerLog_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// A log opens only when exactly one row is selected; zero or several selected rows
			// show the warning instead.
			if (triggerStatusGrid.SelectedItems.Count == 1)
			{
				Trigger selected = triggerStatusGrid.SelectedItem as Trigger;
				if (selected != null)
				{
					AppContainer.layout.OpenLogPane(LogType.TX_TRIGGER, selected.Path, selected.Path + " Transaction Log");
				}
			}
			else
			{
				AppContainer.ShowMessageBox("You may only open one log at a time!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void ViewTriggerLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (IsTriggerSelected())
			{
				//check if that trigger has any log files to show
				Trigger selected = triggerStatusGrid.SelectedItem as Trigger;
				// Enabled only when the focused trigger passes the RUN check in IsTriggerSelected
				// and has LogSettings; otherwise CanExecute is false.
				if (selected != null	&&	selected.LogSettings != null )
				{
					e.CanExecute = true;
					e.Handled = true;
					return;
				}
			}

			e.CanExecute = false;
		}
	}
}
