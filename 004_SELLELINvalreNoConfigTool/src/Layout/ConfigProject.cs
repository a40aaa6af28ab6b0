using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
	/// <summary>
	/// A ConfigProject is a collection of page identifiers that are arranged in a layout by the user.
	/// </summary>
	public class ConfigProject : IXMLConvertable
	{
		#region Member Data

		string m_identifier;
		ProjectType m_type;
		/// <summary>
		/// The page lists hold XmlElement objects that may belong to another document. Export
		/// imports deep copies into the target document.
		/// </summary>
		readonly List<XmlElement> m_openedPages = new List<XmlElement>();
		readonly List<XmlElement> m_closedPages = new List<XmlElement>();
		/// <summary>
		/// Keyed by PanePage.ExtractName, so two unavailable pages with the same extracted name
		/// make Import throw on Add.
		/// </summary>
		readonly Dictionary<string, XmlElement> m_unavailablePages = new Dictionary<string, XmlElement>();

		#endregion Member Data

		#region Public Methods

		/// <summary>
		/// Creates a new layout.
		/// </summary>
		/// <param name="identifier">
		/// A unique identifier which is used as the name of the layout by end user and
		/// used as a filename on the local machine as a cached layout. For online layouts
		/// this creates the Local Project version of the layout.
		/// </param>
		/// <param name="type">What type of layout is being created (e.g. online or offline layout).</param>
		public ConfigProject(string identifier, ProjectType type)
		{
			m_identifier = identifier;
			m_type = type;
		}


		/// <summary>
		/// Creates a new online project that was downloaded from the TSA.
		/// This project is required to be the same layout as the current offline layout.
		/// </summary>
		/// <param name="identifier">
		/// A unique identifier which is used as the name of the layout by the end user and
		/// used as a filename on the local machine as a cached layout. For online layouts
		/// this creates the Local Project version of the layout.
		/// </param>
		/// <param name="type">What type of layout is being created (e.g. online or offline layout).</param>
		/// <param name="existingProject">
		/// A layout establish outside of this project, which this project is being
		/// applied to.
		/// </param>
		public ConfigProject(string identifier, ProjectType type, ConfigProject existingProject)
		{
			m_identifier = identifier;
			m_type = type;
			m_openedPages.AddRange(existingProject.m_openedPages);
			m_closedPages.AddRange(existingProject.m_closedPages);
			foreach (var pair in existingProject.m_unavailablePages) m_unavailablePages.Add(pair.Key, pair.Value);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigProject"/> class.
		/// </summary>
		/// <param name="elem">The element.</param>
		public ConfigProject(XmlElement elem)
		{
			Import(elem);
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// Gets the unique identifier of the layout, which is used as the name of the layout by the end user.
		/// </summary>
		/// <value>The identifier.</value>
		public string Identifier
		{
			get { return m_identifier; }
		}

		/// <summary>
		/// Gets the type of the project.
		/// </summary>
		/// <value>The type of the project.</value>
		public ProjectType ProjectType
		{
			get { return m_type; }
		}

		/// <summary>
		/// The list of opened pages.
		/// </summary>
		public IList<XmlElement> OpenedPages
		{
			get { return m_openedPages; }
		}

		/// <summary>
		/// A list of pages for external windows.
		/// </summary>
		public IList<XmlElement> ClosedPages
		{
			get { return m_closedPages; }
		}

		/// <summary>
		/// The list of pages that are currently unavailable to be shown. These pages
		/// are saved but cannot be currently created, typically because a
		/// dependant configuration has been loaded and does not have the form loaded.
		/// </summary>
		public Dictionary<string, XmlElement> UnavailablePages
		{
			get { return m_unavailablePages; }
		}

		#endregion Public Properties

		/// <summary>
		/// Exports its self as a configuration element.
		/// </summary>
		/// <param name="doc">The document used to create elements for export.</param>
		/// <returns>
		/// The created element that represents this object's state.
		/// </returns>
		public XmlElement Export(XmlDocument doc)
		{
			// The written layout has this shape: a Project element with Name and Type attributes,
			// then Opened and Closed children that are always written, then an Unavailable child
			// only when it is non-empty. Import reads back the same shape.
			XmlElement elem = doc.CreateElement("Project");
			elem.SetAttribute("Name", m_identifier);
			elem.SetAttribute("Type", m_type.ToString());
			var openedElem = doc.CreateElement("Opened");
			foreach (var pane in m_openedPages)
			{
				openedElem.AppendChild(doc.ImportNode(pane, true));
			}
			elem.AppendChild(openedElem);
			var closedElem = doc.CreateElement("Closed");
			foreach (var window in m_closedPages)
			{
				closedElem.AppendChild(doc.ImportNode(window, true));
			}
			elem.AppendChild(closedElem);
			if (m_unavailablePages.Count > 0)
			{
				var unavailElem = doc.CreateElement("Unavailable");
				foreach (var page in m_unavailablePages.Values)
				{
					unavailElem.AppendChild(doc.ImportNode(page, true));
				}
				elem.AppendChild(unavailElem);
			}
			return elem;
		}

		/// <summary>
		/// Imports the specified element imports this configuration element and sets the internal state of this object.
		/// </summary>
		/// <param name="elem">The ConfigurationElement.</param>
		public void Import(XmlElement elem)
		{
			m_identifier = elem.GetAttribute("Name");
			// Enum.Parse throws when Type is missing or is not a ProjectType name. Import does not
			// fall back to a default.
			m_type = (ProjectType)Enum.Parse(typeof(ProjectType), elem.GetAttribute("Type"));
			// Opened and Closed are required. SelectSingleNode returns null when either is absent,
			// and the chained SelectNodes call then throws.
			var pages = elem.SelectSingleNode("Opened").SelectNodes("PanePage");
			if (pages != null)
			{
				foreach (var node in pages)
				{
					if (node is XmlElement childElem)
					{
						// Import only appends to the lists and never clears them, so calling it on
						// an existing instance adds to the pages already there.
						m_openedPages.Add(childElem);
					}
				}
			}
			pages = elem.SelectSingleNode("Closed").SelectNodes("PanePage");
			if (pages != null)
			{
				foreach (var node in pages)
				{
					if (node is XmlElement)
					{
						m_closedPages.Add(node as XmlElement);
					}
				}
			}
			// Unavailable is optional, matching Export, which omits it when there are no
			// unavailable pages.
			var unavail = elem.SelectSingleNode("Unavailable");
			if (unavail != null)
			{
				pages = unavail.SelectNodes("PanePage");
				if (pages != null)
				{
					foreach (var node in pages)
					{
						if (node is XmlElement childElem)
						{
							m_unavailablePages.Add(PanePage.ExtractName(childElem), childElem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes the offline identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <returns></returns>
		public static string MakeOfflineIdentifier(string identifier)
		{
			// ToLower uses the current culture, so the identifier for the same name can differ
			// between machines with different culture settings.
			return identifier.ToLower();
		}

		/// <summary>
		/// Makes the online identifier.
		/// </summary>
		/// <param name="IP">The IP.</param>
		/// <param name="port">The port.</param>
		/// <returns></returns>
		public static string MakeOnlineIdentifier(string IP, int port)
		{
			// Cut out any leading zeroes to keep IDs consistent between user and service (unlike IP addresses, SELLELIN assumes a string representation MUST not have leading zeroes)
			var parts = IP.Split(new[] { '.' });
			for (var i = 0; i < parts.Length; i++)
			{
				var leadingZeroes = 0;
				while (leadingZeroes < parts[i].Length - 1 && parts[i][leadingZeroes] == '0') leadingZeroes++;
				parts[i] = parts[i].Substring(leadingZeroes);
			}
			var strippedIpBuilder = new StringBuilder();
			// The parts are joined back with dots. An IP with no dot gives one part that passes
			// through with only its zeros stripped.
			if (parts.Length > 0) strippedIpBuilder.Append(parts[0]);
			for (var i = 1; i < parts.Length; i++) strippedIpBuilder.Append("." + parts[i]);
			IP = strippedIpBuilder.ToString();

			return string.Format("{0}:{1}", IP, port);
		}

	}
}
