/*
 * Builds the tool categories, admin pages and status pages that the plugin offers, filtered by the
 * user's permissions. OnLoad runs in a fixed order. It creates the two categories and their tools,
 * fills the categories in LoadTools, and then builds the component lists. Each finished list goes
 * into a field, and the matching change notification is raised. OnUnload undoes these steps: it
 * drops the references and disposes the components, so Tools, AdminComponents and StatusComponents
 * return null until the next load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Assets;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing;
using SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings;
using SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace;
using SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Support;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Update;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Users;
using SELLELIN.AppliancePluginLibrary.StatusComponents;
using SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances;
using SELLELIN.AppliancePluginLibrary.Toolbox;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.AppliancePluginLibrary.AdminComponents;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
	public abstract partial class PluginLevel5 : BasePlugin
	{
		/// <summary>
		/// The list that the Tools property hands out; it holds only the categories that ended up
		/// with tools.
		/// </summary>
		private IEnumerable<IToolCategory> m_tools;

		private GenericToolCategory m_configTools;
		private GenericToolCategory m_diagnosticTools;

		/// <summary>
		/// Protected, unlike the other tool fields, so the class's other code can set or replace
		/// it.
		/// </summary>
		protected Tool m_systemLogTool;
		private Tool m_auditLogTool;
		private Tool m_networkDiagnosticsTool;
		private Tool m_smtpMgrTool;
		private Tool m_ftpMgrTool;

		/// <summary>
		/// Filled by LoadAdminComponents and LoadStatusComponents and disposed on unload.
		/// </summary>
		private IEnumerable<IComponent> m_adminComponents;
		private IEnumerable<IComponent> m_statusComponents;

		protected override void OnLoad()
		{
			//First, call base onload
			base.OnLoad();

			// Both categories must exist before LoadTools runs, because LoadTools adds the tools
			// into their collections.
			LoadConfigToolCategory();

			// Without EDIT permission the SMTP and FTP tools stay null, and LoadTools leaves them out.
			if (Appliance.Security.Allowed(Permission.EDIT))
			{
				LoadSMTPManagerTool();
				LoadFTPManagerTool();
			}

			LoadDiagnosticToolCategory();

			LoadSystemLogTool();
			LoadAuditLogTool();
			LoadNetworkDiagnosticTool();

			// Runs after every tool has been created, so each one is already in place when it is
			// added to its category.
			LoadTools();

			LoadAdminComponents();
			LoadStatusComponents();
		}

		protected void LoadConfigToolCategory()
		{
			m_configTools = new GenericToolCategory
			{
				Name = "Configuration",
				Description = "A collection of configuration tools",
				LargeIcon = Icons.LargeConfiguration
			};
		}

		protected void LoadSMTPManagerTool()
		{
			m_smtpMgrTool = new Tool(OnOpenSMTPManager, false)
			{
				Name = "SMTP Profile Manager",
				Description = "A tool for managing all of your SMTP profiles",
				LargeIconGenerator = () => Icons.LargeSMTP,
				SmallIconGenerator = () => Icons.SmallSMTP
			};
		}

		protected void LoadFTPManagerTool()
		{
			m_ftpMgrTool = new Tool(OnOpenFTPManager, false)
			{
				Name = "FTP Profile Manager",
				Description = "A tool for managing all of your FTP profiles",
				LargeIconGenerator = () => Icons.LargeFTP,
				SmallIconGenerator = () => Icons.SmallFTP
			};
		}

		protected void LoadDiagnosticToolCategory()
		{
			m_diagnosticTools = new GenericToolCategory
			{
				Name = "Diagnostics",
				Description = "A collection of tools to help resolve issues",
				LargeIcon = Icons.Diagnostics
			};
		}

		protected void LoadNetworkDiagnosticTool()
		{
			m_networkDiagnosticsTool = new Tool(OnOpenNetworkDiagnostics, false)
			{
				Name = "Network Diagnostics",
				Description = "Open the network diagnostics tool",
				LargeIconGenerator = () => Icons.LargePing,
				SmallIconGenerator = () => Icons.SmallPing
			};
		}

		/// <summary>
		/// Adds the tools the user may have. Whether a category is listed depends on what its
		/// Tools sequence returns; a category reporting no tools is left out entirely.
		/// </summary>
		protected void LoadTools()
		{
			// Uses the same EDIT check that guarded creation of the SMTP and FTP tools, so the
			// null fields are never added to the category.
			if (Appliance.Security.Allowed(Permission.EDIT))
			{
				m_configTools.ToolCollection.Add(m_smtpMgrTool);
				m_configTools.ToolCollection.Add(m_ftpMgrTool);
			}

			m_diagnosticTools.ToolCollection.Add(m_systemLogTool);
			m_diagnosticTools.ToolCollection.Add(m_auditLogTool);
			m_diagnosticTools.ToolCollection.Add(m_networkDiagnosticsTool);

			List<IToolCategory> tools = new List<IToolCategory>();

			// For example, a user without EDIT gets a Configuration category with nothing added,
			// so only Diagnostics is listed.
			if (m_configTools.Tools.Any())
				tools.Add(m_configTools);

			if (m_diagnosticTools.Tools.Any())
				tools.Add(m_diagnosticTools);

			// The field is assigned before the notification, so listeners that read Tools see the
			// new list.
			m_tools = tools;
			RaisePropertyChanged(_toolsArgs);
		}

		protected void LoadAdminComponents()
		{
			List<IComponent> comps = new List<IComponent>();
			// The list keeps a fixed order: General info comes first, then the pages the user's
			// permissions allow, and Support comes last. An ITADMIN-only user gets 3 entries
			// (general, network, support), an ADMIN-only user gets 8, a user with both gets 9, and
			// a user with neither gets 2.
			comps.Add(new GeneralInfoComponent(this.Appliance));

			if (Appliance.Security.Allowed(Permission.ITADMIN))
				comps.Add(new NetworkSettingsComponent(this.Appliance));

			if (Appliance.Security.Allowed(Permission.ADMIN))
			{
				comps.Add(new SystemComponent(this.Appliance) { ShowBackupRestore = true });
				comps.Add(new UsersComponent(this.Appliance));
				comps.Add(new LogSettingsComponent(this.Appliance));
				comps.Add(new LicensingComponent(this.Appliance));
				comps.Add(new ClockComponent(this.Appliance));
				comps.Add(new UpdateComponent(this.Appliance));
			}

			//All users have access to supprt:
			comps.Add(new SupportComponent(this.Appliance));

			m_adminComponents = comps;
			RaisePropertyChanged(_adminArgs);
		}

		protected void LoadStatusComponents()
		{
			// The status area always holds a single dashboard.
			m_statusComponents = new IComponent[]
			                     {
				                     new DashboardComponent(Appliance)
			                     };
			RaisePropertyChanged(_statusArgs);
		}

		/// <summary>
		/// Unloads in the reverse of the load order: tools first, then the categories, the
		/// published tool list, and finally the component lists.
		/// </summary>
		protected override void OnUnload()
		{
			//First, call base onunload
			base.OnUnload();

			UnloadSMTPManagerTool();
			UnloadFTPManagerTool();

			UnloadConfigToolCategory();

			UnloadSystemLogTool();
			UnloadAuditLogTool();
			UnloadNetworkDiagnosticTool();

			UnloadDiagnosticToolCategory();

			UnloadTools();

			UnloadAdminComponents();
			UnloadStatusComponents();
		}

		protected void UnloadSMTPManagerTool()
		{
			m_smtpMgrTool = null;
		}

		protected void UnloadFTPManagerTool()
		{
			m_ftpMgrTool = null;
		}

		protected void UnloadConfigToolCategory()
		{
			m_configTools = null;
		}

		protected void UnloadSystemLogTool()
		{
			m_systemLogTool = null;
		}

		protected void UnloadAuditLogTool()
		{
			m_auditLogTool = null;
		}

		protected void UnloadNetworkDiagnosticTool()
		{
			m_networkDiagnosticsTool = null;
		}

		protected void UnloadDiagnosticToolCategory()
		{
			m_diagnosticTools = null;
		}

		protected void UnloadTools()
		{
			m_tools = null;
			RaisePropertyChanged(_toolsArgs);
		}

		/// <summary>
		/// Reads the list that LoadAdminComponents built. Components that report no Disposable are
		/// skipped, and the others are disposed before the list is dropped and the change is
		/// announced.
		/// </summary>
		protected void UnloadAdminComponents()
		{
			foreach (IComponent comp in m_adminComponents)
			{
				IDisposable dispose = comp.Disposable;
				if (dispose != null)
					dispose.Dispose();
			}

			m_adminComponents = null;
			RaisePropertyChanged(_adminArgs);
		}

		protected void UnloadStatusComponents()
		{
			// Each status component's Disposable is disposed before the list is released.
			foreach (IComponent comp in m_statusComponents)
				comp.Disposable.Dispose();

			m_statusComponents = null;
			RaisePropertyChanged(_statusArgs);
		}

		/// <summary>
		/// Null before OnLoad and after OnUnload.
		/// </summary>
		public override IEnumerable<IToolCategory> Tools
		{
			get { return m_tools; }
		}

		protected GenericToolCategory ConfigurationTools { get { return m_configTools; } }
		protected GenericToolCategory DiagnosticTools { get { return m_diagnosticTools; } }

		/// <summary>
		/// These accessors return the tools typed as IReportingActionItem; the SMTP and FTP ones
		/// stay null when the user lacks EDIT.
		/// </summary>
		protected IReportingActionItem SystemLogTool { get { return m_systemLogTool; } }
		protected IReportingActionItem AuditLogTool { get { return m_auditLogTool; } }
		protected IReportingActionItem NetworkDiagnosticsTool { get { return m_networkDiagnosticsTool; } }
		protected IReportingActionItem SMTPManagerTool { get { return m_smtpMgrTool; } }
		protected IReportingActionItem FTPManagerTool { get { return m_ftpMgrTool; } }

		/// <summary>
		/// Virtual so that a derived plugin can replace how the system and audit logs are shown.
		/// </summary>
		public virtual void OnOpenSystemLog()
		{
			SystemLogInstance.DisplaySystemLog(Appliance);
		}//End method: OnOpenSystemLog

		public virtual void OnOpenAuditLog()
		{
			AuditLogInstance.DisplayAuditLog(Appliance);
		}//End method: OnOpenAuditLog

		protected void OnOpenNetworkDiagnostics()
		{
			// A new control is built and bound to the appliance on every call, then handed to
			// FindOrOpen.
			NetworkDiagnosticsCtrl ctrl = new NetworkDiagnosticsCtrl();
			ctrl.Init(Appliance);

			OverlayDetails dets = new OverlayDetails(ctrl);
			ServicesContainer.ScreenOverlays.FindOrOpen<NetworkDiagnosticsCtrl>(dets);
		}

		protected void OnOpenSMTPManager()
		{
			SMTPProfileManagerViewModel vm = new SMTPProfileManagerViewModel(Appliance);

			// The view model edits the appliance's config object directly.
			vm.Model = this.Appliance.Config;

			// The view is placed with the centred layout translator, and the view model travels in
			// the overlay details.
			OverlayDetails dets = new OverlayDetails(new SMTPProfileManagerView(), new IFlexibleLayoutTranslator[] { Overlay.AbsoluteCenter as IFlexibleLayoutTranslator }) { ViewModel = vm };
			IOverlay ovr = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<SMTPProfileManagerViewModel>(dets);
			// Resizing is turned on for the overlay that FindOrOpenFlexibleContent returns.
			ovr.AllowResize = true;
		}

		protected void OnOpenFTPManager()
		{
			FTPProfileManagerViewModel vm = new FTPProfileManagerViewModel(Appliance);
			vm.Model = this.Appliance.Config;

			OverlayDetails dets = new OverlayDetails(new FTPProfileManagerView(), new IFlexibleLayoutTranslator[] { Overlay.AbsoluteCenter as IFlexibleLayoutTranslator }) { ViewModel = vm };
			IOverlay ovr = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<FTPProfileManagerViewModel>(dets);
			ovr.AllowResize = true;
		}

		public override ConfigurationMode ConfigMode { get { return ConfigurationMode.Integrated; } }

		public override IEnumerable<IComponent> AdminComponents { get { return m_adminComponents; } }

		public override IEnumerable<IComponent> StatusComponents { get { return m_statusComponents; } }

		public override IEnumerable<INavigationTarget> Children
		{
			// Returns an empty sequence rather than null, so callers can enumerate it at any time.
			get { return Enumerable.Empty<INavigationTarget>(); }
		}
	}
}
