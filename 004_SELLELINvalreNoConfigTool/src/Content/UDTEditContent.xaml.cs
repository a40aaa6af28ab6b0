/*
 * Edits one struct definition of a device, either a clone of an existing definition or a new empty
 * one, inside a pane hosted by a ViewPane. Member add and edit open a modal child pane that
 * reports back through AddMemberCallback; delete and move change the working copy's member list
 * directly, and every change recomputes member offsets. On OK, or when the host closes with
 * pending changes, DoComplete validates the name and either builds a create command or builds a
 * composite edit that also carries nested struct edits, deletions of affected tag instances and
 * tag updates, then hands it to the edit command handler. EditCompleteCallback then closes the
 * pane or reports the failure. m_closing links the host-closing path with the completion path, and
 * for existing definitions the Locks list is released through an unlock command when editing ends.
 * InitializeContent or InitializeNewContent and the Host setter must run before the member
 * commands, which position child panes relative to m_host.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.valreNo.InterfaceControls;
using System.Xml;
using System.Threading;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool;
using SELLELIN.HelpInterface;
using Security = SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for UDTEditContent.xaml
	/// </summary>
	public partial class UDTEditContent : EditContent, IKeyContent
	{
		/// <summary>
		/// Device path as given by the caller; used to resolve m_dev and to build the key content.
		/// </summary>
		string									m_device;
		DevInst									m_dev;
		/// <summary>
		/// True only after InitializeNewContent; switches OK to a create command, keeps the pane
		/// open after a successful add, and makes ReleaseLock do nothing.
		/// </summary>
		bool									m_new;
		/// <summary>
		/// Set when closing is already under way from the completion path, so OnHostClosing does
		/// not prompt a second time; every failure path resets it so the user can retry.
		/// </summary>
		bool									m_closing;
		/// <summary>
		/// The caller's instance, left untouched; it is exported for change detection and compared
		/// with the working copy to find affected tags.
		/// </summary>
		StructDef								m_originalStructDef;
		/// <summary>
		/// Working copy bound to the UI; all member edits go here.
		/// </summary>
		StructDef								m_structDef;
		/// <summary>
		/// Assigned by outside code; the unlock command sends the whole list, while an edit command
		/// receives only Locks[0].
		/// </summary>
		public List<Lock>						Locks;
		ViewPane								m_host;

		public UDTEditContent()
		{
			DisplayScope = ProjectType.BF_ONLINE | ProjectType.BF_OFFLINE;
			InitializeComponent();
			// The context menu items live outside this control's visual tree, so their commands
			// are pointed at this control to reach the handlers below.
			newMbrItem.CommandTarget = udtEditContent;
			editMbrItem.CommandTarget = udtEditContent;
			delMbrItem.CommandTarget = udtEditContent;
		}

		#region UserControl Event Handlers
		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Permission is read once on load; the CanExecute handlers re-check it on each query.
			bool hasDevTreePermission = AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE);
			newMbrItem.IsEnabled = hasDevTreePermission;
			editMbrItem.IsEnabled = hasDevTreePermission;
			delMbrItem.IsEnabled = hasDevTreePermission;
			memberGrid.Focus();
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion

		public void InitializeContent(string device, StructDef udt)
		{
			m_device = device;
			// The cast yields null when the path resolves to something other than a DevInst; the
			// context menu handler checks for that.
			m_dev = AppContainer.Config.ResolvePath(device) as DevInst;
			// Editing a clone keeps the original unchanged until a command succeeds.
			m_structDef = udt.Clone() as StructDef;
			m_originalStructDef = udt;
			this.DataContext = m_structDef;
			memberGrid.ItemsSource = m_structDef.StructMbrs;
			name.Focus();
			// Registers this editor; ReleaseLock removes it. The new-definition path does not
			// register.
			AppContainer.m_edits.Add(this);
		}

		public void InitializeNewContent(string device)
		{
			//
			// we are creating a new struct
			//
			m_device = device;
			m_dev = AppContainer.Config.ResolvePath(device) as DevInst;
			// Starts with an empty name; ValidateControls rejects it on OK until a valid name is
			// typed.
			m_structDef = new StructDef("");
			// need to call this here so that it'll be able to verify the (empty) struct def
			m_structDef.ResolveReferences(AppContainer.Config, m_dev.StructDefs);
			m_structDef.Parent = m_dev;
			this.DataContext = m_structDef;
			memberGrid.ItemsSource = m_structDef.StructMbrs;
			m_new = true;
			// After a successful add the pane stays open for another one, hence "Add" and "Done".
			OkButton.Content = "Add";
			CancelButton.Content = "Done";
			name.Focus();
		}

		public override System.Xml.XmlElement GetOriginalXML()
		{
			// Null for a new definition or before initialization; DoComplete only calls this for
			// existing ones.
			if (m_new || m_originalStructDef == null)
				return null;

			XmlDocument xmlDocument = new XmlDocument();
			return m_originalStructDef.Export(xmlDocument);
		}

		/// <summary>
		/// A ValidationException from an invalid name is swallowed here, so callers get null
		/// instead.
		/// </summary>
		public override System.Xml.XmlElement GetEditedXML()
		{
			try
			{
				StructDef editedStructDef = GetEditedStructDef();

				XmlDocument xmlDocument = new XmlDocument();
				return editedStructDef.Export(xmlDocument);
			}
			catch (Exception)
			{	//- let the tool manage validations and show warnings
				return null;
			}
		}

		public ViewPane Host
		{
			set
			{
				m_host = value;
				// The closing handler is attached on each non-null assignment.
				if (value != null)
					value.Closing += new RoutedClosingEventHandler(OnHostClosing);
			}
		
			get
			{
				return m_host;
			}
		}

		/// <summary>
		/// ForceClose does nothing here. Otherwise, with changes: Yes sets m_closing, runs
		/// DoComplete and cancels this close, because the completion path closes the host itself;
		/// No releases the lock and lets the close go on; Cancel keeps the pane open. Without
		/// changes the lock is released.
		/// </summary>
		void OnHostClosing(object sender, ClosingEventArgs e)
		{
			if (e.ForceClose)
			{	//- no need to call DoCancel
			}
			else if (!m_closing)
			{
				if (AnyChangesMade())
				{
					MessageBoxResult result = AppContainer.ShowMessageBox("Do you want to apply your changes before closing?", "Apply Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);

					if (result == MessageBoxResult.Yes)
					{
						m_closing = true;
						DoComplete();
						e.Cancel = true;
					}
					else if (result == MessageBoxResult.No)
						DoCancel();
					else
						e.Cancel = true;
				}
				else
					DoCancel();
			}
		}

		#region IKeyContent Methods
		public string[] GetKeyContent()
		{
			// Key follows the current name, e.g. device "Dev1" and struct "Pump" give "Dev1\Pump";
			// before initialization only the device is used.
			if (m_structDef != null)
				return new string[] { m_device + "\\" + m_structDef.Name };
			return new string[] { m_device };
		}

		public static string[] CreateKeyContent(string device)
		{
			// Same device-only key that GetKeyContent returns while no struct definition is set.
			return new string[] { device };
		}
		#endregion
		#region Member Tag Grid Event Handlers
		private void udtGrid_ContextMenuOpened(object sender, RoutedEventArgs e)
		{
			// Edit and delete appear only with a selection and a resolved m_dev; edit is enabled
			// only for exactly one selected row.
			if (memberGrid.SelectedItems.Count > 0)
			{
				if (m_dev != null)
				{
					editMbrItem.Visibility = Visibility.Visible;
					delMbrItem.Visibility = Visibility.Visible;
					if (memberGrid.SelectedItems.Count == 1)
						editMbrItem.IsEnabled = true;
					else
						editMbrItem.IsEnabled = false;
					delMbrItem.IsEnabled = true;
				}
			}
			else
			{
				editMbrItem.Visibility = Visibility.Collapsed;
				delMbrItem.Visibility = Visibility.Collapsed;
			}
			if (m_dev != null)
			{
				newMbrItem.Visibility = Visibility.Visible;
			}
		}

		#endregion

		#region New Member Command Handling

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Tag_List);
			string helpPageMessage = "Help Page: Tag List, accessed from UDT Edit page";
			LogMessageEditCommand helpPageType = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, helpPageMessage);
			// Logs an audit entry after the help page is shown.
			AppContainer.CurAppliance.EditHandler.ExecuteCommand(helpPageType, null, this.Dispatcher, null);
		}

		private void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Without the permission the event is left unhandled, so CanExecute stays false unless
			// another handler sets it.
			if (AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE))
			{
				e.Handled = true;
				e.CanExecute = true;
			}
		}

		void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DoNewMbr();
		}

		private void DoNewMbr()
		{
			if (!AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE))
				return;

			ViewPane vp = new ViewPane();
			vp.Title			= "New UDT member";
			vp.Serialize		= false;
			// Initial content is a new member with an empty name, a BYTE_BOOL data type of length
			// 1 and offset 0.
			vp.Content			= new SiemensS7StructMbr("", new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE_BOOL, 1), 0);

			// Measuring with unlimited size gives DesiredSize before the pane is laid out; the
			// offsets below need it.
			vp.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Vector vectorOffset2				= VisualUtility.GetOffset(m_host, memberGrid);
			vp.XOffset							= m_host.XOffset + vp.DesiredSize.Width;
			// Centres the pane vertically on the grid: host Y plus grid offset, minus half the
			// pane height, plus half the grid height. Host Y 100, grid offset 50, pane 200 high,
			// grid 300 high gives 100 + 50 - 100 + 150 = 200.
			vp.YOffset							= (m_host.YOffset + vectorOffset2.Y) - (vp.DesiredSize.Height / 2) + (memberGrid.ActualHeight / 2);
			vp.HorizontalAlignment				= System.Windows.HorizontalAlignment.Right;
			// Added without positioning so the offsets computed above are kept.
			AppContainer.layout.AddPaneWithoutPositioning(vp);

			Host.OpenModalChild(vp);

			// The editor is looked up in the pane's visual tree after it opens; if the found
			// content does not implement IStructMbrEditContent, it gets no callback and nothing is
			// added.
			IStructMbrEditContent mbrEditContent = VisualUtility.FindVisualChild <ConfigToolContent> (vp) as IStructMbrEditContent;
			if (mbrEditContent != null)
			{
				mbrEditContent.Host			= vp;
				mbrEditContent.Initialize(m_structDef, AddMemberCallback);
			}
		}

		/// <summary>
		/// Returns true when the change is applied, or false with a message. New member: a
		/// duplicate name is rejected; otherwise it is inserted at the selected row or appended
		/// when nothing is selected, so with row 2 selected it becomes index 2 and the old row 2
		/// moves to 3. Edit: the old member is found by name, a rename to an existing name is
		/// rejected, and the new member replaces it at the same index.
		/// </summary>
		private bool AddMemberCallback(StructMbr oldStructMbr, StructMbr newStructMbr, bool newMbr, out string error)
		{
			if (newMbr)
			{
				if (m_structDef.StructMbrs.Contains(newStructMbr.Name))
				{
					error = "A member named '" + newStructMbr.Name + "' already exists in UDT '" + m_structDef.Name + "'";
					return false;
				}
				else
				{
					error = "";
					if (-1 == memberGrid.SelectedIndex)
						m_structDef.StructMbrs.Add(newStructMbr);
					else
						m_structDef.StructMbrs.Insert(memberGrid.SelectedIndex, newStructMbr);
					m_structDef.CalculateMemberOffsets();
					return true;
				}
			}
			else
			{
				if (!m_structDef.StructMbrs.Contains(oldStructMbr.Name))
				{
					error = "Could not find member named '" + oldStructMbr.Name + "' in UDT '" + m_structDef.Name + "'";
					return false;
				}
				else
				{
					// Contains matched by name, and GetMbrIndex scans by the same name to get the
					// position needed for the in-place replace.
					int index = GetMbrIndex(oldStructMbr);
					if (-1 == index)
					{
						error = "Could not find member named '" + oldStructMbr.Name + "' in UDT '" + m_structDef.Name + "'";
						return false;
					}
					else
					{
						// Keeping the same name is allowed; the duplicate check only applies when
						// the name changes.
						if (newStructMbr.Name != oldStructMbr.Name && m_structDef.StructMbrs.Contains(newStructMbr.Name))
						{
							error = "A member named '" + newStructMbr.Name + "' already exists in UDT '" + m_structDef.Name + "'";
							return false;
						}
						error = "";
						// Removing and inserting at the same index keeps the member's position in
						// the list.
						m_structDef.StructMbrs.RemoveAt(index);
						m_structDef.StructMbrs.Insert(index, newStructMbr);
					// Offsets depend on member order and types, so they are recomputed after each
					// accepted change.
					m_structDef.CalculateMemberOffsets();
						return true;
					}
				}
			}
		}

		/// <summary>
		/// Linear scan comparing names with ==, returning the first match or -1; for members A, B,
		/// C a search for B returns 1.
		/// </summary>
		private int GetMbrIndex(StructMbr mbr)
		{
			int index = 0;
			bool found = false;
			while (!found
			       && index < m_structDef.StructMbrs.Count)
			{
				if (m_structDef.StructMbrs[index].Name == mbr.Name)
					found = true;
				else
					index++;
			}
			if (found)
				return index;
			return -1;
		}
		#endregion

		#region Edit Member Command Handling

		private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (memberGrid != null
			    && 1 == memberGrid.SelectedItems.Count 
			    &&AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE))
			{
				e.Handled = true;
				e.CanExecute = true;
			}
		}

		private void udtGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Only double-clicks that originate on a TextBlock open the editor.
			if (e.OriginalSource is TextBlock)
				DoEditMbr();
		}

		void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DoEditMbr();
		}

		private void DoEditMbr()
		{
			if (!AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE))
				return;

			// Double-click bypasses EditCmd_CanExecute, so a multi-row selection is checked again
			// here.
			if (memberGrid.SelectedItems.Count > 1)
			{
				AppContainer.ShowMessageBox("Select a single member to edit.", "Notify");
				return;
			}
			else if (memberGrid.SelectedItems.Count == 1)
			{
				StructMbr mbr									= memberGrid.SelectedItem as StructMbr;
				if (mbr == null)
					return;
				ViewPane vp										= new ViewPane();
				vp.Title										= "Edit UDT member";
				vp.Serialize									= false;
				// The pane shows the selected member object; the callback then gets it as the old
				// member and finds it by name.
				vp.Content										= mbr;
				vp.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				Vector vectorOffset2							= VisualUtility.GetOffset(m_host, memberGrid);
				vp.XOffset										= m_host.XOffset + vp.DesiredSize.Width;
				vp.YOffset										= (m_host.YOffset + vectorOffset2.Y) - (vp.DesiredSize.Height / 2) + (memberGrid.ActualHeight / 2);
				vp.HorizontalAlignment							= System.Windows.HorizontalAlignment.Right;
				AppContainer.layout.AddPaneWithoutPositioning(vp);

				Host.OpenModalChild(vp);

				IStructMbrEditContent mbrEditContent = VisualUtility.FindVisualChild<ConfigToolContent>(vp) as IStructMbrEditContent;
				if (mbrEditContent != null)
				{
					mbrEditContent.Host							= vp;
					mbrEditContent.Initialize(m_structDef, AddMemberCallback);
				}
			}
		}
		#endregion

		#region Delete Member Command Handling
		private void DeleteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (memberGrid != null
			    && 0 < memberGrid.SelectedItems.Count 
			    &&AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE))
			{
				e.Handled = true;
				e.CanExecute = true;
			}
		}

		void DeleteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DoDelMbr();
		}

		private void DoDelMbr()
		{
			if (!AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE))
				return;
			if (0 < memberGrid.SelectedItems.Count)
			{
				MessageBoxResult result = AppContainer.ShowMessageBox("Are you sure you want to delete the selected user defined types?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
				// The box offers only Yes and No, so only No aborts.
				if (result == MessageBoxResult.No)
					return;
				// Members are collected first because removing them changes the grid's items and
				// its SelectedItems while they are being enumerated.
				List<StructMbr> mbrsToDelete = new List<StructMbr>();
				foreach (object mbr in memberGrid.SelectedItems)
				{
					StructMbr structMbr = mbr as StructMbr;
					if (structMbr != null)
						mbrsToDelete.Add(structMbr);
				}
				foreach (StructMbr ml in mbrsToDelete)
				{
					m_structDef.StructMbrs.Remove(ml.Name);
				}
			// Offsets are recomputed once, after all removals.
			m_structDef.CalculateMemberOffsets();
			}
		}
		#endregion

		#region Ok/Cancel Button Handling

		void OnOk(object sender, RoutedEventArgs e)
		{
			DoComplete();
		}


		/// <summary>
		/// Returns the working copy itself; throws ValidationException when the name is invalid.
		/// </summary>
		StructDef GetEditedStructDef()
		{
			ValidateControls();
			return m_structDef;
		}

		void DoComplete()
		{
			StructDef structDef;
			try
			{
				structDef = GetEditedStructDef();
			}
			catch (System.Exception e)
			{
				m_closing = false;
				AppContainer.ShowMessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
				return;
			}

			BindingExpression nameExpr = name.GetBindingExpression(TextBox.TextProperty);
			// The binding's own validation on the name box is checked in addition to
			// Config.IsNameValid.
			if (nameExpr.HasError)
			{
				m_closing = false;
				name.SelectAll();
				name.Focus();
				AppContainer.ShowMessageBox(nameExpr.ValidationError.ErrorContent.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
				return;
			}

			if (!m_new)
			{
				XmlElement oldXML = GetOriginalXML();
				XmlDocument doc = new XmlDocument();
				XmlElement newXML = structDef.Export(doc);
				// An unchanged definition closes and releases its lock without sending a command;
				// m_closing is set before Close so OnHostClosing does not prompt.
				if (!CheckForChanges(oldXML, newXML))
				{	//- no need to save, just close
					if (!m_closing && m_host != null)
					{
						m_closing = true;
						m_host.Close();
					}
					ReleaseLock();
					return;
				}
			}

			EditCommand cmd;
			if (m_new)
			{
				// Each early return after this point stops the busy indicator, and
				// EditCompleteCallback stops it on completion.
				busy.StartBlocking("Creating user defined type...");
				cmd = new CreateStructDefCommand(AppContainer.Config.ConfigVersion, m_dev.Path, m_structDef);
			}
			else
			{
				busy.StartBlocking("Editing user defined type...");

				List<TagInst> typeModifiedChildTags = new List<TagInst>();
				// Fills the list with tag instances that this struct edit would require deleting.
				m_dev.GetTagInstsToDeleteBecauseOfStructEdit(m_originalStructDef, m_structDef, typeModifiedChildTags);
				if (typeModifiedChildTags.Count > 0)
				{
					TagInUseVisitor tiuv = new TagInUseVisitor(typeModifiedChildTags, true);
					AppContainer.Config.accept(tiuv);
					// If any of those tags is referenced elsewhere in the config, the edit is
					// refused and a pane lists the referencing objects.
					if (tiuv.bIsUsed)
					{
						m_closing = false;
						busy.StopBlocking();
						AppContainer.ShowMessageBox("You have modified one or more members of the user defined type.\nSome of the uses of the members would be invalid with this edit.\nYou must delete the member references before you can make these changes.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
						string objectType	= "Objects with member references";
						ViewPane vp = AppContainer.layout.OpenNeedsEditPane(objectType, Host.XOffset + Host.MinWidth, Host.YOffset + Host.MinHeight, Host.HorizontalAlignment, Host.VerticalAlignment);
						if (vp.Content is NeedsEditContent)
							(vp.Content as NeedsEditContent).FillNeedsEditList(tiuv.usedByList);
						return;
					}
				}

				// Commands are added in order: the struct edit, nested struct edits, tag instance
				// deletions, then tag instance edits.
				CompositeEditCommand editCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
				editCommand.AddCommand(new EditStructDefCommand(AppContainer.Config, m_dev.Path, m_originalStructDef, m_structDef));
				editCommand.MoveLockToUIManagedLocks(Locks[0]);
				Dictionary<string, StructDef> oldToUpdatedNestedStructDefMap = new Dictionary<string, StructDef>();

				// clone the dev inst instance and resolve struct references so that we can get the nested struct edits
				DevInst devInst = m_dev.Clone() as DevInst;
				foreach(StructDef structDefCloned in devInst.StructDefs)
				{
					structDefCloned.ResolveReferences(null, devInst.StructDefs);
				}
				foreach(StructDef structDefCloned in devInst.StructDefs)
				{
					structDefCloned.Parent = devInst;
				}
				// Fills the map from old to updated nested struct definitions;
				// GetTagInstEditsForStructEdit uses it below.
				devInst.GetNestedStructEdits(AppContainer.Config, editCommand, m_originalStructDef.Name, m_structDef, oldToUpdatedNestedStructDefMap);

				foreach(TagInst tagInst in typeModifiedChildTags)
				{
					DeleteTagInstCommand cmdDeleteTagInst = new DeleteTagInstCommand(AppContainer.Config, m_dev.Path, tagInst);
					editCommand.AddCommand(cmdDeleteTagInst);
				}

				List<TagInst> updatedTagInstList = new List<TagInst>();
				m_dev.GetTagInstEditsForStructEdit(AppContainer.Config, m_originalStructDef.Name, m_structDef, oldToUpdatedNestedStructDefMap, updatedTagInstList, editCommand);

				cmd = editCommand;

				if (updatedTagInstList.Count > 0)
				{
					CompositeEditCommand tagUpdateCommand = CreateTagUpdateCommands(cmd, updatedTagInstList);
					// Null means the trial run failed or the user declined to stop running
					// objects; in both cases nothing is sent.
					if (tagUpdateCommand == null)
					{	//- Probably the user declined to stop running dependent objects
						m_closing = false;
						busy.StopBlocking();
						return;
					}
					else if (tagUpdateCommand.Count > 0)
					{	//- add tag update commands to composite edit command for member edits
						// Wraps the struct edit and the tag updates into one command, with the
						// struct edit first.
						CompositeEditCommand compositeEdit	= new CompositeEditCommand(AppContainer.Config.ConfigVersion);
						compositeEdit.AddCommand(cmd);
						compositeEdit.AddCommand(tagUpdateCommand);
						cmd									= compositeEdit;
					}
				}
			}

			AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, EditCompleteCallback, this.Dispatcher, null);
		}

		/// <summary>
		/// Builds a separate UIConfig from an XML export of the live config, runs the cleaned
		/// command, wrapped for reference resolution, against it as a trial, then visits the result
		/// with TagUpdateVisitor to produce tag update commands. The live config is not changed
		/// here.
		/// </summary>
		private CompositeEditCommand CreateTagUpdateCommands(EditCommand cmd, List<TagInst> typeModifiedChildTags)
		{
			// try update tags normally first in case we don't have to stop any running items
			XmlDocument doc							= new XmlDocument();
			AppContainer.Config.Export(doc);
			UIConfigObjectFactory factory			= new UIConfigObjectFactory();
			UICommandFactory uicommandFactory		= new UICommandFactory(factory);
			UIConfig uiconfig						= new UIConfig(doc.DocumentElement, factory);
			uiconfig.AutomationSchema				= AppContainer.Config.AutomationSchema;
			uiconfig.TagLists						= AppContainer.Config.TagLists;

			CompositeEditCommand command			= EditCommandHandler.CreateResolveReferencesWrapperCommand(cmd.CleanCommand(uicommandFactory) as EditCommand);
			CommandResponse response				= uiconfig.ExecuteCommand("user", command);
			uiconfig.ConfigVersion--;
			if (response == null || response.Status != CommandResponse.CommandStatus.Success)
			{
				AppContainer.ShowMessageBox("Tag update failed.", "Error");
				return null;
			}

			TagUpdateVisitor tagUpdateVisitor		= new TagUpdateVisitor(uiconfig, typeModifiedChildTags);
			uiconfig.accept(tagUpdateVisitor);
			CompositeEditCommand tagUpdateCommand	= tagUpdateVisitor.compositeCmd;

			// If any update needs running entries stopped, the user must confirm; the default is
			// No, and any answer other than Yes returns null.
			if (tagUpdateCommand.AnyRunningStopEntries(AppContainer.Config))
			{	//- mark as modified possible items
				MessageBoxResult result				= AppContainer.ShowMessageBox("Tag has dependent objects.\nDo you wish to stop the following objects and update the tag?\n" + tagUpdateCommand.GetStopTriggersWarningList(AppContainer.Config), "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result != MessageBoxResult.Yes)
					return null;
			}
			return tagUpdateCommand;
		}

		/// <summary>
		/// Success on a new definition keeps the pane open with the same values, closing only when
		/// m_closing was set by the host prompt; success on an existing one closes the pane and
		/// releases the lock. Failure resets m_closing and shows a message.
		/// </summary>
		void EditCompleteCallback(CommandResponse response, Command cmd, object contextObj)
		{
			busy.StopBlocking();
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				if (m_new)
				{
					// Later edits in the pane then go to a new object, not the one passed to
					// CreateStructDefCommand.
					m_structDef = m_structDef.Clone() as StructDef;
					m_structDef.ResolveReferences(AppContainer.Config, m_dev.StructDefs);
					this.DataContext = m_structDef;
					memberGrid.ItemsSource = m_structDef.StructMbrs;
					if (m_closing && m_host != null)
						m_host.Close();
				}
				else
				{
					if (m_host != null)
					{
						m_closing = true;
						m_host.Close();
					}
					ReleaseLock();
				}
			}
			else
			{
				m_closing = false;
				if (m_new)
				{
					CompositeCommandResponse multiResponse = response as CompositeCommandResponse;
					// Only the last sub-response is checked for ObjectAlreadyExists to choose the
					// duplicate-name message.
					if (multiResponse != null && multiResponse.Responses.Count > 0 && multiResponse.Responses[multiResponse.Responses.Count - 1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists)
						AppContainer.ShowMessageBox("Create user defined type!\nA user defined type with this name already exists in this device." + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
					else
						AppContainer.ShowMessageBox("Create user defined type failed!\n" + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				}
				else
				{
					AppContainer.ShowMessageBox("Edit user defined type failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				}
			}
		}

		void ValidateControls()
		{
			string error;
			// On an invalid name, focus moves to the name box and the thrown error reaches
			// DoComplete, which shows it, or GetEditedXML, which returns null.
			if (!Config.IsNameValid(name.Text, out error))
			{
				name.Focus();
				throw new ValidationException(error);
			}
		}
		#endregion

		#region Cancel Button Handling
		void OnCancel(object sender, RoutedEventArgs e)
		{
			// Only closes the host; OnHostClosing then decides whether to prompt or release the
			// lock.
			if (m_host != null)
				m_host.Close();
		}

		void DoCancel()
		{
			ReleaseLock();
		}

		public override void CancelChanges()
		{
			ReleaseLock();
		}

		private void ReleaseLock()
		{
			// Only existing definitions hold locks; the unlock is sent only when a comm client
			// exists, but the editor is removed from m_edits either way.
			if (!m_new)
			{	//- Locks should only be allowed after the config tool is connected to a device (LIVE_EDIT or MAINT).
				UnlockCommand cmd = new UnlockCommand();
				cmd.Locks = Locks;
				if (AppContainer.commClient != null)
					AppContainer.commClient.SendCommand(cmd);
				AppContainer.m_edits.Remove(this);
			}
		}

		#endregion


		#region Member Commands
		private void MoveUpCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
				// Enabled only with one selected row that is not the first; always handled with
				// routing stopped, so ancestors cannot enable it.
				if (AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE)
			    && memberGrid != null
			    && memberGrid.SelectedItems.Count == 1
			    && memberGrid.SelectedIndex > 0)
				{
					e.CanExecute						= true;
					e.ContinueRouting					= false;
					e.Handled							= true;
				}
				else
				{
					e.CanExecute						= false;
					e.ContinueRouting					= false;
					e.Handled							= true;
				}
		}

		private void MoveUpCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Members A, B, C with C selected become A, C, B, and row 1 is selected so repeated
			// presses keep moving the same member.
			StructMbr mbr								= memberGrid.SelectedItem as StructMbr;
			if (mbr != null)
			{
				int index								= GetMbrIndex(mbr);
				m_structDef.StructMbrs.RemoveAt(index);
				m_structDef.StructMbrs.Insert(index-1, mbr);
				memberGrid.SelectedIndex				= index - 1;
				m_structDef.CalculateMemberOffsets();
			}
		}

		private void MoveDownCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
				// Enabled only with one selected row that is not the last.
				if (AppContainer.CheckPermission(Security.Permission.EDIT_DEVTREE)
			    && memberGrid != null
			    && memberGrid.SelectedItems.Count == 1
			    && memberGrid.SelectedIndex < (memberGrid.Items.Count - 1))
				{
					e.CanExecute						= true;
					e.ContinueRouting					= false;
					e.Handled							= true;
				}
				else
				{
					e.CanExecute						= false;
					e.ContinueRouting					= false;
					e.Handled							= true;
				}
		}

		private void MoveDownCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Members A, B, C with A selected become B, A, C, and row 1 is selected.
			StructMbr mbr								= memberGrid.SelectedItem as StructMbr;
			if (mbr != null)
			{
				int index								= GetMbrIndex(mbr);
				m_structDef.StructMbrs.RemoveAt(index);
				m_structDef.StructMbrs.Insert(index+1,  mbr);
				memberGrid.SelectedIndex				= index + 1;
				m_structDef.CalculateMemberOffsets();
			}
		}
		#endregion
	}
}
