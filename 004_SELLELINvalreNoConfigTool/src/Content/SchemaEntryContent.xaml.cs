/*
 * An edit pane for adding a schema entry or changing one, by name and base type. The change itself
 * is handed to a delegate supplied by the caller, which reports back later through
 * EditSchemaEntryComplete. InitializeNewContent picks add mode and InitializeContent picks edit
 * mode. DoComplete validates the name, shows a busy overlay and calls the delegate, which either
 * refuses at once or later invokes the completion callback. The m_closing flag links a close
 * attempt to that round trip, so the pane closes only after the result arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for SchemaEntryContent.xaml
	/// </summary>
	public partial class SchemaEntryContent : EditContent
	{
		/// <summary>
		/// DoComplete treats a false return as an immediate refusal and stops the busy overlay
		/// itself. On true, it leaves the overlay running for the completion delegate to stop.
		/// </summary>
		public delegate bool EditSchemaEntryDelegate(string name, Config.BaseType type, out string error, EditSchemaEntryCompleteDelegate editSchemaEntryCompleteDelegate);

		/// <summary>
		/// The path list may be null or empty; only a non-empty list opens the dependencies pane on
		/// failure.
		/// </summary>
		public delegate void EditSchemaEntryCompleteDelegate(bool bOk, string error, System.Collections.Generic.IList<string> sfqNotEmptyEndpointPaths);

		private EditSchemaEntryDelegate m_editSchemaEntryDelegate;
		private bool m_new;
		/// <summary>
		/// Set when a close was turned into an apply. It is cleared on a failed name check, a
		/// refused delegate call and after every completion, so the next close prompts again.
		/// </summary>
		private bool m_closing;
		/// <summary>
		/// Together with m_oldType, holds the values shown when editing began; an edit that leaves
		/// both unchanged skips the delegate.
		/// </summary>
		private string m_oldName;
		private string m_oldType;


		private ViewPane m_host;

		public SchemaEntryContent(EditSchemaEntryDelegate editSchemaEntryDelegate)
		{
			m_editSchemaEntryDelegate = editSchemaEntryDelegate;
			DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
			InitializeComponent();
		}

		public void InitializeNewContent()
		{
			m_new = true;
			// Default type for a new entry. At submit time the Type text is parsed by name into
			// Config.BaseType.
			Type.Text = "INT32";
			OkButton.Content = "Add";
			CancelButton.Content = "Done";
			name.Focus();
		}

		public void InitializeContent(string name, DataType type)
		{
			m_new = false;
			// Initialize schema content
			this.name.Text = name;
			m_oldName = name;
			// Strip array element
			string baseType = type.ToString();
			// Cuts at the last '[', so a string like "INT32[4]" becomes "INT32"; a string with no
			// '[' is kept whole.
			int pos = baseType.LastIndexOf('[');
			if (pos != -1)
				baseType = baseType.Substring(0, pos);
			Type.Text = baseType;
			m_oldType = baseType;

			this.name.Focus();
		}

		public ViewPane Host
		{
			get
			{
				return m_host;
			}
			set
			{
				m_host = value;
				if (value != null)
					value.Closing += new RoutedClosingEventHandler(OnHostClosing);
			}
		}

		void OnHostClosing(object sender, ClosingEventArgs e)
		{
			// check for changes
			if (!e.ForceClose && !m_closing)
			{
				if (AnyChangesMade())
				{
					MessageBoxResult mbr = AppContainer.ShowMessageBox("Do you want to apply your changes before closing?", "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
					switch (mbr)
					{
						case MessageBoxResult.Yes:
							// Answering Yes cancels this close and submits instead. The completion
							// callback then closes the host for an edit, or for an add that
							// succeeded.
							m_closing = true;
							DoComplete();
							e.Cancel = true;
							break;
						case MessageBoxResult.No:
							DoCancel();
							break;
						// Cancel, or dismissing the box, keeps the pane open with its edits.
						default:
							e.Cancel = true;
							break;
					}
				}
				else
					DoCancel();
			}
		}
		#region ICancelMethod Members
		/// <summary>
		///		Cancels all changes made to this content.
		/// </summary>
		public override void CancelChanges()
		{
			ReleaseLock();
		}
		#endregion

		private void ReleaseLock()
		{
		}

		private void OnOK(object sender, RoutedEventArgs e)
		{
			DoComplete();
		}

		private void DoComplete()
		{
			string strError;
			// A bad name resets m_closing, so a close requested through the prompt is abandoned
			// and the pane stays open.
			if (!AppContainer.Config.IsNameValid(name.Text, null, out strError))
			{
				m_closing = false;
				AppContainer.ShowMessageBox(strError, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
				return;
			}
			if (m_new)
			{
				// Without a delegate nothing is submitted and the pane remains open.
				if (m_editSchemaEntryDelegate != null)
				{
					busy.StartBlocking("Creating schema entry...");
					// Enum.Parse throws if the Type text is not a BaseType member name.
					Config.BaseType type = (Config.BaseType)Enum.Parse(typeof(Config.BaseType), Type.Text);
					if (!m_editSchemaEntryDelegate(name.Text, type, out strError, EditSchemaEntryComplete))
					{
						if (!String.IsNullOrEmpty(strError))
						{
							name.Focus();
							AppContainer.ShowMessageBox(strError, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
						}
						m_closing = false;
						busy.StopBlocking();
						return;
					}
				}
			}
			else
			{
				// Unchanged name and type: close the pane without calling the delegate.
				if (m_oldName == name.Text && m_oldType == Type.Text)
				{
					OnCancel(null, null);
					return;
				}
				if (m_editSchemaEntryDelegate != null)
				{
					busy.StartBlocking("Editing schema entry...");
					Config.BaseType type = (Config.BaseType)Enum.Parse(typeof(Config.BaseType), Type.Text);
					if (!m_editSchemaEntryDelegate(name.Text, type, out strError, EditSchemaEntryComplete))
					{
						if (!String.IsNullOrEmpty(strError))
						{
							name.Focus();
							AppContainer.ShowMessageBox(strError, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
						}
						m_closing = false;
						busy.StopBlocking();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Always stops the busy overlay first. On failure with non-empty queue endpoints, those
		/// paths are shown in the dependencies pane. An edit pane closes either way; an add pane
		/// stays open for the next entry unless a close was requested and the add succeeded.
		/// </summary>
		public void EditSchemaEntryComplete(bool bOk, string error, System.Collections.Generic.IList<string> sfqNotEmptyEndpointPaths)
		{
			busy.StopBlocking();
			if(!bOk)
			{
				name.Focus();
				AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
				if (sfqNotEmptyEndpointPaths != null && sfqNotEmptyEndpointPaths.Count > 0)
				{
					ViewPane sfqDependencyPane = AppContainer.layout.OpenSFQDependenciesPane();
					if (sfqDependencyPane.Content is SFQDependencyContent)
					{
						(sfqDependencyPane.Content as SFQDependencyContent).FillSFQDependencyList(sfqNotEmptyEndpointPaths);
					}
				}
			}
			// Example: an add that succeeds after a plain OK click has m_closing false, so the
			// pane stays open for another entry. Any edit result closes the pane.
			if (!m_new || (bOk && m_closing))
				OnCancel(null, null);
			m_closing = false;
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			if (m_host != null)
				m_host.Close(); // close window without asking again for changes...
		}

		private void DoCancel()
		{
			ReleaseLock();
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Modbus_Tag);
			string Log = "Help Page: Modbus Tag, accessed from Schema Entry Content page";
			// Records the help access as a system log entry through the current appliance's edit
			// handler.
			SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand lmec = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, Log);
			AppContainer.CurAppliance.EditHandler.ExecuteCommand(lmec, null, this.Dispatcher, null);
		}

		private void SchemaEntry_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Enter:
					OnOK(sender, e);  // close
					e.Handled = true;
					break;
				case Key.Escape:
					OnCancel(sender, e);  // cancel
					e.Handled = true;
					break;
				default:
					// All other keys go to the base key handling.
					base.OnKeyDown(e);
					break;
			}
		}
	}
}
