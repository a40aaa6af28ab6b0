using MvvmPearls.Commands;
using MvvmPearls.Threading;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.Assets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.Navigation {
    /// <summary>
    /// Simple navigation target that also handles a view model and a data model
    /// </summary>
    public abstract class NavTarget<ViewModelType, DataModelType> : INavigationTarget, INavTree, IModelWrapper<DataModelType> where ViewModelType : ViewModel<DataModelType>, new() {
        /// <summary>
        /// Set by WrapCollection and unloaded on Dispose; only the most recently wrapped collection
        /// is tracked.
        /// </summary>
        IUnload m_wrappedCol;

        #region INavTree etc.
        public abstract string Title { get; }
        public abstract object AppIcon { get; }
        public abstract string Name { get; }

        public NavTarget(INavigationTarget parent = null) {
            // The view model is created and initialised before the data model is assigned, so
            // OnInitViewModel never sees a model.
            var vm = new ViewModelType();
            OnInitViewModel(vm);
            ViewModel = vm;
            Parent = parent;
        }

        /// <summary>
        /// This overload leaves Parent null.
        /// </summary>
        public NavTarget(DataModelType data) {
            var vm = new ViewModelType();
            OnInitViewModel(vm);
            ViewModel = vm;
            DataModel = data;
        }

        public NavTarget(INavigationTarget parent, DataModelType data) {
            var vm = new ViewModelType();
            OnInitViewModel(vm);
            ViewModel = vm;
            DataModel = data;
            Parent = parent;
        }

        /// <summary>
        /// Disposes the view model, then the subclass hook, then the children, and finally detaches
        /// the wrapped collection.
        /// </summary>
        public void Dispose() {
            if (ViewModel != null) ViewModel.Dispose();
            OnDispose();
            if (Children != null) {
                foreach (var child in Children)
                    child.Dispose();
            }
            if (m_wrappedCol != null) {
                m_wrappedCol.Unload();
                m_wrappedCol = null;
            }
        }
        public virtual void OnDispose() { }

        public INavigationTarget Parent { get; set; }

        /// <summary>
        /// Creates a child whose datamodel comes from data models in a collection in this datamodel
        /// </summary>
        protected WrappedCollection<DataModelType, ChildNT, ChildD> WrapCollection<ChildNT, ChildD>(Func<DataModelType, IEnumerable<ChildD>> getModels, Action<ChildNT> init = null, Action<ChildNT> cleanup = null) where ChildNT : INavTree, IModelWrapper<ChildD>, new() {
            // Keeps child nodes in step with the models returned by getModels; each child gets
            // this node as its parent before init runs.
            var children = new System.Collections.ObjectModel.ObservableCollection<ChildNT>();
            var wrappedCol = new WrappedCollection<DataModelType, ChildNT, ChildD>(this, getModels, children, (child) => {
                child.Parent = this;
                if (init != null) init(child);
            });
            // The first Update fills the children now rather than waiting for a change.
            wrappedCol.Update();
            m_wrappedCol = wrappedCol;

            // A lazy cast over the live collection, so Children reflects later additions and
            // removals.
            m_children = children.Cast<INavigationTarget>();

            return wrappedCol;
        }

        IEnumerable<INavigationTarget> m_children = Enumerable.Empty<INavigationTarget>();
        /// <summary>
        /// The children of this node
        /// </summary>
        public virtual IEnumerable<INavigationTarget> Children {
            get { return m_children; }
        }

        /// <summary>
        /// Call this when the children are updated
        /// </summary>
        public virtual void ChildrenChanged() {
        }


        /// <summary>
        /// Notify the datamodel of its potential nullification
        /// (invalidate all transient data)
        /// returns false if the event was handled and should not be passed to
        /// parent datamodels
        /// </summary>
        public virtual bool RequestNavigateAway() { return true; }
        /// <summary>
        /// Notify the datamodel of its nullification
        /// (finalize all transient data)
        /// </summary>
        public virtual void NavigateAway() { }

        /// <summary>
        /// Notify the datamodel of its replacement.
        /// returns false if the event was handled and should not be passed to
        /// parent datamodels
        /// </summary>
        public virtual bool RequestNavigateOut() { return true; }
        /// <summary>
        /// Notify the datamodel of its removal
        /// (finalize all transient data)
        /// </summary>
        public virtual void NavigateOut() { }

        /// <summary>
        /// Notify the datamodel of its replacement.
        /// returns false if the event was handled and should not be passed to
        /// parent datamodels
        /// </summary>
        public virtual bool CanNavigateIn() { return true; }
        /// <summary>
        /// Notify the datamodel of its replacement
        /// (initialize all transient data)
        /// </summary>
        public virtual void NavigateIn() { }

        /// <summary>
        /// Notify the datamodel when the user wants to load it as a nav node
        /// (initialize all transient data)
        /// returns false if the event was handled and should not be passed to
        /// parent datamodels
        /// </summary>
        public virtual bool CanNavigateTo() { return true; }
        /// <summary>
        /// Notify the datamodel when the user wants to load it as a nav node
        /// (initialize all transient data)
        /// </summary>
        public virtual void NavigateTo() { }

        /// <summary>
        /// Fired when the model needs a refresh
        /// </summary>
        public event EventHandler Refresh;
        #endregion

        #region Content Area Data
        FrameworkElement m_view;
        /// <summary>
        /// The actual view
        /// </summary>
        public FrameworkElement View {
            get { return m_view; }
            // The old view's DataContext is cleared so that it no longer binds to this view model.
            protected set {
                if (m_view == value) return;

                if (m_view != null) {
                    m_view.DataContext = null;
                }

                m_view = value;

                if (m_view != null) {
                    m_view.DataContext = ViewModel;
                }
            }
        }
        #endregion

        #region ViewModel
        ViewModelType m_viewModel;
        /// <summary>
        /// The associated view model
        /// </summary>
        public ViewModelType ViewModel {
            get { return m_viewModel; }
            // OnViewModelChanged runs on every set, even when the same instance is assigned.
            protected set {
                var old = m_viewModel;
                m_viewModel = value;
                OnViewModelChanged(old);
            }
        }

        /// <summary>
        /// Called when the ViewModel is created. Initialize any commands here.
        /// </summary>
        /// <param name="vm"></param>
        protected virtual void OnInitViewModel(ViewModelType vm) { }
        #endregion

        #region DataModel
        DataModelType m_dataModel;
        public DataModelType DataModel {
            get { return m_dataModel; }
            // The constructors assign ViewModel first, so ViewModel is not null here when set from
            // a constructor.
            set {
                var old = m_dataModel;
                m_dataModel = value;
                // Pushes the model into the view model before the change hook runs, so
                // OnDataModelChanged sees an already loaded view model.
                ViewModel.Model = value;
                OnDataModelChanged(old);
            }
        }

        /// <summary>
        /// Handles the UI implementation
        /// </summary>
        protected virtual void OnViewModelChanged(ViewModelType old) { }

        protected virtual void OnDataModelChanged(DataModelType old) { }

        DataModelType IModelWrapper<DataModelType>.Model {
            get { return DataModel; }
            set { this.DataModel = value; }
        }
        #endregion

        #region ExtraInfo
        public virtual string Detail {
            get { return ""; }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The commands to show up in the App commands
        /// </summary>
        public virtual IEnumerable<IEnumerable<IActionSetItem>> AppCommands {
            // A new array is returned on each get, holding navigation commands first and exit
            // second.
            get {
                return new IEnumerable<IActionSetItem>[] {BasicNavigationCommands, ExitCommands};
            }
        }

        /// <summary>
        /// The command used to exit the appliance manager
        /// </summary>
        public ICommand ExitCommand {
            get {
                // Created lazily and cached, so every access returns the same command instance.
                if (m_exitCmd == null) {
                    m_exitCmd = new DelegateCommand(() => {
                        ServicesContainer.Main.Exit();
                    }, false);
                }
                return m_exitCmd;
            }
        }
        DelegateCommand m_exitCmd;
        IActionSetItem m_uiExitCmd;
        /// <summary>
        /// The UI element for the exit command
        /// </summary>
        protected IActionSetItem UIExitCommand {
            get {
                if (m_uiExitCmd == null) {
                    m_uiExitCmd = new ActionSetItem {
                        Name = "Exit",
                        Description = "Close the appliance manager",
                        SmallIcon = Icons.Exit,
                        Command = ExitCommand
                    };
                }
                return m_uiExitCmd;
            }
        }
        /// <summary>
        /// The exit display item
        /// </summary>
        protected IEnumerable<IActionSetItem> ExitCommands {
            get {
                return new[] {
                    UIExitCommand
                };
            }
        }

        /// <summary>
        /// The command used to navigate back
        /// </summary>
        public ICommand BackCommand {
            get {
                if (m_backCmd == null) {
                    // The CanExecute check uses the navigation history, so Back is disabled when
                    // there is nothing to go back to.
                    m_backCmd = new DelegateCommand(() => {
                        ServicesContainer.Navigation.Back();
                    }, () => {
                        return ServicesContainer.Navigation.BackHistory.Any();
                    }, true);
                }
                return m_backCmd;
            }
        }
        DelegateCommand m_backCmd;
        IActionSetItem m_uiBackCmd;
        /// <summary>
        /// The UI element for the back command
        /// </summary>
        protected IActionSetItem UIBackCommand {
            get {
                if (m_uiBackCmd == null) {
                    m_uiBackCmd = new ActionSetItem {
                        Name = "Back",
                        Description = "Navigate to the previous screen",
                        SmallIcon = Icons.Back,
                        Command = BackCommand
                    };
                }
                return m_uiBackCmd;
            }
        }

        /// <summary>
        /// The command used to navigate forward
        /// </summary>
        public ICommand ForwardCommand {
            get {
                if (m_forwardCmd == null) {
                    // Enabled only while forward history is not empty.
                    m_forwardCmd = new DelegateCommand(() => {
                        ServicesContainer.Navigation.Forward();
                    }, () => {
                        return ServicesContainer.Navigation.ForwardHistory.Any();
                    }, true);
                }
                return m_forwardCmd;
            }
        }
        DelegateCommand m_forwardCmd;
        IActionSetItem m_uiForwardCmd;
        /// <summary>
        /// The UI element for the forward command
        /// </summary>
        protected IActionSetItem UIForwardCommand {
            get {
                if (m_uiForwardCmd == null) {
                    m_uiForwardCmd = new ActionSetItem {
                        Name = "Forward",
                        Description = "Navigate forward to the screen just navigated from",
                        SmallIcon = Icons.Forward,
                        Command = ForwardCommand
                    };
                }
                return m_uiForwardCmd;
            }
        }
        /// <summary>
        /// The navigation display items
        /// </summary>
        protected IEnumerable<IActionSetItem> BasicNavigationCommands {
            get {
                return new[] {
                    UIBackCommand,
                    UIForwardCommand
                };
            }
        }
        #endregion

        #region Widgets
        /// <summary>
        /// The widgets associated with this object
        /// </summary>
        public virtual IEnumerable<Control> Widgets {
            get { return Enumerable.Empty<Control>(); }
        }
        #endregion

        #region IDisplayItem
        /// <summary>
        /// Returns false even when a subclass supplies SmallIcon or LargeIcon; override this as
        /// well.
        /// </summary>
        public virtual bool HasIcon { get { return false; } }
        public virtual bool HasSmallIcon { get { return SmallIcon != null; } }
        public virtual object SmallIcon { get { return null; } }
        #endregion

        #region IDisplayItem
        public virtual bool HasLargeIcon { get { return LargeIcon != null; } }
        public virtual object LargeIcon { get { return null; } }
        #endregion

        #region IDisplayItem
        public virtual string Description { get { return null; } }
        #endregion
    }
}
