/*
 * A popup message box that shows an icon picked by message type and only the buttons whose flags
 * are set, then reports which button was clicked. Callers set Type and Buttons before opening it.
 * A click stores the button's value in ReturnValue, closes the popup and passes that value to
 * MessageBoxClosed subscribers. When the button row's width changes, the message text width limit
 * follows it but never drops below DEF_MAX_MSG_WID.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
	/// <summary>
	/// Interaction logic for PopupMessageBox.xaml
	/// </summary>
	public partial class PopupMessageBox : Popup
	{
		/// <summary>
		/// Handlers receive the same value that ReturnValue holds after the click.
		/// </summary>
		public delegate void HandleMessageBoxClose( PopupMessageButtons result );
		public event HandleMessageBoxClose MessageBoxClosed;
		
		/// <summary>
		/// Lower bound for messageText.MaxWidth, so a narrow button row never squeezes the text
		/// below this width.
		/// </summary>
		public const double DEF_MAX_MSG_WID = 340;

		public enum MessageType
		{
			ERROR = 0,
			WARNING = 1,
			QUESTION = 2,
			NONE = 3,
		}

		private MessageType m_type = PopupMessageBox.MessageType.ERROR;
		private PopupMessageButtons m_buttons = PopupMessageButtons.NONE;
		private PopupMessageButtons m_return = PopupMessageButtons.NONE;

		/// <summary>
		/// Constructor. Set defaults here for XAML creation.
		/// </summary>
		public PopupMessageBox()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Sets up the message type for the message box and adjusts the display accordingly.
		/// </summary>
		public MessageType Type
		{
			get { return m_type; }
			set
			{
				m_type = value;
				// Resolves StartupUri against the application pack root so the image URIs below
				// can reuse its scheme and host.
				Uri baseuri = new Uri(new Uri("pack://application:,,,/"), Application.Current.StartupUri);
				switch( m_type )
				{
					case PopupMessageBox.MessageType.ERROR:
						icon.Source = new BitmapImage( new Uri( baseuri.Scheme + "://" + baseuri.DnsSafeHost + "/Images/errorMSG.png", UriKind.RelativeOrAbsolute ) );
						icon.Visibility = Visibility.Visible;
						icon.Width = 22;
						icon.Height = 22;
						break;
					case PopupMessageBox.MessageType.QUESTION:
						icon.Source = new BitmapImage( new Uri( baseuri.Scheme + "://" + baseuri.DnsSafeHost + "/Images/questionMSG.png", UriKind.RelativeOrAbsolute ) );
						icon.Visibility = Visibility.Visible;
						icon.Width = 22;
						icon.Height = 22;
						break;
					case PopupMessageBox.MessageType.WARNING:
						icon.Source = new BitmapImage( new Uri( baseuri.Scheme + "://" + baseuri.DnsSafeHost + "/Images/warningMSG.png", UriKind.RelativeOrAbsolute ) );
						icon.Visibility = Visibility.Visible;
						icon.Width = 22;
						icon.Height = 22;
						break;
					// NONE and any unlisted value drop the image and give the icon zero size, so
					// the width calculation in buttonContainer_SizeChanged subtracts only its
					// margins.
					default:
						icon.Source = null;
						icon.Visibility = Visibility.Collapsed;
						icon.Width = 0;
						icon.Height = 0;
						break;
				}
			}
		}
		/// <summary>
		/// Get the value of the clicked button.
		/// </summary>
		public PopupMessageButtons ReturnValue
		{
			get { return m_return; }
			protected set { m_return = value; }
		}
		/// <summary>
		/// Determines which buttons are actually visible to the user.
		/// </summary>
		public PopupMessageButtons Buttons
		{
			get { return m_buttons; }
			set
			{
				m_buttons = value;

				// Buttons is a flag combination and each test checks one bit, so OK|CANCEL shows
				// those two buttons and collapses every other one listed here.
				if( (value & PopupMessageButtons.OK) == PopupMessageButtons.OK )
				{
					OKButton.Visibility = Visibility.Visible;
				}
				else
				{
					OKButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.YES) == PopupMessageButtons.YES )
				{
					YESButton.Visibility = Visibility.Visible;
				}
				else
				{
					YESButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.NO) == PopupMessageButtons.NO )
				{
					NOButton.Visibility = Visibility.Visible;
				}
				else
				{
					NOButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.ABORT) == PopupMessageButtons.ABORT )
				{
					ABORTButton.Visibility = Visibility.Visible;
				}
				else
				{
					ABORTButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.RETRY) == PopupMessageButtons.RETRY )
				{
					RETRYButton.Visibility = Visibility.Visible;
				}
				else
				{
					RETRYButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.IGNORE) == PopupMessageButtons.IGNORE )
				{
					IGNOREButton.Visibility = Visibility.Visible;
				}
				else
				{
					IGNOREButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.CANCEL) == PopupMessageButtons.CANCEL )
				{
					CANCELButton.Visibility = Visibility.Visible;
				}
				else
				{
					CANCELButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.PREVIOUS) == PopupMessageButtons.PREVIOUS )
				{
					PREVIOUSButton.Visibility = Visibility.Visible;
				}
				else
				{
					PREVIOUSButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.NEXT) == PopupMessageButtons.NEXT )
				{
					NEXTButton.Visibility = Visibility.Visible;
				}
				else
				{
					NEXTButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.FINISH) == PopupMessageButtons.FINISH )
				{
					FINISHButton.Visibility = Visibility.Visible;
				}
				else
				{
					FINISHButton.Visibility = Visibility.Collapsed;
				}
				if( (value & PopupMessageButtons.QUIT) == PopupMessageButtons.QUIT )
				{
					QUITButton.Visibility = Visibility.Visible;
				}
				else
				{
					QUITButton.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void Button_Click( object sender, RoutedEventArgs e )
		{
			// The clicked button must carry its PopupMessageButtons value in Tag; a missing or
			// differently typed Tag makes this cast throw before the popup closes.
			this.m_return = (PopupMessageButtons)((Button)sender).Tag;
			// The popup closes and the result is stored before the event is raised, so handlers
			// already see IsOpen false and the final ReturnValue.
			this.IsOpen = false;
			if( this.MessageBoxClosed != null )
			{
				this.MessageBoxClosed( m_return );
			}
		}

		private void buttonContainer_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			if( e.WidthChanged )
			{
				// Example: a new width of 400 with a 22-wide icon and margins of 5 and 5 gives
				// 368, which exceeds 340 and becomes MaxWidth; a width of 300 gives 263, so
				// MaxWidth stays at 340.
				double maxwidth = e.NewSize.Width - icon.Width;
				maxwidth -= icon.Margin.Left + icon.Margin.Right;
				messageText.MaxWidth = Math.Max( DEF_MAX_MSG_WID, maxwidth );
			}
		}
	}
}
