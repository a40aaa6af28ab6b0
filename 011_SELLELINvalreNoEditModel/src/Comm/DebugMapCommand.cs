/*
 * Holds a request to debug a map, named by path, and the event that returns the result as flat
 * name-value pairs. DebugMapResultsEvent flattens a nested context dictionary into dotted keys
 * through FlattenMappingContext. It writes each pair as a Data child element and reads them back
 * into the same dictionary. Any user passes the request's permission check.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class DebugMapCommand : Command {
		public string MapPath;

		public DebugMapCommand(string mapPath) {
			MapPath = mapPath;
		}

		public DebugMapCommand(XmlElement elem) : base(elem) {
			MapPath = elem.GetAttribute("MapPath");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DebugMapCommand");
			elem.SetAttribute("MapPath", MapPath);
			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return true;
        }
	}

	public class DebugMapResultsEvent : Command {
		// path of map that the debug was run from
		public string MapPath;

		// flattened version of the context object passed to the mapping engine
		public Dictionary<string, string> Data = new Dictionary<string, string>();

		/// <summary>
		/// Expands only keys that start with F# or I#F#. Their value must be a
		/// Dictionary&lt;string, object&gt; or the cast throws, and each inner entry's key is
		/// joined to the outer key with a dot. Inner dictionaries recurse with the longer prefix;
		/// other values go through Util.ConvertToString. For {"A": 5, "F#X": {"b": 1, "c": {"d":
		/// 2}}} the keys are A, F#X.b and F#X.c.d. A dictionary under any other key is converted
		/// whole, and a repeated flattened key keeps the last value.
		/// </summary>
		public static void FlattenMappingContext(
				Dictionary<string, string> data,
				Dictionary<string, object> rawData,
				string prefix) {
			foreach (var kvp in rawData) {
				if (kvp.Key.StartsWith("F#") || kvp.Key.StartsWith("I#F#")) {
					foreach (var kvp2 in (Dictionary<string, object>)kvp.Value) {
						if (kvp2.Value is Dictionary<string, object>) {
							// the element has children, recurse
							FlattenMappingContext(data, (Dictionary<string, object>)kvp2.Value, prefix + kvp.Key + "." + kvp2.Key + ".");
						} else {
							data[prefix + kvp.Key + "." + kvp2.Key] = Util.ConvertToString(kvp2.Value);
						}
					}
				} else {
					data[prefix + kvp.Key] = Util.ConvertToString(kvp.Value);
				}
			}
		}

		public DebugMapResultsEvent(string mapPath, Dictionary<string, object> data) {
            MapPath = mapPath;
			Data = new Dictionary<string, string>();
			FlattenMappingContext(Data, data, "");
        }

		public DebugMapResultsEvent(XmlElement elem) : base(elem) {
			MapPath = elem.GetAttribute("MapPath");
			// Each Data child becomes one entry; a repeated Name keeps the last value.
			foreach (XmlElement dataElem in elem.SelectNodes("Data")) {
				Data[dataElem.GetAttribute("Name")] = dataElem.GetAttribute("Value");
			}
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DebugMapResultsEvent");
			elem.SetAttribute("MapPath", MapPath);
			foreach (string key in Data.Keys) {
				XmlElement dataElem = doc.CreateElement("Data");
				dataElem.SetAttribute("Name", key);
				dataElem.SetAttribute("Value", Data[key]);
				elem.AppendChild(dataElem);
			}
			return elem;
		}
    }
}
