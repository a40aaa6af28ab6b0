using System.Windows;
using System.Windows.Controls;

namespace MvvmPearls.Assets
{
	/// <summary>
	/// The set of MvvmPearls icons as defined in the Icons.xaml file.
	/// </summary>
	public static class Icons
	{
		/// <summary>
		/// The icon for a new button.
		/// </summary>
		public static object NewIcon { get { return new Image() { Style = (Style)_dict["NewIconStyle"] }; } }

		// _dict is just used to fetch the icons as they are described in a ResourceDictionary and set within an Image object.
		private static ResourceDictionary _dict = new ResourceDictionary() { Source = new System.Uri(@"pack://application:,,,/MvvmPearls;component/Assets/Icons.xaml") };
	}
}
