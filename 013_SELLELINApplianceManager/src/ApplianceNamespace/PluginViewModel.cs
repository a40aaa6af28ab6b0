/*
 * Exposes a plugin to the UI. Once the plugin reports that it has loaded, the view model publishes
 * a list of configuration components headed by an administration component, and it clears that
 * list when the plugin unloads. Event subscriptions are made when a model is loaded and removed
 * when it is cleared, so the handlers follow whichever plugin is current. Configure opens a
 * maximized Remote Desktop session to the appliance host when the plugin uses that mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmPearls;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using MvvmPearls.Metadata;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Plugin;


namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
	public class PluginViewModel
		: ViewModel<IPlugin1>
	{
		/// <summary>
		/// Starts without a model, so the plugin event handlers are attached only once a model is
		/// loaded.
		/// </summary>
		public PluginViewModel()
			:	base(null)
		{
			return;
		}

		protected override void OnLoadModel()
		{
			base.OnLoadModel();
			if (Model != null)
			{
				Model.Loaded += OnPluginLoaded;
				Model.Unloaded += OnPluginUnloaded;
			}

			return;
		}


		protected override void OnClearModel()
		{
			base.OnClearModel();
			if (Model != null)
			{
				// Detaching here keeps a cleared plugin from raising its events into this view
				// model.
				Model.Loaded -= OnPluginLoaded;
				Model.Unloaded -= OnPluginUnloaded;
			}

			return;
		}

		private void OnPluginLoaded(object sender, EventArgs e)
		{
			// Concat is lazy, so the plugin's components are read each time the list is
			// enumerated, and the administration component always comes first.
			m_configComponents = (new IComponent[] { new ApplianceManager.ApplianceNamespace.AdminComponent.AdministrationComponent(Model) }).Concat(Model.ConfigComponents);
			RaisePropertyChanged(_configComponentsArgs);
			return;
		}

		private void OnPluginUnloaded(object sender, EventArgs e)
		{
			m_configComponents = null;
			RaisePropertyChanged(_configComponentsArgs);
			return;
		}

		public IEnumerable<IComponent> ConfigurationSideComponents
		{
			get
			{
				return m_configComponents;
			}
		}

		public bool IsIntegratedConfig
		{
			get
			{
				// Integrated configuration is shown inside this application.
				return Model.ConfigMode == ConfigurationMode.Integrated;
			}
		}

		#region Commands

		[Command]
		public void Configure()
		{
			switch (Model.ConfigMode)
			{
			// Other modes do nothing here.
			case ConfigurationMode.RemoteDesktop:
				{
					System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(
						"mstsc", "/v:" + Model.Appliance.Host);
					info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
					System.Diagnostics.Process.Start(info);
					break;
				}
			default:
				break;
			}

			return;
		}
		#endregion

		#region PropertyArgs

		private static System.ComponentModel.PropertyChangedEventArgs _configComponentsArgs =
			ObservableHelper.CreateArgs<PluginViewModel>(x => x.ConfigurationSideComponents);
		#endregion

		#region Members

		private IEnumerable<IComponent> m_configComponents;
		#endregion
	}
}
