/*
 * Answers a snoop server listing with a Success status and one exported SnoopServerInfo element
 * per server. The element-based constructor fills the initialized collection back from those
 * elements.
 */
using System.Collections.ObjectModel;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class SnoopListServersResponse : CommandResponse
	{
		public ObservableCollection<SnoopServerInfo> servers = new ObservableCollection<SnoopServerInfo>();

		/// <summary>
		/// The caller's collection replaces the initial empty one, so later changes to either are
		/// visible through this field.
		/// </summary>
		public SnoopListServersResponse(int cmdId, ObservableCollection<SnoopServerInfo> servers) : base(cmdId, CommandStatus.Success)
		{
			this.servers = servers;
		}

		public SnoopListServersResponse(XmlElement elem) : base(elem)
		{
			// GetElementsByTagName searches all descendants, not only direct children, so nested
			// SnoopServerInfo elements would also be read.
			foreach (XmlElement snoopInfoElem in elem.GetElementsByTagName("SnoopServerInfo"))
			{
				servers.Add(new SnoopServerInfo(snoopInfoElem));
			}
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SnoopListServersResponse");

			foreach (SnoopServerInfo server in servers)
			{
				elem.AppendChild(server.Export(doc));
			}
			return elem;
		}
	}
}
