/*
 * Captures the state things start in: a mode for the whole configuration, a bit set per project
 * name, and a state per trigger path and per endpoint path. The XML constructor and Export mirror
 * each other. Export writes one StartupStates element whose ApplianceState attribute holds the
 * mode, followed by ProjectState, TriggerState and EndpointState children, and the constructor
 * reads those same names back.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// Startup State for Configuration, Projects, Triggers, and Endpoints
	/// </summary>
	public class StartupState : IXMLExportable
	{
		public Config.Mode configState;

		/// <summary>
		/// Keys are project names here and object paths in the two dictionaries below.
		/// </summary>
		public Dictionary<string, uint> projectStates = new Dictionary<string, uint>();
		public Dictionary<string, TriggerState> triggerStates = new Dictionary<string, TriggerState>();
		public Dictionary<string, EndpointState> endpointStates = new Dictionary<string, EndpointState>();

		public StartupState()
		{
		}
		public StartupState(XmlElement elem)
		{
			// Enum.Parse throws ArgumentException if the attribute is missing or is not a name of
			// Config.Mode; the same holds for the State attributes below.
			configState = (Config.Mode)Enum.Parse(typeof(Config.Mode), elem.GetAttribute("ApplianceState"));
			XmlNodeList nodeList;

			// The relative XPath selects only direct children with this name. Assigning through
			// the indexer means a repeated Name or Path keeps the last value read instead of
			// throwing.
			nodeList = elem.SelectNodes("ProjectState");
			foreach (XmlElement subNode in nodeList)
			{
				string projName = subNode.GetAttribute("Name");
				uint bits = UInt32.Parse(subNode.GetAttribute("Bits"));
				projectStates[projName] = bits;
			}

			nodeList = elem.SelectNodes("TriggerState");
			foreach (XmlElement subNode in nodeList)
			{
				string path = subNode.GetAttribute("Path");
				TriggerState trigState = (TriggerState)Enum.Parse(typeof(TriggerState), subNode.GetAttribute("State"));
				triggerStates[path] = trigState;
			}

			nodeList = elem.SelectNodes("EndpointState");
			foreach (XmlElement subNode in nodeList)
			{
				string path = subNode.GetAttribute("Path");
				EndpointState endpointState = (EndpointState)Enum.Parse(typeof(EndpointState), subNode.GetAttribute("State"));
				endpointStates[path] = endpointState;
			}
		}

		public XmlElement Export(XmlDocument doc)
		{
			// The constructor does not check the element name, so any element carrying these
			// attributes and children loads.
			XmlElement elem = doc.CreateElement("StartupStates");
			elem.SetAttribute("ApplianceState", configState.ToString());

			foreach (KeyValuePair<string, uint> entry in projectStates)
			{
				XmlElement subElem = doc.CreateElement("ProjectState");
				subElem.SetAttribute("Name", entry.Key);
				subElem.SetAttribute("Bits", entry.Value.ToString());
				elem.AppendChild(subElem);
			}
			foreach (KeyValuePair<string, TriggerState> entry in triggerStates)
			{
				XmlElement subElem = doc.CreateElement("TriggerState");
				subElem.SetAttribute("Path", entry.Key);
				subElem.SetAttribute("State", entry.Value.ToString());
				elem.AppendChild(subElem);
			}
			foreach (KeyValuePair<string, EndpointState> entry in endpointStates)
			{
				XmlElement subElem = doc.CreateElement("EndpointState");
				subElem.SetAttribute("Path", entry.Key);
				subElem.SetAttribute("State", entry.Value.ToString());
				elem.AppendChild(subElem);
			}

			return elem;
		}
	}
}
