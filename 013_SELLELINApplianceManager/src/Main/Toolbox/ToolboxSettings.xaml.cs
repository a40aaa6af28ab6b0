using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.Main.Toolbox {
	/// <summary>
	/// Interaction logic for ToolboxSettings.xaml
	/// </summary>
	public partial class ToolboxSettings : UserControl {
		/// <summary>
		/// The slider lives only in XAML; there is no code behind it.
		/// </summary>
		public ToolboxSettings() {
			InitializeComponent();
		}
	}
}
