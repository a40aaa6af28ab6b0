/*
 * Shows live status for a connected appliance and lets the user act on it. Two background timers
 * poll the appliance over its Comm channel, one for module status and one for supervisory
 * controller info. Each poll copies the response into fields, then calls Dispatcher.Invoke so
 * UpdateStatus or UpdateStatus2 renders them on the UI thread. Assigning Appliance detaches the
 * previous one, links its event collection to the attention indicator, sets DataContext,
 * subscribes the log-folder menu and starts slow project updates. Unsubscribe, called from Dispose
 * and from the setter, stops the timers and undoes those subscriptions. Clickable elements take
 * mouse capture on press and act on release, opening panes or sending commands asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.valreNoManager.Configuration_Overview;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.Adapters;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;


namespace SELLELIN.valreNo.valreNoManager
{
	/// <summary>
	/// Interaction logic for Dashboard.xaml
	/// </summary>
	public partial class Dashboard : UserControl, IDisposable
	{


		/// <summary>
		/// Item source for the transaction log menu; it is subscribed to the appliance
		/// configuration in the Appliance setter and unsubscribed in Unsubscribe.
		/// </summary>
		public InterfaceControls.ProjectTXLogFolders txLogFoldersList = new InterfaceControls.ProjectTXLogFolders();

		/// <summary>
		/// Module status snapshot, written by UpdateTimes on a timer thread and read by
		/// UpdateStatus on the UI thread. Disk values are stored after the reserved space is
		/// subtracted; memory values are divided by 1024 only when displayed.
		/// </summary>
		private int cpuUsage;
		private int freeMemory;
		private int totMemory;
		private int freeDisk;
		private int totDisk;
		private TimeSpan uptime;
		private DateTime curTime;

		/// <summary>
		/// Supervisory snapshot, written by UpdateTimes2 and read by UpdateStatus2. The three bit
		/// fields hold the masked value (1, 2 or 0x10000), not 0 or 1, so only zero versus nonzero
		/// matters.
		/// </summary>
		private int activeErrorBit;
		private int commandErrorBit;
		private int dataInSFQBit;
		private int applianceMode;
		private int commandTriggerEcho;
		private int freeRunningCounter;
		private int commandTrigger;
		private int commandCode;
		private int commandParameter;
		private bool bSupervisorConnected;
		private uint ownerSerialNumber;
		private uint ownerVendorID;

		/// <summary>
		/// timer polls module status. timer2 polls supervisory info and is created only when the
		/// version check in StartUpdates passes, so it can stay null.
		/// </summary>
		private System.Timers.Timer timer;
		private System.Timers.Timer timer2;

		/// <summary>
		/// Parameterless delegate used to hand UpdateStatus and UpdateStatus2 to Dispatcher.Invoke.
		/// </summary>
		delegate void UpdateHandler();

		public Dashboard()
		{
			this.InitializeComponent();
			// The menu is bound here but stays empty until Appliance is set and the list
			// subscribes to a configuration.
			this.TransactionLogsMenu.ItemsSource = txLogFoldersList;
	}

		public void Dispose()
		{
			// Stops the timers and drops the project and log-folder subscriptions; the Events
			// handler is detached only by the Appliance setter.
			this.Unsubscribe();
		}

		public void StartUpdates()
		{
			// App.CurAppliance is dereferenced directly, so it must be set before StartUpdates is
			// called.
			if ( App.CurAppliance.VersionLessThan(1,0,19) )
			{
				SupervisorySection.Visibility = Visibility.Hidden; // Appliance supervisory settings pre-date this software
			}
			else
			{
				SupervisorySection.Visibility = Visibility.Visible;
			}
			// Polling once right away fills the display without waiting a full interval.
			UpdateTimes();
			// The rate is in seconds; for example, a rate of 5 gives a 5000 ms repeating timer.
			TimeSpan timeOfDay = TimeSpan.FromSeconds(SystemLimits.Instance.SystemInfoDisplayRate);
			timer = new System.Timers.Timer(timeOfDay.TotalMilliseconds);
			timer.AutoReset = true;
			timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
			timer.Start();
			// Same version test as above, so the supervisory timer exists only when the
			// supervisory section is shown.
			if ( !App.CurAppliance.VersionLessThan(1,0,19) ) // Appliance Supervisory controller handling pre-dates this software
			{
				UpdateTimes2();
				TimeSpan timeOfDay2 = TimeSpan.FromSeconds(SystemLimits.Instance.SupervisoryControllerInfoDisplayRate);
				timer2 = new System.Timers.Timer(timeOfDay2.TotalMilliseconds);
				timer2.AutoReset = true;
				timer2.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed2);
				timer2.Start();
			}
			
		}

		public void StopUpdates()
		{
			// The null checks let StopUpdates run repeatedly, both from Unsubscribe and from the
			// poll methods on disconnect. Nulling the fields makes a later StartUpdates create
			// fresh timers.
			if ( timer != null )
			{
				timer.Stop();
				timer.Dispose();
				timer = null;
			}
			if ( timer2 != null )
			{
				timer2.Stop();
				timer2.Dispose();
				timer2 = null;
			}
		}

		// The timer callback is called on a background thread
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			UpdateTimes();
		}

		private void UpdateTimes()
		{
			// If the appliance is gone or disconnected, both timers are stopped instead of
			// retrying on the next tick.
			if ( (App.CurAppliance != null) && App.CurAppliance.IsConnected && (App.CurAppliance.Comm != null) )
			{
				GetModuleStatusCommand cmd = new GetModuleStatusCommand();
				// SendCommand returns the response directly, so this timer thread waits for it;
				// with AutoReset, the next Elapsed can still fire on another thread meanwhile.
				CommandResponse resp = App.CurAppliance.Comm.SendCommand(cmd);
				if ( (resp != null) && (resp.Status == CommandResponse.CommandStatus.GotModuleStatus) )
				{
					if ( resp is GetModuleStatusResponse )
					{
						GetModuleStatusResponse r = resp as GetModuleStatusResponse;
						this.cpuUsage = r.PercentCPU;
						this.freeMemory = r.FreeMemory;
						this.totMemory = r.TotalMemory;
						// The reserve is converted with two divisions by 1024; for example,
						// 104857600 gives 100. It is then subtracted from both free and total
						// space, so the reserve counts as neither.
						int reserveMB = (int)(SystemLimits.Instance.ReservedDiskSpace / 1024 / 1024);
						this.freeDisk = r.FreeDiskSpace - reserveMB;
						this.totDisk = r.TotalDiskSpace - reserveMB;
						this.uptime = r.Uptime;
						this.curTime = r.CurrentTime;
						// Invoke is synchronous: the timer thread waits while UpdateStatus renders
						// the fields on the UI thread.
						this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHandler(UpdateStatus));
					}
				}
			}
			else
				StopUpdates();
		}

		private void UpdateStatus()
		{
			if ( m_appliance == null ) // Stale operation
				return;

			// Numbers and the date are formatted with the current UI culture.
			IFormatProvider cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;

			if ( m_appliance != null )
				m_appliance.CurrentTime = curTime; // Save Appliance "time". We may disconnect from the appliance so we should save this.

			// M and d are not zero-padded, and HH is the 24-hour clock.
			CurTime.Text = curTime.ToString("yyyy-M-d HH:mm", cultureInfo);
			UpTime.Text = string.Format(cultureInfo, "{0} Days, {1:00} Hours, {2:00} Minutes", uptime.Days, uptime.Hours, uptime.Minutes);

			// Used memory is taken before the zero guard. A zero total becomes 1, so with 0 free
			// the result is 0% with no division by zero. The guard rewrites the field, which the
			// next poll replaces.
			int memUsed = totMemory - freeMemory;
			if ( totMemory <= 0 )
				totMemory = 1;
			// Example: total 2048000 and free 512000 give used 1536000, which shows as 75% and
			// 1500MB of 2000MB.
			int percMem = (memUsed * 100) / totMemory;
			MemoryUsed.Value = percMem;
			MemUsedPerc.Text = string.Format(cultureInfo, "{0}%", percMem);
			MemUsedTxt.Text  = string.Format(cultureInfo, "{0}MB", memUsed / (1024));
			TotMemoryTxt.Text = string.Format(cultureInfo, "{0}MB", totMemory / (1024));

			// Disk values are already in MB, so they are shown without division. For example,
			// total 900 and free 300 give 600MB used and 66% through integer division.
			int diskUsed = totDisk - freeDisk;
			if ( totDisk <= 0 )
				totDisk = 1;
			int percDisk = (diskUsed * 100) /  totDisk;
			FlashUsed.Value = percDisk;
			FlashUsedPerc.Text = string.Format(cultureInfo, "{0}%", percDisk);
			FlashUsedTxt.Text  = string.Format(cultureInfo, "{0}MB", diskUsed);
			TotFlashTxt.Text = string.Format(cultureInfo, "{0}MB", totDisk);

			// CPU is displayed exactly as reported, with no scaling.
			CPUUsed.Value = cpuUsage;
			CPUUsedPerc.Text = string.Format(cultureInfo, "{0}%", cpuUsage);
		}
		private void timer_Elapsed2(object sender, System.Timers.ElapsedEventArgs e)
		{
			UpdateTimes2();
		}
		private void UpdateTimes2()
		{
			// Same connection test as UpdateTimes; a lost connection stops both timers.
			if ( (App.CurAppliance != null) && App.CurAppliance.IsConnected && (App.CurAppliance.Comm != null) )
			{
				GetScheduledConnectionInfoCommand cmd = new GetScheduledConnectionInfoCommand();
				CommandResponse resp = App.CurAppliance.Comm.SendCommand(cmd);
				if ( (resp != null) && (resp.Status == CommandResponse.CommandStatus.GotScheduledConnectionInfo) )
				{
					if ( resp is GetScheduledConnectionInfoResponse )
					{
						GetScheduledConnectionInfoResponse r = resp as GetScheduledConnectionInfoResponse;
						// Each mask picks one bit of the first status word, and the field keeps
						// that bit's value. UpdateStatus2 only compares these fields with zero.
						this.activeErrorBit = r.Info.StatusData[0] & 0x01;
						this.commandErrorBit = r.Info.StatusData[0] & 0x02;
						this.dataInSFQBit = r.Info.StatusData[0] & 0x10000;
						// The remaining status words and the three control words are copied
						// unchanged and later shown as decimal numbers.
						this.applianceMode = r.Info.StatusData[1];
						this.commandTriggerEcho = r.Info.StatusData[2];
						this.freeRunningCounter = r.Info.StatusData[3];
						this.commandTrigger = r.Info.ControlData[0];
						this.commandCode = r.Info.ControlData[1];
						this.commandParameter = r.Info.ControlData[2];
						this.ownerSerialNumber = r.Info.OwnerSerialNumber;
						this.ownerVendorID = r.Info.OwnerVendorId;
						// Any current connection method other than NONE counts as a supervisor
						// being connected.
						if ( r.Info.CurrentConnection == ControlStatus.ControlMethod.NONE )
							this.bSupervisorConnected = false;
						else
							this.bSupervisorConnected = true;
						this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateHandler(UpdateStatus2));
					}
				}
			}
			else
				StopUpdates();
		}
		private void UpdateStatus2()
		{
			// Rendering reads the configured control method from App.CurAppliance and does nothing
			// if any link in that chain is null.
			if ( (App.CurAppliance == null) || (App.CurAppliance.Config == null) || (App.CurAppliance.Config.ControlStatus == null) )
				return;

			bool bSkipValues = false;

			// Tag info is hidden first and shown again only in the TAG branch, so it does not
			// remain visible after the method changes.
			SupervisoryTagInfo.Visibility = Visibility.Hidden;
			// Branch order matters: having no live connection outranks the configured method, and
			// both NONE cases blank the values.
			if ( !bSupervisorConnected )
			{
				SupervisoryDevice.Text = "No controller connected";
				SupervisoryDevice.Foreground = new SolidColorBrush(Colors.Gray);


				bSkipValues = true;
			}
			else if ( App.CurAppliance.Config.ControlStatus.Method == ControlStatus.ControlMethod.NONE )
			{
				SupervisoryDevice.Text = "None";
				SupervisoryDevice.Foreground = new SolidColorBrush(Colors.Gray);
				
				bSkipValues = true;
			}
			else if ( App.CurAppliance.Config.ControlStatus.Method == ControlStatus.ControlMethod.TAG )
			{
				SupervisoryTagInfo.Visibility = Visibility.Visible;
				SupervisoryDevice.Text = "Controller tags";
				SupervisoryDevice.Foreground = new SolidColorBrush(Colors.Green); // Supervisor connected

				ControlTagPath.Text = "Control Tag: " + App.CurAppliance.Config.ControlStatus.ControlTagPath;
				ControlTagPath.Foreground = new SolidColorBrush(Colors.Green);

				StatusTagPath.Text = "Status Tag: " + App.CurAppliance.Config.ControlStatus.StatusTagPath;
				StatusTagPath.Foreground = new SolidColorBrush(Colors.Green);

			}
			else
			{
				// Other methods look up the owning device by the serial number and vendor ID from
				// the last poll. An unknown owner shows an empty name, but the values are still
				// rendered.
				DevInst controller = App.CurAppliance.Config.GetDeviceFromSerialNumberAndVendorID(ownerSerialNumber, ownerVendorID);
				if ( controller == null )
					SupervisoryDevice.Text = "";
				else
					SupervisoryDevice.Text = controller.ConfiguredName;

				SupervisoryDevice.Foreground = new SolidColorBrush(Colors.Green); // Supervisor connected

			}



			// Every value is replaced with a dash, and the method returns before any bit states
			// are drawn.
			if ( bSkipValues )
			{
				ActiveErrorBit.Text = "-";
				ActiveErrorBit.Foreground = new SolidColorBrush(Colors.Black);
				CommandErrorBit.Text = "-";
				CommandErrorBit.Foreground = new SolidColorBrush(Colors.Black);
				DataInSFQBit.Text = "-";
				DataInSFQBit.Foreground = new SolidColorBrush(Colors.Black);
				ApplianceMode.Text = "-";
				CommandTriggerEcho.Text = "-";
				FreeRunningCounter.Text = "-";
				CommandTrigger.Text = "-";
				CommandCode.Text = "-";
				CommandParameter.Text = "-";
				return;
			}
			// A nonzero bit shows as green "On"; zero shows as black "Off". The two bits below
			// follow the same rule.
			if ( activeErrorBit == 0 )
			{
				ActiveErrorBit.Text = "Off";
				ActiveErrorBit.Foreground = new SolidColorBrush(Colors.Black);
			}
			else
			{
				ActiveErrorBit.Text = "On";
				ActiveErrorBit.Foreground = new SolidColorBrush(Colors.Green);
			}
			if ( commandErrorBit == 0 )
			{
				CommandErrorBit.Text = "Off";
				CommandErrorBit.Foreground = new SolidColorBrush(Colors.Black);
			}
			else
			{
				CommandErrorBit.Text = "On";
				CommandErrorBit.Foreground = new SolidColorBrush(Colors.Green);
			}
			if ( dataInSFQBit == 0 )
			{
				DataInSFQBit.Text = "Off";
				DataInSFQBit.Foreground = new SolidColorBrush(Colors.Black);
			}
			else
			{
				DataInSFQBit.Text = "On";
				DataInSFQBit.Foreground = new SolidColorBrush(Colors.Green);
			}
			// Plain decimal rendering of the raw status and control words.
			ApplianceMode.Text = this.applianceMode.ToString();
			CommandTriggerEcho.Text = this.commandTriggerEcho.ToString();
			FreeRunningCounter.Text = this.freeRunningCounter.ToString();
			CommandTrigger.Text = this.commandTrigger.ToString();
			CommandCode.Text = this.commandCode.ToString();
			CommandParameter.Text = this.commandParameter.ToString();
		}

		/// <summary>
		/// Non-null only after a non-null Appliance assignment. UpdateStatus uses null to skip
		/// renders queued after the control was detached.
		/// </summary>
		private SELLELIN.valreNo.EditModel.ManagerObjects.Appliance m_appliance;

		public Appliance Appliance
		{
			get { return m_appliance; }
			set
			{
				// Unsubscribe runs while m_appliance still points at the old appliance, so the
				// slow updates for its projects are the ones stopped.
				if ( m_appliance != null )
				{
					m_appliance.Events.CollectionChanged -= Events_CollectionChanged;
					if ( m_subscribed )
						Unsubscribe();
				}
				if ( value != null )
				{
					m_appliance = value;
					// The initial attention state comes from the current event count;
					// Events_CollectionChanged keeps it in step afterwards.
					if ( m_appliance.Events.Count > 0 )
						GotoAttn();
					else
						GotoNoAttn();
					m_appliance.Events.CollectionChanged += Events_CollectionChanged;
					this.DataContext = value;
					txLogFoldersList.Subscribe(m_appliance.Config);
					// One slow update per project is started on this control's Dispatcher;
					// Unsubscribe stops them by project name.
					foreach ( Project p in m_appliance.Config.Projects )
						m_appliance.OnlineHandler.StartSlowProjectUpdate(p, this.Dispatcher); // Subscribe for slow project updates
					// Tells the next assignment that the old appliance's subscriptions must be
					// undone.
					m_subscribed = true;
				}
				else
				{
					// Clearing to null only drops the reference and DataContext; the detach above
					// has already run if an appliance was set.
					m_appliance = null;
					this.DataContext = null;
				}
			}
		}

		/// <summary>
		/// Toggled by CollapseSuper; it starts false, so the first click shows the supervisory
		/// data.
		/// </summary>
		private bool supervisoryDataVisible = false;

		bool m_subscribed = false;

		private void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Runs on every add, remove or clear. m_appliance is non-null whenever this handler is
			// attached, because the setter detaches it before replacing the field.
			if ( m_appliance.Events.Count > 0 )
				GotoAttn();
			else
				GotoNoAttn();
		}


		private void RequiresAttention_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// An action happens on release only when the press began on this element. The other
			// clickable elements below follow the same capture pattern.
			RequiresAttention.CaptureMouse();
		}
		private void RequiresAttention_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (RequiresAttention.IsMouseCaptured)
			{
				RequiresAttention.ReleaseMouseCapture();
				App.MainWindow.OpenLogPane(LogType.SYSTEM, "System Log", null);
				// The context is null, so on success OnClearEventComplete clears the whole local
				// event list.
				ClearEventCommand cmd = new ClearEventCommand(true,null);
				m_appliance.Comm.SendCommandAsync(cmd, null, OnClearEventComplete, this.Dispatcher);
			}
		}

		private void OnClearEventComplete(CommandResponse resp, object contextObj) // Called in thread context of caller
		{
			if ( (resp != null) && (resp.Status == CommandResponse.CommandStatus.Success) )
			{
				// A List<int> context removes only those IDs; any other context, including null,
				// clears every event.
				List<int> ids = contextObj as List<int>;
				if ( ids != null )
				{
					foreach ( int id in ids )
						m_appliance.Events.Remove(id);
				}
				else
					m_appliance.Events.Clear();
			}
		}

		private void GotoNoAttn()
		{
			// Swaps in a label stored as a resource; FindResource throws if the key is missing.
			TextBlock la = this.FindResource("NoAttentionRequiredLabel") as TextBlock;
			this.AttentionLabel.Content = la;
			NoAttentionRequired.Visibility = Visibility.Visible;;
			RequiresAttention.Visibility = Visibility.Hidden;
		}

		private void GotoAttn()
		{
			TextBlock la = this.FindResource("RequiresAttentionLabel") as TextBlock;
			this.AttentionLabel.Content = la;
			NoAttentionRequired.Visibility = Visibility.Hidden;
			RequiresAttention.Visibility = Visibility.Visible;
		}

		private void OnOpenSystemLog(object sender, RoutedEventArgs e)
		{
			App.MainWindow.OpenLogPane(LogType.SYSTEM, "System Log", null);
		}

		private void ViewTriggerEndpointStatus_MouseDown(object sender, MouseButtonEventArgs e)
		{
			ViewTriggerEndpointStatus.CaptureMouse();
		}

		private void ViewTriggerEndpointStatus_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if ( ViewTriggerEndpointStatus.IsMouseCaptured )
			{
				ViewTriggerEndpointStatus.ReleaseMouseCapture();
				TriggersEndpointsStatusContent tec = new TriggersEndpointsStatusContent();
				// If OpenDialog returns null, the element stays enabled and nothing else happens.
				ViewPane p = App.MainWindow.OpenDialog("Trigger/Endpoint Status", tec);
				if ( p != null )
				{
					// The element is disabled while its pane is open and stored in Tag, so
					// pane_Closed can re-enable it; this keeps one pane open per element.
					ViewTriggerEndpointStatus.IsEnabled = false;
					p.Tag = ViewTriggerEndpointStatus;
					p.Height = 600;
					// A NaN width lets the pane size its width to its content.
					p.Width = double.NaN;
					p.CanResize = true;
					p.Closed+= pane_Closed;

				}
			}
		}

		private void pane_Closed(object sender, RoutedEventArgs e)
		{
			(sender as ViewPane).Closed -= pane_Closed;
			UIElement t = (sender as ViewPane).Tag as UIElement; // Restore control previously disabled
			if ( t != null )
				t.IsEnabled = true;
		}


		private void OnOpenAuditLog(object sender, RoutedEventArgs e)
		{
			App.MainWindow.OpenLogPane(LogType.AUDIT, "Audit Log", null);
		}

		private void OpenLogCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The command may come from an element inside the menu item, so the nearest MenuItem
			// ancestor is used.
			MenuItem mi = e.OriginalSource as MenuItem;
			if ( mi == null )
				mi = VisualUtility.FindVisualParent<MenuItem>(e.OriginalSource as DependencyObject);
			if ( mi == null ) // Likely user clicked on menu heading rather than selecting a p;roject from list
				return;

			// The item's DataContext decides the log: an Endpoint opens an endpoint log, a Trigger
			// opens a trigger log, and anything else opens nothing.
			Endpoint e1 = mi.DataContext as Endpoint;
			if ( e1 != null )
				App.MainWindow.OpenLogPane(LogType.TX_ENDPOINT, e1.Path + " Log", e1.Path);
			else
			{
				Trigger t1 = mi.DataContext as Trigger;
				if ( t1 != null )
					App.MainWindow.OpenLogPane(LogType.TX_TRIGGER, t1.Path + " Log", t1.Path);
			}
		}

		public void OpenLogPane(LogType type, string Title, string path)
		{
			LogDialog dialog = new LogDialog();
			// Requires Appliance to be set; the viewer is built over its configuration, edit
			// handler and Comm.
			dialog.logViewer.InitializeContent(this.Appliance.Config, this.Appliance.EditHandler, Appliance.Comm, type, path);
			ViewPane pane = App.MainWindow.OpenDialog(Title, dialog);
			pane.MinWidth = 652;
			pane.MinContentHeight = 580;
			pane.Width = 652;
			pane.Height = 610;
		}

		private void ChangeMode_GotoStopClicked(object sender, RoutedEventArgs e)
		{
			// The command is passed as its own context so SetModeFinished can apply it locally
			// once the appliance confirms.
			ManagerSetModeCommand cmd = new ManagerSetModeCommand(Config.Mode.Halted);
			m_appliance.Comm.SendCommandAsync(cmd, cmd, SetModeFinished, this.Dispatcher);
		}
		private void ChangeMode_GotoRunClicked(object sender, RoutedEventArgs e)
		{
			ManagerSetModeCommand cmd = new ManagerSetModeCommand(Config.Mode.Running);
			m_appliance.Comm.SendCommandAsync(cmd, cmd, SetModeFinished, this.Dispatcher);
		}

		private void SetModeFinished(CommandResponse resp, object contextObj) // Called on installing thread
		{
			// On success, the mode change is applied to the local configuration under the fixed
			// user name "Guest". On failure, the local configuration is left as it was.
			if ( (resp != null) && (resp.Status == CommandResponse.CommandStatus.Success ) )
				(contextObj as ManagerSetModeCommand).Execute("Guest", App.CurAppliance.Config);
		}

		private void CollapseSuper_MouseDown(object sender, MouseButtonEventArgs e)
		{
			CollapseSuper.CaptureMouse();
			// Marking the event handled keeps the press from bubbling to parent elements.
			e.Handled = true;
		}

		private void CollapseSuper_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Unlike the other elements, every release toggles the panel without checking for
			// capture.
			CollapseSuper.ReleaseMouseCapture();
			supervisoryDataVisible = !supervisoryDataVisible;
			if ( supervisoryDataVisible )
			{
				SupervisoryData.Visibility = Visibility.Visible;
				// The arrow is turned through its RotateTransform: 0 degrees when expanded, 180
				// when collapsed. The element must carry a RotateTransform, or rt is null.
				RotateTransform rt = CollapseSuper.RenderTransform as RotateTransform;
				rt.Angle = 0;
			}
			else
			{
				SupervisoryData.Visibility = Visibility.Hidden;
				RotateTransform rt = CollapseSuper.RenderTransform as RotateTransform;
				rt.Angle = 180;
			}
			e.Handled = true;
		}

		private void ViewConfigurationOverview_MouseDown(object sender, MouseButtonEventArgs e)
		{
			ViewConfigurationOverview.CaptureMouse();
		}
		private void ViewConfigurationOverview_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if ( ViewConfigurationOverview.IsMouseCaptured )
			{
				ViewConfigurationOverview.ReleaseMouseCapture();

				ConfigOverviewCtrl co = new ConfigOverviewCtrl(App.CurAppliance.Config );
				// Uses the same disable-until-closed pattern as the trigger/endpoint pane, with a
				// fixed 800 by 600 size.
				ViewPane pane = App.MainWindow.OpenDialog("Configuration Overview", co, true);
				if ( pane != null )
				{
					ViewConfigurationOverview.IsEnabled = false;
					pane.Tag = ViewConfigurationOverview;
					pane.Width = 800;
					pane.Height = 600;
					pane.Closed += pane_Closed;
				}

			}
		}

		public void Unsubscribe()
		{
			// The timers stop in every case; the subscription teardown runs only when an appliance
			// with a configuration is attached.
			this.StopUpdates();
			if ( (m_appliance != null) && (m_appliance.Config != null) )
			{
				this.txLogFoldersList.Unsubscribe();
				// Stops each project's slow update by name, matching the StartSlowProjectUpdate
				// calls in the Appliance setter.
				m_appliance.Config.Projects.ForEach(project =>
					{
						m_appliance.OnlineHandler.StopSlowProjectUpdate(project.Name); // Unsubscribe for slow project updates
					});
				m_subscribed = false;
			}
		}
	}
}
