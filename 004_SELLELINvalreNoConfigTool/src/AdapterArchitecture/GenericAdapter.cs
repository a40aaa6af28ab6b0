/*
 * A named configuration object holding an ordered list of AdapterValue entries. The XML
 * constructor builds one entry per direct AdapterValue child, and Export writes a GenericAdapter
 * element with a Name attribute followed by each value's own element, in list order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Xml.XPath;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.AdapterArchitecture
{
	public class GenericAdapter : ConfigObject
	{
		public GenericAdapter()
			: base()
		{
		}
		public GenericAdapter(string name)
		{
			m_name = name;
		}
		public GenericAdapter(XmlElement elem)
			: base(elem)
		{
			// The child:: axis selects direct children only, so AdapterValue elements nested
			// deeper are ignored.
			foreach (XmlNode child in elem.SelectNodes("child::AdapterValue"))
			{
				m_values.Add(new AdapterValue(child as XmlElement));
			}
		}

		/// <summary>
		/// Only the reference is readonly; callers add and remove entries through Values.
		/// </summary>
		private readonly IList<AdapterValue> m_values = new List<AdapterValue>();
		public IList<AdapterValue> Values
		{
			get
			{
				return m_values;
			}
		}

		/// <summary>
		/// Values are exported in list order, which is also the order the XML constructor rebuilds
		/// them in.
		/// </summary>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement gaElem = doc.CreateElement("GenericAdapter");
			gaElem.SetAttribute("Name", Name);
			foreach (AdapterValue value in m_values)
			{
				gaElem.AppendChild(value.Export(doc));
			}
			return gaElem;
		}
	}
}
