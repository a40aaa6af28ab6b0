/*
 * Creates a new tag on a device or edits an existing one, turning the name, address type, data
 * type, string size and up to three array dimensions typed into the controls into a tag instance.
 * Initialize picks the mode from the bound tag: an empty name fills in defaults for adding, and
 * otherwise the controls are loaded from the tag and the given lock is kept. On OK, or when the
 * user chooses to apply before closing, DoComplete validates and builds the edited tag. It then
 * sends either a create command or a composite of the edit, deletes of array references that no
 * longer fit, and updates for objects that use the tag. EditCompleteCallback finishes the work on
 * the Dispatcher, and the m_closing flag is shared by the closing handler, DoComplete and the
 * callback so a close that this code starts does not prompt again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.ConfigTool.UICommands;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for SiemensS7EnhTagEditContent.xaml
	/// </summary>
	public partial class SiemensS7EnhTagEditContent : EditContent, IPaneContent, ITagEditContent
	{
		/// <summary>
		/// True while adding a tag (empty name at Initialize) and false while editing. It decides
		/// whether a lock is released, whether original XML exists, and whether DoComplete creates
		/// or edits.
		/// </summary>
		bool					m_new;
		/// <summary>
		/// Set when this code closes the host itself, so OnHostClosing lets that close through
		/// without asking again. It is cleared whenever an apply fails, so a later close asks
		/// again.
		/// </summary>
		bool					m_closing;
		SiemensS7EnhDevInst		m_device;
		/// <summary>
		/// The tag bound through DataContext. In edit mode it keeps the original values, which
		/// edited copies are cloned from and compared against.
		/// </summary>
		SiemensS7EnhTagInst		m_tagInst;
		/// <summary>
		/// Holds the single lock passed to Initialize for an edit, and is null when adding or when
		/// no lock was given. The edit path hands m_locks[0] to the edit command, and ReleaseLock
		/// sends the list in an unlock command.
		/// </summary>
		List<EditModel.EditCommands.Lock>	m_locks;

		ViewPane m_host;
		public SiemensS7EnhTagEditContent()
		{
            // The pane is offered in both offline and online projects.
            DisplayScope = SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_OFFLINE | SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_ONLINE;
			InitializeComponent();
		}

		/// <summary>
		/// DataContext must already hold the tag, because the mode is read from it. With a null
		/// device nothing is loaded, m_new stays false and only the focus is set.
		/// </summary>
		public void Initialize( DevInst dev, EditModel.EditCommands.Lock Lock )
		{
			if (dev != null)
			{
				m_tagInst = DataContext as SiemensS7EnhTagInst;
				m_device = dev as SiemensS7EnhDevInst;

				// A tag without a name means a new one is being added.
				if (string.IsNullOrEmpty(m_tagInst.Name))
				{
					InitializeNewContent();
				}
				else
				{
					if (Lock != null)
					{
						m_locks = new List<EditModel.EditCommands.Lock>();
						m_locks.Add( Lock );
					}
					InitializeContent();
				}
			}

            name.Focus();
		}

		public ViewPane Host
		{
			get { return m_host; }
			// Each non-null host that is assigned gets OnHostClosing attached to its Closing
			// event, which is how unapplied changes are caught when the pane closes.
			set
			{
				m_host = value;
				if (value != null)
				{
					value.Closing += OnHostClosing;
				}
			}
		}

		/// <summary>
		/// Runs on every close of the host pane. When changes exist, the user chooses to apply
		/// them, discard them or stay open. With no changes the lock is simply released and the
		/// close goes ahead.
		/// </summary>
		void OnHostClosing( object sender, ClosingEventArgs e )
		{
			if (!e.ForceClose && !m_closing)	// If ForceClose is true, we just close without checking for changes.
			{
				if (AnyChangesMade())
				{
					MessageBoxResult pick = AppContainer.ShowMessageBox( "Do you want to apply your changes before closing?", "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes );
					switch (pick)
					{
						case MessageBoxResult.Yes:
							m_closing = true;	// Set this so OnHostClosing() doesn't re-enter when Close() is called from DoComplete() below
							DoComplete();
							e.Cancel = true;	// Cancel this close operation. Will call again when DoComplete() calls Close()
							break;
						case MessageBoxResult.No:
							// No discards the edits: the lock is released and the close continues.
							DoCancel();
							break;
						default:				// MessageBoxResult.Cancel || MessageBoxResult.None (when user presses "X")
							e.Cancel = true;
							break;
					}
				}
				else
				{
					DoCancel();
				}
			}
		}
		
		/// <summary>
		/// Puts the controls in add mode. The buttons read Add and Done, and the fields start at an
		/// input address, BOOL, a string size of 254 and no array dimensions.
		/// </summary>
		public void InitializeNewContent()
		{
			m_new = true;

			// Set initial values for controls.
			AddressType.Text	= "Input (I)";
			DataType.Text		= "BOOL";
			StringSize.Text		= "254";
			xDim.Text			= "0";
			yDim.Text			= "0";
			zDim.Text			= "0";

			OkButton.Content		= "Add";
			CancelButton.Content	= "Done";
		}

		/// <summary>
		/// Loads the controls from m_tagInst for an edit and registers this pane in
		/// AppContainer.m_edits; ReleaseLock removes it again.
		/// </summary>
		public void InitializeContent()
		{
			m_new = false;

			if (m_tagInst != null)
			{
				name.Text = m_tagInst.Name;
				// Struct tags store the generic STRUCT code, so the struct's own name is shown
				// instead, matching the items OnAddressTypeChanged lists for data blocks.
				if (m_tagInst.S7EnhDaType == "STRUCT")
				{
					DataType.Text = m_tagInst.Type.StructName;
				}
				else
				{
					DataType.Text = m_tagInst.S7EnhDaType;
				}
				SetArrayDimsControls();

				if (DataType.Text == "STRING")
				{
					int strSize = m_tagInst.Type.ElementSize - 2;	// Discount the 2 control bytes from the edit model size

					// For example, an element size of 12 shows 10. A size of 2 or less would give
					// 0 or less, so the default 254 is shown instead.
					if (strSize >= 1)
					{
						StringSize.Text = strSize.ToString();
					}
					else
					{
						StringSize.Text = "254";
					}
				}
				else
				{
					// Other types keep 254 in the string size field, a value ValidateControls
					// accepts if the type is later changed to STRING.
					StringSize.Text = "254";
				}
			}

			AppContainer.m_edits.Add( this );
		}

		/// <summary>
		/// Discarding changes only releases the edit lock; the controls are left as they are.
		/// </summary>
		public override void CancelChanges()
		{
			ReleaseLock();
		}

		/// <summary>
		/// Only an edit holds a lock. An unlock command carrying m_locks is sent when a comm client
		/// exists, and the pane leaves AppContainer.m_edits whether or not the command was sent.
		/// </summary>
		void ReleaseLock()
		{
			if (!m_new)
			{
				EditModel.Comm.UnlockCommand unlock = new EditModel.Comm.UnlockCommand();
				unlock.Locks = m_locks;

				if (AppContainer.commClient != null)
				{
					AppContainer.commClient.SendCommand( unlock );
				}
				AppContainer.m_edits.Remove( this );
			}
		}

		/// <summary>
		/// Returns null when adding, since there is no earlier tag to compare against. Otherwise
		/// the bound tag is exported into a fresh document.
		/// </summary>
		public override XmlElement GetOriginalXML()
		{
			if (m_new || m_tagInst == null)
			{
				return null;
			}

			XmlDocument newdoc = new XmlDocument();
			return m_tagInst.Export( newdoc );
		}

		/// <summary>
		/// Returns null instead of throwing when the controls fail validation, so a caller
		/// comparing the two exports gets null for invalid input.
		/// </summary>
		public override XmlElement GetEditedXML()
		{
			try
			{
				SiemensS7EnhTagInst s7TagInst = GetEditedTagInst();
				XmlDocument newdoc = new XmlDocument();
				return s7TagInst.Export( newdoc );
			}
			catch (Exception)
			{
				return null;
			}
		}

		void OnOK( object sender, RoutedEventArgs e )
		{
			DoComplete();
		}

		/// <summary>
		/// Gets a SiemensS7EnhTagInst containing the values in the controls.
		/// Throws an exception if validation failed.
		/// </summary>
		/// <returns></returns>
		SiemensS7EnhTagInst GetEditedTagInst()
		{
			// Validation runs first so that GetDataType and GetArrayDims can parse the fields
			// without their own error reporting.
			ValidateControls();

			//  Get the data type
			BinaryDataType dataType	= GetDataType();

			SiemensS7EnhTagInst s7TagInst;
			if (m_new)
			{
				s7TagInst = new SiemensS7EnhTagInst( m_device, name.Text, dataType );
			}
			else
			{
				// An edit works on a clone, so m_tagInst keeps the original values for the change
				// check in DoComplete and for the edit command.
				s7TagInst = m_tagInst.Clone() as SiemensS7EnhTagInst;
				s7TagInst.Name = name.Text;
				s7TagInst.Type = dataType;
			}

			// The dims go onto the newly built type, and a null from GetArrayDims leaves the tag
			// with no array dimensions.
			s7TagInst.Type.ArrayDims = GetArrayDims();

			// Struct types are stored under the generic STRUCT code, the reverse of the mapping in
			// InitializeContent.
			if (dataType.BaseType == Config.BaseType.STRUCT)
			{
				s7TagInst.S7EnhDaType = "STRUCT";
			}
			else
			{
				s7TagInst.S7EnhDaType = DataType.Text;
			}

			s7TagInst.UserCreated = true;

			string daType = AddressType.Text;
			// Tags with an input or peripheral input address are read-only; every other address
			// type is writable.
			if ((daType == "Input (I)") || (daType == "Peripheral Input (PI)"))
			{
				s7TagInst.IsReadonly = true;
			}
			else
			{
				s7TagInst.IsReadonly = false;
			}

		    return s7TagInst;
		}

		// Create the command and schedule its execution
		void DoComplete()
		{
			SiemensS7EnhTagInst editedS7EnhTagInst;

			// First, try to create the new tag instance
			try
			{
				editedS7EnhTagInst = GetEditedTagInst();
			}
			catch (Exception ex)
			{
				// A validation error is shown as its exception message. m_closing is cleared so a
				// later close asks about the changes again.
				m_closing = false;
				AppContainer.ShowMessageBox( ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None );
				return;
			}

			// Edit: Check if any changes made and skip commiting if not
			if (!m_new)
			{
				// When the exported edit matches the original XML, no command is needed. The pane
				// closes, if it was not already closing, and the lock is released.
				XmlElement originalXML = GetOriginalXML();
				XmlDocument newdoc = new XmlDocument();
				XmlElement editedXML = editedS7EnhTagInst.Export( newdoc );
				if (CheckForChanges( originalXML, editedXML ) == false)
				{
					if (!m_closing)
					{
						if (m_host != null)
						{
							m_closing = true;
							m_host.Close();
						}
					}

					ReleaseLock();
					return;
				}
			}

			EditModel.EditCommands.EditCommand cmd;

			// Create and schedule the tag edit command
			if (m_new)
			{
				// The busy overlay stays up until EditCompleteCallback runs, or until one of the
				// early returns below stops it.
				busy.StartBlocking( "Creating tag..." );
				cmd = new UICommands.UICreateTagInstCommand( AppContainer.Config.ConfigVersion, m_device.Path, editedS7EnhTagInst );
			}
			else
			{
				busy.StartBlocking( "Editing tag..." );

				// First see if any tags need to be deleted because we are reducing the array bounds.
				List<TagInst> arrayRefsToBeDeleted	= new List<TagInst>();
				// Fills arrayRefsToBeDeleted by comparing the old and new types of the tag. An
				// empty list lets the edit go ahead without the usage check.
				m_device.GetTagInstsToDeleteBecauseOfArrayEdit( m_tagInst.Name, "", m_tagInst.Type, editedS7EnhTagInst.Type, arrayRefsToBeDeleted );
				if (arrayRefsToBeDeleted.Count > 0)
				{
					// Check if any of the child tags are in use. If so, don't edit them (and don't edit this tag at all)
					TagInUseVisitor tagIsUsedVisitor = new TagInUseVisitor( arrayRefsToBeDeleted, true );
					AppContainer.Config.accept( tagIsUsedVisitor );
					// If any of them is used, nothing is sent. The busy overlay stops, the user is
					// told, and a pane listing the users opens at the host's offset plus its
					// minimum size, so each reference can be removed first.
					if (tagIsUsedVisitor.bIsUsed == true)
					{
						m_closing = false;
						busy.StopBlocking();
						AppContainer.ShowMessageBox( "You have changed the array dimensions of the tag.\nSome of the uses of the array are now outside the scope of the array bounds.\nYou must delete all invalid array bound references to this tag\nbefore you can make these array dimension changes.", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None );
						string name = "Objects with invalid array references to tag '" + m_tagInst.ShortPath + "'";
						ViewPane view = AppContainer.layout.OpenNeedsEditPane( name, Host.XOffset + Host.MinWidth, Host.YOffset + Host.MinHeight, Host.HorizontalAlignment, Host.VerticalAlignment );
						if (view.Content is NeedsEditContent)
						{
							(view.Content as NeedsEditContent).FillNeedsEditList( tagIsUsedVisitor.usedByList );
						}

						return;
					}
				}

				// The edit command takes over the lock held since Initialize. This path reads
				// m_locks[0], so it expects Initialize to have received a lock.
				cmd = new EditTagInstCommand( AppContainer.Config, m_device.Path, m_tagInst, editedS7EnhTagInst, false );
				(cmd as EditTagInstCommand).MoveLockToUIManagedLocks( m_locks[0] );

				// The edit goes first in the composite, followed by one delete per array reference
				// collected above.
				CompositeEditCommand editAndDeleteCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
				editAndDeleteCmd.AddCommand( cmd );
				foreach(TagInst arrayRef in arrayRefsToBeDeleted)
				{
					//      editing a tag causes queuing of deletion of those tags
					DeleteTagInstCommand deleteArrayRef = new DeleteTagInstCommand( AppContainer.Config, m_device.Path, arrayRef );
					editAndDeleteCmd.AddCommand( deleteArrayRef );
				}

				//      generate all the tag edit deltas
				List<TagInst> typeModifiedChildTags = new List<TagInst>();
				try
				{
					// Adds further child-tag edits to editAndDeleteCmd and collects in
					// typeModifiedChildTags the child tags whose type changed. A
					// ValidationException aborts the whole edit and its message is shown.
					m_device.GetChildTagInstsEdits( AppContainer.Config, arrayRefsToBeDeleted, typeModifiedChildTags, editAndDeleteCmd, m_tagInst, editedS7EnhTagInst );
				}
				catch (ValidationException ex)
				{
					m_closing = false;
					busy.StopBlocking();
					AppContainer.ShowMessageBox( ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None );
					return;
				}

				EditModel.EditCommands.EditCommand theEditDeletes = editAndDeleteCmd;

				//      Create the tag update commands for the name and type change if this was a name or type change.
				if (m_tagInst.ShortPath != editedS7EnhTagInst.ShortPath ||
					EditModel.DataType.compareDataTypes( m_tagInst.Type, editedS7EnhTagInst.Type ) == false ||
					typeModifiedChildTags.Count > 0)
				{
					CompositeEditCommand tagUpdateCommands = CreateTagUpdateCommands( theEditDeletes, m_tagInst, editedS7EnhTagInst, typeModifiedChildTags );
					// Null means the trial run failed or the user declined to stop running
					// objects. The edit is dropped and the pane stays open.
					if (tagUpdateCommands == null)
					{
						m_closing = false;
						busy.StopBlocking();
						return;
					}

					// An empty update set leaves the command unchanged. Otherwise the edit and
					// deletes come first, then the updates, all in one composite.
					if (tagUpdateCommands.Count > 0)
					{
						CompositeEditCommand compositeCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
						compositeCommand.AddCommand( theEditDeletes );
						compositeCommand.AddCommand( tagUpdateCommands );
						theEditDeletes = compositeCommand;
					}
				}

				cmd = theEditDeletes;
			}

			// Both the create and the edit run through the handler with reference resolution, and
			// EditCompleteCallback receives the result on this pane's Dispatcher.
			AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences( cmd, EditCompleteCallback, Dispatcher, null );
		}
		
		/// <summary>
		/// Pseudo-executes the command on a duplicate of the EditModel. Then compares the results to the original EditModel
		/// to see what needs to be changed for programs, procedures and quicklooks that use this tag instance.
		/// Returns a CompositeEditCommand containing the proper edits needed for things used in quicklooks, programs or
		/// procedures that need changing. Returns null if the pseudo-execution failed.
		/// Also returns null if running programs or procedures depend on this change and the user declines to stop them.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="oldS7EnhTagInst"></param>
		/// <param name="newS7EnhTaginst"></param>
		/// <param name="typeModifiedChildTags"></param>
		/// <returns></returns>
		CompositeEditCommand CreateTagUpdateCommands( EditModel.EditCommands.EditCommand cmd, SiemensS7EnhTagInst oldS7EnhTagInst, SiemensS7EnhTagInst newS7EnhTaginst, List<TagInst> typeModifiedChildTags )
		{
			// Create the test model based on the current layout of the configuration.
			XmlDocument xmldoc = new XmlDocument();
			// The trial config is built from an XML export of the live configuration, with each
			// device's tag list cloned into it. The command then runs on that copy rather than on
			// AppContainer.Config.
			AppContainer.Config.Export( xmldoc );
			UIConfigObjectFactory f = new UIConfigObjectFactory();
			UICommandFactory cf = new UICommandFactory( f );

			UIConfig config = new UIConfig(xmldoc.DocumentElement, f );
			config.AutomationSchema = AppContainer.Config.AutomationSchema;
			config.TagLists = new ObsConfigObjCollection<UIDevSchema>();
			foreach (UIDevSchema dev in AppContainer.Config.TagLists)
			{
				config.TagLists.Add( dev.Clone() as UIDevSchema );
			}

			// Add this tag to the test model so ResolveReferences can see it.
			UIDevSchema devSchema;
			// The edited tag replaces the old one, by name, in its device's tag list. If the
			// device is not found, the trial runs without this change.
			if (config.TagLists.TryGetValue( newS7EnhTaginst.Parent.Name, out devSchema ))
			{
				devSchema.RemoveChild( oldS7EnhTagInst.Name );
				devSchema.AddTag( oldS7EnhTagInst.Parent, newS7EnhTaginst );
			}

			// Wrap it in a ResolveReferences command to ensure up to date.
			CompositeEditCommand resolveCmd = EditCommandHandler.CreateResolveReferencesWrapperCommand( cmd.CleanCommand( cf ) as EditModel.EditCommands.EditCommand );
			CommandResponse response = config.ExecuteCommand( "user", resolveCmd );
			config.ConfigVersion -= 1;	// revert version number change

			// A null response, or any status other than Success, ends the edit with a message and
			// a null result.
			if (response == null || response.Status != CommandResponse.CommandStatus.Success)
			{
				AppContainer.ShowMessageBox( "Tag update failed.", "Error" );
				return null;
			}

			// We are only interested in program/procedure/quicklook usage. If you edit the name of a tag, for instance, that is in
			// a quicklook's format, we do not recreate the entire quicklook, just the related format references.
			TagUpdateVisitor tagUpdateVisitor = new TagUpdateVisitor( config, m_tagInst, newS7EnhTaginst, typeModifiedChildTags );
			// The visitor walks the trial config with the original tag, the edited tag and the
			// retyped child tags, and leaves the update commands in compositeCmd.
			config.accept( tagUpdateVisitor );

			CompositeEditCommand tagUpdateCommands = tagUpdateVisitor.compositeCmd;

			// Running programs with triggers that depend on this tag must be stopped before the tag can be updated.
			// Ask the operator before going ahead.
			if (tagUpdateCommands.AnyRunningStopEntries( AppContainer.Config ))
			{
				MessageBoxResult pick = AppContainer.ShowMessageBox
				(
					"Tag has dependent objects.\nDo you wish to stop the following objects and update the tag?\n" +
					tagUpdateCommands.GetStopTriggersWarningList( AppContainer.Config ),
					"Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No
				);

				// Any answer but Yes returns null, so DoComplete drops the edit.
				if (pick != MessageBoxResult.Yes)
				{
					return null;
				}
			}

			return tagUpdateCommands;
		}
	
		/// <summary>
		/// Runs on the Dispatcher once the command finishes, and always stops the busy overlay
		/// first.
		/// </summary>
		void EditCompleteCallback( CommandResponse response, Command cmd, Object contextObj )
		{
			busy.StopBlocking();

			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				// After a successful create the pane stays open with "Add" and "Done", so more
				// tags can be added, unless the create came from closing the pane.
				if (!m_new)
				{
					// Close the editor
					if (m_host != null)
					{
						// m_closing is set before Close so OnHostClosing does not ask about
						// changes that were just applied.
						m_closing = true;
						m_host.Close();
					}
					ReleaseLock();
				}
				// A close that applied the new tag goes ahead once the tag is created.
				else if (m_closing && m_host != null)
				{
					// m_closing is still set from the Yes answer in OnHostClosing, so this close
					// goes straight through.
					m_host.Close();
				}
			}
			else
			{
				// Any failure clears m_closing, so a close that was waiting on this apply is
				// abandoned and the pane stays open.
				m_closing = false;

				if (m_new)
				{
					CompositeCommandResponse response2 = response as CompositeCommandResponse;
					// A failed create is checked as a composite response. When its last response
					// reports ObjectAlreadyExists, the duplicate-name message is shown; otherwise
					// the generic one with the failure reason.
					if (response2 != null && response2.Responses.Count > 0 && response2.Responses[response2.Responses.Count-1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists)
					{
						AppContainer.ShowMessageBox( "Create tag failed!\nA tag with this name already exists in this device." + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK );
					}
					else
					{
						AppContainer.ShowMessageBox( "Create tag failed!\n" + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK );
					}
				}
				else
				{
					AppContainer.ShowMessageBox( "Edit tag failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK );
				}
			}
		}

		/// <summary>
		/// Cancel (or Done) only closes the host; the change check and lock release happen in
		/// OnHostClosing. Without a host, nothing happens.
		/// </summary>
		void OnCancel( object sender, RoutedEventArgs e )
		{
			if (m_host != null)
			{
				m_host.Close();
			}
		}

		void DoCancel()
		{
			ReleaseLock();
		}

		/// <summary>
		/// Throws ValidationException with a message and moves focus to the field at fault. Checks
		/// run in the order name, string size, X, Y, Z, so only the first problem is reported.
		/// </summary>
		void ValidateControls()
		{
			string errorString;
			if (!SELLELIN.valreNo.EditModel.Config.IsTagNameValid( name.Text, out errorString ))
			{
				name.Focus();
				throw new ValidationException( errorString );
			}

			// The string size counts characters only. GetDataType adds the 2 control bytes, so 254
			// gives an element size of 256.
			if (DataType.Text == "STRING")
			{
				int stringSize;
				if (!Int32.TryParse( StringSize.Text, out stringSize ))
				{
					StringSize.Focus();
					throw new ValidationException( "String size must be an integer." );
				}

				if (stringSize < 1 || stringSize > 254)
				{
					StringSize.Focus();
					throw new ValidationException( "String size must be >= 1 and <= 254." );
				}
			}

			// It's ok to have a blank X Dim. Indicates no array dimensions.
			int xDimInt;
			if (!Int32.TryParse( xDim.Text, out xDimInt ))
			{
				if (String.IsNullOrEmpty( xDim.Text ))
				{
					xDimInt = 0;
				}
				else
				{
					xDim.Focus();
					throw new ValidationException( "X Dimension must be an integer." );
				}
			}

			// Each dimension is limited to 0 through 65535.
			if (xDimInt < 0 || xDimInt > 65535)
			{
				xDim.Focus();
				throw new ValidationException( "X Dimension must be >= 0 and <= 65535." );
			}

			// If X dim is either 0 or blank we don't check Y dim. Means Y has no dims.
			int yDimInt = 0;
			// A zero X means no array, so Y must be blank or exactly "0". Text such as "00" is
			// rejected.
			if (xDimInt == 0)
			{
				if (yDim.Text != "0" && !String.IsNullOrEmpty(yDim.Text))
				{
					yDim.Focus();
					throw new ValidationException( "If X Dimension is 0, Y Dimension must also be 0." );
				}
			}
			else
			{
				if (!Int32.TryParse( yDim.Text, out yDimInt ))
				{
					if (String.IsNullOrEmpty( yDim.Text ))
					{
						yDimInt = 0;
					}
					else
					{
						yDim.Focus();
						throw new ValidationException( "Y Dimension must be an integer." );
					}
				}

				if (yDimInt < 0 || yDimInt > 65535)
				{
					yDim.Focus();
					throw new ValidationException( "Y Dimension must be >= 0 and <= 65535." );
				}
			}

			// If Y dim is either 0 or blank we don't check Z dim. Means Z has no dims.
			if (yDimInt == 0)
			{
				if (zDim.Text != "0" && !String.IsNullOrEmpty(zDim.Text))
				{
					zDim.Focus();
					throw new ValidationException( "If Y Dimension is 0, Z Dimension must also be 0." );
				}
			}
			else
			{
				int zDimInt;
				if (!Int32.TryParse( zDim.Text, out zDimInt ))
				{
					if (String.IsNullOrEmpty( zDim.Text ))
					{
						zDimInt = 0;
					}
					else
					{
						zDim.Focus();
						throw new ValidationException( "Z Dimension must be an integer." );
					}
				}

				if (zDimInt < 0 || zDimInt > 65535)
				{
					zDim.Focus();
					throw new ValidationException( "Z Dimension must be >= 0 and <= 65535." );
				}
			}
		}

		/// <summary>
		/// Copies up to three stored dimensions into X, Y and Z and fills the rest with "0". A type
		/// with more than three dims shows only the first three.
		/// </summary>
		void SetArrayDimsControls()
		{
			if (m_tagInst.Type.ArrayDims == null || m_tagInst.Type.ArrayDims.Length == 0)
			{
				xDim.Text = "0";
				yDim.Text = "0";
				zDim.Text = "0";
			}
			else if (m_tagInst.Type.ArrayDims.Length == 1)
			{
				xDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
				yDim.Text = "0";
				zDim.Text = "0";
			}
			else if (m_tagInst.Type.ArrayDims.Length == 2)
			{
				xDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
				yDim.Text = m_tagInst.Type.ArrayDims[1].ToString();
				zDim.Text = "0";
			}
			else
			{
				xDim.Text = m_tagInst.Type.ArrayDims[0].ToString();
				yDim.Text = m_tagInst.Type.ArrayDims[1].ToString();
				zDim.Text = m_tagInst.Type.ArrayDims[2].ToString();
			}
		}

		/// <summary>
		/// Several names share one layout: DATE, WORD, S5TIME and S5COUNT all use the WORD
		/// template, while TIME, TIME_OF_DAY and DWORD all use DWORD.
		/// </summary>
		BinaryDataType GetDataType()
		{
			BinaryDataType theType = null;

			switch (DataType.Text)
			{
				case "BOOL":
					// BOOL is built as a one-byte BYTE_BOOL with base type BOOL.
					theType = new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE_BOOL, 1);
					theType.BaseType = Config.BaseType.BOOL;
					break;
				case "BYTE":
					theType = BinaryDataType.BYTE.Clone() as BinaryDataType;
					break;
				case "CHAR":
					theType = BinaryDataType.CHAR.Clone() as BinaryDataType;
					break;
				case "DATE_TIME":
					theType = BinaryDataType.DATETIME.Clone() as BinaryDataType;
					break;
				case "DATE":
				case "WORD":
				case "S5TIME":
				case "S5COUNT":
					theType = BinaryDataType.WORD.Clone() as BinaryDataType;
					break;
				case "DINT":
					theType = BinaryDataType.INT32.Clone() as BinaryDataType;
					break;
				case "TIME":
				case "TIME_OF_DAY":
				case "DWORD":
					theType = BinaryDataType.DWORD.Clone() as BinaryDataType;
					break;
				case "INT":
					theType = BinaryDataType.INT16.Clone() as BinaryDataType;
					break;
				case "REAL":
					theType = BinaryDataType.FLOAT32.Clone() as BinaryDataType;
					break;
				case "STRING":

					int stringSize = 254;
					Int32.TryParse( StringSize.Text, out stringSize );

					// The element size adds 2 control bytes to the character count, the inverse of
					// the subtraction in InitializeContent.
					theType = new BinaryDataType( BinaryDataType.BinaryBaseType.STRING, stringSize + 2 );
					theType.BaseType = Config.BaseType.STRING;
					break;
				default:
					StructDef structdef;
					// Any other name is looked up among the device's structs and becomes a BLOB of
					// that struct's data size; a name that is not found falls back to BYTE.
					if (m_device.StructDefs.TryGetValue( DataType.Text, out structdef ))
					{
						theType = new BinaryDataType( BinaryDataType.BinaryBaseType.BLOB, DataType.Text, structdef.DataSize );
					}
					else
					{
						theType = BinaryDataType.BYTE.Clone() as BinaryDataType;
					}
					break;
			}

			return theType;
		}

		/// <summary>
		/// Returns the dims up to the first zero or unparsable value, or null when X is not
		/// positive. For example, X=4, Y=0, Z=7 gives {4}, and X=4, Y=3, Z=0 gives {4, 3}.
		/// </summary>
		int[] GetArrayDims()
		{
			int xDimInt = 0;
			Int32.TryParse( xDim.Text, out xDimInt );
			if (xDimInt > 0)
			{
				int yDimInt = 0;
				Int32.TryParse( yDim.Text, out yDimInt );

				if (yDimInt > 0)
				{
					int zDimInt;
					Int32.TryParse( zDim.Text, out zDimInt );

					if (zDimInt > 0)
					{
						return new int[] { xDimInt, yDimInt, zDimInt };
					}
					else
					{
						return new int[] { xDimInt, yDimInt };
					}
				}
				else
				{
					return new int[] { xDimInt };
				}
			}

			return null;
		}

		/// <summary>
		/// These three helpers compare against the exact item texts of the address type list.
		/// </summary>
		bool IsAddrTypeDB( string addrType )
		{
			if (addrType == "Data Block (DB)")
			{
				return true;
			}
			return false;
		}

		bool IsAddrTypeCounter( string addrType )
		{
			if (addrType == "Counter (C)")
			{
				return true;
			}
			return false;
		}

		bool IsAddrTypeTimer( string addrType )
		{
			if (addrType == "Timer (T)")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The string size field is shown only while STRING is selected.
		/// </summary>
		void OnDataTypeChanged( object sender, SelectionChangedEventArgs e )
		{
			if (e.AddedItems.Count > 0)
			{
				string dType = (e.AddedItems[0] as ComboBoxItem).Content.ToString();
				if (dType == "STRING")
				{
					StringSizeSection.Visibility = Visibility.Visible;
				}
				else
				{
					StringSizeSection.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Rebuilds the data type list for the chosen address type and keeps the previous selection
		/// where it still fits. Counters offer only S5COUNT and timers only S5TIME. Data blocks add
		/// the date, time and string types, the device's structs and the Y and Z dimensions. Other
		/// addresses get the ten basic types with one dimension.
		/// </summary>
		void OnAddressTypeChanged( object sender, SelectionChangedEventArgs e )
		{
			if (e.AddedItems.Count > 0)
			{
				string addrType = (e.AddedItems[0] as ComboBoxItem).Content.ToString();

				// The old text is read before the list is cleared so it can be restored
				// afterwards.
				string oldDataType = DataType.Text;

				DataType.Items.Clear();
				ComboBoxItem item;
				if (IsAddrTypeCounter(addrType))
				{
					item = new ComboBoxItem();
					item.Content = "S5COUNT";
					DataType.Items.Add( item );
					xDimSection.Visibility = Visibility.Visible;
					yDimSection.Visibility = Visibility.Collapsed;
					zDimSection.Visibility = Visibility.Collapsed;
					// Y and Z are reset to "0" whenever their fields are hidden, so a hidden value
					// cannot reach ValidateControls or GetArrayDims.
					yDim.Text = "0";
					zDim.Text = "0";
					oldDataType = "S5COUNT";
				}
				else if (IsAddrTypeTimer( addrType ))
				{
					item = new ComboBoxItem();
					item.Content = "S5TIME";
					DataType.Items.Add( item );
					xDimSection.Visibility = Visibility.Visible;
					yDimSection.Visibility = Visibility.Collapsed;
					zDimSection.Visibility = Visibility.Collapsed;
					yDim.Text = "0";
					zDim.Text = "0";
					oldDataType = "S5TIME";
				}
				else
				{
					item = new ComboBoxItem();
					item.Content = "BOOL";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "BYTE";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "CHAR";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "DINT";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "DWORD";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "INT";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "REAL";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "S5TIME";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "S5COUNT";
					DataType.Items.Add( item );

					item = new ComboBoxItem();
					item.Content = "WORD";
					DataType.Items.Add( item );

					if (IsAddrTypeDB(addrType))
					{
						item = new ComboBoxItem();
						item.Content = "DATE";
						DataType.Items.Add( item );

						item = new ComboBoxItem();
						item.Content = "DATE_TIME";
						DataType.Items.Add( item );

						item = new ComboBoxItem();
						item.Content = "STRING";
						DataType.Items.Add( item );

						item = new ComboBoxItem();
						item.Content = "TIME";
						DataType.Items.Add( item );

						item = new ComboBoxItem();
						item.Content = "TIME_OF_DAY";
						DataType.Items.Add( item );

						foreach(StructDef structdef in m_device.StructDefs)
						{
							item = new ComboBoxItem();
							item.Content = structdef.Name;
							DataType.Items.Add( item );
						}

						xDimSection.Visibility = Visibility.Visible;
						yDimSection.Visibility = Visibility.Visible;
						zDimSection.Visibility = Visibility.Visible;
					}
					else
					{
						xDimSection.Visibility = Visibility.Visible;
						yDimSection.Visibility = Visibility.Collapsed;
						zDimSection.Visibility = Visibility.Collapsed;
						yDim.Text = "0";
						zDim.Text = "0";

						// A data-block-only type, such as STRING or a struct name, cannot stay
						// selected on a non-DB address, so it reverts to BOOL.
						switch (oldDataType)
						{
							case "BOOL":
							case "BYTE":
							case "CHAR":
							case "DINT":
							case "REAL":
							case "WORD":
							case "DWORD":
							case "INT":
							case "S5TIME":
							case "S5COUNT":
								break;

							default:
								oldDataType = "BOOL";
								break;
						}
					}
				}

				// Sorting on Content shows the items in alphabetical order rather than in the
				// order they were added.
				SortDescription sd = new SortDescription( "Content", ListSortDirection.Ascending );
				DataType.Items.SortDescriptions.Add( sd );

				DataType.Text = oldDataType;
			}
		}

		/// <summary>
		/// Opens the help topic for this tag page and logs the access as a system log command
		/// through the current appliance's edit handler.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Help.ShowContextHelp( AppContainer.configWindow, ContextIDs.Siemens_Tag );
			string helpMsg = "Help Page: Siemens Tag, accessed from Siemens Tag Edit page";
			LogMessageEditCommand lmec = new LogMessageEditCommand( AppContainer.Config.ConfigVersion,
				EditModel.LogType.SYSTEM, helpMsg );
			AppContainer.CurAppliance.EditHandler.ExecuteCommand( lmec, null, Dispatcher, null );
		}
	}
}
