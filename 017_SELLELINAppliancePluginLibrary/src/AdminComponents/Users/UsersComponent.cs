/*
 * Admin screen component for users and security. It builds a UsersViewModel for the given
 * appliance and a UsersScreen bound to it once, at construction, and then only exposes them. It
 * reports fixed metadata with no icons and no dirty tracking.
 */
using System;
using SELLELIN.AppliancePluginLibrary.Plugin;
using System.Windows;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Appliance;
using MvvmPearls.Utilities;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
	public class UsersComponent : IComponent, IDisplayItem
	{
		private UsersScreen m_view;
		private UsersViewModel m_viewModel;

		public UsersComponent(IAppliance app)
		{
			m_viewModel = new UsersViewModel(app);
			m_view = new UsersScreen();
			// The same view and view model pair is returned for the component's whole life; View
			// never builds a new one.
			m_view.DataContext = m_viewModel;
		}

		public FrameworkElement View
		{
			get { return m_view; }
		}

		public string Name { get { return "Users/Security"; } }

		public string Description { get { return "Component for managing users and user roles and priviledges"; } }

		public bool HasIcon { get { return false; } }

		public bool HasSmallIcon { get { return false; } }

		public object SmallIcon { get { return null; } }

		public bool HasLargeIcon { get { return false; } }

		public object LargeIcon { get { return null; } }

		public bool SupportsDirty { get { return false; } }

		public IDirty Dirty { get { return null; } }

        /// <summary>
        /// The view model is handed out as the disposable, so whoever owns this component disposes
        /// the view model through it.
        /// </summary>
        public IDisposable Disposable { get { return m_viewModel; } }

    }
}
