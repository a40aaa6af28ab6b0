using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using System.Timers;
using System.Linq;
using log4net;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Adapters;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Timers.Timer;
using Validator = System.Windows.Controls.Validation;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;
using Comm = SELLELIN.valreNo.EditModel.Comm;
using Security = SELLELIN.valreNo.EditModel.Security;
using Visitors = SELLELIN.valreNo.EditModel.Visitors;
using Adapters = SELLELIN.valreNo.EditModel.Adapters;
using ManagerObjects = SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.Tools;
using System.Collections.Specialized;
using SELLELIN.valreNo.ConfigTool;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Markup;
using Newtonsoft.Json.Linq;

namespace SELLELIN.valreNo.ConfigTool
	{
	public partial class App : System.Windows.Application
		{
		public const string ManagerToolTitle = "valreNo Manager";
		public const string ConfigToolTitle = "tManager eATM Project Editor";
		/// <summary>
		/// Environment variable in which the Manager and the Configuration Tool hand the password
		/// to each other, so that it does not show on the command line.
		/// </summary>
		public const string PasswordVariable = "VALRENO_PASSWORD";

		static App m_appReference;

		public App ()
			{
			m_appReference = this;

			// Catch up top level exceptions
			Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
			System.Threading.Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(domain_UnhandledException);
			}

		private bool handlingEx = false;
		/// <summary>
		/// Handles exceptions raised on the UI dispatcher thread. The flag stops a second
		/// exception, raised while the first is being handled, from re-entering HandleException.
		/// </summary>
		void Dispatcher_UnhandledException (object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
			{
			// Handle nested handling calls here
			if (handlingEx == false)
				{
				// Catch exception propagated
				handlingEx = true;
				// showMsg is false here, so dispatcher exceptions are only logged to file and to
				// the appliance. No message box is shown and no browser is opened.
				HandleException(false, e.Exception);
				// The flag is reset only when HandleException returns normally. If it throws, the
				// flag stays set and later dispatcher exceptions are swallowed without logging.
				handlingEx = false;
				}

			// Mark the exception as handled so we don't go through the defaul handling
			e.Handled = true;
			}

		bool handlingNestedEx = false;

		/// <summary>
		/// Runs for exceptions on any thread, where the process cannot continue. Every path here
		/// ends in FailFast, so nothing after this handler runs and no finally blocks or finalizers
		/// execute.
		/// </summary>
		void domain_UnhandledException (object sender, System.UnhandledExceptionEventArgs e)
			{
			Exception ex = e.ExceptionObject as Exception;

			// ExceptionObject can be a non-Exception object thrown from non-CLR code, so only its
			// ToString is available.
			if (ex == null)
				{
				MessageBox.Show(
					"An unknown fatal error has occurred!" + '\n' + e.ExceptionObject.ToString(),
					"Fatal Error",
					MessageBoxButton.OK,
					MessageBoxImage.Exclamation
					);

				// No choice but to fail fast
				Environment.FailFast("A fatal error has occurred!");
				}
			else
				{
				// Handle nested handling calls here
				if (handlingEx == false)
					{
					// Catch exception propagated
					handlingEx = true;
					// handlingEx is deliberately left set. If HandleException itself throws, the
					// next call lands in the nested branch and only shows a bare message.
					HandleException(true, ex);
					}
				// Handle low level nested handling calls here
				else if (handlingNestedEx == false)
					{
					// Guards against showing the nested message box more than once if further
					// exceptions arrive while it is open.
					handlingNestedEx = true;
					MessageBox.Show(
						ex.Message,
						"Nested Fatal Error",
						MessageBoxButton.OK,
						MessageBoxImage.Exclamation
						);
					}

				// Fail Fast
				Environment.FailFast(ex.Message);
				}
			}

		/// <summary>
		/// Order matters: the message box comes first so the user sees it before the file write,
		/// which can throw. Then the log file, then the browser, and last the appliance log, which
		/// runs only while connected.
		/// </summary>
		void HandleException(bool showMsg, Exception ex)
			{
			// Pop up warning window
			string file = String.Format("{0}\\FatalErrorLog.log", InterfaceControls.Util.GetBaseUserFolder());

			if (showMsg)
				{
				StringBuilder msgString = new StringBuilder();
				msgString.AppendLine(String.Format("A fatal error has occurred: {0}" ,ex.Message));
				msgString.AppendLine();
				msgString.AppendLine("Details of this error are being logged to this file: ");
				msgString.AppendLine(file);
				msgString.AppendLine();
				msgString.AppendLine("Contact SELLELIN");

				MessageBox.Show(
					msgString.ToString(),
					"Fatal Error",
					MessageBoxButton.OK,
					MessageBoxImage.Exclamation
					);
				}

			// Log to file
			AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			// The file is opened in append mode, so every fatal error accumulates in one file
			// under the user folder.
			StreamWriter writer = new StreamWriter(file, true);
			writer.WriteLine(String.Format("Version: {1} Timestamp: {0}: ", DateTime.Now.ToString(), name.Version));
			writer.WriteLine(ex.ToString());
			writer.WriteLine();
			writer.Close();

			if (showMsg)
				{
				// Launch Browser to submit DPR
				System.Diagnostics.Process.Start("http://support.example/ecustomer_enu/start.swe?SWECmd=Login&SWECM=S&SWEHo=support.example");
				}

			// Log to Connected appliance if any
			Comm.LogMessageCommand logCmd = new Comm.LogMessageCommand(LogType.SYSTEM, "UI exception: " + ex.ToString());
			// CurAppliance is created in the AppContainer static constructor. The IsConnected
			// check keeps the send from being attempted when there is no live link.
			if (AppContainer.CurAppliance != null && AppContainer.CurAppliance.IsConnected)
				{
				AppContainer.CurAppliance.Comm.SendCommand(logCmd);
				}
			}

		/// <summary>
		/// Does nothing if the App has not been constructed yet or if the named resource is not a
		/// Style. The lookup uses FindResource, which throws when the key is not found at all.
		/// </summary>
		public static void SetMainContainerStyle(string styleName)
			{
			if (m_appReference != null)
				{
				Style s = m_appReference.FindResource(styleName) as Style;
				if (s != null)
					{
					// Swapping the dynamic resource entry restyles every element that references
					// MainContainerEffect.
					m_appReference.Resources["MainContainerEffect"] = s;
					}
				}
			}

		public static string[] args = null;
		void Application_Startup(object sender, StartupEventArgs e)
			{
			// Keeps the command-line arguments so other code can read them after startup through
			// the static field. A password handed over in PasswordVariable is read once, taken out
			// of the environment and added as the last argument, where it stands when given by hand.
			args = e.Args;
			String password = Environment.GetEnvironmentVariable(PasswordVariable);
			if (password != null)
				{
				Environment.SetEnvironmentVariable(PasswordVariable, null);
				args = args.Concat(new String[] { password }).ToArray();
				}
			}

		// Displays the 'Scale' popup.
		private void scaleButton_Click (object sender, RoutedEventArgs e)
			{
			// Expects the sender's parent to have a named element "ScaleControl" that is a Popup.
			// Otherwise the cast yields null and the next line throws.
			FrameworkElement myPane = ((sender as FrameworkElement).Parent as FrameworkElement).FindName("ScaleControl") as FrameworkElement;
			Popup popup = myPane as Popup;
			popup.IsOpen = true;
			}
		} // App

	/// <summary>
	/// This is a static container for the key objects in the application.  It is used
	/// in lieu of the depricated Application.Properties container
	/// </summary>
	public static class AppContainer
		{
		#region Application Level Instances
		/// <summary>
		/// Both paths are computed once at type initialization from the base user folder.
		/// </summary>
		public static readonly String LAYOUT_PATH = String.Format("{0}\\{1}", InterfaceControls.Util.GetBaseUserFolder(), "Layout.xml");
		public static readonly String CONNECTIONS_PATH = String.Format("{0}\\{1}", InterfaceControls.Util.GetBaseUserFolder(), "Connections.dat");

		public static ConfigWindow configWindow;
		public static DragDropUtility dragDropManager;
		public static Layout.PaneManager layout;

		// Needs to be set externally to allow for use of ManagerFactory
		public static Appliance CurAppliance;

		public static LicenseActivation LicenseActivation;

		public static readonly TimeSpan pollPeriod = TimeSpan.FromSeconds(3);
		#endregion // Application Level Instances

		#region EditContent Instances
		static Window m_dlg = null;

		public static IList<Content.EditContent> m_edits = new List<Content.EditContent>();
		#endregion // EditContent Instances

		#region Properties
		public static UIConfig Config
			{
			get { return CurAppliance.Config; }
			}

		public static EditCommandHandler editCommandHandler
			{
			get { return CurAppliance.EditHandler; }
			}

		public static OnlineCommandHandler onlineCommandHandler
			{
			get { return CurAppliance.OnlineHandler; }
			}

		public static Comm.ICommClient commClient
			{
			get { return CurAppliance.Comm; }
			}

		public static String UserName
			{
			get { return CurAppliance.Username; }
			}
		#endregion // Properties

		#region Object Methods
		/// <summary>
		/// Triggers and Endpoints both wrap the same adapter collection, so changes to
		/// project.Adapters are reflected in both views. The cast throws if Adapters does not
		/// implement INotifyCollectionChanged.
		/// </summary>
		public static void LoadProject(Project project)
			{
			Project = project;
			Triggers = new HierarchicalCompObsCol<Trigger>("Triggers")
				{
				BaseList = (INotifyCollectionChanged)project.Adapters
				};
			Endpoints = new HierarchicalCompObsCol<Endpoint>("Endpoints")
				{
				BaseList = (INotifyCollectionChanged)project.Adapters
				};
			}
		public static Project Project
			{
			get;
			set;
			}

		public static ProjectStatus Status
			{
			get;
			set;
			}
		public static HierarchicalCompObsCol<Trigger> Triggers {get; set;}
		public static HierarchicalCompObsCol<Endpoint> Endpoints {get; set;}

		/// <summary>
		/// Clears all three together so that Triggers and Endpoints never outlive the project they
		/// were built from.
		/// </summary>
		public static void ClearProject()
			{
			Project = null;
			Triggers = null;
			Endpoints = null;
			}
		#endregion // Object Methods

		/// <summary>
		/// Cause all the Asynchronous Communications to update their list of ports.
		/// This is called when the license changes or the list of HWPorts has changed.
		/// </summary>
		public static void UpdateAutomationDevices()
			{
			// Config is CurAppliance.Config, so this requires a live appliance object. A new
			// AsyncCommInterfaceInfo is built for each port rather than shared.
			if ( Config.AutomationConfig != null )
				{
				for ( Int32 index = 0; index < Config.AutomationConfig.HWPorts.Count; index++ )
					{
					// Uses configWindow.Dispatcher, so this must run only after the main window
					// has been assigned.
					Config.AutomationConfig.HWPorts[index].UpdateDevices(
						new AsyncCommInterfaceInfo(Config, commClient, onlineCommandHandler, UserName, configWindow.Dispatcher)
						);
					}
				}
			}


		#region Static Constructor
		/// <summary>
		/// Runs on first access to any AppContainer member, so an appliance, a status object and a
		/// license activator always exist before use. The demo file copy also happens at that first
		/// access.
		/// </summary>
		static AppContainer ()
			{
			// Make sure we always start with a clean slate
			UIConfigObjectFactory uiFactory = new UIConfigObjectFactory();
			// CurAppliance is replaced here only at type initialization. The properties below
			// dereference it without null checks and rely on this.
			CurAppliance = new ManagerObjects.Appliance(uiFactory, new UICommands.UICommandFactory(uiFactory));

			Status = new ProjectStatus();
			
			// Initialize the license activator
			LicenseActivation = new LicenseActivation(new LicenseActivation.ShowMessageBoxDelegate(ShowMessageBox), new LicenseActivation.LicenseUpdateCallbackDelegate(LicenseUpdateCallback));

			InterfaceControls.Util.CheckAndCopyDemoFiles();
			}
		#endregion // Static Constructor

		/// <summary>
		/// Extracts the current project name and prepends it to the relative path.
		/// This is meant for use when setting UIConfig elements that contain a full path.
		/// </summary>
		/// <param name="relativePath">The path to be converted.</param>
		/// <returns>The full path.</returns>
		public static String GetFullPath(String relativePath)
			{
			if (String.IsNullOrEmpty(relativePath))
				{
				return "";
				}
			else if (relativePath[0] == '\\') // This indicates a full path already
				{
				return relativePath;
				}
			else
				{
				return "\\" + AppContainer.Project.Name + "\\" + relativePath;
				}
			}

		public static void GotoManager()
			{
			// This ensures only one instance
			if ( !Win32.BringWindowToFront("valreNo Manager", null, null) )
				{
				// Not running let's launch
				if (AppContainer.CurAppliance.IsConnected)
					{
					// Pass the same app instance to the manager if we have one; the password goes in
					// the manager's own environment, not on its command line
					ProcessStartInfo startInfo = new ProcessStartInfo(System.Windows.Forms.Application.StartupPath + "\\valreNoManager.exe",
						String.Format(System.Globalization.CultureInfo.CurrentUICulture, "{0} {1} \"{2}\"",
							AppContainer.CurAppliance.Host,
							AppContainer.CurAppliance.Port,
							AppContainer.CurAppliance.Username)
						);
					startInfo.UseShellExecute = false;
					startInfo.EnvironmentVariables[App.PasswordVariable] = AppContainer.CurAppliance.Password;
					Process.Start(startInfo);
					}
				else
					{
					Process.Start(System.Windows.Forms.Application.StartupPath + "\\valreNoManager");
					}
				}
			}

		public static Boolean CheckPermission(  ProjectPermission   permission )
			{
            // Returns false when no project is loaded instead of checking with a null name.
            Boolean check = AppContainer.Project != null &&
                CheckPermission(AppContainer.Project.Name, permission);
            return check;
			}

		/// <summary>
		/// Any permission value outside EDIT, RUN and OPEN, or a missing permission table, yields
		/// false.
		/// </summary>
		public static Boolean CheckPermission( String projectName, ProjectPermission permission )
			{
			if ( CurAppliance.UserPermissions != null )
				{
				switch ( permission )
					{
					case ProjectPermission.EDIT:
						return CurAppliance.UserPermissions.CheckPermission(UserName, Security.Permission.BuildNameFromProject(projectName, Security.Permission.EDIT.Name));

					case ProjectPermission.RUN:
						return CurAppliance.UserPermissions.CheckPermission(UserName, Security.Permission.BuildNameFromProject(projectName, Security.Permission.RUN.Name));

					case ProjectPermission.OPEN:
						return CurAppliance.UserPermissions.CheckPermission(UserName, Security.Permission.BuildNameFromProject(projectName, Security.Permission.OPEN.Name));
					}
				}
			return false;
			}

		/// <summary>
		/// Checks an appliance-wide permission by name rather than one built from a project name.
		/// </summary>
		public static Boolean CheckPermission(  Security.Permission permission )
			{
			return ( CurAppliance.UserPermissions != null && CurAppliance.UserPermissions.CheckPermission(CurAppliance.Username, permission.Name) );
			}

		#region MessageBox Functions

		// Create wrappers for the Windows.MessageBox.Show so that the calling code
		// can be compatible with both Windows and Web UI.  I am being very explicit
		// in the params so there is no question as to which of the Show() function
		// versions to call based on the params.
		/// <summary>
		/// Display a message box
		/// </summary>
		/// <param name="message">Message to display</param>
		public static MessageBoxResult ShowMessageBox(string message)
			{
			// When the main window exists it becomes the owner, so the box stays in front of it.
			// Before the window is set, an unowned box is shown.
			if (configWindow != null)
				{
				return MessageBox.Show(configWindow, message);
				}

			return MessageBox.Show(message);
			}

		/// <summary>
		/// Display a message box
		/// </summary>
		/// <param name="message">Message to display</param>
		/// <param name="caption">Title in the parent window</param>
		public static MessageBoxResult ShowMessageBox(string message, string caption)
			{
			if (configWindow != null)
				{
				return MessageBox.Show(configWindow, message, caption);
				}

			return MessageBox.Show(message, caption);
			}

		/// <summary>
		/// Display a message box
		/// </summary>
		/// <param name="message">Message to display</param>
		/// <param name="caption">title to set in message box</param>
		/// <param name="button">Identifies which button icon to display in the message box (Okay, Yes, No, etc)</param>
		public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button)
			{
			if (configWindow != null)
				{
				return MessageBox.Show(configWindow, message, caption, button);
				}

			return MessageBox.Show(message, caption, button);
			}

		/// <summary>
		/// Display a message box
		/// </summary>
		/// <param name="message">Message to display</param>
		/// <param name="caption">title to set in message box</param>
		/// <param name="button">Identifies which button icon to display in the message box (Okay, Yes, No, etc)</param>
		/// <param name="icon"></param>
		public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
			{
			if (configWindow != null)
				{
				return MessageBox.Show(configWindow, message, caption, button, icon);
				}

			return MessageBox.Show(message, caption, button, icon);
			}

		/// <summary>
		/// Display a messge box
		/// </summary>
		/// <param name="message">Message to display</param>
		/// <param name="caption">Title to set in message box</param>
		/// <param name="button">Identifies which button icon to display in the message box (Okay, Yes, No, etc)</param>
		/// <param name="icon"></param>
		/// <param name="def"></param>
		public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def)
			{
			if (configWindow != null)
				{
				return MessageBox.Show(configWindow, message, caption, button, icon, def);
				}

			return MessageBox.Show(message, caption, button, icon, def);
			}

		 /// <summary>
		 /// Display a message box
		 /// </summary>
		 /// <param name="message">Message to display</param>
		 /// <param name="caption">Title to set in the message box</param>
		 /// <param name="button">Identifies which button icon to display in the message box (Okay, Yes, No, etc)</param>
		 /// <param name="icon"></param>
		 /// <param name="def"></param>
		 /// <param name="options"></param>
		 /// <returns></returns>
		public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def, MessageBoxOptions options)
			{
			if (configWindow != null)
				{
				return MessageBox.Show(configWindow, message, caption, button, icon, def, options);
				}

			return MessageBox.Show(message, caption, button, icon, def, options);
			}
		#endregion

		public static void ShowPopupMessageBox(String message, Popups.PopupMessageBox.MessageType type, Popups.PopupMessageButtons buttons)
			{
			ShowPopupMessageBox(message, configWindow, System.Windows.Controls.Primitives.PlacementMode.Center, type, buttons);
			}
		public static void ShowPopupMessageBox(String message, Popups.PopupMessageBox.MessageType type, Popups.PopupMessageButtons buttons, Popups.PopupMessageBox.HandleMessageBoxClose callback)
			{
			ShowPopupMessageBox(message, configWindow, System.Windows.Controls.Primitives.PlacementMode.Center, type, buttons, callback);
			}
		/// <summary>
		/// Overloads that take a target control place the popup above it. Those without a control
		/// center it on the main window.
		/// </summary>
		public static void ShowPopupMessageBox(String message, UIElement control, Popups.PopupMessageBox.MessageType type, Popups.PopupMessageButtons buttons)
			{
			ShowPopupMessageBox(message, control, PlacementMode.Top, type, buttons);
			}
		public static void ShowPopupMessageBox(String message, UIElement control, Popups.PopupMessageBox.MessageType type, Popups.PopupMessageButtons buttons, Popups.PopupMessageBox.HandleMessageBoxClose callback)
			{
			ShowPopupMessageBox(message, control, PlacementMode.Top, type, buttons, callback);
			}

		public static void ShowPopupMessageBox(String message, UIElement control, System.Windows.Controls.Primitives.PlacementMode placement, Popups.PopupMessageBox.MessageType type, Popups.PopupMessageButtons buttons) 
			{
			ShowPopupMessageBox(message, control, placement, type, buttons, null);
			}
		/// <summary>
		/// StaysOpen false makes the popup close when focus or a click goes outside it. The
		/// callback is attached before opening so that a close event is not missed.
		/// </summary>
		public static void ShowPopupMessageBox(String message, UIElement control, System.Windows.Controls.Primitives.PlacementMode placement, Popups.PopupMessageBox.MessageType type, Popups.PopupMessageButtons buttons, Popups.PopupMessageBox.HandleMessageBoxClose callback) 
            {
            Popups.PopupMessageBox popup = new Popups.PopupMessageBox
            {
                messageText = { Text = message },
                PlacementTarget = control,
                Placement = placement,
                StaysOpen = false,
                Type = type,
                Buttons = buttons
                };

            if (callback != null)
                {
                popup.MessageBoxClosed += callback;
                }
            popup.IsOpen = true;
            }

		/// <summary>
		/// Used for displaying child windows that resemble modal popups.  Creates
		/// a parent window and shows the dialog UI similar
		/// to a Modal instance.  It shows it modal but we don't stop the main config tool
		/// from running.
		/// </summary>
		/// <param name="content">The IDialogResponse content containing the resizeable dialog.</param>
		public static bool? ShowDialog(IDialogResponse content, string title)
			{
			// m_dlg is a single static field. Nested calls keep the previous dialog and put it
			// back when they return, so content_RequestDialogClose acts on the open dialog.
			Window previousDlg = m_dlg;
			m_dlg = new Window();

			// Create a view pane
			SELLELIN.Controls.ViewPaneLibrary.ViewPane view = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
			view.Content = content;	// Set the content of the view pane
			view.CanResize = false;
			view.CanMove = true;
			view.AllowScale = false;
			view.AllowRollUp = false;
			view.Title = title;
			view.HorizontalAlignment = HorizontalAlignment.Center;
			view.VerticalAlignment = VerticalAlignment.Center;

			// Set the content of the dialog as the view pane
			m_dlg.Content = view;
			m_dlg.Title = title;
			// A transparent, borderless, maximized window acts as a full-screen overlay, and only
			// the centered view pane shows. AllowsTransparency requires WindowStyle.None, which is
			// set on the next lines before showing.
			m_dlg.AllowsTransparency = true;
			m_dlg.Background = Brushes.Transparent;
			m_dlg.WindowStyle = WindowStyle.None;
			m_dlg.WindowState = WindowState.Maximized;

			// Hook up to the close event of the view pane
			view.Closing += delegate(object sender, SELLELIN.Controls.ViewPaneLibrary.ClosingEventArgs args)
				{
				m_dlg.Close();
				};

			// Hook the requets to close from the content
			content.RequestDialogClose += new DialogCloseRequest(content_RequestDialogClose);

			m_dlg.ResizeMode = ResizeMode.NoResize;
			m_dlg.ShowInTaskbar = false;
			m_dlg.Topmost = true;
			m_dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			m_dlg.Owner = configWindow;
			// Blocks until the window closes. The result is the DialogResult set by
			// content_RequestDialogClose, or null when closed through the view pane.
			try
				{
				return m_dlg.ShowDialog();
				}
			finally
				{
				m_dlg = previousDlg;
				}
			}

		private static void content_RequestDialogClose(bool? result)
			{
			// Setting DialogResult on a window shown with ShowDialog already closes it, and the
			// following Close adds nothing more.
			m_dlg.DialogResult = result;
			m_dlg.Close();
			}

		#region Limits Checking
		/// <summary>
		/// Checks whether the adapter, endpoint or trigger limits would be exceeded.
		/// </summary>
		public static bool MaxAdapterLimitReached (Adapters.Adapter adapter, string operationText)
			{
			Visitors.ConfigObjectCountVisitor visit = new Visitors.ConfigObjectCountVisitor();
			Config.accept(visit);

			// The adapter test uses >= because it guards creating one more adapter. With a limit
			// of 10 and 10 present, creation is refused.
			if ( visit.AdapterCount >= SystemLimits.Instance.MaxAdapters )
				{
				ShowMessageBox("Maximum number of adapters has been reached for this appliance.\nYou cannot create a new adapter.", "Error");
				return true;
				}
			// A null adapter checks only the adapter count.
			if ( adapter != null )
				{
				// The endpoint and trigger tests use > because they add the adapter's own counts.
				// With 95 of 100 endpoints, an adapter bringing 5 passes and one bringing 6 fails.
				if ( visit.EndpointCount + adapter.Endpoints.Count > SystemLimits.Instance.MaxEndpoints )
					{
					ShowMessageBox("The adapter " + operationText + " will cause the maximum number of endpoints to be exceeded for this appliance.\nYou cannot " + operationText + " this adapter.", "Error");
					return true;
					}
				// Triggers are limited by the license, while the other limits come from
				// SystemLimits.
				if ( visit.TriggerCount + adapter.Triggers.Count > LicenseActivation.MaxTriggers )
					{
					ShowMessageBox("The adapter " + operationText + " will cause the maximum number of triggers to be exceeded for this appliance.\nYou cannot " + operationText + " this adapter.", "Error");
					return true;
					}
				}

			return false;
			}

		/// <summary>
		/// If exceeded the max amount of messages allowed, will popup a warning and
		/// return true
		/// </summary>
		/// <returns></returns>
		public static bool MaxMapLimitReached ()
			{
			Visitors.ConfigObjectCountVisitor visit = new Visitors.ConfigObjectCountVisitor();
			Config.accept(visit);

			if ( visit.MapCount >= SystemLimits.Instance.MaxMaps )
				{
				ShowMessageBox("Maximum number of maps has been reached for this appliance.\nYou cannot create a new map.", "Error");
				return true;
				}

			return false;
			}

		/// <summary>
		/// See method above this, only does the same for paths.
		/// </summary>
		/// <returns></returns>
		public static bool MaxPathLimitReached ()
			{
			Visitors.ConfigObjectCountVisitor visit = new Visitors.ConfigObjectCountVisitor();
			Config.accept(visit);

			if ( visit.PathCount >= SystemLimits.Instance.MaxPaths )
				{
				ShowMessageBox("Maximum number of message paths has been reached for this appliance.\nYou cannot create a new message path.", "Error");
				return true;
				}

			return false;
			}

		// Callback method for updating the license.  This is called when the license is successfully setup
		public static void LicenseUpdateCallback (LicenseInfo licenseInfo)
			{
			// The license is stored first because InitHWPorts and the pane updates read it from
			// the appliance.
			CurAppliance.licenseInfo = licenseInfo;

			// Anytime the license has been updated, we need to update the HWPorts to match the license
			Config.InitHWPorts(CurAppliance, LicenseActivation);
			// Assumes layout and configWindow are already assigned. A license callback before the
			// UI exists would throw here.
			AppContainer.layout.UpdateAutomationPane();
			AppContainer.configWindow.SetJavaIconVisibility();
			
			UpdateObjectsRemaining();

			if (Content.CertManagerVM.IsActive())
			{
				Content.CertManagerVM.GetInstance().UpdateCertTypes();
			}
			}

		public static void UpdateObjectsRemaining()
			{
			Visitors.ConfigObjectCountVisitor visit = new Visitors.ConfigObjectCountVisitor();
			Config.accept(visit);

			// The results can be negative if current counts already exceed a lowered limit. For
			// example, 12 triggers under a limit of 10 gives -2.
			CurAppliance.RemainingTriggers = LicenseActivation.MaxTriggers - visit.TriggerCount;
			CurAppliance.RemainingMessagePaths = SystemLimits.Instance.MaxPaths - visit.PathCount;
			}

		#endregion // Limits Checking

		#region Notifications
		/// <summary>
		/// Callbacks run in registration order. A callback added twice runs twice, and Remove drops
		/// only the first match. Registering or unregistering during a notify throws, because the
		/// list is being enumerated.
		/// </summary>
		static List<Action> m_deviceChangeNotifyList = new List<Action>();

		public static void RegisterForDeviceNotifications(Action notifyDevices)
			{
			m_deviceChangeNotifyList.Add(notifyDevices);
			}
		public static void UnRegisterForDeviceNotifications(Action notifyDevices)
			{
			m_deviceChangeNotifyList.Remove(notifyDevices);
			}
		public static void NotifyDeviceChanges()
			{
			foreach ( Action Notify in m_deviceChangeNotifyList )
				{
				Notify();
				}
			}

		static List<Action> m_adapterChangeNotifyList = new List<Action>();

		public static void RegisterForAdapterNotifications(Action notifyAdapters)
			{
			m_adapterChangeNotifyList.Add(notifyAdapters);
			}
		public static void UnRegisterForAdapterNotifications(Action notifyAdapters)
			{
			m_adapterChangeNotifyList.Remove(notifyAdapters);
			}
		public static void NotifyAdapterChanges()
			{
			foreach ( Action Notify in m_adapterChangeNotifyList )
				{
				Notify();
				}
			}

		static List<Action> m_endpointChangeNotifyList = new List<Action>();

		public static void RegisterForEndpointNotifications(Action notifyEndpoints)
			{
			m_endpointChangeNotifyList.Add(notifyEndpoints);
			}
		public static void UnRegisterForEndpointNotifications(Action notifyEndpoints)
			{
			m_endpointChangeNotifyList.Remove(notifyEndpoints);
			}
		public static void NotifyEndpointChanges()
			{
			foreach ( Action Notify in m_endpointChangeNotifyList )
				{
				Notify();
				}
			}

		static List<Action> m_triggerChangeNotifyList = new List<Action>();

		public static void RegisterForTriggerNotifications(Action notifyTriggers)
			{
			m_triggerChangeNotifyList.Add(notifyTriggers);
			}
		public static void UnRegisterForTriggerNotifications(Action notifyTriggers)
			{
			m_triggerChangeNotifyList.Remove(notifyTriggers);
			}
		public static void NotifyTriggerChanges()
			{
			foreach ( Action Notify in m_triggerChangeNotifyList )
				{
				Notify();
				}
			}

		static List<Action> m_messagePathChangeNotifyList = new List<Action>();

		public static void RegisterForMessagePathNotifications(Action notifyMessagePaths)
			{
			m_messagePathChangeNotifyList.Add(notifyMessagePaths);
			}
		public static void UnRegisterForMessagePathsNotifications(Action notifyMessagePaths)
			{
			m_messagePathChangeNotifyList.Remove(notifyMessagePaths);
			}
		public static void NotifyMessagePathChanges()
			{
			foreach ( Action Notify in m_messagePathChangeNotifyList )
				{
				Notify();
				}
			}

		// Currently the same as the messagePath notifications, but being separate for uniformity
		static List<Action> m_uiSchemaChangeNotifyList = new List<Action>();
		public static void RegisterForUISchemaNotifications(Action notifyUISchemas)
			{
			m_uiSchemaChangeNotifyList.Add(notifyUISchemas);
			}
		public static void UnRegisterForUISchemaNotifications(Action notifyUISchemas)
			{
			m_uiSchemaChangeNotifyList.Remove(notifyUISchemas);
			}
		public static void NotifyUISchemaChanges()
			{
			foreach (Action Notify in m_uiSchemaChangeNotifyList)
				{
				Notify();
				}
			}
		#endregion // Notifications

		/// <summary>
		/// Displays a message box with an exclamation sign
		/// and "Error" label.
		/// </summary>
		/// <param name="errorMsg">The message text.</param>
		public static void ShowStandardWarningMessage(String errorMsg)
			{
			ShowMessageBox(errorMsg,
						"Error",
						MessageBoxButton.OK,
						MessageBoxImage.Exclamation);
			}

		} // End Class AppContainer

	#region Installer
	/// <summary>
	/// Include our installer class to handle customized installation events
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class ConfigToolInstaller : Installer
		{
		public ConfigToolInstaller () : base()
			{
			InitializeComponent();
			}

		#region Component Designer generated code
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
			{
			if ( disposing && components != null )
				{
				components.Dispose();
				}
			base.Dispose(disposing);
			}

		private void InitializeComponent ()
			{
			components = new System.ComponentModel.Container();
			}

		#endregion

		/// <summary>
		/// This method handles custom uninstall prompting
		/// </summary>
		/// <param name="savedState"></param>
		public override void Uninstall(System.Collections.IDictionary savedState)
			{
			string installPath = Context.Parameters["directory"];
			// The default button is No, so pressing Enter deletes the files. Only the answer No
			// deletes anything.
			if (MessageBox.Show("Would you like to keep your configuration files?", "eATM Configuration Tool Uninstall",
				MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
				{
				string[] files = Directory.GetFiles(installPath);

				foreach (string file in files)
					{
					// ".xml" is matched case-sensitively anywhere in the full path, ".ATM"
					// case-insensitively as decided by StringUtility. The search covers only the
					// top-level install folder.
					if (file.Contains(".xml") || Tools.StringUtility.Contains(file, ".ATM", false))
						{
						File.Delete(file);
						}
					}
				}
			// The base uninstall runs after the user's files are handled, so the folder can be
			// tested for emptiness afterwards.
			base.Uninstall(savedState);

			// The folder is removed only when empty. Kept configuration files therefore keep the
			// directory.
			if (Directory.GetFileSystemEntries(installPath).Length == 0)
				{
				Directory.Delete(installPath, false);
				}
			}
		}
	#endregion Installer
	}
