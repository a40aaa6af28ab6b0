/*
 * Diagnostic view model for the IPConfig command. It owns one IPConfigCommandInfo, returns it as
 * the base Info, and reads and writes Arguments straight through to that object's Args.
 */
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
	internal class IPConfigViewModel : DiagnosticInfoViewModel
	{
		private IPConfigCommandInfo m_info;

		public override string Name { get { return "IPConfig"; } }

		public override DiagCommandInfo Info { get { return m_info; } }

		public IPConfigViewModel()
		{
			// m_info is assigned before InitBase, so Info already returns this object while that
			// call runs.
			m_info = new IPConfigCommandInfo();
			InitBase();

			HostTimeoutUsed = false;
		}

		public string Arguments
		{
			get 
			{
				return m_info.Args;
			}
			set 
			{
				m_info.Args = value;
			}
		}
	}
}
