/*
 * Holds toolbox state for each provider and converts it to and from XML: a Toolbox element with
 * one Provider child per entry, each carrying Name and Opened attributes and its Tool records.
 * ToolboxData keys providers by name and hands each element to ToolboxProviderData.
 */
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Toolbox;


namespace SELLELIN.ApplianceManager.Main.Toolbox
{
	public class ToolboxData
		: IXMLConvertable, IXMLExportable
	{
		public ToolboxData()
		{
			ToolboxProviders = new Dictionary<string, ToolboxProviderData>();
			return;
		}

		public IDictionary<string, ToolboxProviderData> ToolboxProviders
		{
			get;
			private set;
		}

		#region IXMLConvertable Members

		public void Import(IXmlElement elem)
		{
			// Import replaces the current contents, and a repeated Name throws from
			// Dictionary.Add.
			ToolboxProviders.Clear();
			foreach (var node in elem.SelectNodes("Provider"))
			{
				var element = (IXmlElement)node;
				var provider = new ToolboxProviderData();
				provider.Import(element);
				ToolboxProviders.Add(provider.Name, provider);
			}

			return;
		}

		#endregion

		#region IXMLExportable Members

		public IXmlElement Export(IXmlDocument doc)
		{
			var root = doc.CreateElement("Toolbox");
			foreach (var provider in ToolboxProviders)
			{
				var elem = provider.Value.Export(doc);
				root.AppendChild(elem);
			}

			return root;
		}

		#endregion
	}


	public class ToolboxProviderData
		: IXMLConvertable, IXMLExportable
	{
		public string Name
		{
			get;
			set;
		}

		public bool Opened
		{
			get;
			set;
		}

		public IList<IToolRecord> ToolData
		{
			get
			{
				return m_tools;
			}
		}

		#region IXMLConvertable Members

		public void Import(IXmlElement elem)
		{
			Name = elem.GetAttribute("Name");
			// Opened must read True or False in any case, which matches what Export writes with
			// bool's ToString.
			Opened = bool.Parse(elem.GetAttribute("Opened"));
			// Tools are appended to whatever ToolData already holds.
			foreach (var node in elem.SelectNodes("Tool"))
			{
				var tool = (IXmlElement)node;
				var record = new ToolRecord(tool);
				ToolData.Add(record);
			}

			return;
		}

		#endregion

		#region IXMLExportable Members

		public IXmlElement Export(IXmlDocument doc)
		{
			var root = doc.CreateElement("Provider");
			root.SetAttribute("Name", Name);
			root.SetAttribute("Opened", Opened.ToString());
			foreach (var tool in ToolData)
			{
				// Every record must also implement IXMLExportable, or the cast throws.
				root.AppendChild(((IXMLExportable)tool).Export(doc));
			}

			return root;
		}

		#endregion

		#region Members

		private List<IToolRecord> m_tools = new List<IToolRecord>();
		#endregion
	}
}
