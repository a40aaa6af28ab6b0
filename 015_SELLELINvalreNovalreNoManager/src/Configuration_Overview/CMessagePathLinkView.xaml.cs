using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Configuration_Overview
{
	/// <summary>
	/// Interaction logic for CMessagePathLinkView.xaml
	/// </summary>
	public partial class CMessagePathLinkView : UserControl
	{
		/// <summary>
		/// The code-behind only loads the XAML and holds no logic of its own.
		/// </summary>
		public CMessagePathLinkView()
		{
			InitializeComponent();
		}
	}
}
