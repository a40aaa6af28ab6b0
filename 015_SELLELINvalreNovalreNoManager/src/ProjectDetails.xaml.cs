/*
 * Shows the projects of the current appliance's configuration in a list and handles the routed
 * commands on them: open and edit, copy, cut, paste, delete, rename, export, start, stop and
 * context help. The CanExecute handlers enable a command only when there is a current appliance
 * with user permissions, a suitable selection and a passing permission check. Configuration
 * changes are built as edit commands and sent to the appliance's EditHandler; a busy popup is
 * started before sending and removed in the completion callback or on an early exit. Copy and
 * paste move a project as its exported XML text, which is signed on copy and verified on paste.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.valreNoManager.ManagerObjects;
using static SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for ProjectDetails.xaml
    /// </summary>
    public partial class ProjectDetails : UserControl
    {
        /// <summary>
        /// Backing field for Appliance. Apart from the getter, only StopCmd_Executed reads it; the
        /// other handlers go through App.CurAppliance.
        /// </summary>
        private Appliance m_appliance;

        public ProjectDetails()
        {
            InitializeComponent();
        }

        // This is the Appliance that is the root of the configuration tree
        public Appliance Appliance
        {
            get => m_appliance;
            set
            {
                // DataContext follows the appliance so XAML bindings on this control see the same
                // object as the project list.
                m_appliance = value;
                DataContext = value;
                if (value != null)
                {
                    // The list shows the configuration's project collection itself, not a copy
                    // taken here.
                    projects.ItemsSource = m_appliance.Config.Projects;
                }
                else
                {
                    // A null appliance also clears the list, so no projects from a previous
                    // appliance stay visible.
                    projects.ItemsSource = null;
                }
            }
        }

        // event handler for project list mouse double click
        private void projects_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click opens a project; other buttons fall through untouched.
            if (e.ChangedButton == MouseButton.Left)
            {
                // The click source is usually an element inside the item template, so the visual
                // tree is walked up to the enclosing ListBoxItem; a click on empty list space
                // gives null and is ignored.
                ListBoxItem item = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if (item != null)
                {
                    // The item's DataContext is the bound project; anything that is not a Project
                    // becomes null, which Edit ignores.
                    Edit(item.DataContext as Project);
                }
            }
        }

        /// <summary>
        /// This function opens a selected project to allow editing
        /// </summary>
        /// <param name="proj">The project to edit</param>
        private void Edit(Project proj)
        {
            if (proj != null)
            {
                // The project is opened by name on App.CurAppliance rather than by passing the
                // object.
                App.DoEditProject(App.CurAppliance, proj.Name);
            }
        }

        /// <summary>
        /// Prompts the user asking if they are sure they wish to delete the
        /// project and returns the command that deletes it.
        /// </summary>
        private EditCommand DeleteProject(Project proj)
        {
            // Yes is the default button, but only an explicit Yes produces a command. Nothing is
            // deleted here; the caller decides whether to execute the returned command, and null
            // means the user declined.
            if (App.ShowMessageBox(
                $"Really delete project \"{proj.Name}\"?",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question, 
                MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // The command carries the configuration version read at the moment of
                // confirmation.
                return new DeleteProjectCommand(App.CurAppliance.Config.ConfigVersion, proj);
            }
            return null;
        }

        /// <summary>
        /// Implements the process of copying a project to the clipboard
        /// </summary>
        /// <param name="proj">The project to copy</param>
        private void CopyProject(Project proj)
        {
            // The popup stays up until the finally block in CopyProjectImpl calls StopBlocking.
            App.MainWindow.StartBlocking("Copying project...");

            // Schedule the copy on the dispatcher in order to give the busy popup a chance to be shown.
            Dispatcher.BeginInvoke(new CopyProjectImplCallback(CopyProjectImpl), DispatcherPriority.Background, proj);
        }

        /// <summary>
        /// Lets the project pass through Dispatcher.BeginInvoke as its single argument.
        /// </summary>
        private delegate void CopyProjectImplCallback(Project proj);

        /// <summary>
        /// Exports the project into a fresh XmlDocument as its root, signs the document and puts
        /// the root's outer XML on the clipboard as text. The root element is read only after
        /// signing, so whatever SignXMLDoc adds under it travels with the copied text, where
        /// PasteProjectImpl checks it with VerifyXMLDoc.
        /// </summary>
        private void CopyProjectImpl(Project proj)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement elem = proj.Export(doc);

                doc.AppendChild(elem);

                EditModel.Util.SignXMLDoc(doc);
                DataObject projectData = new DataObject();
                // Only the text format is set; the paste side reads it back with GetText and
                // parses it as XML.
                projectData.SetData(DataFormats.Text, elem.OuterXml);
                Clipboard.SetDataObject(projectData);
            }
            finally
            {
                // StopBlocking is reached whether or not export, signing and clipboard access
                // succeed, so the busy popup is always removed.
                App.MainWindow.StopBlocking();
            }
        }

        // event handler for edit/open can execute
        private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // When any condition fails CanExecute is left at its default of false and the event is
            // not marked handled. EDIT is checked as a global permission, not per project.
            if (App.CurAppliance is not null 
             && App.CurAppliance.UserPermissions is not null 
             && projects.SelectedItem is not null 
             && App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username,
                                                               Permission.EDIT.Name))
            {
                e.CanExecute = true;
                // Stopping routing and marking the event handled keep this control's answer from
                // being overridden further up the tree.
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        // event handler for open can execute
        private void OpenCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OPEN is checked separately for every selected project through a per-project
            // permission name, so one project without rights disables the command for the whole
            // selection.
            if (App.CurAppliance is not null 
             && App.CurAppliance.UserPermissions is not null 
             && projects.SelectedItem is not null
             && (projects.SelectedItems as IEnumerable<object>).All(obj => App.CurAppliance.UserPermissions.CheckPermission(
                                                                                App.CurAppliance.Username,
                                                                                Permission.BuildName(obj as Project, Permission.OPEN))))
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        // event handler for run can execute
        private void RunCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same pattern with RUN per project. When SelectedItems does not cast to
            // IEnumerable<object>, the empty fallback makes All return true and the earlier
            // conditions decide alone.
            if (App.CurAppliance is not null 
                && App.CurAppliance.UserPermissions is not null 
                && projects.SelectedItem is not null
                && (projects.SelectedItems as IEnumerable<object> ?? Array.Empty<object>()).All(obj => App.CurAppliance.UserPermissions.CheckPermission(
                                                                                                           App.CurAppliance.Username, 
                                                                                                           Permission.BuildName(obj as Project, Permission.RUN))))
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        // event handler for single item edit can execute
        private void SingleItemEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Like EditCmd_CanExecute, but additionally requires exactly one selected project, for
            // the commands bound to this handler.
            if (App.CurAppliance is not null 
                && App.CurAppliance.UserPermissions is not null 
                && projects.SelectedItem is not null 
                && projects.SelectedItems.Count == 1 
                && App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username,
                                                                    Permission.EDIT.Name))
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cheap checks come first; the clipboard is parsed only when the user holds EDIT, and a
        /// project is built only when the text parses as XML with a Project root.
        /// </summary>
        private void PasteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Clipboard.ContainsText()
             && App.CurAppliance is not null
             && App.CurAppliance.UserPermissions is not null
             && App.CurAppliance.UserPermissions.CheckPermission(
                                App.CurAppliance.Username,
                                Permission.EDIT.Name)
             && ClipboardContainsProject())
            {
                // The project is built here only so that a clipboard text that parses as XML but
                // cannot be turned into a project leaves Paste disabled.
                try
                {
                    // The built project is discarded; only whether construction throws matters
                    // here.
                    _ = GetProjectFromClipboard(out _);
                }
                catch
                {
                    // Returning here leaves CanExecute false and lets routing continue.
                    return;
                }
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        private bool ClipboardContainsProject()
        {
            // True when the clipboard text, after project-name rewriting, parses as XML whose root
            // element is named Project.
            return LoadProjectXml(out _) is not null;
        }

        /// <summary>
        /// Executes the function to delete a project when the command 
        /// for deleteing this object is detected
        /// </summary>
        private void DeleteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection is copied into a list before any confirmation prompt is shown, and the
            // loops below work from that copy.
            List<Project> selectedProjects = new();

            foreach (Project proj in projects.SelectedItems)
            {
                selectedProjects.Add(proj);
            }

            // Every confirmed delete goes into one composite command, so the whole selection is
            // sent as a single request with one completion callback.
            CompositeEditCommand deleteProjectsCmd = new(App.CurAppliance.Config.ConfigVersion);

            foreach (Project proj in selectedProjects)
            {
                // Each project gets its own prompt; answering No skips only that project.
                EditCommand cmd = DeleteProject(proj);
                if (cmd is not null)
                {
                    deleteProjectsCmd.AddCommand(cmd);
                }
                // Set for any selected project, even when every prompt was declined; an empty
                // selection leaves the event unhandled.
                e.Handled = true;
            }

            // When all prompts were declined nothing is sent and no busy popup is started.
            if (deleteProjectsCmd.Count > 0)
            {
                App.MainWindow.StartBlocking("Deleting project(s)...");
                // DeleteComplete runs on this control's dispatcher with no context object.
                App.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(deleteProjectsCmd, DeleteComplete, Dispatcher, null);
            }
        }

        /// <summary>
        /// Removes the busy popup first, then reports by status: SFQNotEmpty gets a specific
        /// message about messages in process, any other non-success status a generic failure, and
        /// success stays silent. CutCmd_Executed uses it as its callback too.
        /// </summary>
        private void DeleteComplete(CommandResponse resp, Command cmd, object contextObj)
        {
            App.MainWindow.StopBlocking();

            if (resp.Status == CommandResponse.CommandStatus.SFQNotEmpty)
            {
                App.ShowMessageBox("Delete could not be completed because messages are in process for one or more dependent endpoints.",
                                   "Messages in process",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Asterisk,
                                   MessageBoxResult.OK);
            }
            else if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to delete project(s)!",
                                    "Delete Failed",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning,
                                    MessageBoxResult.OK);
            }
        }

        private void CopyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the primary selected item is copied, even when several projects are selected.
            if (projects.SelectedItem is Project proj)
            {
                CopyProject(proj);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a Project from the clipboard text after name rewriting, using the manager's
        /// object factory. Exceptions from the factory propagate; PasteCmd_CanExecute swallows them
        /// to disable Paste, and PasteProjectImpl catches them to remove the busy popup.
        /// </summary>
        private static Project GetProjectFromClipboard(out string newProjectName)
        {
            XmlNode projectNode = LoadProjectXml(out newProjectName);
            ConfigObjectFactory factory = new MgrConfigObjectFactory();
            return factory.CreateProject(projectNode as XmlElement);
        }

        /// <summary>
        /// Reads the clipboard text, rewrites project-name paths against the current configuration
        /// and parses the result. Text that is not well-formed XML gives null, which callers treat
        /// as no project on the clipboard.
        /// </summary>
        private static XmlNode LoadProjectXml(out string newProjectName)
        {
            DataObject data = Clipboard.GetDataObject() as DataObject;

            string projectDataText = data.GetText();

            // The rewrite also produces the name the pasted project will get, so each call can
            // yield a different name as the configuration changes.
            projectDataText = Project.ChangeProjectNameInPaths(projectDataText, out newProjectName, App.CurAppliance.Config);


            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no XmlResolver, external DTDs and entities named in the pasted text are not
                // fetched while parsing.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(projectDataText);
                // Selecting "Project" from the document node matches only a root element of that
                // name; any other root gives null.
                return xmlDoc.SelectSingleNode("Project");
            }
            catch  // If not valid XML then return null.
            {
                return null;
            }
        }

        private void PasteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The popup is removed on each early return in PasteProjectImpl, in its catch block,
            // or in PasteProjectCompleteCallback.
            App.MainWindow.StartBlocking("Pasting project...");

            // Schedule the paste on the dispatcher in order to give the busy popup a chance to be shown.
            Dispatcher.BeginInvoke(new PasteProjectImplCallback(PasteProjectImpl), DispatcherPriority.Background);
        }

        private delegate void PasteProjectImplCallback();

        /// <summary>
        /// Verifies the clipboard XML, rebuilds the project with rewritten names, checks system
        /// limits, settles name and ID, and turns the project into creation commands. Each failing
        /// step removes the popup and returns before anything is sent.
        /// </summary>
        private void PasteProjectImpl()
        {
            Appliance appliance = App.CurAppliance;

            try
            {
                // The clipboard is read again here rather than reusing what PasteCmd_CanExecute
                // saw, since its content may have changed.
                DataObject data = Clipboard.GetDataObject() as DataObject;

                string projectDataText = data.GetText();

                XmlDocument newProjectXmlDoc = new XmlDocument();
                newProjectXmlDoc.XmlResolver = null;
                // The signature is checked on the text exactly as copied, before any name
                // rewriting; GetProjectFromClipboard then reads the clipboard a second time to
                // apply the rewrite.
                newProjectXmlDoc.LoadXml(projectDataText);
                if (!EditModel.Util.VerifyXMLDoc(newProjectXmlDoc, out string failReason))
                {
                    App.MainWindow.StopBlocking();
                    // The reason comes straight from VerifyXMLDoc.
                    App.ShowMessageBox(failReason,
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning,
                                        MessageBoxResult.OK);
                    return;
                }

                Project newProject = GetProjectFromClipboard(out string newProjectName);

                // An empty result means the project fits within the configuration's limits;
                // otherwise the returned text is shown to the user.
                string errMsg = SystemLimits.ProjectExceedsMaxLimits(App.CurAppliance.Config, newProject, "paste");
                if (!StringUtility.IsEmpty(errMsg))
                {
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox(errMsg,
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error,
                                        MessageBoxResult.OK);
                    return;
                }

                // The rewritten name is set before the ID check because CheckForProjectIDUsed
                // takes the name as well as the ID.
                newProject.Name = newProjectName;
                // A pasted ID that is already in use is replaced with a free one; an unused ID is
                // kept as copied.
                if (App.CurAppliance.Config.CheckForProjectIDUsed(newProject.Name, newProject.Id))
                {
                    // Find an unused ID
                    newProject.Id = App.CurAppliance.Config.FindUnusedProjectID();
                }

                // The visitor walks the new project and gathers the commands that create it into
                // compositeCmd, marking itself Invalid when they cannot be built.
                CreateProjectCmdsVisitor v = new CreateProjectCmdsVisitor(App.CurAppliance.Config);
                newProject.accept(v);

                // An invalid visit stops before anything is sent to the appliance.
                if (v.Invalid)
                {
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox("Project could not be created! Too many event triggers. Message instances would not have unique IDs.",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning,
                                        MessageBoxResult.OK);
                    return;
                }

                // The popup stays up until PasteProjectCompleteCallback removes it.
                appliance.EditHandler.ExecuteCommandWithResolveReferences(v.compositeCmd, new EditCommandCallback(PasteProjectCompleteCallback), Dispatcher, null);
            }
            catch (Exception)
            {
                // Any exception in the steps above only removes the popup; no message is shown.
                App.MainWindow.StopBlocking();
            }
        }

        private void PasteProjectCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            // Success needs no message. On ObjectAlreadyExists a second paste reruns name
            // rewriting and ID selection against the configuration as it is then.
            App.MainWindow.StopBlocking();

            switch (response.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    break;
                case CommandResponse.CommandStatus.ObjectAlreadyExists:
                    App.ShowMessageBox("Project already exists! Try paste again.",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning,
                                        MessageBoxResult.OK);
                    break;
                default:
                    App.ShowMessageBox("Paste Project failed!",
                                        "Error",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning,
                                        MessageBoxResult.OK);
                    break;
            }
        }

        /// <summary>
        /// CopyProject only schedules the export on the dispatcher, and the delete prompt follows
        /// at once; declining the delete still leaves the scheduled copy in place.
        /// </summary>
        private void CutCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (projects.SelectedItem is Project proj)
            {
                CopyProject(proj);
                EditCommand cmd = DeleteProject(proj);
                if (cmd is not null)
                {
                    // The single delete command shares DeleteComplete with multi-project deletion.
                    App.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(cmd, DeleteComplete, Dispatcher, null);
                }
                // Set even when the delete was declined, since the copy part of cut was still
                // started.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Executes the process of renaming the project.
        /// </summary>
        private void RenameCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // No is the default; only Yes opens the name dialog, which validates with
            // ProjectNameValidate and calls ProjectRenamed with the project as context.
            if (projects.SelectedItem is Project proj
             && App.ShowMessageBox("Renaming a project will cause the project and all contained endpoints and triggers to be stopped.\nAre you sure you want to rename the project?",
                                    "Warning",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                App.MainWindow.OpenNameDialog("Rename Project",
                                               $"Previous name of project was '{proj.Name}'",
                                               proj.Name,
                                               proj,
                                               App.MainWindow.ProjectNameValidate,
                                               ProjectRenamed);
                e.Handled = true;
            }
        }

        // The rename project dialog has completed
        private void ProjectRenamed(bool OK, string name, object context)
        {
            // A cancelled dialog leaves everything unchanged.
            if (!OK)
            {
                return;
            }

            Project proj = context as Project;

            // Create a copy of this project with the new name 
            Project newProj = proj.Clone() as Project;

            // The clone only carries the new name for the comparison below and for the visitor;
            // the original project is not modified.
            newProj.Name = name;

            // If we were renaming to the same name then skip out of here
            if (newProj.Name == proj.Name)
            {
                // Renaming to the same name sends nothing and starts no popup.
                return;
            }

            XmlDocument doc = new XmlDocument();
            // The rename works on exported XML text: the two-argument ChangeProjectNameInPaths
            // rewrites paths to the given new name, and a fresh project is built from the result.
            string oldProjectText = proj.Export(doc).OuterXml;

            string newProjectText = Project.ChangeProjectNameInPaths(oldProjectText, newProj.Name);

            // The exported element was never appended to doc, so LoadXml fills the same document
            // only with the rewritten text.
            doc.LoadXml(newProjectText);
            XmlNode projectNode = doc.SelectSingleNode("Project");

            ConfigObjectFactory factory = new MgrConfigObjectFactory();
            Project renamedProj;
            try
            {
                // A factory failure shows an error and returns before the popup starts, so no
                // StopBlocking is needed there.
                renamedProj = factory.CreateProject(projectNode as XmlElement);
            }
            catch
            {
                App.ShowMessageBox("Error in project rename.",
                                   "Error",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error,
                                   MessageBoxResult.OK);
                return;
            }

            // The visitor is given the new name and collects into CompositeCmd the commands for
            // the renamed copy.
            RenameProjectCmdsVisitor v = new RenameProjectCmdsVisitor(App.CurAppliance.Config, newProj.Name);

            renamedProj.accept(v);

            App.MainWindow.StartBlocking("Renaming project...");
            // Both names travel as context so the callback can stop whichever project exists
            // afterwards.
            App.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(v.CompositeCmd, new EditCommandCallback(RenameProjectComplete), Dispatcher, new TProjectRenameData(newProj.Name, proj.Name));
        }

        /// <summary>
        /// Carries the new and old project names from ProjectRenamed to RenameProjectComplete; the
        /// constructor takes the new name first.
        /// </summary>
        private class TProjectRenameData
        {
            public string oldName;
            public string newName;

            public TProjectRenameData(string newName, string oldName)
            {
                this.newName = newName;
                this.oldName = oldName;
            }
        }

        /// <summary>
        /// Success stops the project under its new name; SFQNotEmpty and any other failure show a
        /// message and stop it under its old name; VersionMismatch does nothing and shows nothing.
        /// </summary>
        private void RenameProjectComplete(CommandResponse resp, Command cmd, object contextObj)
        {
            App.MainWindow.StopBlocking();

            bool update = false;
            // Stays empty only on VersionMismatch, where update is false and no lookup happens.
            string defaultName = "";

            TProjectRenameData renameData = contextObj as TProjectRenameData;

            switch (resp.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    update = true;
                    defaultName = renameData.newName;
                    break;
                case CommandResponse.CommandStatus.SFQNotEmpty:
                    update = true;
                    App.ShowMessageBox("Project rename could not be completed because messages are in process for one or more dependent endpoints.",
                                       "Messages in process",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Warning,
                                       MessageBoxResult.OK);
                    defaultName = renameData.oldName;
                    break;
                case CommandResponse.CommandStatus.VersionMismatch:
                    break;
                default:
                    update = true;
                    App.ShowMessageBox("Project rename failed." + "\n" + resp.FailureReason,
                                       "Error",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Warning,
                                       MessageBoxResult.OK);
                    defaultName = renameData.oldName;
                    break;
            }

            // The stop is sent only if a project with that name exists in the configuration when
            // the callback runs.
            if (update && App.CurAppliance.Config.Projects.TryGetValue(defaultName, out Project defaultCP))
            {
                App.CurAppliance.OnlineHandler.SetProjectState(App.CurAppliance.Mode, defaultCP, ProjectState.Stopped, false, Dispatcher);
            }

        }

        private void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each selected project is opened in turn; the event is not marked handled.
            foreach(Project project in projects.SelectedItems)
            {
                Edit(project);
            }
        }

       /// <summary>
       /// Implements the process of exporting the currently selected project
       /// </summary>
        private void ExportCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (projects.SelectedItem is Project proj)
            {
                XmlDocument doc = new XmlDocument();
                // As in CopyProjectImpl, the exported root is appended to the document and signed,
                // here before the whole document is written to disk.
                XmlElement elem = proj.Export(doc);
                doc.AppendChild(elem);

                EditModel.Util.SignXMLDoc(doc);

                // use CheckFileExists=false when saving and use the userdata folder
                FileDlgProperties plist = new FileDlgProperties();
                // Must be false so the user can type a name for a file that does not exist yet.
                plist.CheckFileExists = false;
                plist.InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files" + "\\";
                // The default folder is created if missing before the dialog opens;
                // CreateDirectory does nothing when it already exists.
                Directory.CreateDirectory(plist.InitialDirectory);

                plist.Filter = "Export Files(*.xml)|*.xml";
                plist.DefaultExt = "*.xml";
                plist.Title = "Export Project";
                // Proposes the project's name as the file name, e.g. "Pump.xml" for a project
                // named Pump.
                plist.FileName = proj.Name + ".xml";

                string filename = InterfaceControls.Util.ShowSaveFileDialog(plist);
                // Null means the dialog was cancelled; nothing is written, but the event is still
                // marked handled.
                if (filename is not null)
                {
                    try
                    {
                        // IOException and access-denied errors are caught; other failures while
                        // writing escape the handler.
                        EditModel.Util.WriteXmlDocumentToFile(filename, doc, SELLELIN.valreNo.EditModel.PowerMode.NoBackup);

                        App.ShowMessageBox("Project successfully exported.",
                                            "Information",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning,
                                            MessageBoxResult.OK);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // The exception message is appended so the user sees which file problem
                        // occurred.
                        App.ShowMessageBox("Export project failed: " + ex.Message,
                                            "Error",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Warning,
                                            MessageBoxResult.OK);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// shows context based help for this page
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Help opens at the Projects topic before the audit entry is sent.
            SELLELIN.HelpInterface.Help.ShowContextHelp(App.MainWindow, SELLELIN.HelpInterface.ContextIDs.Projects);

            // Log that the context sensitive help has been displayed
            string logmsg = "Help Page: Projects, accessed from Projects Details page";
            LogMessageEditCommand cmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion,
                                                                  LogType.AUDIT,
                                                                  logmsg);
            // The log command is sent with no callback, so the result of logging is not reported.
            App.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        /// <summary>
        ///  Command handler for starting projects
        /// </summary>
        private void StartCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // All prompting and per-project filtering happen in StartProjects, which is static.
            StartProjects(projects.SelectedItems.Cast<Project>(), Dispatcher);
        }

        private void StopCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Picks singular or plural wording by how many projects are selected.
            string which = projects.SelectedItems.Count > 1 ? "these projects" : "this project";

            // No is the default; only Yes stops the projects.
            if (App.ShowMessageBox(string.Format("Stopping {0} will cause related triggers to stop running. Are you sure you want to continue?", which),
                                   "Confirm Stop",
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Question,
                                   MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                foreach (Project proj in projects.SelectedItems)
                {
                    // Each project is stopped by its own request without overriding controller
                    // state and with no dispatcher; the handler comes from m_appliance while the
                    // mode comes from App.CurAppliance.
                    m_appliance.OnlineHandler.SetProjectState(App.CurAppliance.Mode, proj, ProjectState.Stopped, false, null);
                }
            }
        }

        /// <summary>
        /// Decides by state bits: if any project is stopped by a controller, admins choose Yes to
        /// run with override, No to run without, or Cancel; others get an OK/Cancel notice where OK
        /// runs without override. Otherwise, when at least one project is not UI-enabled, a Yes/No
        /// confirm decides; when all are UI-enabled nothing starts. Example: an admin answers No
        /// for two projects, one controller-stopped, giving runIt true and override false.
        /// </summary>
        public static void StartProjects(IEnumerable<Project> projects, Dispatcher dispatcher)
        {
            bool runIt = false;
            // Set only by the admin's Yes, and passed to every SetProjectState call below.
            bool override_ctrl_state = false;

            // Selects plural or singular wording in every message below.
            bool count = projects.MoreThan(1);
            string which = count ? "these projects" : "this project";

            string message = string.Format("Are you sure you want to change {0} to run mode?", which);
            // The controller check takes precedence, so the plain run confirmation is not shown
            // when any project is controller-stopped.
            if (projects.Any(proj => !ProjectStatus.GetControllerEnabled(GetStateBits(proj))))
            {
                if (App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, Permission.ADMIN.Name))
                {
                    which = count ? "One or more of these projects are" : "This project is";
                    message = string.Format("{0} stopped by a controller. Do you want to override the controller state and start {1} anyway?", which, count ? "these projects" : "this project");
                    switch (App.ShowMessageBox(message,
                                               "Override Controller",
                                               MessageBoxButton.YesNoCancel,
                                               MessageBoxImage.Question,
                                               MessageBoxResult.No))
                    {
                        case MessageBoxResult.Yes:
                            runIt = true;
                            override_ctrl_state = true;
                            break;
                        case MessageBoxResult.No:
                            runIt = true;
                            break;
                    }
                }
                else
                {
                    which = count ? "One or more of these projects" : "This project";
                    message = string.Format("{0} will not run because {1} stopped by a controller.", which, count ? "they are" : "it is");
                    if (App.ShowMessageBox(message,
                                            "Stopped by Controller",
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Information,
                                            MessageBoxResult.OK) == MessageBoxResult.OK)
                    {
                        runIt = true;
                    }
                }
            }
            else if (projects.Any(proj => !ProjectStatus.GetUIEnabled(GetStateBits(proj)))
                  && App.ShowMessageBox(message,
                                         "Confirm Run",
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question,
                                         MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // Reached only after the user confirmed the plain run prompt.
                runIt = true;
            }


            if (runIt)
            {
                // Any project that is not allowed to run
                foreach (Project proj in projects.Where(proj => !ProjectStatus.GetAllowedToRun(GetStateBits(proj))))
                {
                    // Only projects whose allowed-to-run bit is clear are sent a Running request,
                    // always in Mode.Running and on the given dispatcher.
                    App.CurAppliance.OnlineHandler.SetProjectState(Mode.Running, proj, ProjectState.Running, override_ctrl_state, dispatcher);
                }
            }
        }

        private static uint GetStateBits(Project proj)
        {
            // Requires ExtendedData to be a ProjectStatus; any other value makes the as-cast null
            // and the property access throw.
            return (proj.ExtendedData as ProjectStatus).StateBits;
        }

    }
}
