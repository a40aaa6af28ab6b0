/*
 * A WPF overlay that blocks the view while work runs. StartBlocking shows a gray layer and a
 * message box and starts the "AnimateCom" storyboard, and StopBlocking reverses those steps. A
 * private flag keeps repeated calls from restarting or re-stopping the animation, and the progress
 * bar is switched on or off apart from that flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Controls
{
	/// <summary>
	/// Interaction logic for BusyControl.xaml
	/// </summary>
	public partial class BusyControl : UserControl
	{
		/// <summary>
		/// Set only by StartBlocking and cleared only by StopBlocking; Blocking reads it.
		/// </summary>
		private bool m_busy;
		private bool m_show = true;
		public BusyControl()
		{
			InitializeComponent();
		}

		public bool Blocking { get { return m_busy; } }

		public bool ShowBackground
		{
			get { return m_show; }
			set
			{
				m_show = value;
				if (m_show)
				{
					grayOut.Opacity = 0.5;
				}
				else
				{
					grayOut.Opacity = 0;
				}
			}
		}

		public void StartBlocking(string messageStr)
		{
			// While blocking is already active, a second call only swaps the text and leaves the
			// running animation alone.
			if (Blocking == false)
			{
				grayOut.Visibility = Visibility.Visible;
				messageBlock.Visibility = Visibility.Visible;
				message.Content = messageStr;
				Storyboard s = this.FindResource("AnimateCom") as Storyboard;
				// Begin is called with the control as owner and as controllable, which lets
				// StopBlocking stop it later through the same owner.
				s.Begin(this, true);
				m_busy = true;
			}
			else
			{
				message.Content = messageStr;
			}
		}

		public void UpdateBlockingMessage(string messageStr)
		{
			message.Content = messageStr;
		}

		public void StopBlocking()
		{
			// Does nothing unless StartBlocking ran, so unmatched calls are harmless.
			if (m_busy == true)
			{
				Storyboard s = this.FindResource("AnimateCom") as Storyboard;
				s.Stop(this);
				grayOut.Visibility = Visibility.Hidden;
				messageBlock.Visibility = Visibility.Hidden;

				m_busy = false;
			}
		}

		public void ShowProgressBar()
		{
			progressBar.Visibility = Visibility.Visible;
		}

		public void HideProgressBar()
		{
			progressBar.Visibility = Visibility.Collapsed;
		}

		public void SetProgressBarValue(double value)
		{
			progressBar.Value = value;
		}
		public ProgressBar GetProgressBar()
		{
			return progressBar;
		}
	}
}
