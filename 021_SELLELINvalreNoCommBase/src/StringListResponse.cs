/*
 * Returns a list of strings as a successful command response. Export writes one String child
 * element with a Value attribute per item, and the XML constructor rebuilds the list in the same
 * order.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>
	/// Generic response that conveys a list of strings
	/// </summary>
	public class StringListResponse : CommandResponse
	{
		private IList<string> strings;
		public IList<string> Strings
		{
			get
			{
				return strings;
			}
		}

		/// <summary>
		/// Stores the caller's list reference, so later changes to that list show up here.
		/// </summary>
		public StringListResponse(int cmdId, IList<string> strings)
			: base(cmdId, CommandResponse.CommandStatus.Success)
		{
			this.strings = strings;
		}

		/// <summary>
		/// Copies the array into a new List, so the response does not share it.
		/// </summary>
		public StringListResponse(int cmdId, string[] strings)
			: base(cmdId, CommandResponse.CommandStatus.Success)
		{
			this.strings = new List<string>();
			foreach (string s in strings)
				this.strings.Add(s);
		}

		public StringListResponse(IXmlElement elem)
			: base(elem)
		{
			this.strings = new List<string>();

			IXmlNodeList nl = elem.SelectNodes("String");
			foreach (IXmlElement e in nl)
			{
				strings.Add(e.GetAttribute("Value"));
			}
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "StringListResponse");

			IXmlElement item;
			foreach (string s in strings)
			{
				item = doc.CreateElement("String");
				item.SetAttribute("Value", s);
				elem.AppendChild(item);
			}

			return elem;
		}
	}
}
