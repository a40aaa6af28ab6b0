/*
 * A pane that refers to one UI schema, resolved by path through the application config, and saves
 * or restores that reference as XML. InitializeContent sets the schema, either directly or through
 * Import reading the Schema attribute. GetKeyContent and Export read that schema, so one of those
 * two setup paths must run first. Any failure inside Import is rethrown as an XmlException
 * wrapping the original exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for SchemaContent.xaml
	/// </summary>
	public partial class SchemaContent : ConfigToolContent, IKeyContent, IXMLConvertable
	{
		private UISchema m_schema;


		public SchemaContent()
		{
			DisplayScope = Layout.ProjectType.BF_OFFLINE | Layout.ProjectType.BF_ONLINE;
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Fixed size applied each time the control loads.
			this.Width = 300;
			this.Height = 200;
		}

		public void InitializeContent(string path)
		{
			m_schema = AppContainer.Config.ResolveUISchema( path);

		}

		#region IKeyContent Members

		public string[] GetKeyContent()
		{
			return new string[] { m_schema.Path };
		}

		/// <summary>
		/// Builds the same one-element key that GetKeyContent returns, so a key can be computed
		/// from a path without creating a pane.
		/// </summary>
		public static string[] CreateKeyContent(string path)
		{
			return new string[] { path };
		}

		#endregion

		#region IXMLExportable Members

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("SchemaContent");
			elem.SetAttribute("Schema", m_schema.Path);
			return elem;
		}

		#endregion

		#region IXMLConvertable Members

		public void Import(XmlElement elem)
		{
			try
			{
				InitializeContent( elem.GetAttribute("Schema"));
			}
			catch (Exception x)
			{
				throw new XmlException("Unexpected XML format at SchemaContent.Import(XmlElement)", x);
			}
		}

		#endregion
	}
}
