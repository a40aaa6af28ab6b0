/*
 * Shows a tag group as a list box pane keyed by the group name. InitializeContent stores the name
 * and adds a fixed set of tag path strings without clearing existing items, so each call,
 * including one made through Import, appends another copy. Export and Import carry the name
 * through the TagGroup attribute of a TagGroupContent element, and GetKeyContent and
 * CreateKeyContent return it as a one-element key array.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool
{
	/// <summary>
	/// Interaction logic for TagGroupContent.xaml
	/// </summary>

	public partial class TagGroupContent : ListBox
		, IKeyContent
		, IXMLConvertable
	{
		string m_tagGroup;

		public TagGroupContent()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
		}

		private void UserControl_Unloaded( object sender, RoutedEventArgs e )
		{
		}

		public void InitializeContent( string group )
		{
			m_tagGroup = group;
			// additem
			this.Items.Add( "Logix1\\Tag1" );
			this.Items.Add( "Logix1\\Tag22" );
			this.Items.Add( "Logix1\\Tag35" );
			this.Items.Add( "Logix2\\Tag11" );
			this.Items.Add( "Logix2\\Tag12" );
			this.Items.Add( "Logix2\\Tag88" );
			this.Items.Add( "Logix2\\Tag91" );
			this.Items.Add( "PLC2\\Int21" );
			this.Items.Add( "PLC5\\Real1" );
		}

		#region Public Methods

		#region Drag And Drop

		/// <summary>
		/// Hit-tests the point, then climbs visual parents until one maps to an item container;
		/// returns null when the climb reaches the list box itself or runs out of parents.
		/// </summary>
		public object GetBoundItemFromPoint( Point point )
		{
			UIElement element = this.InputHitTest( point ) as UIElement;
			while( element != null )
			{
				if( element == this )
				{
					// not dropping on an item box
					return null;
				}
				// ItemFromContainer returns UnsetValue for elements that are not item containers,
				// such as a visual inside an item, so the loop moves to the parent.
				object item = ItemContainerGenerator.ItemFromContainer( element );
				if( item != DependencyProperty.UnsetValue )
				{
					return item;
				}
				else
				{
					element = VisualTreeHelper.GetParent( element ) as UIElement;
				}

			}
			return null;
		}

		#endregion // Drag And Drop

		#endregion // Public Methods

		#region IKeyContent Interface

		public string[] GetKeyContent()
		{
			return new string[] { m_tagGroup };
		}

		/// <summary>
		/// Builds the same key shape as GetKeyContent, so a pane for a group can be matched without
		/// an instance.
		/// </summary>
		public static string[] CreateKeyContent( string tagGroup )
		{
			return new string[] { tagGroup };
		}

		#endregion // IKeyContent Interface

		#region IXMLConvertable Interface
		/// <summary>
		/// Export TagGroupContent to XML
		/// <code>
		/// <![CDATA[
		/// <TagGroupContent TagGroup=""/>
		/// ]]>
		/// </code>
		/// </summary>
		/// <param name="doc">xml document which export will be added to</param>
		/// <returns>XmlElement for TagGroupContent</returns>
		public XmlElement Export( XmlDocument doc )
		{
			XmlElement elem = doc.CreateElement( "TagGroupContent" );
			elem.SetAttribute( "TagGroup", m_tagGroup );
			return elem;
		}

		/// <summary>
		/// Import TagGroup from XML
		/// </summary>
		/// <param name="elem">XmlElement content of TagGroupContent</param>
		public void Import( XmlElement elem )
		{
			// A missing TagGroup attribute gives a null node, and reading Value then throws; that
			// exception is rethrown as an XmlException with the original as the inner exception.
			try
			{
				XmlNode tagGroupAttribute = elem.Attributes.GetNamedItem( "TagGroup" );
				InitializeContent( tagGroupAttribute.Value );
			}
			catch( Exception e )
			{
				throw new XmlException( "Unexpected XML format at TagGroupContent.Import(XmlElement)", e );
			}
		}
		#endregion // IXMLConvertable Interface
	}
}
