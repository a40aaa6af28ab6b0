/*
 * Code-behind for a log settings control. The constructor loads the XAML-defined content, and the
 * context-help handler opens help topic 7 over the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
	/// <summary>
	/// Interaction logic for LogSettingsScreen.xaml
	/// </summary>
	public partial class LogSettingsScreen : System.Windows.Controls.UserControl
	{
		#region Constructor, Event Handlers

		public LogSettingsScreen()
		{
			this.InitializeComponent();
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 7);
		}

		#endregion Constructor, Event Handlers
	}
}
