namespace SELLELIN.ApplianceManager.ApplianceNamespace {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using MvvmPearls.Threading;
    using MvvmPearls.Utilities;

    using SELLELIN.AppliancePluginLibrary;
    using SELLELIN.AppliancePluginLibrary.Appliance;
    using SELLELIN.AppliancePluginLibrary.Navigation;
    using SELLELIN.AppliancePluginLibrary.Overlays;
    using SELLELIN.Tools;
    using SELLELIN.Tools.DataStructures;
    using SELLELIN.ApplianceManager.Controls;

    // Navigation target used by appliance manager to navigate to application
    // specific pages and toolset
    internal class ApplianceNavTarget : NavTarget<ApplianceViewModel,
                                                  IAppliance>,
                                        INotifyPropertyChanged {
        // ================================== SLOTS =================================
        // ---------------------- Protected Instance Slots ------------------------
        // Called when the data model changes
        protected override void OnDataModelChanged(IAppliance old) {
            // Check for old being non-null and unhookup if need be
            if (old != null) {
                // Handlers are detached before the new appliance is hooked up, so an old appliance
                // that keeps loading, unloading or swapping plugins cannot drive this target's
                // widgets, toolbox or title.
                old.Load.Finished -= OnApplianceLoaded;
                old.Unload.Finished -= OnApplianceUnloaded;
                old.PluginChanged -= DataModel_PluginChanged;
                // Both expressions must match the ones registered below so the old observer stops
                // reporting Name and State changes; dropping the reference then lets a new
                // observer be built for the next appliance.
                if (m_obs != null) {
                    m_obs.UnregisterHandler((app) => app.Name);
                    m_obs.UnregisterHandler((app) => app.State);
                    m_obs = null;
                }
            }

            // Now hook up to the new appliance
            if (DataModel != null) {
                DataModel.Load.Finished += OnApplianceLoaded;
                DataModel.Unload.Finished += OnApplianceUnloaded;
                DataModel.PluginChanged += DataModel_PluginChanged;

                // A fresh observer is bound to the current appliance; it is replaced, never
                // reused, whenever the data model changes.
                m_obs = new PropertyObserver<IAppliance>(DataModel);
                m_obs.RegisterHandler((app) => app.Name, OnNameChanged);
                m_obs.RegisterHandler((app) => app.State, OnStateChanged);

                // Notify a state change, to ensure everything is up to date
                OnStateChanged(DataModel);
            }
        }

        // ----------------------- Public Instance Slots ------------------------

        // Navigating in requires a logged in session
        public override bool CanNavigateIn() {
            // If we are not logged in we can't navigate in
            if (ServicesContainer.Session.IsLoggedIn) {
                // An active session skips the login prompt; otherwise navigation proceeds only if
                // the login dialog reports success.
                return true;
            }

            // Otherwise show the login screen
            return ServicesContainer.Login.ShowLogin();
        }

        // Called by the framework when the child is navigated into
        public override void NavigateIn() {
            // Set the appliance as the current appliance
            IAppliance appliance = DataModel;
            // The null check guards only this assignment; the IsLoaded test below still
            // dereferences DataModel, so navigating in requires a data model.
            if (appliance != null) {
                ServicesContainer.ApplianceManager.CurrentAppliance = appliance;
            }

            // If the appliance is already loaded then we can init the widgets
            // and tools now.  Otherwise we need to wait and connect to the appliance
            // and retrieve the information
            if (DataModel.IsLoaded) {
                InitWidgets();
                InitToolbox();
            } else {
                // A running reconnect is left alone rather than overlapped with a second load; its
                // finish is expected to raise Load.Finished, which fills widgets and tools.
                if (!DataModel.Reconnect.IsRunning) {
                    // Start the task to retrieve the plugin interface for the appliance
                    // the call to NavigateOut will cancel the task if it's still running
                    DataModel.Load.Start();
                }
            }
        }

        // Called after a child is removed to allow it's parent to clean
        // themselves up
        public override void NavigateOut() {
            // Set the appliance to null
            ServicesContainer.ApplianceManager.CurrentAppliance = null;

            // Clear the widgets
            m_widgets.Clear();

            // Clear the toolbox
            ServicesContainer.Toolbox.ClearTools();
        }

        // Informs the navigation target that it has been navigated to
        public override void NavigateTo() {
            // Update the title
            UpdateTitle();

            // Create the appliance view on demand
            if (View == null) {
                // The view is built only on the first NavigateTo and reused afterwards.
                ApplianceView av = new ApplianceView();
                View = av;
            }

            // Initialise the widgets provided by the appliance
            if (DataModel.Plugin != null) {
                // The toolbox is not filled here, only the widgets; tools come from NavigateIn or
                // from a successful load.
                InitWidgets();
            }
        }

        // Called when the children change for the navigation target (i.e.
        // switches to the plugin)
        public override void ChildrenChanged() {
            // Children is read straight from the current plugin, so listeners need this
            // notification to pick up a plugin switch.
            RaisePropertyChanged(_childrenArgs);
        }

        // --------------------- Private Instance Slots -----------------------
        // Updates the title of the site
        private void UpdateTitle() {
            // Version Info;

            string vformat = "v{0}.{1}.{2}";
            string version = string.Format(vformat,
                                           ServicesContainer.ApplianceManagerVersion.Major.ToString(),
                                           ServicesContainer.ApplianceManagerVersion.Minor.ToString(),
                                           ServicesContainer.ApplianceManagerVersion.Build.ToString());

            ServicesContainer.Main.Title = "Appliance Manager " + version + ": " + DataModel.Name +
                                           " (" + DataModel.Host + ")";
        }

        // Called when the appliance is told to load
        private void OnApplianceLoaded(object sender, EventArgs<StatusResult> e) {
            // A failed load leaves existing widgets and tools untouched.
            if (e.Value.Successful) {
                // Load completion may arrive off the UI thread; widgets are controls and the
                // toolbox is UI state, so the work is marshalled.
                Execute.OnUIThread(() => {
                    // If we are in the middle of this - fine - otherwise we don't care
                    if (NavigationUtility.Contains(this, ServicesContainer.Navigation.Current)) {
                        // Widgets and tools are filled only while this target is on the current
                        // navigation path, so a load finishing after the user has left adds
                        // nothing.
                        InitWidgets();
                        InitToolbox();
                    }
                });
            }
        }

        // Called when the appliance is told to stop
        private void OnApplianceUnloaded(object sender, EventArgs e) {
            // Clearing happens only while this target is on the navigation path, but overlays are
            // closed only when this target itself is current.
            Execute.OnUIThread(() => {
                // Check that we are in the middle of this
                if (NavigationUtility.Contains(this, ServicesContainer.Navigation.Current)) {
                    m_widgets.Clear();
                    ServicesContainer.Toolbox.ClearTools();
                }

                // Close all overlays regardless in case this is a hard unload
                if (ServicesContainer.Navigation.Current == this) {
                    // Every screen overlay is closed, including ones not opened by this target.
                    OverlayManagerUtility.CloseAll(ServicesContainer.ScreenOverlays);
                }
            });
        }

        // Called when the appliance name changes
        private void OnNameChanged(IAppliance appliance) {
            // Unlike the other handlers this one is queued without waiting, so the observer thread
            // is not blocked by title updates.
            Execute.OnUIThreadAsync(() => {
                // Update title stuff
                RaisePropertyChanged(_titleArgs);
                // Name returns Title, so both notifications are raised for one underlying change.
                RaisePropertyChanged(_nameArgs);

                // Update title for site
                if (ServicesContainer.Navigation.Current == this) {
                    UpdateTitle();
                }
            });
        }

        // Called when the appliance state changes
        private void OnStateChanged(IAppliance appliance) {
            // Toolbox enablement follows the appliance state only while this target is on the
            // navigation path; any state other than Loaded disables it.
            Execute.OnUIThread(() => {
                if (NavigationUtility.Contains(this, ServicesContainer.Navigation.Current)) {
                    ServicesContainer.Toolbox.Enabled = (appliance.State == ApplianceState.Loaded);
                }
            });
        }

        // Called when the plugin changes to hook itself onto the navigation
        // hierarchy
        private void DataModel_PluginChanged(object sender, EventArgs e) {
            // A plugin cleared to null keeps no new parent set; the old plugin's parent is not
            // reset here.
            if (DataModel.Plugin != null) {
                // Giving the plugin this target as parent places the plugin's pages beneath the
                // appliance page in the navigation hierarchy.
                DataModel.Plugin.NavigationParent = this;
            }
        }

        // Inits the widgets provided by the loaded appliance
        private void InitWidgets() {
            if (DataModel.Plugin != null) {
                // Clear before adding so repeated calls from NavigateTo, NavigateIn and load
                // completion never duplicate widgets.
                m_widgets.Clear();
                if (DataModel.Plugin.ApplianceWidgets != null) {
                    ICollectionUtility.AddAll<Control>(m_widgets, DataModel.Plugin.ApplianceWidgets);
                }
            }
        }

        // Inits the toolbox provided by the loaded appliance
        private void InitToolbox() {
            if (DataModel.Plugin != null) {
                ServicesContainer.Toolbox.ProvideTools(DataModel.ApplianceType, DataModel.Plugin.Tools);
            }
        }

        // Raises the property changed event
        private void RaisePropertyChanged(PropertyChangedEventArgs args) {
            // The handler is copied first so a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, args);
            }
        }

