using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;

using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using static SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.ConfigTool.Popups
{
	/// <summary>
	/// Popup to support editing single string values
	/// </summary>
	public partial class ValueEditBox : Popup
	{
		#region Delegates
		private delegate void FocusCallback();
		#endregion //Delegates
		#region Threading
		/// <summary>
		/// Localized containers
		/// </summary>
		private string m_editItem = "";
		private BaseType m_type;
		/// <summary>
		/// Marks whether m_type was given by the caller or has already been inferred. ParseInput
		/// sets it once it infers a type, and it stays set after a value is accepted, so a later
		/// OK validates against that type.
		/// </summary>
		private bool typeIsSet = false;
		/// <summary>
		/// Qualifying variables
		/// </summary>
		private bool bForceString = false;
		private bool bValueList = false;

		#endregion //Threading
		#region Constructors
		/// <summary>
		/// Parameterless constructor
		/// </summary>
		public ValueEditBox() : base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor to include base type for input
		/// </summary>
		/// <param name="type">Base type of item to edit</param>
		public ValueEditBox(BaseType type) : this()
		{
			m_type = type;
			typeIsSet = true;
		}

		/// <summary>
		/// Constructor to include starting text for the value box
		/// </summary>
		/// <param name="startText">Starting set of characters for the value box</param>
		public ValueEditBox(string startText) : this()
		{
			this.valueBox.Text = startText;
		}

		/// <summary>
		/// Constructor to include base type and starting text for the value box
		/// </summary>
		/// <param name="startText">Starting set of characters for the value box</param>
		/// <param name="type">Base type of item to edit</param>
		public ValueEditBox(string startText, BaseType type) : this(type)
		{
			this.valueBox.Text = startText;
		}
		#endregion // Constructors

		/// <summary>
		/// Make sure loading using keyboard doesn't setfocus on another item on screen
		/// http://stackoverflow.com/questions/3179850/wpf-popup-setting-focus-to-a-control-inside-the-popup-not-working
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Popup_Opened( object sender, EventArgs e )
		{
			// Focus is deferred at Input priority so that it runs after the popup has actually
			// been shown. Focusing directly inside Opened does not take.
			this.valueBox.Dispatcher.BeginInvoke( DispatcherPriority.Input, new FocusCallback( this.SetFocusToPopup ) );
		}
		private void SetFocusToPopup()
		{
			this.valueBox.SelectAll();
			this.valueBox.Focus();
		}
		#region Properties
		/// <summary>
		/// Gets/Sets the expected value type
		/// </summary>
		public BaseType type
		{
			get { return m_type; }
			set { m_type = value; }
		}
		/// <summary>
		/// Gets the parsed item being edited that may have been changed by the user
		/// </summary>
		public string Item
		{
			get { return m_editItem; }
		}
		#endregion // Properties
		#region Public_Methods
		/// <summary>
		/// User function to indicate that the return data should be treated
		/// as a string and not an evaluated type
		/// </summary>
		public void ForceString()
		{
			bForceString = true;
		}
		/// <summary>
		/// User function to indicate that the return string may contain values
		/// separated by commas, so the separate items need to be access indepentendent
		/// of their status as comma-delimited
		/// </summary>	
		public void ValueList()
		{
			bValueList = true;
		}
		#endregion // Public Methods
		#region Events
		/// <summary>
		/// Routed event raised when the user accepts a valid value
		/// </summary>
		public static readonly RoutedEvent ValueAcceptedEvent = EventManager.RegisterRoutedEvent( "ValueAccepted", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( ValueEditBox ) );

		public event RoutedEventHandler ValueAccepted
		{
			add { AddHandler( ValueAcceptedEvent, value );}
			remove { RemoveHandler( ValueAcceptedEvent, value );}
		}
		/// <summary>
		/// Closing the dialog without performing action
		/// </summary>
		/// <param name="sender">Control triggering event</param>
		/// <param name="e">Event arguments</param>
		private void CANCEL_Click( object sender, RoutedEventArgs e )
		{
			this.IsOpen = false;
		}
		/// <summary>
		/// Take the code out of the text box, check the item to be sure it matches
		/// the start type if supplied. If the type remains a mystery treat it as
		/// a string. If the text does not evaluate correctly throw an error and
		/// Halt OK button click untill resolved
		/// </summary>
		/// <param name="sender">Control triggering event</param>
		/// <param name="e">Event arguments</param>
		private void OK_Click( object sender, RoutedEventArgs e )
		{
			// The text is copied into m_editItem first because checkValue reads it through Item
			// and may rewrite it.
			this.m_editItem = valueBox.Text;
			// The popup is closed first and reopened only if validation fails, so the user can
			// correct the text. Empty text just closes the popup and raises no event.
			this.IsOpen = false;
			if( !String.IsNullOrEmpty( valueBox.Text ) )
			{
				bool wasTypeSet = typeIsSet;
				try
				{
					this.checkValue();
					// The event carries the type, which may have been inferred by checkValue, and
					// the possibly rewritten text.
					this.RaiseEvent( new ValueEditEventArgs( ValueAcceptedEvent, this, type, m_editItem ) );
				}
				catch( Exception ex )
				{
					this.typeIsSet = wasTypeSet;
					AppContainer.ShowMessageBox( ex.Message, "Validation Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation );
					this.IsOpen = true;
				}
			}
		}
		#endregion //Events

		/// <summary>
		/// If user hits the Enter key, then perform an OK action. If user hits escape, close the dialog
		/// </summary>
		/// <param name="sender">Control issuing event</param>
		/// <param name="e">Keyboard arguements</param>
		private void Popup_KeyDown( object sender, KeyEventArgs e )
		{
			switch( e.Key )
			{
				// Respond to an Enter keystroke by simulating a click on the OK button.
				case Key.Return:
					OK_Click( this, e );
					break;

				// Respond to an Escape keystroke by closing the dialog
				case Key.Escape:
					this.IsOpen = false;
					break;
			}
		}
		
		/// <summary>
		/// Validate the text within the editbox against the specifically-requested
		/// type if supplied, and type it for output otherwise
		/// </summary>
		private void checkValue()
		{
			IFormatProvider culture = CultureInfo.CurrentUICulture;
			if( typeIsSet )
			{	// A type was forced externally...
				switch( m_type )
				{
					// Treat it as a string and nothing else
					case BaseType.STRING:	return;

					// Only simple numbers allowed
					case BaseType.INT16:
						// The leading '-' is stripped only for the digit check. Parse still sees
						// the full text, so an out-of-range value throws, and its message is shown
						// by OK_Click.
						if( StringUtility.checkNumbers( ( (Item[0] == '-') ? Item.Substring( 1 ) : Item ) ) )
						{
							Int16.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					// Only simple numbers allowed
					case BaseType.INT32:
						if( StringUtility.checkNumbers( ( (Item[0] == '-') ? Item.Substring( 1 ) : Item ) ) )
						{
							Int32.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;

					case BaseType.BOOL:
						if( StringUtility.checkBool( m_editItem ) )
						{
							if( StringUtility.checkNumbers( Item ) )
							{
								// Only the first digit decides the result: "0" becomes "false" and
								// "1" becomes "true". Text forms are kept as typed.
								m_editItem = ( Int16.Parse( Item.Substring( 0, 1 ), culture ) == 0 ) ? "false" : "true";
							}
						}
						else
						{
							throw new ValidationException( "A " + m_type.ToString() + " can only have the values true, false, 1, or 0!" );
						}
						break;
					// Only 1-character letters
					case BaseType.CHAR:
					case BaseType.UINT8:
						if( m_editItem.Length >= 1 )
						{
							// char.Parse throws for more than one character, so exactly one
							// character is accepted.
							char.Parse( m_editItem );
						}
						else
						{
							throw new ValidationException( "You must type a single character for type " + m_type.ToString() + "!" );
						}
						break;

					// Simple Numbers with a single decimal point
					case BaseType.FLOAT32:
						// The sign is removed before splitting on '.'. Example: "-3.5" gives "3"
						// and "5", and each part must be all digits.
						string[] checkVal = ( ( Item[0] == '-' ) ? Item.Substring( 1 ) : Item ).Split( new char[] { '.' } );
						if( checkVal.Length > 2 )
						{
							throw new ValidationException( "You can only have one decimal point for type FLOAT32!" );
						}
						foreach( string s in checkVal )
						{
							if( !StringUtility.checkNumbers( s ) )
							{
								throw new ValidationException( "You cannot have any non-numeric characters other than the decimal point\n  for FLOAT32 type!" );
							}
						}
						float.Parse( m_editItem, culture );
						break;

					// Simple Numbers with a single decimal point
					case BaseType.FLOAT64:
						checkVal = ( ( Item[0] == '-' ) ? Item.Substring( 1 ) : Item ).Split( new char[] { '.' } );
						if( checkVal.Length > 2 )
						{
							throw new ValidationException( "You can only have one decimal point for type FLOAT64!" );
						}
						foreach( string s in checkVal )
						{
							if( !StringUtility.checkNumbers( s ) )
							{
								throw new ValidationException( "You cannot have any non-numeric characters other than the decimal point\n  for FLOAT64 type!" );
							}
						}
						double.Parse( m_editItem, culture );
						break;
					// Only simple numbers allowed
					case BaseType.INT64:
						if( StringUtility.checkNumbers( ( (Item[0] == '-') ? Item.Substring( 1 ) : Item ) ) )
						{
							Int64.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					// Only simple numbers allowed
					case BaseType.INT8:
						if( StringUtility.checkNumbers( ( (Item[0] == '-') ? Item.Substring( 1 ) : Item ) ) )
						{
							// The value is parsed as Int16 and then range-checked. Example: "200"
							// is rejected here, while "40000" already fails inside Int16.Parse.
							int signedVal = Int16.Parse( m_editItem, culture );
							if( signedVal > SByte.MaxValue || signedVal < SByte.MinValue )
							{
								throw new OverflowException( "An INT8 value must be between 127 and -128!" );
							}
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					// Only positive simple numbers allowed
					case BaseType.UINT16:
						// No '-' is stripped for the unsigned types, so a negative value fails the
						// digit check.
						if( StringUtility.checkNumbers( m_editItem ) )
						{
							UInt16.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					// Only positive simple numbers allowed
					case BaseType.UINT32:
						if( StringUtility.checkNumbers( m_editItem ) )
						{
							UInt32.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					// Only positive simple numbers allowed
					case BaseType.UINT64:
						if( StringUtility.checkNumbers( m_editItem ) )
						{
							UInt64.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					// Only positive simple numbers allowed
						if( StringUtility.checkNumbers( m_editItem ) )
						{
							Byte.Parse( m_editItem, culture );
						}
						else
						{
							throw new ValidationException( "You must type in numbers only for " + m_type.ToString() + " type!" );
						}
						break;
					default:
						throw new ValidationException( "The type " + m_type.ToString() + " is invalid or not supported!" );
				}
			}
			else
			{	// Try & figure out what the user intended for the type...
				if( bValueList )
				{	// Handle the value-separting case directly...
					string item = Item;
					// Optional surrounding parentheses are removed; a trailing ')' is stripped
					// only when a leading '(' was present. The output is always wrapped in
					// parentheses, for example "1,abc" becomes "(1,'abc')".
					if( item[0] == '(' )
					{	// start with no parens...
						item = item.Substring( 1 );
						if( item[item.Length - 1] == ')' )
						{	// end with no parens
							item = item.Substring( 0, item.Length - 1 );
						}
					}
					string[] listItems = item.Split( new char[] { ',' } );
					string listOut = "(";
					bool first = true;
					foreach( string value in listItems )
					{
						if( first )
						{
							first = false;
						}
						else
						{
							listOut += ",";
						}
						// Every item goes through ParseInput, which may reset m_type. A later
						// string or decimal item overrides the type inferred from earlier items.
						listOut += ParseInput( value, culture );
					}
					listOut += ")";
					m_editItem = listOut;
				}
				else
				{	// a single value string/number to process
					m_editItem = ParseInput( Item, culture );
				}
			}
		}

		private string ParseInput( string input, IFormatProvider formatter )
		{
			// The input is treated as a string if strings are forced, if it starts with a letter,
			// or if it is already enclosed in single quotes.
			if( bForceString
				|| ( Char.IsLetter( input[0] ) )
				|| ( ( input[0] == '\'' ) && ( input[input.Length - 1] == '\'' ) ) )
			{	// Handle the case of forced string output
				// Quotes are allowed only at the two ends; a quote anywhere between them is
				// rejected.
				if( input.Length > 2
					&& input.Substring( 1, input.Length - 2 ).Contains( '\'' ) )
				{
					throw new ValidationException( "A string may not have any single quotations inside the actual string!" );
				}
				// not a number so assume it's a string
				if( input[0] != '\'' )
				{
					// Unquoted text is wrapped in quotes, so "abc" becomes "'abc'".
					input = "'" + input + "'";
				}
				this.m_type = BaseType.STRING;
				this.typeIsSet = true;
			}
			else
			{	// assuming a number
				// Exactly one '.' makes the value FLOAT64, and more than one is rejected. Example:
				// "-2.5" splits into "2" and "5".
				string[] valStrings = ( ( input[0] == '-' ) ? input.Substring( 1 ) : input ).Split( new char[] { '.' } );
				if( valStrings.Length == 2 )
				{
					this.m_type = BaseType.FLOAT64;
					this.typeIsSet = true;
				}
				else if( valStrings.Length > 2 )
				{
					throw new ValidationException( "You cannot have more than one decimal point!" );
				}
				foreach( string s in valStrings )
				{
					if( !StringUtility.checkNumbers( s ) )
					{	// block any weird characters in the number
						throw new ValidationException( "Input must be all numbers or use ' ' to designate strings!" );
					}
				}
				if( !typeIsSet )
				{
					// Integers are sized by range. Example: "42" becomes INT32 and "3000000000"
					// becomes INT64. An already set type skips this step.
					Int64 testResult = Int64.Parse( input, formatter );
					if( ( testResult > Int32.MaxValue ) || ( testResult < Int32.MinValue ) )
					{	// Treat it as a 64-bit number....
						m_type = BaseType.INT64;
					}
					else
					{	// treat it as 32-bit
						m_type = BaseType.INT32;
					}
					this.typeIsSet = true;
				}
			}
			return input;
		}
	}

	#region Class ValueEditEventArgs
	/// <summary>
	/// Class to hold the value/type combos being returned from the valueeditbox
	/// popup when the user accepts the data
	/// </summary>
	public class ValueEditEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// Carries the accepted text together with its declared or inferred BaseType to
		/// ValueAccepted handlers.
		/// </summary>
		private BaseType m_valueType;
		/// <summary>
		/// Gets/Sets the type of the value accepted form the valueeditbox
		/// </summary>
		public BaseType ValueType
		{
			get { return m_valueType; }
			set { m_valueType = value; }
		}
		private string m_data;
		/// <summary>
		/// Gets/Sets the data that the user accepted in the valueeditbox
		/// </summary>
		public string Data
		{
			get { return m_data; }
			set { m_data = value; }
		}

		/// <summary>
		/// Basic constructor
		/// </summary>
		/// <param name="revent">Routed Event</param>
		/// <param name="sender">Preset ValueEditBox that sent the event</param>
		/// <param name="type">Type of the accepted data from the ValueEditBox</param>
		/// <param name="data">String-representation of the accepted data from the ValueEditBox</param>
		public ValueEditEventArgs( RoutedEvent revent, object sender, BaseType type, string data )
			: base( revent, sender )
		{
			m_valueType = type;
			m_data = data;
		}
	}
	#endregion //Class ValueEditEventArgs
}
