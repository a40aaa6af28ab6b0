/*
 * Shows the title bar for the current screen. Navigate fills the shared AppMenu context menu from
 * the data's app commands and binds the data. The app button opens that menu only when Navigate
 * found commands to show.
 */
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.Tools;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.Main {
	/// <summary>
	/// Interaction logic for TitleBar.xaml
	/// </summary>
	public partial class TitleBar : UserControl, ITitleBar {

		public TitleBar() {
			InitializeComponent();
		}

		public void Navigate(ITitleBarData data) {
			var mnu = this.FindResource("AppMenu") as ContextMenu;
			var cmds = BuildSubItems(data.AppCommands);
			mnu.ItemsSource = cmds;
			m_hasAppBar = cmds.AnyExist();

			DataContext = data;
		}

		void OnAppButton(object sender, RoutedEventArgs e) {
			if( m_hasAppBar ) {
				var btn = sender as Button;
				var mnu = this.FindResource("AppMenu") as ContextMenu;
				// The menu is placed against the clicked button so that it opens directly under
				// it.
				mnu.PlacementTarget = btn;
				mnu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				mnu.IsOpen = true;
			}
		}

		MenuItem BuildMenuItem(IActionSetItem cmd) {
			var header = new TextBlock() { Text = cmd.Name };
			var menu = new MenuItem() {
				Header = header,
				ToolTip = cmd.Description,
				Command = cmd.Command,
				Icon = cmd.SmallIcon,
			};
			var list = BuildSubItems(cmd.ChildItems);
			list.ForEach(item => menu.Items.Add(item));
			// An item stays enabled when it has a command to run or at least one child item to
			// open.
			menu.IsEnabled = menu.Command != null || list.Any();
			return menu;
		}

		bool m_hasAppBar;
	}
}
