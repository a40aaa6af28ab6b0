/*
 * Hosts one editable content object in a pane and runs its view/edit cycle against the runtime. A
 * pane made with the default constructor starts read-only; the Edit button or PerformEditCmd asks
 * the content for locks, sends a LockCommand, and on success snapshots the content's XML and makes
 * the pane editable. Apply, OK and closing the pane ask the content for an EditCommand, diff its
 * XML against the snapshot, may warn about running dependents, and then execute the command
 * asynchronously. ApplyComplete or CancelChanges release the locks, drop the dialog from
 * AppContainer.m_edits and return it to read-only, with m_close carrying a pending close across
 * the asynchronous apply. Export/Import and the key-content helpers identify the content by its
 * assembly-qualified type name.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;
using SELLELIN.valreNo.ConfigTool.Layout;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    [ContentProperty("EditableContent")]
    public partial class EditDialog : EditContent, IXMLConvertable, IKeyContent
    {
        /// <summary>
        /// The wrapped content; most members do nothing or return null or false while it is null.
        /// </summary>
        private IEditableContent m_content;
        /// <summary>
        /// Locks returned by the content's AcquireLocks; set to null after an unlock is sent or
        /// when the lock request fails.
        /// </summary>
        private List<Lock> m_curLocks;
        /// <summary>
        /// XML snapshot of the content taken in AcquireComplete; CheckForChanges diffs the
        /// content's current export against it.
        /// </summary>
        private XmlElement m_currentXML;
        /// <summary>
        /// True for a dialog created for a new object: it starts editable without taking locks,
        /// always counts as changed in CheckForChanges, sends no unlock in ApplyComplete, and is
        /// cleared after its first completed apply.
        /// </summary>
        private bool m_new;
        /// <summary>
        /// Set when a successful apply should also close the host; ApplyComplete consumes it, and a
        /// failed or declined apply resets it.
        /// </summary>
        private bool m_close;
        /// <summary>
        /// Records whether the user let SendChangesToRuntime proceed past the dependent-objects
        /// warning.
        /// </summary>
        private bool bContinueEdit;

        /// <summary>
        /// Viewing constructor: the pane starts read-only and the Edit/Apply button is enabled only
        /// with the EDIT project permission.
        /// </summary>
        public EditDialog()
        {
            InitializeComponent();

            // ReadOnly already defaults to true in its metadata, so this assignment leaves the
            // effective value unchanged and does not run OnReadOnlyChanged.
            ReadOnly = true;
            this.Edit_Apply.IsEnabled = AppContainer.CheckPermission(ProjectPermission.EDIT);
        }

        /// <summary>
        /// Creation constructor: with true the pane opens editable with no locks and no snapshot,
        /// so CheckForChanges reports changes; with false ReadOnly keeps its default of true. The
        /// button's enabled state is not set from permissions here.
        /// </summary>
        public EditDialog(bool newObject)
        {
            InitializeComponent();

            if (newObject)
            {
                m_new = true;
                ReadOnly = false;
            }
        }

        /// <summary>
        /// Calls SetScope on the child object if it supports the behavior
        /// </summary>
        public override void SetScope(ProjectType newScope)
        {
            if(m_content is ConfigToolContent)
            {
                (m_content as ConfigToolContent).SetScope(newScope);
            }
        }

        /// <summary>
        /// Indicates that after the EditDialog is created, an AcquireLocks should be performed
        /// </summary>
        public bool OpenInEditMode { get; set; }

        #region Properties

        /// <summary>
        /// Setting the content wires it into the dialog; OpenInEditMode must already be true at
        /// that point, because the automatic lock request is made only in this setter.
        /// </summary>
        public IEditableContent EditableContent
        {
            get
            {
                return m_content;
            }
            set
            {
                m_content = value;
                // Pushes the dialog's current state so content assigned after ReadOnly was set
                // still matches it.
                m_content.ReadOnly = ReadOnly;

                UIElement elem = value as UIElement;
                if (elem != null)
                {
                    Grid.SetRow(elem, 0);
                    // Placed in grid row 0 and inserted at index 0 of the content area's children.
                    ContentArea.Children.Insert(0, elem);
                }

                ConfigToolContent cfgContent = value as ConfigToolContent;
                if (cfgContent != null)
                {
                    this.DisplayScope = cfgContent.DisplayScope;
                }

                // Locks are requested here only when the user may edit (button enabled) and edit
                // mode was asked for; otherwise the content stays read-only until the Edit button
                // is used.
                if (Edit_Apply.IsEnabled && OpenInEditMode)AcquireLocks();
            }
        }
       
        /// <summary>
        /// Dependency-property wrapper; every change of value runs OnReadOnlyChanged.
        /// </summary>
        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a dialog is read-only unless something makes it editable.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            "ReadOnly", typeof(bool), typeof(EditDialog), new FrameworkPropertyMetadata(true, OnReadOnlyChanged));

        /// <summary>
        /// Keeps the content's ReadOnly in step and swaps the Edit/Apply button between its edit
        /// look (read-only) and its apply look (editing), using the EditButton and ApplyButton
        /// resources.
        /// </summary>
        private static void OnReadOnlyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EditDialog dialog = obj as EditDialog;
            if (dialog.m_content != null)
                dialog.m_content.ReadOnly = dialog.ReadOnly;

            if (dialog.ReadOnly)
            {
                dialog.Edit_Apply.ToolTip = "Modify contents";
                dialog.Edit_Apply.Content = dialog.FindResource("EditButton");
            }
            else
            {
                dialog.Edit_Apply.ToolTip = "Confirm pending changes";
                dialog.Edit_Apply.Content = dialog.FindResource("ApplyButton");
            }
        }
        #endregion

        #region Key event processing

        /// <summary>
        /// Enter acts as OK and Escape as Cancel; other keys go to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Focus moves to OK first, so the control being edited loses focus before
                    // OK_Click reads the content.
                    this.OK.Focus();
                    OK_Click(this, e);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    // Cancel closes the host, so any prompt about unsaved edits comes from
                    // OnHostClosing.
                    Cancel_Click(this, e);
                    e.Handled = true;
                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// In read-only mode OK just closes the pane; in edit mode it applies, and the close
        /// happens later in ApplyComplete because m_close is set.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (this.ReadOnly)
            {
                if (this.Host != null)
                    Host.Close();
            }
            else
            { 
                m_close = true;
                ApplyChanges();
            }
        }

        /// <summary>
        /// One button with two roles chosen by ReadOnly: start an edit by taking locks, or apply
        /// the pending edit.
        /// </summary>
        private void Edit_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (this.ReadOnly)
                AcquireLocks();
            else
                ApplyChanges();
        }

        /// <summary>
        /// Closing goes through the host so OnHostClosing can refuse it or prompt.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.Host != null)
                Host.Close();
        }

        /// <summary>
        /// Raised from ApplyComplete, CancelChanges and AcquireComplete respectively.
        /// </summary>
        public event EventHandler ChangesApplied;
        public event EventHandler ChangesCanceled;
        public event EventHandler LocksAcquired;

        /// <summary>
        /// The pane is stored by the content, not by the dialog; with no content the getter returns
        /// null and the setter only subscribes to Closing and sets the minimum width.
        /// </summary>
        public ViewPane Host
        {
            get
            {
                if (m_content != null)
                    return m_content.Host;

                return null;
            }
            set
            {
                if (value != null)
                {
                    // Closing is intercepted so an edit in progress or a running request can stop
                    // the close or prompt first.
                    value.Closing += new RoutedClosingEventHandler(OnHostClosing);

                    (value as FrameworkElement).MinWidth = 308;
                }
                if (m_content != null)
                    m_content.Host = value;
            }
        }

        /// <summary>
        /// Handles any necessary actions for when the host pane is closing
        /// </summary>
        private void OnHostClosing(object sender, ClosingEventArgs e)
        {
            // While a lock or apply request is running the close is refused outright.
            if (busy.Blocking)
            {
                e.Cancel = true;
                return;
            }

            // A new object holds no locks, so the only choice is to discard it and close, or to
            // stay.
            if (m_new)
            {
                // Yes, the default, lets the close go ahead and drops the new object; No keeps the
                // pane open.
                if (AppContainer.ShowMessageBox("Do you want to discard the new configuration and close the pane?",
                    "Warning",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    return;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }

            // A forced close or a read-only pane closes here with no prompt and no unlock.
            if (!ReadOnly && !e.ForceClose)
            {
                EditCommand contentCmd;
                // Builds the edit command now so errors are found before asking whether to apply.
                Exception content_ex = ApplyContentChanges(out contentCmd);

                if (content_ex != null)
                {
                    // Yes, the default, reverts the content through CancelChanges and lets the
                    // close proceed; No keeps the pane open in edit mode.
                    if (AppContainer.ShowMessageBox("The pane contains errors. Do you want to discard any changes and close the pane?",
                        "Validation Error",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        CancelChanges();
                        return;
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                // Compares the content's current XML with the snapshot taken when editing started.
                if (this.CheckForChanges())
                {
                    switch (AppContainer.ShowMessageBox("Do you want to apply your changes before closing?",
                        "Apply Changes?",
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
                    {
                        case MessageBoxResult.Yes:
                            if (content_ex == null)
                            {
                                // This close is canceled and replaced by a deferred one: m_close
                                // makes ApplyComplete close the host after a successful apply,
                                // while a failed or declined apply clears m_close and leaves the
                                // pane open.
                                m_close = true;
                                SendChangesToRuntime(contentCmd);
                                e.Cancel = true;
                            }
                            else
                            {
                                if (content_ex is ValidationException)
                                {
                                    AppContainer.ShowMessageBox(content_ex.Message, "Validation Failed",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    e.Cancel = true;
                                }
                                else if (content_ex is InvalidObjectException)
                                {
                                    AppContainer.ShowMessageBox("It appears that your PLC configuration has changed.\n" +
                                        "Please update your tag list.",
                                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                                    e.Cancel = true;
                                }
                            }

                            break;

                        case MessageBoxResult.No:
                            // No discards the edit, releasing its locks, and lets the close
                            // proceed.
                            CancelChanges();
                            break;

                        default:
                            // Cancel, or dismissing the message box, keeps the pane open in edit
                            // mode.
                            e.Cancel = true;
                            break;
                    }
                    
                }
                else
                {
                    // Nothing differs, so the locks are released and the pane closes.
                    CancelChanges();
                }
            }
        }

        /// <summary>
        /// Obtains the EditDialog's edit command without applying the changes to the DataModel, returning any exception encountered
        /// </summary>
        private Exception ApplyContentChanges(out EditCommand cmd)
        {
            // Catches every exception from the content and returns it so each caller decides how
            // to report it; cmd stays null on error.
            cmd = null;
            if (m_content != null)
            {
                try
                {
                    cmd = m_content.ApplyChanges();
                }
                catch (ValidationException ex)
                {
                    return ex;
                }
                catch (InvalidObjectException ex)
                {
                    return ex;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }
            else
            {
                // With no content there is nothing to build, so the apply is completed right away;
                // this also runs ApplyComplete when reached from AnyChangesMade or OnHostClosing.
                ApplyComplete();
                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns true if any changes have been made to the EditDialog or any of its data contents since the last edit 
        /// </summary>
        public override bool AnyChangesMade()
        {
            // A content that fails to build its command counts as changed, so a pending error is
            // reported as a change.
            EditCommand cmd;

            if (ApplyContentChanges(out cmd) != null)
                return true;

            if (this.CheckForChanges())
                return true;

            return false;
        }

        /// <summary>
        /// Performs a diff on the EditDialog against its last saved state to see if any difference exist
        /// </summary>
        private bool CheckForChanges()
        {
            // Returns false with no content, and true for a new object or when no snapshot exists;
            // otherwise any text written by DoXMLDiff counts as a change.
            if (m_content != null)
            {
                if (!m_new && m_currentXML != null)
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement newXML = m_content.ExportEditableObject(doc);

                    StringBuilder result = new StringBuilder();
                    EditCommand.DoXMLDiff(result, m_currentXML, newXML, "");

                    return (result.Length > 0);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the busy overlay, warns about running objects the command would stop, then
        /// executes the command asynchronously; returns false only when the user declines the
        /// warning.
        /// </summary>
        private bool SendChangesToRuntime(EditCommand contentCmd)
        {
            this.busy.StartBlocking("Applying changes...");

            bContinueEdit = true;
            // Running dependents the edit would stop; a null command has none, so no warning is
            // shown.
            List<StopEntry> stopTriggersList = contentCmd != null ? contentCmd.GetRunningStopEntriesList(AppContainer.Config) : new List<StopEntry>();
            // The warning defaults to No, and any answer other than Yes aborts the apply and drops
            // a pending close while the pane stays editable with its locks.
            if (stopTriggersList.Any() &&
                AppContainer.ShowMessageBox("The edit you are applying has dependent objects.\nDo you " +
                    "wish to stop the following objects and apply the edit?\n" +
                     contentCmd.GetStopTriggersWarningList(AppContainer.Config), "Warning",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                bContinueEdit = false;
                m_close = false;

            }
            if (bContinueEdit)
            {
                if (contentCmd != null)
                {
                    // Runs on the runtime and calls ApplyCompleteCallback on this dispatcher; the
                    // stop list is passed as the context object so the callback can list those
                    // objects for restart.
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(contentCmd, ApplyCompleteCallback, this.Dispatcher, stopTriggersList);
                }
                else
                {
                    ApplyComplete();
                }
                
                // True means the apply was started, not that it succeeded; the outcome arrives in
                // ApplyCompleteCallback.
                return true;
                
            }
            else
            {
                // No callback will follow, so the busy overlay is dropped here.
                busy.StopBlocking();
                return false;
            }
        }

        /// <summary>
        /// Builds the content's command, reports build errors, and sends the command only when one
        /// exists and the XML differs from the snapshot; otherwise it completes at once, which
        /// releases locks and returns to read-only.
        /// </summary>
        public bool ApplyChanges()
        {
            EditCommand contentCmd;
            Exception ex = ApplyContentChanges(out contentCmd);

            if (ex != null)
            {
                if (ex is ValidationException)
                {
                    // A validation exception with WarningFailed set is not shown here.
                    if (!(ex as ValidationException).WarningFailed)
                    {
                        AppContainer.ShowMessageBox(ex.Message, "Validation Failed",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else if (ex is InvalidObjectException)
                {
                    AppContainer.ShowMessageBox("It appears that your PLC configuration has changed.\n" +
                        "Please update your tag list.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }

                // On error the pane stays in edit mode with its locks held.
                return false;
            }

            if (contentCmd != null && CheckForChanges())
            {
                bool sendContents = SendChangesToRuntime(contentCmd);

                // Writes the concrete command type to the debug output.
                if (sendContents)
                    Debug.Write(contentCmd.GetType().ToString());

                return sendContents;
            }
            else
            {
                // Nothing to send, because the content produced no command or nothing differs, so
                // the edit is finished as applied.
                ApplyComplete();
            }

            return true;
        }

        /// <summary>
        /// Outcome of the runtime execution, raised on the dialog's dispatcher. Failure keeps the
        /// pane editable and drops any pending close; success may open a restart pane for stopped
        /// dependents and then finishes through ApplyComplete.
        /// </summary>
        private void ApplyCompleteCallback(CommandResponse response, Command cmd, Object contextObj)
        {
            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                busy.StopBlocking();

                switch (response.Status)
                {
                    case CommandResponse.CommandStatus.LockFailed:
                        LockFailedResponse lockFailed = response as LockFailedResponse;

                        AppContainer.ShowMessageBox("Failed to acquire dependent locks!" + lockFailed.GetDetails(),
                            "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

                        break;
                    case CommandResponse.CommandStatus.SFQNotEmpty:
                        SFQNotEmptyResponse sfqNotEmpty = response as SFQNotEmptyResponse;
                        if (sfqNotEmpty != null)
                        {
                            AppContainer.ShowMessageBox("The edit failed because messages are in process for one " +
                                "or more dependent endpoints.", "Warning");

                            // The dependencies pane is placed offset from this pane by its minimum
                            // width and height and lists the endpoint paths that still hold
                            // messages.
                            ViewPane depPane = AppContainer.layout.OpenSFQDependenciesPane(Host.XOffset + Host.MinWidth,
                                Host.YOffset + Host.MinHeight,
                                Host.HorizontalAlignment, Host.VerticalAlignment);
                            if (depPane.Content is SFQDependencyContent)
                                (depPane.Content as SFQDependencyContent).FillSFQDependencyList(sfqNotEmpty.EndpointPaths);
                        }
                        break;
                    case CommandResponse.CommandStatus.BadMode:
                        AppContainer.ShowMessageBox("A change to the tManager is already in process!\n" +
                            "Try applying the change again.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        break;
                    default:
                        AppContainer.ShowMessageBox("Edit failed!", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

                        break;
                }

                // Failure leaves the pane editable with its locks held, and any close asked for by
                // OK or by the closing prompt is dropped.
                m_close = false;
            }
            else
            {
                EditCommand editCmd = cmd as EditCommand;
                List<StopEntry> deps = contextObj as List<StopEntry>;
                // Only an existing object whose edit stopped running dependents gets the restart
                // pane; a new object or an empty stop list skips it.
                if (!m_new && editCmd != null && deps!=null && deps.Any())
                {
                    string restartPaneName = "Dependent Stopped Objects";
                    
                        ViewPane restartTarget = AppContainer.layout.OpenRestartPane(restartPaneName, 
                        Host.XOffset + Host.MinWidth, Host.YOffset + Host.MinHeight,
                        Host.HorizontalAlignment, Host.VerticalAlignment);
                    if (restartTarget.Content is RestartPaneContent)
                        (restartTarget.Content as RestartPaneContent).FillRestartList(deps);
                   
                }

                ApplyComplete();
            }
        }

        /// <summary>
        /// Shared end of every apply path, including the no-change and no-content cases. It takes
        /// the locks to release from the content, unlocks them for an existing object, leaves the
        /// active-edit list, raises ChangesApplied, turns on a new object's host serialization,
        /// returns to read-only and finally closes the host if m_close was set.
        /// </summary>
        private void ApplyComplete()
        {
            busy.StopBlocking();

            if (m_content != null)
            {
                // The content reports which locks to release after applying; null means none.
                var locks = m_content.ApplyChangesComplete();

                if (!m_new && locks != null)
                {
                    UnlockCommand cmd = new UnlockCommand();
                    cmd.Locks = locks;
                    // Sent without a callback, so the unlock result is not handled here.
                    AppContainer.editCommandHandler.ExecuteCommand(cmd, null, null, null);

                    m_curLocks = null;
                }
            }

            // Leaves the list of dialogs with an edit in progress, which AcquireComplete joined.
            AppContainer.m_edits.Remove(this);

            if (ChangesApplied != null)
                ChangesApplied(this, new EventArgs());

            // After its first apply a new object is handled as existing, so later edits take and
            // release locks, and its host's Serialize flag is turned on.
            if (m_new)
            {
                m_new = false;
                if (Host != null)
                    Host.Serialize = true;
            }

            ReadOnly = true;

            if (m_close)
            {
                // Cleared before closing, because Host.Close raises OnHostClosing again; ReadOnly
                // is already true and the busy overlay is stopped by then, so that handler lets
                // the close through without prompting.
                m_close = false;

                if (Host != null)
                    Host.Close();
            }
        }

        /// <summary>
        /// Cancels any locks we have and resets the state of the dialog 
        /// </summary>
        public override void CancelChanges()
        {
            // Lets the content revert and hand back its locks; the unlock is sent immediately only
            // when a comm client exists, but the locks are forgotten either way.
            if (m_content != null)
            {
                var locks = m_content.CancelChanges();

                if (locks != null)
                {
                    UnlockCommand cmd = new UnlockCommand();
                    cmd.Locks = locks;

                    if (AppContainer.commClient != null)
                    {
                        AppContainer.editCommandHandler.ExecuteCommandImmediate(cmd);
                    }

                    m_curLocks = null;
                }
            }

            AppContainer.m_edits.Remove(this);

            if (ChangesCanceled != null)
                ChangesCanceled(this, new EventArgs());

            // Returning to read-only flips the Edit/Apply button back through OnReadOnlyChanged.
            ReadOnly = true;
        }

        /// <summary>
        /// Acquires a lock for editing the selected object for editing
        /// </summary>   
        public void AcquireLocks()
        {
           
            // Without content, or when the content needs no locks, the pane becomes editable at
            // once; otherwise the LockCommand result arrives in AcquireCompleteCallback on this
            // dispatcher.
            if (m_content != null)
            {
                // The busy overlay also makes OnHostClosing refuse a close until the lock request
                // finishes.
                busy.StartBlocking("Acquiring locks for edit...");

                m_curLocks = m_content.AcquireLocks();
                if (m_curLocks != null)
                {
                    LockCommand cmd = new LockCommand();
                    cmd.Locks = m_curLocks;

                    AppContainer.editCommandHandler.ExecuteCommand(cmd, AcquireCompleteCallback, this.Dispatcher, null);
                }
                else
                {
                    AcquireComplete();
                }
            }
            else
            {
                AcquireComplete();
            }
        }
        /// <summary>
        /// Enters edit mode: the snapshot is taken at this point, so CheckForChanges compares
        /// against the content as it was when editing began. The dialog joins AppContainer.m_edits
        /// until ApplyComplete or CancelChanges removes it.
        /// </summary>
        private void AcquireComplete()
        {
            ReadOnly = false;

            XmlDocument doc = new XmlDocument();
            m_currentXML = EditableContent.ExportEditableObject(doc);

            busy.StopBlocking();

            AppContainer.m_edits.Add(this);

            if (LocksAcquired != null)
                LocksAcquired(this, new EventArgs());

            m_content.GetObjectFocus();
        }
        /// <summary>
        /// Every status other than Success drops the busy overlay, and the pane stays read-only.
        /// </summary>
        private void AcquireCompleteCallback(CommandResponse response, Command cmd, Object storageObj)
        {
            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    AcquireComplete();
                    break;

                case CommandResponse.CommandStatus.LockFailed:
                    busy.StopBlocking();

                    LockFailedResponse lockFailed = response as LockFailedResponse;

                    AppContainer.ShowMessageBox("Failed to acquire locks!" + lockFailed.GetDetails(),
                           "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

                    // Forgets the requested locks; ReadOnly was never cleared, so the pane stays
                    // in view mode.
                    m_curLocks = null;

                    break;
                case CommandResponse.CommandStatus.Failure:
                default:
                    busy.StopBlocking();

                    AppContainer.ShowMessageBox("Failed to acquire locks!", "Comm Status",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

                    m_curLocks = null;

                    break;
            }
        }
        
        #endregion

        /// <summary>
        /// Like the Apply button: the pane leaves edit mode through ApplyComplete once the apply
        /// has succeeded, and stays in edit mode with its locks when it fails or is declined.
        /// </summary>
        public override void PerformApplyCmd()
        {
            if (!ReadOnly)
            {
                if (m_content != null)
                    this.ApplyChanges();
                else
                    ReadOnly = true;
            }
        }

        /// <summary>
        /// Clipboard and item commands are forwarded to the content unchanged; without content they
        /// do nothing.
        /// </summary>
        public override void PerformCopyCmd()
        {
            if (m_content != null)
                m_content.PerformCopyCmd();
        }
        public override void PerformCutCmd()
        {
            if (m_content != null)
                m_content.PerformCutCmd();
        }

        public override void PerformDeleteCmd()
        {
            if (m_content != null)
                m_content.PerformDeleteCmd();
        }

        public override void PerformEditCmd()
        {
            // Like the Edit button: the locks are taken first and AcquireComplete makes the pane editable.
            if (ReadOnly && Edit_Apply.IsEnabled)
                AcquireLocks();
        }

        public override void PerformNewCmd()
        {
            if (m_content != null)
                m_content.PerformNewCmd();
        }

        public override void PerformPasteCmd()
        {
            if (m_content != null)
                m_content.PerformPasteCmd();
        }

        /// <summary>
        /// Writes an EditDialog element whose ContentType attribute holds the content's
        /// assembly-qualified type name and, when the content supports it, the content's own XML as
        /// the last child; Import reads both back.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement result = doc.CreateElement("EditDialog");
            if (m_content != null)
            {
                result.SetAttribute("ContentType", m_content.GetType().AssemblyQualifiedName);

                if (m_content is IXMLConvertable)
                    result.AppendChild((m_content as IXMLConvertable).Export(doc));
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the content from an Export element: the type is loaded by name, built with its
        /// parameterless constructor, given the last child element to import, and then assigned to
        /// EditableContent, which wires it in and may take locks.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                // An element without ContentType leaves the dialog without content.
                if (elem.HasAttribute("ContentType"))
                {
                    Type contentType = Type.GetType(elem.GetAttribute("ContentType"), true);
                    // A type with no parameterless constructor makes GetConstructor return null,
                    // and the resulting exception is wrapped below.
                    IEditableContent content = contentType.GetConstructor(new Type[0]).Invoke(new object[0]) as IEditableContent;

                    IXMLConvertable ixmlContent = content as IXMLConvertable;
                    if (ixmlContent != null)
                        ixmlContent.Import(elem.LastChild as XmlElement);

                    this.EditableContent = content;
                }
            }
            catch (LicenseException)
            {
                // LicenseException passes through unchanged; every other failure becomes an
                // XmlException carrying the original as its inner exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new XmlException("An error occured while parsing an EditDialog object.", ex);
            }
        }

        #region  Keyed content related implementations
        /// <summary>
        /// The key is the content's assembly-qualified type name followed by the content's own key
        /// parts, if it provides any; null without content. For example, a content whose own key is
        /// the single value A yields the two values type name and A.
        /// </summary>
        public string[] GetKeyContent()
        {
            if (m_content != null)
            {
                string[] result;

                if (m_content is IKeyContent)
                {
                    string[] childData = (m_content as IKeyContent).GetKeyContent();
                    result = new string[childData.Length + 1];

                    result[0] = m_content.GetType().AssemblyQualifiedName;

                    for (int i = 0; i < childData.Length; ++i)
                        result[i + 1] = childData[i];
                }
                else
                {
                    result = new string[] { this.m_content.GetType().AssemblyQualifiedName };
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Builds a key in the same shape as GetKeyContent from a type instead of an instance; for
        /// example a type and two parts give a three-element array with the type name first.
        /// </summary>
        public static string[] CreateKeyContent(Type cType, params string[] content)
        {
            string[] result = new string[content.Length + 1];

            result[0] = cType.AssemblyQualifiedName;

            for (int i = 0; i < content.Length; ++i)
            {
                result[i + 1] = content[i];
            }

            return result;
        }

        /// <summary>
        /// Same as the Type overload, but the first element is taken exactly as given.
        /// </summary>
        public static string[] CreateKeyContent(string cType, params string[] content)
        {
            string[] result = new string[content.Length + 1];

            result[0] = cType;

            for (int i = 0; i < content.Length; ++i)
            {
                result[i + 1] = content[i];
            }

            return result;
        }

        /// <summary>
        /// Maps an adapter type name to the key of the control that edits it: the first group of
        /// names to ConnectionAdapterControl with that control's key for the name, the second group
        /// to BaseAdapterControl, and any other name to AutomationConfigContent with no further key
        /// parts, so the name is not part of that key.
        /// </summary>
        public static string[] CreateAdapterKeyContent(string name, string type)
        {
            switch (type)
            {
                case "UIMsSqlAdapter":
                case "UIMySqlAdapter":
                case "MsSqlAdapter":
                case "MySqlAdapter":
                case "UIDB2Adapter":
                case "UIJmsAdapter":
                case "UIWmqAdapter":
                case "UIFtpAdapter":
                case "UIPostgreSqlAdapter":
                case "PostgreSqlAdapter":
                case "UIiDB2Adapter":
                case "UIzDB2Adapter":
                case "OracleAdapter":
                case "JmsOWLAdapter":
                case "JmsAMQAdapter":
                case "JmsXMSAdapter":
                case "UIMqttAdapter":
                case "iDB2Adapter":
                case "zDB2Adapter":
                case "MqttAdapter":
                case "DB2Adapter":
                case "JmsAdapter":
                case "WmqAdapter":
                case "FtpAdapter":
                case "UIOracleAdapter":
                case "UIJmsOWLAdapter":
                case "UIJmsAMQAdapter":
                case "UIJmsXMSAdapter":
                    return CreateKeyContent(typeof(ConnectionAdapterControl).AssemblyQualifiedName,
                        ConnectionAdapterControl.CreateKeyContent(name));

                case "UITCPAdapter":
                case "AccessAdapter":
                case "UISmtpAdapter":
                case "SmtpAdapter":
                case "TCPAdapter":
                case "UIAccessAdapter":
                    return CreateKeyContent(typeof(BaseAdapterControl).AssemblyQualifiedName,
                        BaseAdapterControl.CreateKeyContent(name));

                default:
                    return CreateKeyContent(typeof(AutomationConfigContent).AssemblyQualifiedName);
            }
        }
        #endregion

        /// <summary>
        /// Puts keyboard focus on the Edit/Apply button when viewing, or on the content when the
        /// pane opens editable.
        /// </summary>
        private void EditDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ReadOnly)
            {
                this.Edit_Apply.Focus();
            }
            else
            {
                m_content.GetObjectFocus();
            }
        }

        /*****************************CONTEXT HELP ***********************/
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Debug.WriteLine("\r\nF1 - Currently INSIDE: Editdialog::ContextHelp_Executed()");

            // Starts with the overview message; help ids not listed below keep it.
            string logmsg = "Help Page: ATM Overview, accessed from ATM Overview";
            // The content chooses the help id, and the help page is shown before the log text is
            // picked.
            int contextHelpId = m_content.GetContextHelpID();
            Help.ShowContextHelp(AppContainer.configWindow, contextHelpId);
            switch (contextHelpId)
            {
                case 3: logmsg = "Help Page: Automation Adapter, accessed from Automation Adapter Edit Dialog"; break;
                case 6: logmsg = "Help Page: JMS Adapter, accessed From JMS Adapter Edit Dialog"; break;
                case 9: logmsg = "Help Page: MSSQL Adapter, accessed from MSSQL Adapter Edit Dialog"; break;
                case 11: logmsg = "Help Page: Oracle Adapter, accessed from Oracle Adapter Edit Dialog"; break;
                case 54: logmsg = "Help Page: MySQL Adapter, accessed from MySQL Adapter Edit Dialog"; break;
                case 143: logmsg = "Help Page: PostgreSql Adapter, accessed from PostgreSql Adapter Edit Dialog"; break;
                case 56: logmsg = "Help Page: TCP/IP Adapter, accessed from TCP/IP Adapter Edit Dialog"; break;
                case 59: logmsg = "Help Page: DB2 Adapter, accessed from DB2 Adapter Edit Dialog"; break;
                case 61: logmsg = "Help Page: Email Adapter, accessed from Email Adapter Edit Dialog"; break;
                case 64: logmsg = "Help Page: FTP Adapter, accessed form FTP Adapter Edit Dialog"; break;
                case 67: logmsg = "Help Page: Access Excel Adapter, accessed from Access Excel Adapter Edit Dialog"; break;
                case 73: logmsg = "Help Page: WMQ Aapter, accessed from WMQ Adapter Edit Dialog"; break;
                case 86: logmsg = "Help Page: Email Notification Adapter, accessed from Email Notification Adapter Edit Dialog"; break;
                case 99: logmsg = "Help Page: MSMQ Adapter, accessed form MSMQ Adapter Edit Dialog"; break;
                case 102: logmsg = "Help Page: Web Service Adapter, accessed from WS Adapter Edit Dialog"; break;
                case 105: logmsg = "Help Page: Web Service Client Adapter, accessed from WS Client Adapter Edit Dialog"; break;
                case 107: logmsg = "Help Page: REST Web Service Client Adapter, accessed from RESTWS Client Adapter Edit Dialog"; break;
                case 109: logmsg = "Help Page: REST Web Service Adapter, accessed from RESTWS AdapterEdit Dialog"; break;

                case 5: logmsg = "Help Page: Automation Endpoint, accessed from Automation Endpoint Edit Dialog"; break;
                case 8: logmsg = "Help Page: JMS Endpoint, accessed from JMS Endpoint Edit Dialog"; break;
                case 10: logmsg = "Help Page: MSSQL Endpoint, accessed from MSSQL Endpoint Edit Dialog"; break;
                case 12: logmsg = "Help Page: Oracle Endpoint, accessed from Oracle Endpoint Edit Dialog"; break;
                case 74: logmsg = "Help Page: WMQ Endpoint, accessed from WMQ Endpoint Edit Dialog"; break;
                case 100: logmsg = "Help Page: MSMQ Endpoint, accessed from MSMQ Endpoint Edit Dialog"; break;
                case 55: logmsg = "Help Page: MySQL Endpoint, accessed from MySQL Endpoint Edit Dialog"; break;
                case 144: logmsg = "Help Page: PostgreSql Endpoint, accessed from PostgreSql Endpoint Edit Dialog"; break;
                case 57: logmsg = "Help Page: TCP/IP Endpoint, accessed from TCP Endpoint Edit Dialog"; break;
                case 87: logmsg = "Help Page: Email Notification Endpoint, accessed from Email Notification Endpoint Edit Dialog"; break;
                case 106: logmsg = "Help Page: Web Service Client Endpoint, accessed from WS Endpoint Edit Dialog"; break;
                case 108: logmsg = "Help Page: REST Web Service Client Endpoint, accessed from RESTWS Endpoint Edit Dialog"; break;
                case 60: logmsg = "Help Page: DB2 Endpoint, accessed from DB2 Endpoint Edit Dialog"; break;
                case 62: logmsg = "Help Page: Email Endpoint, accessed from Email Endpoint Edit Dialog"; break;
                case 65: logmsg = "Help Page: FTP Endpoint, accessed from FTP Endpoint Edit Dialog"; break;
                case 68: logmsg = "Help Page: Access Excel Endpoint, accessed from Access Excel Endpoint Edit Dialog"; break;

                case 4: logmsg = "Help Page: Automation Trigger, accessed form Automation Trigger Edit Dialog"; break;
                case 7: logmsg = "Help Page: JMS Trigger, accessed from JMS Trigger Edit Dialog"; break;
                case 75: logmsg = "Help Page: WMQ Trigger, accessed from WMQ Trigger Edit Dialog"; break;
                case 101: logmsg = "Help Page: MSMQ Trigger, accessed from MSMQ Trigger Edit Dialog"; break;
                case 58: logmsg = "Help Page: TCP/IP Trigger, accessed from TCP Trigger Edit Dialog"; break;
                case 103: logmsg = "Help Page: Web Service Trigger, accessed from WS Trigger Edit Dialog"; break;
                case 110: logmsg = "Help Page: REST Web Service Trigger, accessed from RESTWS Trigger Edit Dialog"; break;
                case 63: logmsg = "Help Page: Email Trigger, accessed from Email Trigger Edit Dialog"; break;
                case 66: logmsg = "Help Page: FTP Trigger, accessed from FTP Trigger Edit Dialog"; break;

            case 115: logmsg = "Help Page: MQTT Aapter, accessed from MQTT Adapter Edit Dialog"; break;
            case 116: logmsg = "Help Page: MQTT Endpoint, accessed from MQTT Endpoint Edit Dialog"; break;
            case 117: logmsg = "Help Page: MQTT Trigger, accessed from MQTT Trigger Edit Dialog"; break;

            }
            // Records the help access as a system log entry through the appliance's edit handler,
            // tagged with the configuration version and sent with no callback.
            LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, logmsg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd, null, this.Dispatcher, null);
            
        }
        /*****************************End of CONTEXT HELP ***********************/
    }
}