        // ================================ EVENTS ================================
        // Raised when a property of the target changes
        public event PropertyChangedEventHandler PropertyChanged;

        // =============================== PROPERTIES ===============================
        // --------------------- Public Instance Properties -----------------------

        // The app icon for the site
        public override object AppIcon {
            get { return m_appIcon; }
        }

        // The children of the navigation target - this returns the
        // child provided by the appliance plugin
        public override IEnumerable<INavigationTarget> Children {
            get {
                // Without a plugin the target reports no children instead of null.
                if (DataModel.Plugin != null) {
                    return DataModel.Plugin.Children;
                }
                // An empty sequence keeps callers free of null checks.
                return Enumerable.Empty<INavigationTarget>();
            }
        }

        // The description of the navigation target
        public override string Description {
            get {
                return "Appliance configuration screen";
            }
        }

        // The detail - simply the appliance type
        public override string Detail {
            get {
                if (DataModel == null) {
                    return "";
                }

                return DataModel.ApplianceType;
            }
        }

        // The large icon for the navigation target
        public override object LargeIcon {
            get { return Assets.Icons.ApplianceIcon; }
        }

        // The name of the site
        public override string Name {
            get {
                return Title;
            }
        }

        // The title of the site (i.e. name of the appliance)
        public override string Title {
            get {
                if (DataModel == null) {
                    return "";
                }

                return DataModel.Name;
            }
        }

        // The widgets provided by the target
        public override IEnumerable<Control> Widgets {
            get {
                return m_widgets;
            }
        }

        // ------------------------------ CONSTRUCTORS ------------------------------
        public ApplianceNavTarget()
            : base((INavigationTarget)null) { }

        // ================================ FIELDS ================================
        // ---------------------- Private Instance Fields -------------------------
        private object m_appIcon = Assets.Icons.ApplianceIcon;
        private PropertyObserver<IAppliance> m_obs;
        /// <summary>
        /// The same collection instance is always exposed through Widgets, so bindings see Clear
        /// and Add as collection changes.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Control> m_widgets =
            new System.Collections.ObjectModel.ObservableCollection<Control>();

        // ------------------------ Static Private Fields -------------------------
        private static PropertyChangedEventArgs _childrenArgs =
            ObservableHelper.CreateArgs<ApplianceNavTarget>((x) => x.Children);
        private static PropertyChangedEventArgs _titleArgs =
            ObservableHelper.CreateArgs<ApplianceNavTarget>((x) => x.Title);
        private static PropertyChangedEventArgs _nameArgs =
            ObservableHelper.CreateArgs<ApplianceNavTarget>((x) => x.Name);

    }
}
