using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.valreNoManager.ViewModels;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Tools.Services;
using Binding = System.Windows.Data.Binding;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// User control to edit the time management
    /// time synchronization settings of the appliance.
    /// </summary>
    public partial class TimeManagementTimeSyncAdminView
    {
        /// <summary>
        /// Available tme synchronization times.
        /// </summary>
        public const int TimeSyncNever = 0;
        /// <summary>
        /// Sync intervals are in milliseconds and are the Tag values of the TimeSyncFreq items,
        /// which the combo box exposes through SelectedValuePath="Tag". For example, Hourly is 60 *
        /// 60 * 1000 = 3600000 and Every 8 hours is 8 * 3600000 = 28800000. Never is 0.
        /// </summary>
        public const int TimeSyncHourly = 3600000;
        /// <summary>
        /// 8 hours: 8 * 3600000 = 28800000 ms.
        /// </summary>
        public const int TimeSyncEvery8Hours = 28800000;
        /// <summary>
        /// 12 hours: 12 * 3600000 = 43200000 ms.
        /// </summary>
        public const int TimeSyncEvery12Hours = 43200000;
        /// <summary>
        /// 24 hours: 24 * 3600000 = 86400000 ms, which still fits in an int.
        /// </summary>
        public const int TimeSyncDaily = 86400000;

        /// <summary>
        /// Collection of SyncDest objects for the status list.
        /// </summary>
        public ObservableCollection<SyncDest> MTimeSyncDests = new ObservableCollection<SyncDest>();

        //--------------------------------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeManagementTimeSyncAdminView()
        {
            // Named elements such as ButtonArea, Edit and the list views exist only after this
            // call, so every handler below depends on it having run first.
            InitializeComponent();

            Loaded += UserControl_Loaded;
            // The edit-behaviour handlers are hooked here and not in Init, so they follow whatever
            // view model is assigned to DataContext later.
            DataContextChanged += TimeManagementTimeSyncAdminView_DataContextChanged;
        }

        //-------------------------------------------------------------- 

        /// <summary>
        /// Handler for the loaded event.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {}

        //--------------------------------------------------------------

        /// <summary>
        /// Creates the view model and connects up its query and notification dictionary
        /// services.
        /// </summary>
        public void Init()
        {
            // A new view model is built on every call, bound to the current appliance and to this
            // control's dispatcher.
            TimeManagementTimeSyncAdminVM vm = new TimeManagementTimeSyncAdminVM(App.CurAppliance, Dispatcher);
            vm.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            vm.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            // Setting DataContext raises DataContextChanged, which subscribes EditingChanged and
            // InProgressChanged. The notify and query services must be attached before this point
            // so the view model is complete when the view starts listening.
            DataContext = vm;

            // Entering read-only mode starts the fade storyboard. Its Completed handler is what
            // first creates the radio button bindings, so the time source choice is not bound
            // until that animation ends.
            GotoReadOnlyMode();
        }

        //--------------------------------------------------------------

        /// <summary>
        /// Respond to the DataContextChanged event by removing and adding the edit behavior handlers.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void TimeManagementTimeSyncAdminView_DataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unhooked first. Without this, a replaced view model would keep
            // driving this view's buttons and blocking overlay, and a reassigned one would fire
            // each handler twice.
            TimeManagementTimeSyncAdminVM vm = e.OldValue as TimeManagementTimeSyncAdminVM;
            if (vm != null)
            {
                vm.EditBehavior.EditingChanged -= EditingChanged;
                vm.EditBehavior.InProgressChanged -= InProgressChanged;
            }

            vm = e.NewValue as TimeManagementTimeSyncAdminVM;
            if (vm != null)
            {
                vm.EditBehavior.EditingChanged += EditingChanged;
                vm.EditBehavior.InProgressChanged += InProgressChanged;
            }
        }


        /// <summary>
        /// ViewModel casted from DataContext.
        /// </summary>
        private TimeManagementTimeSyncAdminVM ViewModel
        {
            // This is null whenever DataContext is not a TimeManagementTimeSyncAdminVM, for
            // example before Init has run. Every handler that uses it assumes Init has already
            // been called.
            get { return DataContext as TimeManagementTimeSyncAdminVM; }
        }

        /// <summary>
        /// The user has click the edit button or the
        /// apply or cancel buttons.
        /// </summary>
        /// <param name="editing">True if edit mode else off.</param>
        private void EditingChanged(object obj, bool editing)
        {
            // Raised by the view model's edit behaviour. Edit and Cancel sit at the same position
            // on the canvas, so this switch decides which of the two buttons can be clicked.
            if (editing)
            {
                GotoEditMode();
            }
            else
            {
                GotoReadOnlyMode();
            }
        }

        /// <summary>
        /// An action (Save, Set) has been clicled.  Show
        /// a "Please Wait" message in the displayed dialog.
        /// </summary>
        /// <param name="obj">Object raising the event.</param>
        /// <param name="inProgress">Is the operation in progress?</param>
        private void InProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                // The main window is blocked while the view model saves, and it is unblocked only
                // when InProgressChanged reports false.
                App.MainWindow.StartBlocking("Saving time synchronization settings on the appliance...");
            }
            else
            {
                App.MainWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Update the button area such that apply and cancel are visible.
        /// Edit mode is read/write.
        /// </summary>
        private void GotoEditMode()
        {
            (ButtonArea.FindResource("GotoEdit") as Storyboard).Begin(this);
            // Apply and Cancel start out Hidden, and an element that is Hidden never shows its
            // opacity animation. They are made visible here so the fade-in can be seen. Edit is
            // hidden only in GotoEdit_Completed, once it has faded out.
            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;     
        }

        /// <summary>
        /// Handler for the "GotoEdit" story board completed event.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void GotoEdit_Completed(object sender, EventArgs e)
        {
            Apply.Visibility = Visibility.Visible;
            Cancel.Visibility = Visibility.Visible;
            // Edit is hidden only after the fade finishes. Because Cancel occupies the same spot,
            // hiding Edit stops it from catching clicks meant for Cancel.
            Edit.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Update the button area such that the edit button is visible.
        /// Edit mode is read only.
        /// </summary>
        private void GotoReadOnlyMode()
        {
            (ButtonArea.FindResource("GotoReadOnly") as Storyboard).Begin(this);
            // Edit is shown at once so its fade-in can be seen. Apply and Cancel stay visible
            // until GotoReadOnly_Completed hides them.
            Edit.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handler for the "GotoReadOnly" story board completed event.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void GotoReadOnly_Completed(object sender, EventArgs e)
        {
            Edit.Visibility = Visibility.Visible;
            Apply.Visibility = Visibility.Hidden;
            Cancel.Visibility = Visibility.Hidden;

            // The radio button bindings are rebuilt each time read-only mode is reached. This
            // re-reads the view model's SyncSource, so the selected radio button matches what was
            // applied or restored by cancel, not what was last clicked.
            UpdateSyncSourceBindings();
        }

        //--------------------------------------------------------------

        /// <summary>
        /// Sets up binding with an appropriate value convertor to set the enclosing sync mode
        /// member in the view model.
        /// </summary>
        private void UpdateSyncSourceBindings()
        {
            // Each radio button gets its own TwoWay binding to the same SyncSource property, with
            // its own converter, so it reports whether SyncSource is that option. The converter
            // resources must be found from this control upward, because FindResource throws when a
            // key is missing.
            Binding binding;

            binding = new Binding("SyncSource");
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = FindResource("TimeSyncSourceNoneConv") as System.Windows.Data.IValueConverter;
            NoSourceSelection.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);

            binding = new Binding("SyncSource");
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = FindResource("TimeSyncSourceEnterpriseConv") as System.Windows.Data.IValueConverter;
            EnterpriseSelection.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);

            binding = new Binding("SyncSource");
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = FindResource("TimeSyncSourceDeviceConv") as System.Windows.Data.IValueConverter;
            DeviceSelection.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binding);
        }

        //-------------------------------------------------------------- 

        /// <summary>
        /// Handle the add device time source.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnAddDeviceTimeSource(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu();

            // The menu offers only devices flagged IsTimeSource whose key is not already a DevPath
            // in the list. This keeps each device at most once among the time sources.
            foreach (KeyValuePair<string, DevInst> pair in App.CurAppliance.Config.GlobalDevs)
            {
                if (pair.Value.IsTimeSource == false)
                {
                    continue;
                }

                // Is this device already used in this node?
                bool alreadyExists = false;

                foreach (SyncSource timeSource in DeviceTimeSources.Items)
                {
                    if (timeSource.DevPath == pair.Key)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (alreadyExists)
                {
                    continue;
                }

                MenuItem item = new MenuItem();

                TextBlock src = new TextBlock();
                src.Text = pair.Key;
                item.Header = src;

                item.Click += DeviceSelectComplete;

                menu.Items.Add(item);
            }

            // An empty menu is never opened. The user gets an explanation instead.
            if (menu.Items.Count == 0)
            {
                App.ShowMessageBox("There are no devices to add that are not already used as a time source.", "Information",
                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }

            // The menu is anchored below the Add button because it has no owner in the visual
            // tree.
            menu.PlacementTarget = AddDeviceTimeSource;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;

        }

        /// <summary>
        /// Handle the selected menu item.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void DeviceSelectComplete(object sender, RoutedEventArgs e)
        {
            // The header TextBlock holds the device key exactly as it was put there in
            // OnAddDeviceTimeSource, so it becomes the DevPath unchanged.
            string newDevPath = ((sender as MenuItem).Header as TextBlock).Text;

            SyncSource address = new SyncSource();
            address.DevPath = newDevPath;
            address.Timeout = 4000;
            // New device entries are subscribed to Child_PropertyChanged so that later edits to
            // their properties reach the view model. OnRemoveDeviceTimeSource unsubscribes them
            // again.
            address.PropertyChanged += ViewModel.Child_PropertyChanged;

            ViewModel.DeviceTimeSources.Add(address);

            // Adding an entry counts as an unsaved change.
            ViewModel.EditBehavior.Dirty = true;
        }

        /// <summary>
        /// Can only move up the currently selected address if one address
        /// is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteMoveUpDeviceTimeSource(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // CanExecute also controls whether the context menu item is enabled. Move up needs
            // exactly one selected item that is not first. SelectedIndex is -1 when nothing is
            // selected, which fails the > 0 test. Setting Handled and ContinueRouting to false
            // stops any outer binding from overriding this decision.
            if (DeviceTimeSources.SelectedItems.Count == 1 && DeviceTimeSources.SelectedIndex > 0)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Can only move down the currently selected address if one address
        /// is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteMoveDownDeviceTimeSource(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Move down needs exactly one selected item that is not last. With an empty list,
            // Count - 1 is -1, so the test always fails.
            if (DeviceTimeSources.SelectedItems.Count == 1 && DeviceTimeSources.SelectedIndex < DeviceTimeSources.Items.Count - 1)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Can only remove addresses if at least one address
        /// is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteRemoveDeviceTimeSource(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Remove works on any selection size of at least one.
            if (DeviceTimeSources.SelectedItems.Count > 0)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handle the remove device time source command, remove the selected device time
        /// source addresses.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnRemoveDeviceTimeSource(object sender, RoutedEventArgs e)
        {
            // These guards repeat the CanExecute rules, so the handler does nothing harmful if it
            // is reached with no selection.
            if (DeviceTimeSources.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select device time source to remove.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            // The selection is copied first because each RemoveAt changes SelectedItems, and
            // walking the live selection while removing would skip items or fail.
            List<SyncSource> timeSrcToRemove = new List<SyncSource>();

            //  Add all elements to remove to array first - keeps indexes in
            //  tact for next step.
            for (int ix = 0; ix < DeviceTimeSources.SelectedItems.Count; ix++)
            {
                timeSrcToRemove.Add(DeviceTimeSources.SelectedItems[ix] as SyncSource);
            }

            foreach (SyncSource remSrc in timeSrcToRemove)
            {
                // Matching is by DevPath, and only the first match is removed. This is enough
                // because adding already refuses a DevPath that is present.
                for (int ix = 0; ix < ViewModel.DeviceTimeSources.Count; ix++)
                {
                    SyncSource curSrc = ViewModel.DeviceTimeSources[ix];
                    if (remSrc.DevPath == curSrc.DevPath)
                    {
                        // Unsubscribing here balances the subscription made in
                        // DeviceSelectComplete, so a removed entry no longer reports changes to
                        // the view model.
                        remSrc.PropertyChanged -= ViewModel.Child_PropertyChanged;

                        ViewModel.DeviceTimeSources.RemoveAt(ix);
                        ViewModel.EditBehavior.Dirty = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the move device time soruce up command.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnMoveUpDeviceTimeSource(object sender, RoutedEventArgs e)
        {
            if (DeviceTimeSources.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select a device time source to move up.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            if (DeviceTimeSources.SelectedItems.Count > 1)
            {
                App.ShowMessageBox("You must select a single device time source to move up.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            // At this point exactly one item is selected, so SelectedIndex is its position in the
            // list.
            int srcIx = DeviceTimeSources.SelectedIndex;

            // The first item cannot move up, so this only beeps.
            if (srcIx == 0)
            {
                SystemSounds.Beep.Play();
                return;
            }

            //  Cannot use list box indexer - always returns null!
            SyncSource timeSrc = ViewModel.DeviceTimeSources[srcIx];
            // The item is moved by removing it and inserting it one place earlier. For example, an
            // item at index 2 is removed and inserted at index 1. Removal drops the selection, so
            // it is set again on the new index.
            ViewModel.DeviceTimeSources.RemoveAt(srcIx);
            ViewModel.DeviceTimeSources.Insert(srcIx - 1, timeSrc);
            DeviceTimeSources.SelectedIndex = srcIx - 1;

            ViewModel.EditBehavior.Dirty = true;
        }

        /// <summary>
        /// Handler for the move device time soruce down command.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnMoveDownDeviceTimeSource(object sender, RoutedEventArgs e)
        {
            if (DeviceTimeSources.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select a device time source to move down.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            if (DeviceTimeSources.SelectedItems.Count > 1)
            {
                App.ShowMessageBox("You must select a single device time source to move down.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            int srcIx = DeviceTimeSources.SelectedIndex;

            // The last item cannot move down, so this only beeps.
            if (srcIx == DeviceTimeSources.Items.Count - 1)
            {
                SystemSounds.Beep.Play();
                return;
            }

            //  Cannot use list box indexer - always returns null!
            SyncSource timeSrc = ViewModel.DeviceTimeSources[srcIx];
            ViewModel.DeviceTimeSources.RemoveAt(srcIx);
            // For example, an item at index 1 is removed and inserted at index 2, then reselected
            // there.
            ViewModel.DeviceTimeSources.Insert(srcIx + 1, timeSrc);
            DeviceTimeSources.SelectedIndex = srcIx + 1;

            ViewModel.EditBehavior.Dirty = true;
        }

        //--------------------------------------------------------------

        /// <summary>
        /// Handle the add enterprise time source.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnAddEnterpriseTimeSource(object sender, RoutedEventArgs e)
        {
            // The address is typed into a TextBoxControl hosted in a ViewPane dialog. The result
            // is read when the pane closes, not here.
            ViewPane pane = new ViewPane();

            TextBoxControl tbox = new TextBoxControl();
            pane.Content = tbox;
            tbox.Host = pane;
            // Pressing Return is treated as OK, so pressing Enter accepts the typed address.
            tbox.InterpretReturnAsOk = true;

            pane.HorizontalAlignment = HorizontalAlignment.Center;
            pane.VerticalAlignment = VerticalAlignment.Center;
            pane.Serialize = false;
            pane.Width = 310;
            pane.Height = 110;
            pane.Title = "Enter Computer Network Time Source Address";
            pane.Closed += enterpriseTimeSourcePane_Closed;
            // The second argument of OpenDialog is false here, while the diagnostics dialog passes
            // true. The address is handled in enterpriseTimeSourcePane_Closed.
            App.MainWindow.OpenDialog(pane, false);
        }

        /// <summary>
        /// Handle the pane closed event.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void enterpriseTimeSourcePane_Closed(object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closed -= enterpriseTimeSourcePane_Closed;
            // The handler is detached first so the pane does not keep this view subscribed after
            // it closes.
            TextBoxControl ctrl = ((sender as ViewPane).Content as TextBoxControl);

            // ChangesAccepted is null or false when the dialog is dismissed without accepting.
            // Nothing is added in either case.
            if (ctrl.ChangesAccepted != null)
            {
                if (ctrl.ChangesAccepted.Value)
                {
                    SyncSource address = new SyncSource();
                    address.SntpServer = ctrl.TextBody;

                    //  Is this time source already in the list.
                    bool alreadyUsed = false;

                    // Duplicates are found by exact string comparison, which is case-sensitive and
                    // does not trim, so addresses that differ only in case or spacing are treated
                    // as different.
                    for (int ix = 0; ix < EnterpriseTimeSources.Items.Count; ix++)
                    {
                        SyncSource curAdd = EnterpriseTimeSources.Items[ix] as SyncSource;
                        if (curAdd.SntpServer == address.SntpServer)
                        {
                            alreadyUsed = true;
                            break;
                        }
                    }

                    if (alreadyUsed)
                    {
                        App.ShowMessageBox("The time source to be added is already in the list.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        return;
                    }

                    // The new entry is appended, so it is last in the order until it is moved.
                    ViewModel.EnterpriseTimeSources.Add(address);
                    ViewModel.EditBehavior.Dirty = true;
                }
            }
        }

        /// <summary>
        /// Can remove an enterprise time source if one is seelcted.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteRemoveEnterpriseTimeSource(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (EnterpriseTimeSources.SelectedItems.Count > 0)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Can only move up the enterprise time source if one is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteMoveUpEnterpriseTimeSource(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (EnterpriseTimeSources.SelectedItems.Count == 1 && EnterpriseTimeSources.SelectedIndex > 0)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Can only move down the enterprise time source if one is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteMoveDownEnterpriseTimeSource(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (EnterpriseTimeSources.SelectedItems.Count == 1 && EnterpriseTimeSources.SelectedIndex < EnterpriseTimeSources.Items.Count - 1)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handle the remove enterprise time source command, remove the selected enterprise
        /// time source addresses.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnRemoveEnterpriseTimeSource(object sender, RoutedEventArgs e)
        {
            if (EnterpriseTimeSources.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select enterprise time source to remove.",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            List<SyncSource> timeSrcToRemove = new List<SyncSource>();

            //  Add all elements to remove to array first - keeps indexes in
            //  tact for next step.
            for (int ix = 0; ix < EnterpriseTimeSources.SelectedItems.Count; ix++)
            {
                // The selection is copied before removing, for the same reason as for device
                // sources.
                timeSrcToRemove.Add(EnterpriseTimeSources.SelectedItems[ix] as SyncSource);
            }

            foreach (SyncSource remSrc in timeSrcToRemove)
            {
                // List positions are used as indexes into the view model's collection. This relies
                // on the list showing EnterpriseTimeSources in the same order, with no sorting or
                // filtering.
                for (int ix = 0; ix < EnterpriseTimeSources.Items.Count; ix++)
                {
                    SyncSource curSrc = EnterpriseTimeSources.Items[ix] as SyncSource;
                    // Matching is by SntpServer, and only the first match is removed. This is
                    // enough because adding rejects duplicates.
                    if (remSrc.SntpServer == curSrc.SntpServer)
                    {
                        ViewModel.EnterpriseTimeSources.RemoveAt(ix);
                        ViewModel.EditBehavior.Dirty = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the move enterprise time soruce up command.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnMoveUpEnterpriseTimeSource(object sender, RoutedEventArgs e)
        {
            if (EnterpriseTimeSources.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select an enterprise time source to move up.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            if (EnterpriseTimeSources.SelectedItems.Count > 1)
            {
                App.ShowMessageBox("You must select a single enterprise time Source to move up.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            int srcIx = EnterpriseTimeSources.SelectedIndex;

            if (srcIx == 0)
            {
                SystemSounds.Beep.Play();
                return;
            }

            // The item is read through the list box. Its index must line up with the view model's
            // collection, as in removal.
            SyncSource timeSrc = EnterpriseTimeSources.Items[srcIx] as SyncSource;
            ViewModel.EnterpriseTimeSources.RemoveAt(srcIx);
            // For example, selecting index 3 and moving up places the item at index 2 and
            // reselects it there.
            ViewModel.EnterpriseTimeSources.Insert(srcIx - 1, timeSrc);
            EnterpriseTimeSources.SelectedIndex = srcIx - 1;

            ViewModel.EditBehavior.Dirty = true;
        }

        /// <summary>
        /// Handler for the move enterprise time soruce down command.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnMoveDownEnterpriseTimeSource(object sender, RoutedEventArgs e)
        {
            if (EnterpriseTimeSources.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select an enterprise time source to move down.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            if (EnterpriseTimeSources.SelectedItems.Count > 1)
            {
                App.ShowMessageBox("You must select a single enterprise time source to move down.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            int srcIx = EnterpriseTimeSources.SelectedIndex;

            if (srcIx == EnterpriseTimeSources.Items.Count - 1)
            {
                SystemSounds.Beep.Play();
                return;
            }

            SyncSource timeSrc = EnterpriseTimeSources.Items[srcIx] as SyncSource;
            ViewModel.EnterpriseTimeSources.RemoveAt(srcIx);
            // For example, selecting index 0 and moving down places the item at index 1 and
            // reselects it there.
            ViewModel.EnterpriseTimeSources.Insert(srcIx + 1, timeSrc);
            EnterpriseTimeSources.SelectedIndex = srcIx + 1;

            ViewModel.EditBehavior.Dirty = true;
        }

        //--------------------------------------------------------------

        /// <summary>
        /// Handle the add device time destination.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnAddDeviceTimeDest(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu();

            // The menu offers only devices flagged IsTimeDest that are not already destinations. A
            // device may appear both as a source and as a destination, because each list is
            // checked separately.
            foreach (KeyValuePair<string, DevInst> pair in App.CurAppliance.Config.GlobalDevs)
            {
                if (pair.Value.IsTimeDest == false)
                {
                    continue;
                }

                // Is this device already used in this node?
                bool alreadyExists = false;

                foreach (SyncDest syncDest in DeviceTimeDestinations.Items)
                {
                    if (syncDest.DevPath == pair.Key)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (alreadyExists)
                {
                    continue;
                }

                MenuItem item = new MenuItem();

                TextBlock src = new TextBlock();
                src.Text = pair.Key;
                item.Header = src;

                item.Click += DeviceDestSelectComplete;

                menu.Items.Add(item);
            }

            // An empty menu is never opened. The user gets an explanation instead.
            if (menu.Items.Count == 0)
            {
                App.ShowMessageBox("There are no devices to add that are not already used as a time destination.", "Information",
                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }

            menu.PlacementTarget = AddDeviceTimeDest;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;

        }

        /// <summary>
        /// Handle the selected menu item.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void DeviceDestSelectComplete(object sender, RoutedEventArgs e)
        {
            // The DevPath comes from the header TextBlock set in OnAddDeviceTimeDest.
            string newDevPath = ((sender as MenuItem).Header as TextBlock).Text;

            SyncDest syncDest = new SyncDest();
            syncDest.DevPath = newDevPath;
            syncDest.Timeout = 4000;
            // New destinations are subscribed like device sources, and they are unsubscribed in
            // OnRemoveDeviceTimeDest.
            syncDest.PropertyChanged += ViewModel.Child_PropertyChanged;

            ViewModel.DeviceTimeDestinations.Add(syncDest);

            ViewModel.EditBehavior.Dirty = true;
        }

        /// <summary>
        /// Can only remove addresses if at least one address
        /// is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteRemoveDeviceTimeDest(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (DeviceTimeDestinations.SelectedItems.Count > 0)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handle the remove device time destination command, remove the selected
        /// device time destination addresses.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnRemoveDeviceTimeDest(object sender, RoutedEventArgs e)
        {
            if (DeviceTimeDestinations.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select device time destination to remove.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            // The selection is copied first because removal changes SelectedItems.
            List<SyncDest> timeSrcToRemove = new List<SyncDest>();

            //  Add all elements to remove to array first - keeps indexes in
            //  tact for next step.
            for (int ix = 0; ix < DeviceTimeDestinations.SelectedItems.Count; ix++)
            {
                timeSrcToRemove.Add(DeviceTimeDestinations.SelectedItems[ix] as SyncDest);
            }

            foreach (SyncDest remSrc in timeSrcToRemove)
            {
                // List positions are used as indexes into the view model's collection, which
                // assumes both hold the same items in the same order.
                for (int ix = 0; ix < DeviceTimeDestinations.Items.Count; ix++)
                {
                    SyncDest curSrc = DeviceTimeDestinations.Items[ix] as SyncDest;
                    if (remSrc.DevPath == curSrc.DevPath)
                    {
                        // This balances the subscription made in DeviceDestSelectComplete.
                        remSrc.PropertyChanged -= ViewModel.Child_PropertyChanged;

                        ViewModel.DeviceTimeDestinations.RemoveAt(ix);
                        ViewModel.EditBehavior.Dirty = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Can only move up the currently selected address if one address
        /// is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteMoveUpDeviceTimeDest(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (DeviceTimeDestinations.SelectedItems.Count == 1 && DeviceTimeDestinations.SelectedIndex > 0)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Can only move down the currently selected address if one address
        /// is selected.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Cmd_CanExecuteMoveDownDeviceTimeDest(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (DeviceTimeDestinations.SelectedItems.Count == 1 && DeviceTimeDestinations.SelectedIndex < DeviceTimeDestinations.Items.Count - 1)
            {
                e.CanExecute = true;
                e.ContinueRouting = false;
                e.Handled = true;
            }
            else
            {
                e.CanExecute = false;
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler for the move device time destination up command.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnMoveUpDeviceTimeDest(object sender, RoutedEventArgs e)
        {
            if (DeviceTimeDestinations.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select a device time destination to move up.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            if (DeviceTimeDestinations.SelectedItems.Count > 1)
            {
                App.ShowMessageBox("You must select a single device time destination to move up.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            // At this point exactly one item is selected.
            int srcIx = DeviceTimeDestinations.SelectedIndex;

            if (srcIx == 0)
            {
                SystemSounds.Beep.Play();
                return;
            }

            SyncDest timeSrc = DeviceTimeDestinations.Items[srcIx] as SyncDest;
            ViewModel.DeviceTimeDestinations.RemoveAt(srcIx);
            // For example, an item at index 2 is removed and inserted at index 1, then reselected.
            ViewModel.DeviceTimeDestinations.Insert(srcIx - 1, timeSrc);
            DeviceTimeDestinations.SelectedIndex = srcIx - 1;

            ViewModel.EditBehavior.Dirty = true;
        }

        /// <summary>
        /// Handler for the move device time destination down command.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void OnMoveDownDeviceTimeDest(object sender, RoutedEventArgs e)
        {
            if (DeviceTimeDestinations.SelectedItems.Count == 0)
            {
                App.ShowMessageBox("Select a device time destination to move down.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            if (DeviceTimeDestinations.SelectedItems.Count > 1)
            {
                App.ShowMessageBox("You must select a single device time destination to move down.", "Warning",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            int srcIx = DeviceTimeDestinations.SelectedIndex;

            if (srcIx == DeviceTimeDestinations.Items.Count - 1)
            {
                SystemSounds.Beep.Play();
                return;
            }

            SyncDest timeSrc = DeviceTimeDestinations.Items[srcIx] as SyncDest;
            ViewModel.DeviceTimeDestinations.RemoveAt(srcIx);
            // For example, an item at index 1 is removed and inserted at index 2, then reselected.
            ViewModel.DeviceTimeDestinations.Insert(srcIx + 1, timeSrc);
            DeviceTimeDestinations.SelectedIndex = srcIx + 1;

            ViewModel.EditBehavior.Dirty = true;
        }

        //--------------------------------------------------------------

        /// <summary>
        /// Handler for the network diagnostics clicked event.
        /// Launches a diagnostics tool for the network.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void NetworkDiagnostics_Clicked(object sender, RoutedEventArgs e)
        {
            NetworkDiagnosticsCtrl ctrl = new NetworkDiagnosticsCtrl();
            // OpenDialog returns the hosting pane, and its size is set after it opens. The cast
            // assumes the returned object is a FrameworkElement, otherwise setting Width fails on
            // null.
            FrameworkElement pane = App.MainWindow.OpenDialog("Network Diagnostics", ctrl, true) as FrameworkElement;
            pane.Width = 600;
            pane.Height = 500;
        }
    }
}
