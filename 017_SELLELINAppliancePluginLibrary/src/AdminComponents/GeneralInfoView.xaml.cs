/*
 * Code-behind for a user control that builds its XAML content and, when its context-help command
 * runs, passes the main window and the fixed value 1 to the help service.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents
{


	public partial class GeneralInfoView : UserControl
	{

		public GeneralInfoView()
		{
			InitializeComponent();
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{			
			ServicesContainer.Help.ShowContextHelp
			( ServicesContainer.Main.GetMainWindow()
			, 1
			);
		}
	}
}
