/*
 * Shows the live status of one trigger in a pane and keeps it updated while the pane is loaded.
 * InitializeContent resolves the trigger by path, binds it as the data context and subscribes to
 * its property changes. When an online command handler exists, it also requests the current status
 * and starts periodic updates. Loaded repeats that start when polling is off, Unloaded undoes it,
 * and the shared m_polling flag stops the two start paths from starting updates twice. Export and
 * Import round-trip the trigger path through a TriggerStatusContent element, and the same path
 * serves as the key content.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;

using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	public partial class TriggerStatusContent : ConfigToolContent, IXMLConvertable, IKeyContent, IPaneContent
	{
		//local settings
		Trigger m_trigger = null;
		/// <summary>
		/// True from the moment trigger updates start until Unloaded stops them; InitializeContent
		/// and Loaded both check it before starting updates.
		/// </summary>
		bool m_polling = false;
		/// <summary>
		/// Pane supplied through Host; while it is null, a change of trigger path does not retitle
		/// anything.
		/// </summary>
		ViewPane m_host = null;

		public TriggerStatusContent()
		{
			DisplayScope = ProjectType.BF_ONLINE;
			InitializeComponent();
		}

		public void InitializeContent(string trigName)
		{
			// If ResolveTrigger gives null, the data context is cleared and no subscription,
			// polling or overrun visibility change happens.
			m_trigger = AppContainer.Config.ResolveTrigger(trigName);
			this.DataContext = m_trigger;
			if (m_trigger != null && !m_polling)
			{
				m_trigger.PropertyChanged += m_trigger_PropertyChanged;

				if (AppContainer.onlineCommandHandler != null)
				{
					// Requests the status once, then starts periodic updates at
					// AppContainer.pollPeriod, both on this Dispatcher; m_polling is set only when
					// a handler exists.
					AppContainer.onlineCommandHandler.GetTriggerStatus(m_trigger.Path, Dispatcher);
					AppContainer.onlineCommandHandler.StartTriggerUpdate(m_trigger, AppContainer.pollPeriod, Dispatcher);
					m_polling = true;
				}

				// The overrun labels and counters are shown only for PLCTrigger instances; for any
				// other trigger both labels and controls are collapsed.
				if (m_trigger is PLCTrigger)
				{
					ExeOverrunsLabel.Visibility = Visibility.Visible;
					ExeOverrunsControl.Visibility = Visibility.Visible;
					CycleOverrunsLabel.Visibility = Visibility.Visible;
					CycleOverrunsControl.Visibility = Visibility.Visible;
				}
				else
				{
					ExeOverrunsLabel.Visibility = Visibility.Collapsed;
					ExeOverrunsControl.Visibility = Visibility.Collapsed;
					CycleOverrunsLabel.Visibility = Visibility.Collapsed;
					CycleOverrunsControl.Visibility = Visibility.Collapsed;
				}
			}
		}

		void ConfigToolContent_Loaded(object sender, RoutedEventArgs e)
		{
			// The reset button is enabled only when the user has RUN permission.
			ResetStats.IsEnabled = AppContainer.CheckPermission(ProjectPermission.RUN);
			// Starts subscription and polling again when the pane is reloaded after Unloaded
			// cleared m_polling, or when InitializeContent ran without a command handler.
			if (m_trigger != null && !m_polling)
			{
				m_trigger.PropertyChanged += m_trigger_PropertyChanged;
				if (AppContainer.onlineCommandHandler != null)
				{
					AppContainer.onlineCommandHandler.GetTriggerStatus(m_trigger.Path, Dispatcher);
					AppContainer.onlineCommandHandler.StartTriggerUpdate(m_trigger, AppContainer.pollPeriod, Dispatcher);
					m_polling = true;
				}
			}
			ResetStats.Focus();
		}

		//Make the trigger unlink from this when not showing
		void ConfigToolContent_Unloaded(object sender, RoutedEventArgs e)
		{
			if (m_trigger != null)
			{
				m_trigger.PropertyChanged -= m_trigger_PropertyChanged;
			}
			// StopUpdate runs only if polling was started here; m_polling is cleared even without
			// a handler, so a later Loaded can start polling again.
			if (m_polling)
			{
				if (AppContainer.onlineCommandHandler != null)
				{
					AppContainer.onlineCommandHandler.StopUpdate(m_trigger);
				}
				m_polling = false;
			}
		}

		void m_trigger_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Keeps the pane title in step with renames: a trigger whose Path becomes X gives the
			// title "X Status".
			if (e.PropertyName == "Path" && m_host != null)
			{
				m_host.Title = m_trigger.Path + " Status";
			}
		}

		#region IPaneContent implementation

		public ViewPane Host
		{
			get { return m_host; }
			set 
			{
				m_host = value;
			}
		}

		#endregion

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement res = doc.CreateElement("TriggerStatusContent");
			// With no resolved trigger the element has no Trigger attribute, and Import then
			// leaves the content uninitialized.
			if (m_trigger != null)
			{
				res.SetAttribute("Trigger", m_trigger.Path);
			}
			return res;
		}

		#region IXMLConvertable Members

		public void Import(XmlElement elem)
		{
			// Any exception, including one thrown from InitializeContent, is rethrown as an
			// XmlException with the original as its inner exception.
			try
			{
				if (elem.HasAttribute("Trigger"))
				{
					InitializeContent(elem.Attributes.GetNamedItem("Trigger").Value);
				}
			}
			catch (Exception e)
			{
				throw new XmlException("Unexpected XML format at TriggerStatusContent.Import(XmlElement)", e);
			}
		}

		#endregion
		
		#region IKeyContent Members

		public string[] GetKeyContent()
		{
			if (m_trigger != null)
			{
				return new string[] { m_trigger.Path };
			}
			// Returns null rather than an empty array when no trigger is resolved.
			return null;
		}

		/// <summary>
		/// Builds the same one-element key shape that GetKeyContent returns, without needing an
		/// instance.
		/// </summary>
		public static string[] CreateKeyContent(string triggerName)
		{
			return new string[] { triggerName };
		}
		#endregion

		private void ResetStats_Click( object sender, RoutedEventArgs e )
		{
			if (AppContainer.ShowMessageBox("Are you sure you want to reset the status of this trigger?", "Confirm Clear Status",
				MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				// Sent asynchronously with no callback, so this pane does not report the outcome.
				ClearTriggerStatsCommand cmd = new ClearTriggerStatsCommand(m_trigger.Path);
				AppContainer.commClient.SendCommandAsync(cmd, null, null, null);
			}
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Trigger_Status);

			// After the help page is shown, a SYSTEM log message is run through the appliance edit
			// handler.
			string msg = "Help Page: Trigger Status, accessed from Trigger Status Content page";
			LogMessageEditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, msg);
			AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
		}

	}
}
