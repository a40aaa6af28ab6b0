/*
 * Code-behind for a toolbox that shows palettes of functoids and lets the user drag copies of
 * them, open user functoid panes, and import, export or update user functoids as XML. The control
 * binds to a FunctoidToolboxVM through its DataContext and passes that view model's Busy and
 * Finished events to a blocking overlay. It follows the selected palette's ActiveFunctoidChanged
 * event to reset scroll positions. Drag sources are registered with the shared drag/drop manager
 * on Loaded and removed on Unloaded. Import and update both parse and verify XML, build a
 * UserFunctoid, then send an EditUserFunctoidCommand whose callback ends the busy state and
 * reports any failure.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Application = System.Windows.Application;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Functoid_Palette
{
    public partial class FunctoidToolbox : UserControl
    {
        public FunctoidToolbox()
        {
            InitializeComponent();
            Loaded += FunctoidToolbox_Loaded;
            Unloaded += FunctoidToolbox_Unloaded;
            DataContextChanged += FunctoidToolbox_DataContextChanged;
        }

        /// <summary>
        /// Moves the Busy and Finished subscriptions from the old view model to the new one, so a
        /// replaced view model no longer drives this control's overlay and no longer holds a
        /// reference to this control through its events.
        /// </summary>
        private void FunctoidToolbox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FunctoidToolboxVM oldVal = e.OldValue as FunctoidToolboxVM;
            if (oldVal != null)
            {
                oldVal.Busy -= OnBusy;
                oldVal.Finished -= OnFinished;
            }
            FunctoidToolboxVM newVal = e.NewValue as FunctoidToolboxVM;
            if (newVal != null)
            {
                newVal.Busy += OnBusy;
                newVal.Finished += OnFinished;
            }
        }

        private void OnBusy(string message)
        {
            Busy.StartBlocking(message);
        }

        private void OnFinished()
        {
            Busy.StopBlocking();
        }

        /// <summary>
        /// The list and the active functoid display become drag sources that share one drag
        /// template, and each gets its own callback that decides what is dragged. This pairs with
        /// the removal in Unloaded, so a control that is loaded again subscribes again.
        /// </summary>
        private void FunctoidToolbox_Loaded(object sender, RoutedEventArgs e)
        {
            // Drag/Drop support
            AppContainer.dragDropManager.SubscribeDrag(functoidList, DragFunctoid, FindResource("functoidDragTemplate") as DataTemplate);
            AppContainer.dragDropManager.SubscribeDrag(FunctoidControl, DragActiveFunctoid, FindResource("functoidDragTemplate") as DataTemplate);
            functoidList.Focus();
        }

        private void FunctoidToolbox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Drag/Drop support
            AppContainer.dragDropManager.UnsubscribeDrag(functoidList);
            AppContainer.dragDropManager.UnsubscribeDrag(FunctoidControl);
        }

        /// <summary>
        /// Drag callback for the palette list. It returns false with no data unless the press is
        /// over a ListBoxItem, a view model is present, an item is selected and the user has EDIT
        /// permission. The drop carries a duplicate, so the palette's own entry is never handed to
        /// the drop target.
        /// </summary>
        private bool DragFunctoid(DragDropUtility.DragArgs args, out DataObject data, out DragDropEffects effects)
        {
            // Verify there's an item we can drag!
            FunctoidToolboxVM vm = ViewModel;

            VisualUtility vis = new VisualUtility();
            // Hit-tests from the mouse position within the subscribed element up to a ListBoxItem.
            // If no item is found there, the drag is refused.
            vis.CalcHitItem(args.SubscribedElement, args.GetMousePosition(args.SubscribedElement), typeof(ListBoxItem));
            if (vis.HitItem == null)
            {
                data = null;
                effects = DragDropEffects.None;
                return false;
            }

            if (vm != null)
            {
                // The drag carries the selected item, not the hit item. The hit test only checks
                // that the press landed on some item.
                FunctoidViewModel funcVM = functoidList.SelectedItem as FunctoidViewModel;
                if (funcVM != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
                {
                    funcVM = funcVM.Duplicate();
                    data = new DataObject(typeof(FunctoidViewModel), funcVM);
                    effects = DragDropEffects.Copy;
                    return true;
                }
            }

            data = null;
            effects = DragDropEffects.None;
            return false;
        }

        /// <summary>
        /// Drag callback for the active functoid display. It has the same permission check and
        /// duplicate-on-drag as DragFunctoid, but it takes the palette's ActiveFunctoid and needs
        /// no hit test.
        /// </summary>
        private bool DragActiveFunctoid(DragDropUtility.DragArgs args, out DataObject data, out DragDropEffects effects)
        {
            // Verify there's an item we can drag!
            FunctoidToolboxVM vm = ViewModel;
            if (vm != null)
            {
                FunctoidViewModel funcVM = vm.SelectedPalette.ActiveFunctoid;
                if (funcVM != null && AppContainer.CheckPermission(ProjectPermission.EDIT))
                {
                    funcVM = funcVM.Duplicate();
                    data = new DataObject(typeof(FunctoidViewModel), funcVM);
                    effects = DragDropEffects.Copy;
                    return true;
                }
            }

            data = null;
            effects = DragDropEffects.None;
            return false;
        }

        /// <summary>
        /// Null whenever DataContext is not a FunctoidToolboxVM.
        /// </summary>
        private FunctoidToolboxVM ViewModel { get { return DataContext as FunctoidToolboxVM; } }

        #region Events

        /// <summary>
        /// Hovering an item makes it the selected palette's ActiveFunctoid without changing
        /// SelectedFunctoid. ListBox_MouseLeave sets ActiveFunctoid back to the selection.
        /// </summary>
        private void MouseEnterFunctoid(object sender, MouseEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            FunctoidToolboxVM vm = ViewModel;
            if (elem != null && vm != null)
            {
                FunctoidViewModel funcVM = elem.DataContext as FunctoidViewModel;
                if (funcVM != null)
                    vm.SelectedPalette.ActiveFunctoid = funcVM;
            }
        }

        private void ListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            FunctoidToolboxVM vm = ViewModel;
            if (vm != null)
                vm.SelectedPalette.ActiveFunctoid = vm.SelectedPalette.SelectedFunctoid;
        }

        /// <summary>
        /// Tracks whichever FunctoidPaletteVM is the grid's DataContext and moves the
        /// ActiveFunctoidChanged handler from the old palette to the new one, so only the current
        /// palette resets the scroll viewers.
        /// </summary>
        private void Grid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FunctoidPaletteVM oldVM = e.OldValue as FunctoidPaletteVM;
            if (oldVM != null)
                oldVM.ActiveFunctoidChanged -= OnActiveChanged;

            FunctoidPaletteVM newVM = e.NewValue as FunctoidPaletteVM;
            if (newVM != null)
                newVM.ActiveFunctoidChanged += OnActiveChanged;
        }

        /// <summary>
        /// Each change of active functoid resets both viewers, so the new functoid is shown from
        /// the top rather than at the previous scroll offset.
        /// </summary>
        private void OnActiveChanged(FunctoidPaletteVM palette)
        {
            // Scroll to top of functoid description (active functoid)
            DescriptionViewer.ScrollToTop();

            // Scroll to top of functoid viewer
            FunctoidViewer.ScrollToTop();
        }

        /// <summary>
        /// A palette change resets the list's inner ScrollViewer. If no ScrollViewer is found, the
        /// reset is skipped.
        /// </summary>
        private void PaletteSelected(object sender, SelectionChangedEventArgs e)
        {
            // Scroll to top of the functoid list
            ScrollViewer scroller = VisualUtility.FindVisualChild<ScrollViewer>(functoidList);
            if (scroller != null)
                scroller.ScrollToTop();
        }

        #endregion Events

        #region Commands

        /// <summary>
        /// Shows the Functoids help topic over the main window, then logs the access as a SYSTEM
        /// message through the appliance's edit handler. The null callback means the logging
        /// command's result is not observed.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(Application.Current.MainWindow, ContextIDs.Functoids);

            string strMsg = "Help Page: Functoids, accessed from Functoid Toolbox";
            EditCommand cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, strMsg);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        /// <summary>
        /// Opens a pane for creating a new user functoid through the layout.
        /// </summary>
        private void NewCustomBtn_Click(object sender, RoutedEventArgs e)
        {
            FunctoidToolboxVM vm = ViewModel;

            AppContainer.layout.OpenNewUserFunctoidPane();
        }

        /// <summary>
        /// A double-click opens the pane only when the click came from inside a ListBoxItem and the
        /// selected item's TypeName is a key in Config.UserFunctoids. Standard functoids are
        /// ignored.
        /// </summary>
        private void functoidList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                FunctoidViewModel viewModel = functoidList.SelectedItem as FunctoidViewModel;
                var listboxitem = VisualUtility.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
                if (listboxitem != null && viewModel != null && AppContainer.Config.UserFunctoids.ContainsKey(viewModel.TypeName))
                {
                    AppContainer.layout.OpenUserFunctoidPane(viewModel.Functoid.TypeName, true);
                }
            }
        }

        /// <summary>
        /// Enables Edit only for a selected user functoid. Otherwise CanExecute keeps its default
        /// of false and the event stays unhandled, so routing continues.
        /// </summary>
        private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FunctoidViewModel funcVM = ViewModel?.SelectedPalette?.SelectedFunctoid;
            if (funcVM != null && AppContainer.Config.UserFunctoids.ContainsKey(funcVM.TypeName))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Relies on EditCmd_CanExecute having limited execution to user functoids.
        /// </summary>
        private void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FunctoidViewModel funcVM = ViewModel?.SelectedPalette?.SelectedFunctoid;
            if (funcVM != null)
            {
                AppContainer.layout.OpenUserFunctoidPane(funcVM.TypeName, true);
            }
        }

        private void ImportCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportFunctoid();
        }

        /// <summary>
        /// Import runs in steps: read XML from a dialog (null skips everything), parse it, verify
        /// it with VerifyXMLDoc, build a UserFunctoid, then ask for a name in a NameDialog hosted
        /// in a new pane. The command is sent later, from NewFunctoidNamed, so this method returns
        /// before anything is saved.
        /// </summary>
        private void ImportFunctoid()
        {
            string xml = NavigationPaneContent.ShowImportDialog("User Functoid");
            if (xml != null)
            {
                // Import user functoid
                UserFunctoid userFunctoid = null;
                // Any exception from parsing or construction, such as malformed XML in LoadXml, is
                // shown as an import error instead of propagating.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

                    string msg;
                    if (!EditModel.Util.VerifyXMLDoc(doc, out msg))
                    {
                        AppContainer.ShowMessageBox(msg, "Import Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }

                    userFunctoid = GetUserFunctoid(doc, out msg);
                    if (userFunctoid == null)
                    {
                        AppContainer.ShowMessageBox(msg, "Import Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // Name the functoid
                    NameDialog nameDlg = new NameDialog(StringUtility.GetUniqueName(((IFunctoidType)userFunctoid).Name, CheckForUserFunctoidNameUsed),
                                                        NewFunctoidNamed, ValidateFunctoidName, null, userFunctoid);

                    // Create view pane
                    ViewPane pane = new ViewPane();
                    pane.Title = "Importing User Functoid";
                    pane.HorizontalAlignment = HorizontalAlignment.Center;
                    pane.VerticalAlignment = VerticalAlignment.Center;
                    pane.Content = nameDlg;
                    nameDlg.Host = pane;

                    // The suggested name comes from GetUniqueName, which uses
                    // CheckForUserFunctoidNameUsed to test candidates. The dialog receives
                    // NewFunctoidNamed as its completion callback, with the functoid as context
                    // object, and ValidateFunctoidName as its validator.
                    AppContainer.layout.AddPaneWithoutPositioning(pane);
                }
                catch (Exception ex)
                {
                    AppContainer.ShowMessageBox("Failed to import user functoid. " + ex.Message, "Import Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Completion callback of the import NameDialog. It does nothing if the dialog was not
        /// confirmed or the appliance is inactive. Otherwise it renames the imported functoid and
        /// sends it as an EditUserFunctoidCommand. The overlay started here is stopped only in
        /// FunctoidImportedCallback.
        /// </summary>
        private void NewFunctoidNamed(bool OK, string functoidName, object contextObj)
        {
            if (!OK || !AppContainer.CurAppliance.IsActive)
                return;

            UserFunctoid userFunctoid = contextObj as UserFunctoid;
            userFunctoid.SetName(functoidName);

            Busy.StartBlocking("Importing functoid...");

            EditCommand command = new EditUserFunctoidCommand(AppContainer.Config.ConfigVersion, userFunctoid);
            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(command, FunctoidImportedCallback, Dispatcher, null);
        }

        /// <summary>
        /// Stops the overlay first so it clears on success and failure alike. Only failures are
        /// reported.
        /// </summary>
        private void FunctoidImportedCallback(CommandResponse response, Command cmd, object contextObj)
        {
            Busy.StopBlocking();

            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Failed to import user functoid! " + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Used by GetUniqueName during import to skip names already held by user functoids. Unlike
        /// ValidateFunctoidName, it does not check standard functoid names.
        /// </summary>
        public bool CheckForUserFunctoidNameUsed(string name)
        {
            return AppContainer.Config.UserFunctoids.ContainsKey(name);
        }

        /// <summary>
        /// Runs three checks in order and returns the first failure's message: the general rules in
        /// Config.IsNameValid, a clash with an existing user functoid, and a clash with a standard
        /// type known to FunctoidManager. errorMessage is set to null on success.
        /// </summary>
        public bool ValidateFunctoidName(string strName, object thisObject, out string errorMessage)
        {
            if (!Config.IsNameValid(strName, out errorMessage))
                return false;

            if (AppContainer.Config.UserFunctoids.ContainsKey(strName))
            {
                errorMessage = "A user functoid with the specified name already exists.";
                return false;
            }

            // Check to see that it's not a standard functoid name
            if (FunctoidManager.Instance.GetType(strName) != null)
            {
                errorMessage = "Can't name a user functoid with a standard functoid name.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// SelectSingleNode with a relative path on the document matches only the root element, so
        /// the file must have UserFunctoid as its document element. A UserFunctoid element nested
        /// deeper is rejected.
        /// </summary>
        private UserFunctoid GetUserFunctoid(XmlDocument doc, out string msg)
        {
            XmlNode node = doc.SelectSingleNode("UserFunctoid");
            if (node == null)
            {
                msg = "The specified XML file does not describe a user functoid!";
                return null;
            }

            msg = null;
            return new UserFunctoid(new UIConfigObjectFactory(), node as XmlElement);
        }

        /// <summary>
        /// Looks up the selected functoid among the user functoids. A standard functoid is not
        /// found, and the command is then left unhandled. A password-protected functoid needs its
        /// password entered again: null from GetFunctoidPassword ends silently, and a mismatch
        /// shows an error.
        /// </summary>
        private void ExportCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FunctoidViewModel funcVM = ViewModel.SelectedPalette.SelectedFunctoid;
            UserFunctoid userFunctoid;
            if (AppContainer.Config.UserFunctoids.TryGetValue(funcVM.TypeName, out userFunctoid))
            {
                // Prompt if password protected
                if (!string.IsNullOrEmpty(userFunctoid.Password))
                {
                    AppContainer.ShowMessageBox("This functoid is password protected. If you export it to XML, someone could examine the XML to see how the functoid is built. Please export to a secure location or remove when finished.",
                                                "Password Protected", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    string enteredPassword = AppContainer.layout.GetFunctoidPassword();
                    if (enteredPassword == null)
                    {
                        return;
                    }
                    if (enteredPassword != userFunctoid.Password)
                    {
                        AppContainer.ShowMessageBox("The password entered is incorrect.", "Export Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                // Convert to xml
                XmlDocument doc = new XmlDocument();
                XmlElement elem = userFunctoid.Export(doc);
                // Appending makes the exported element the document root. SignXMLDoc then works on
                // that document before the element's OuterXml goes to the export dialog.
                doc.AppendChild(elem);

                // Add signature information
                EditModel.Util.SignXMLDoc(doc);

                // Export to file
                NavigationPaneContent.ShowExportDialog(elem.OuterXml, "User Functoid");

                // Set event done
                e.Handled = true;
            }
        }

        /// <summary>
        /// The Return key on the list opens the selected user functoid's pane, as double-click
        /// does. Standard functoids are ignored.
        /// </summary>
        private void functoidList_KeyDown(object sender, KeyEventArgs e)
        {
            if (ViewModel != null)
            {
                if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    FunctoidViewModel funcVM = functoidList.SelectedItem as FunctoidViewModel;
                    if (funcVM != null && AppContainer.Config.UserFunctoids.ContainsKey(funcVM.TypeName))
                        AppContainer.layout.OpenUserFunctoidPane(funcVM.Functoid.TypeName, true);
                }
            }
        }

        /// <summary>
        /// Update repeats the import steps but takes the selected functoid's type name instead of
        /// asking for a name, so the EditUserFunctoidCommand is sent under the existing name.
        /// </summary>
        private void UpdateCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string xml = NavigationPaneContent.ShowImportDialog("User Functoid");
            if (xml != null)
            {
                // Import user functoid
                UserFunctoid userFunctoid = null;
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

                    string msg;
                    if (!EditModel.Util.VerifyXMLDoc(doc, out msg))
                    {
                        AppContainer.ShowMessageBox(msg, "Update Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }

                    userFunctoid = GetUserFunctoid(doc, out msg);
                    if (userFunctoid == null)
                    {
                        AppContainer.ShowMessageBox(msg, "Update Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // Set the name
                    userFunctoid.SetName(ViewModel.SelectedPalette.SelectedFunctoid.Functoid.TypeName);
                    // The overlay starts only after every check has passed, and
                    // FunctoidUpdatedCallback stops it.
                    Busy.StartBlocking("Updating functoid...");

                    EditCommand command = new EditUserFunctoidCommand(AppContainer.Config.ConfigVersion, userFunctoid);
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(command, FunctoidUpdatedCallback, Dispatcher, null);
                }
                catch (Exception ex)
                {
                    AppContainer.ShowMessageBox("Failed to update user functoid. " + ex.Message, "Update Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Clears the overlay whatever the outcome and reports only failures.
        /// </summary>
        private void FunctoidUpdatedCallback(CommandResponse response, Command cmd, object contextObj)
        {
            Busy.StopBlocking();

            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Failed to update user functoid! " + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// The button and the Import command both go through ImportFunctoid.
        /// </summary>
        private void ImportFunctoid_Click(object sender, RoutedEventArgs e)
        {
            ImportFunctoid();
        }

        #endregion Commands
    }
}
