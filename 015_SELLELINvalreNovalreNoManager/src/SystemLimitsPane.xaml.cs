/*
 * Shows a read-only table of the system's limits, collected once in the constructor from the
 * SystemLimits singleton plus the licensed trigger count. Each entry is keyed by its display
 * label, and values keep their own types except the memory minimum, which is preformatted text. A
 * help command opens the matching topic and writes an audit log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace SELLELIN.valreNo.valreNoManager {
	public partial class SystemLimitsPane : UserControl {
		/// <summary>
		/// Label-to-value map used as the list's items source; each label must be unique, since a
		/// repeated key makes Add throw.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, object> Limits = new System.Collections.Generic.Dictionary<string, object>();

		public SystemLimitsPane() {
			SELLELIN.valreNo.EditModel.SystemLimits valreNoLimits = SELLELIN.valreNo.EditModel.SystemLimits.Instance;

			Limits.Add("Max Projects", valreNoLimits.MaxProjects);
			Limits.Add("Max Adapters", valreNoLimits.MaxAdapters);
			Limits.Add("Max Endpoints", valreNoLimits.MaxEndpoints);
			// The trigger limit comes from license activation rather than from the system limits
			// object.
			Limits.Add("Max Triggers", App.LicenseActivation.MaxTriggers);
			Limits.Add("Max Maps", valreNoLimits.MaxMaps);
			Limits.Add("Max Message Paths", valreNoLimits.MaxPaths);
			Limits.Add("Allow Reset of Admin Account", valreNoLimits.AllowResetAdminAccount);
			// "N0" adds group separators and drops decimals, so 1048576 displays as "1,048,576"
			// under a culture that uses commas.
			string tmpMem = string.Format("{0:N0}", valreNoLimits.MinMemoryBytes);
			Limits.Add("Min Memory Bytes", tmpMem);
			Limits.Add("Suspend Memory Percent", valreNoLimits.SuspendMemoryPercent);
			Limits.Add("Run Memory Percent", valreNoLimits.RunMemoryPercent);
			Limits.Add("System Info Display Rate(sec)", valreNoLimits.SystemInfoDisplayRate);
			Limits.Add("Supervisory Controller Info Display Rate(sec)", valreNoLimits.SupervisoryControllerInfoDisplayRate);
			Limits.Add("Max Tags View Size", valreNoLimits.MaxStatusTags);
			Limits.Add("Max Stored Proc String Length", valreNoLimits.MaxStoredProcStringLength);
			Limits.Add("First SFQ Notification", valreNoLimits.FirstSFQNotification);
			Limits.Add("Max Where and OrderBy Clauses", valreNoLimits.MaxWhereAndOrderByClauses);
			Limits.Add("Max SFQ Size(MB)", valreNoLimits.MaxSFQMBSize);
			Limits.Add("Max Name Length", valreNoLimits.MaxNameLength);
			Limits.Add("Min Trigger Scan Period(ms)", valreNoLimits.MinTriggerScanPeriod);
			Limits.Add("Allow NULLs in SELECT", valreNoLimits.AllowNullsInSelect);
			
			// The list exists only after InitializeComponent, so the items source is assigned
			// afterwards.
			InitializeComponent();

			this.LimitsList.ItemsSource = Limits;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			LimitsList.Focus();
		}

		/// <summary>
		/// Unlike the subnet settings pane, this logs the help access with no check that the
		/// appliance is connected.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
			SELLELIN.HelpInterface.Help.ShowContextHelp(App.MainWindow, SELLELIN.HelpInterface.ContextIDs.System_Limits);
			string auditHdr = "Help Page: System Limits, accessed from System Limits Pane";
			// Create command and log message, using header that has been built above
					SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand logcmd = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(((SELLELIN.valreNo.EditModel.Config)App.CurAppliance.Config).ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, auditHdr);
					// Execute the comand
					App.CurAppliance.EditHandler.ExecuteCommand(logcmd, null, this.Dispatcher, null);
		}
	}
}
