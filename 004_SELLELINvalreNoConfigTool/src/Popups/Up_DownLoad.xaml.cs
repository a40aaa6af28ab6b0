using System.Windows;
using System.Windows.Controls.Primitives;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
	/// <summary>
	/// Popup window to allow user to select either upload or download
	/// </summary>
	public partial class Up_DownLoad : Popup
	{
		/// <summary>
		/// true means the user chose download, false means upload.
		/// </summary>
		public delegate void Up_DownLoadResult(bool download);

		/// <summary>
		/// Triggered event Upload/Download has occured
		/// </summary>
		public event Up_DownLoadResult Closed;
		
		public Up_DownLoad()
		{
			this.InitializeComponent();
		}
		

		private void download_Click(object sender, RoutedEventArgs e)
		{
			// The popup is closed before the event fires, so the handler sees it already closed.
			IsOpen = false;
			if(Closed != null)	Closed(true);
		}

		private void upload_Click(object sender, RoutedEventArgs e)
		{
			IsOpen = false;
			if(Closed != null)	Closed(false);
		}
	}
}
