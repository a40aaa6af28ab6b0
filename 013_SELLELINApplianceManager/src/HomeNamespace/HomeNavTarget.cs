/*
 * Serves as the home navigation entry: it exposes the appliance targets as children, groups the
 * home page's command menus and tracks recently visited appliances. The constructor links a
 * RecentList capped by Recent = 5 to the observable RecentApplianceCommands through a
 * WrappedCollection that builds one navigation command per appliance. It then restores that list
 * from the serializer by appliance name. Each completed navigation to a child appliance updates
 * the list and saves its names under the same category and identifier, so the next start can
 * replay them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary;
using MvvmPearls.Commands;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using MvvmPearls.Utilities;
using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.Tools;
using SELLELIN.Tools.Collection;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.ApplianceManager.Assets;
using SELLELIN.ApplianceManager.Serialization;

namespace SELLELIN.ApplianceManager.HomeNamespace
{
    /// <summary>
    /// Navigation target for the app
    /// </summary>
    class HomeNavTarget : NavTarget<HomeViewModel, Home>
    {
        /// <summary>
        /// Category and key under which the recent appliance names are saved and loaded.
        /// </summary>
        public static readonly string SerializationCategory = "Home";
        public static readonly string AppliancesIdentifier = "RecentAppliances";
        IActionSetItem m_findApps;
        IList<ActionSetItem> m_recentAppCmds;
        IActionSetItem m_recentApps;

        WrappedCollection<ActionSetItem, ApplianceNavTarget> m_colWrapper;
        object m_appIcon;

        /// <summary>
        /// Ctor
        /// </summary>
        public HomeNavTarget(Home model) 
            : base(model)
        {
            this.m_appIcon = Assets.Icons.HomeIcon;
            // Child appliance targets come from the model's Appliances; Children is searched
            // during the restore below and in OnNavigationCompleted, so this must run first.
            WrapCollection<ApplianceNavTarget, IAppliance>(home => home.Appliances);
			RecentAppliances = new RecentList<ApplianceNavTarget> { Recent = 5 };
            // Keeps RecentApplianceCommands in step with RecentAppliances, filling each command
            // through BuildRecentAppCommand; Update builds the initial set.
            m_colWrapper = new WrappedCollection<ActionSetItem, ApplianceNavTarget>(
                        RecentAppliances, RecentApplianceCommands, BuildRecentAppCommand);
            m_colWrapper.Update();
            ServicesContainer.Navigation.NavigationCompleted += OnNavigationCompleted;
            try
            {
                // Names are replayed in reverse of the saved order, so the first saved name is Set
                // last. Names with no matching child are skipped, and a missing record just leaves
                // the list empty.
                var storedlist = ServicesContainer.Serializer.Load<SerializableCollection<SerializableString>>(SerializationCategory, AppliancesIdentifier);
                foreach(SerializableString str in storedlist.Reverse())
                {
                    var appliance = Children.FirstOrDefault(recent => recent.Name == str.Value) as ApplianceNavTarget;
                    if (appliance != null)
                    {
                        RecentAppliances.Set(appliance);
                    }
                }
            }
            catch (NoSuchRecordException)
            { }
        }

        /// <summary>
        /// Reacts only to navigation into one of this target's own appliance children. It marks
        /// that appliance as recent, then rewrites the whole stored name list from
        /// RecentAppliances.
        /// </summary>
        void OnNavigationCompleted(object sender, NavigationEventArgs e)
        {
            if (Children.Contains(e.Target))
            {
                var target = e.Target as ApplianceNavTarget;
                if (target != null)
                {
                    RecentAppliances.Set(target);

                    // Appliances are stored by Name only; on reload the first child with that name
                    // is chosen.
                    var data = RecentAppliances.Select(recent => new SerializableString { Value = recent.Name });
                    SerializableCollection<SerializableString> list = new SerializableCollection<SerializableString>();
                    list.AddAll(data);
                    ServicesContainer.Serializer.Save<SerializableCollection<SerializableString>>(
                        SerializationCategory, AppliancesIdentifier,
                        list);
                }
            }
        }

        public override void OnDispose()
        {
            // Disposes the base first, then the Home model this target wraps.
            base.OnDispose();
            DataModel.Dispose();
        }

        public override void NavigateTo()
        {
            // Builds the title from the major, minor and build numbers, so version 2.1.0 gives
            // "Appliance Manager v2.1.0".
            string strVersion = string.Format("v{0}.{1}.{2}",
                ServicesContainer.ApplianceManagerVersion.Major.ToString(),
                ServicesContainer.ApplianceManagerVersion.Minor.ToString(),
                ServicesContainer.ApplianceManagerVersion.Build.ToString());

            ServicesContainer.Main.Title = "Appliance Manager " + strVersion;
            // The view is created on the first visit and reused afterwards.
            if (View == null)
            {
                View = new HomeView();
            }
        }

        public override string Title
        {
            get { return "Home"; }
        }

        public override object AppIcon
        {
            get { return m_appIcon; }
        }

        public IActionSetItem FindAppsCommand
        {
            get
            {
                // Built on first access and cached. It reuses the view model's "Scan" command, so
                // ViewModel must exist by then.
                if (this.m_findApps == null)
                {
                    this.m_findApps = new ActionSetItem
                    {
                        Name = "Find appliances",
                        Command = ViewModel.GetCommand("Scan")
                    };
                }

                return this.m_findApps;
            }
        }

        public IEnumerable<IActionSetItem> FindAppliances
        {
            get 
            {
                return new IActionSetItem[] { FindAppsCommand };
            }
        }

        public IList<ActionSetItem> RecentApplianceCommands
        {
            get
            {
                // An ObservableCollection, so bound menus see the additions and removals made by
                // the WrappedCollection; the constructor's wrapper is its first caller.
                if (m_recentAppCmds == null)
                {
                    m_recentAppCmds = new System.Collections.ObjectModel.ObservableCollection<ActionSetItem>();
                }

                return this.m_recentAppCmds;
            }
        }

        /// <summary>
        /// Fills a command for one appliance: executing it navigates there, and it can execute only
        /// while the appliance's model is not disconnected.
        /// </summary>
        private void BuildRecentAppCommand(ActionSetItem cmd, ApplianceNavTarget appliance)
        {
            cmd.Name = appliance.Name;
            cmd.Description = String.Format("Navigate to {0}", appliance.Name);

            cmd.Command = new DelegateCommand(delegate
            {
                ServicesContainer.Navigation.Navigate(appliance);
            },
            delegate
            {
                return !appliance.DataModel.IsDisconnected;
            });
        }

        public IActionSetItem RecentAppsCommand
        {
            get
            {
                if (this.m_recentApps == null)
                {
                    // The recent menu's only child group is the live RecentApplianceCommands list,
                    // so the menu changes without rebuilding this item.
                    this.m_recentApps = new ActionSetItem
                    {
                        Name = "Recent appliances",
                        ChildItems = new IEnumerable<IActionSetItem>[] { RecentApplianceCommands }
                    };
                }

                return this.m_recentApps;
            }
        }

        public IEnumerable<IActionSetItem> Recent
        {
            get
            {
                return new IActionSetItem[] { RecentAppsCommand };
            }
        }

        public override IEnumerable<IEnumerable<IActionSetItem>> AppCommands
        {
            get
            {
                // Menu groups in display order: find, base navigation, recent, then exit.
                return new IEnumerable<IActionSetItem>[] { FindAppliances, base.BasicNavigationCommands, Recent, base.ExitCommands };
            }
        }

        public RecentList<ApplianceNavTarget> RecentAppliances { get; private set; }

        #region IDisplayItem

        public override string Name
        {
            // Shows the same "Home" text as Title.
            get { return Title; }
        }

        public override object LargeIcon
        {
            get { return Assets.Icons.HomeIcon; }
        }

        public override string Description
        {
            get { return "Home page"; }
        }

        #endregion
    }
}
