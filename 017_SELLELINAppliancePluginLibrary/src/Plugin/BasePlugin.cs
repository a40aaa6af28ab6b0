/*
 * Serves as the abstract base for appliance plugins and exposes observable state to a UI through
 * cached PropertyChangedEventArgs. Load and Unload are template methods: each runs the overridable
 * OnLoad or OnUnload hook first, then updates IsLoaded and raises Loaded or Unloaded, so handlers
 * see a fully built plugin. The base hooks create or drop two widgets built from Appliance, so
 * Appliance must be set before Load. Subclasses supply component lists, children and
 * configuration, and may extend the default command factories and legal agreements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Help;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.AppliancePluginLibrary.StatusComponents.NeedsAttention;
using SELLELIN.AppliancePluginLibrary.Licensing;
using System.Collections;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
	public abstract class BasePlugin : ObservableObject, IPlugin1
	{
		public abstract String SupportedModule { get; }
		public abstract Version Version { get; set; }
		public abstract ConfigurationMode ConfigMode { get; }
		/// <summary>
		/// Cached once per type, so every IsLoaded change raises the same args instance.
		/// </summary>
		private static PropertyChangedEventArgs _loadedArgs = ObservableHelper.CreateArgs<BasePlugin>(x => x.IsLoaded);

		private bool m_loaded = false;
		public event EventHandler Loaded;
		public event EventHandler Unloaded;

		public abstract IEnumerable<IComponent> ConfigComponents { get; }

        public abstract IEnumerable<IComponent> AdminComponents { get; }

		public abstract IEnumerable<IComponent> StatusComponents { get; }

		public abstract IEnumerable<INavigationTarget> Children { get; }

		public IAppliance Appliance { get; set; }

		public IHelp Help { get; set; }

		public void Load()
		{
			// OnLoad runs before LoadComplete so that IsLoaded turns true and Loaded fires only
			// after the subclass hook has finished building its state.
			this.OnLoad();
			this.LoadComplete();
		}

		protected virtual void OnLoad()
		{
			// Overrides must call this base method or LoadBaseWidgets, or BaseApplianceWidgets
			// stays null.
			this.LoadBaseWidgets();
		}

		protected void LoadBaseWidgets()
		{
			// Each call replaces the widgets with fresh instances and then notifies observers of
			// BaseApplianceWidgets.
			m_baseWidgets = new Control[] 
			{
				new ApplianceStateWidget(this.Appliance),
				new NeedsAttentionWidget(this.Appliance)
			};

			this.RaisePropertyChanged(_widgetsArgs);
		}

		private void LoadComplete()
		{
			this.IsLoaded = true;
			EventHandlerUtility.Raise(this.Loaded, this, EventArgs.Empty);
		}

		public void Unload()
		{
			this.OnUnload();
			this.UnloadComplete();
		}

		protected virtual void OnUnload()
		{
			this.UnloadBaseWidgets();
		}

		protected void UnloadBaseWidgets()
		{
			// After unload BaseApplianceWidgets is null, not empty.
			m_baseWidgets = null;
			this.RaisePropertyChanged(_widgetsArgs);
		}

		private void UnloadComplete()
		{
			this.IsLoaded = false;
			EventHandlerUtility.Raise(this.Unloaded, this, EventArgs.Empty);
		}

		public bool IsLoaded
		{
			get
			{
				return this.m_loaded;
			}
			set
			{
				// Only a real change raises a notification; setting the same value twice is
				// silent.
				if (this.m_loaded != value)
				{
					this.m_loaded = value;
					this.RaisePropertyChanged(_loadedArgs);
				}
			}
		}

		public virtual IEnumerable<IToolCategory> Tools
		{
			get
			{
				return Enumerable.Empty<IToolCategory>();
			}
		}
		protected static PropertyChangedEventArgs _toolsArgs = ObservableHelper.CreateArgs<BasePlugin>(x => x.Tools);

		private static PropertyChangedEventArgs _widgetsArgs = ObservableHelper.CreateArgs<BasePlugin>(x => x.BaseApplianceWidgets);
		private Control[] m_baseWidgets = null;
		protected IEnumerable<Control> BaseApplianceWidgets
		{
			get
			{
				return m_baseWidgets;
			}
		}
		public virtual IEnumerable<Control> ApplianceWidgets
		{
			get
			{
				// Subclasses override this to add their own widgets to the base pair; it is null
				// before Load and after Unload.
				return this.BaseApplianceWidgets;
			}
		}

		protected static PropertyChangedEventArgs _configArgs = ObservableHelper.CreateArgs<BasePlugin>(x => x.ConfigComponents);

		public bool HasConfigComponents
		{
			get
			{
				return this.ConfigComponents.Any();
			}
		}

		protected static PropertyChangedEventArgs _adminArgs = ObservableHelper.CreateArgs<BasePlugin>(x => x.AdminComponents);

		protected static PropertyChangedEventArgs _statusArgs = ObservableHelper.CreateArgs<BasePlugin>(x => x.StatusComponents);

		public bool HasStatusComponents
		{
			get
			{
				// A null StatusComponents counts as none instead of throwing.
				if (this.StatusComponents == null)
					return false;

				return this.StatusComponents.Any();
			}
		}

		private INavigationTarget m_navParent = null;
		public INavigationTarget NavigationParent
		{
			get
			{
				return m_navParent;
			}
			set
			{
				m_navParent = value;
				// The hook runs on every assignment, even when the same parent is set again.
				this.OnNavigationParentChanged();
			}
		}

		protected virtual void OnNavigationParentChanged()
		{
		}

		public abstract ConfigBase LoadConfig(IXmlElement configXml);

		public bool HasChildren
		{
			get
			{
				return Children.Any();
			}
		}

		public abstract String DocumentFolder
		{
			get;
		}

		public virtual CommandFactorySet CreateCommandFactorySet()
		{
			// Each call builds a new set with two factories, the admin factory and a CommBase
			// factory bound to a new DeviceConfigObjectFactory; overrides may add more.
			List<ICommandFactory> lstFactories = new List<ICommandFactory>();
			IDeviceConfigObjectFactory factory = new DeviceConfigObjectFactory();
			lstFactories.Add(new AdminCommandFactory());
			lstFactories.Add(new CommBaseCommandFactory(factory));
			return new CommandFactorySet(lstFactories);
		}

		public virtual IEnumerable<LegalAgreement> GetLegalAgreements(IEnumerable<String> options)
		{
			// Returns a new list with the two platform-located agreements whatever the options
			// contain.
			List<LegalAgreement> lstAgreements = new List<LegalAgreement>();
			lstAgreements.Add(new LegalAgreement("Appliance License Agreement", "LicenseAgreement.txt", LegalAgreement.AgreementLocation.PLATFORM));
			lstAgreements.Add(new LegalAgreement("3rd Party License Agreements", "THIRDPARTYLICENSEREADME.txt", LegalAgreement.AgreementLocation.PLATFORM));
			return lstAgreements;
		}
	}
}
