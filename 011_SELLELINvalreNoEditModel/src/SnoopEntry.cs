/*
 * Records traffic seen on monitored connections and describes the listeners that capture it.
 * SnoopEntry is one event (a connection, data sent or data received) with a sequence number,
 * connection id, time and payload; it round-trips through XML and renders itself as a hex dump.
 * SnoopData accumulates entries and keeps NextEntry one past the EventNum of the last entry added.
 * SnoopServerInfo pairs a listen port with a destination host and port and also round-trips
 * through XML.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
	#region structures

	public class SnoopEntry : IXMLExportable
	{
		public enum EventType { ConnectionReceived, DataSent, DataReceived };

		public int EventNum;
		public DateTime Timestamp;//	time when packet was received
		public int ConnId;//		conn id associated
		public EventType Type;
		public byte[] Data;

		/// <summary>
		/// Data stays null with this overload, which is meant for ConnectionReceived events. Export
		/// then writes an empty Data attribute.
		/// </summary>
		public SnoopEntry(EventType type, int eventNum, DateTime timestamp, int connId)
		{
			EventNum = eventNum;
			Type = type;
			Timestamp = timestamp;
			ConnId = connId;

		}

		public SnoopEntry(EventType type, int eventNum, DateTime timestamp, int connId, byte[] data)
			: this(type, eventNum, timestamp, connId)
		{
			Data = data;
		}

		/// <summary>
		/// Timestamp and the numbers are parsed with the current culture, matching Export's
		/// current-culture ToString, so files read back reliably under the same culture settings.
		/// An empty Data attribute decodes to a zero-length array, so an entry exported with null
		/// Data comes back with an empty array rather than null.
		/// </summary>
		public SnoopEntry(XmlElement elem)
		{
			EventNum = Int32.Parse(elem.GetAttribute("EventNum"));
			Timestamp = DateTime.Parse(elem.GetAttribute("Timestamp"));
			ConnId = Int32.Parse(elem.GetAttribute("ConnId"));
			Type = (EventType)Enum.Parse(typeof(EventType), elem.GetAttribute("Type"));
			Data = Convert.FromBase64String(elem.GetAttribute("Data"));
		}

		public XmlElement Export(XmlDocument doc)
		{
			XmlElement entryElem = doc.CreateElement("SnoopEntry");
			entryElem.SetAttribute("EventNum", EventNum.ToString());
			entryElem.SetAttribute("Timestamp", Timestamp.ToString());
			entryElem.SetAttribute("ConnId", ConnId.ToString());
			entryElem.SetAttribute("Type", Type.ToString());
			entryElem.SetAttribute("Data", Data == null ? String.Empty : Convert.ToBase64String(Data));
			return entryElem;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			// The "hh" format gives a 12-hour hour with no AM/PM marker.
			builder.Append("Conn: " + ConnId + " " + Type.ToString() + " at " + Timestamp.ToString("hh:mm:ss.fff") + "\n");
			switch (Type)
			{
				case EventType.DataReceived:
				case EventType.DataSent:
					byte[] dataBlock = Data;
					// Each row covers 16 bytes: hex pairs, then four spaces, then the printable
					// text. With 20 bytes, the second row has 4 hex pairs and 12 three-space pads,
					// so its text column lines up with the first row.
					for (int i = 0; i < dataBlock.Length; i += 16)
					{
						for (int j = 0; j < 16; ++j)
						{
							if ((i + j) >= dataBlock.Length)
							{
								builder.Append("   ");
							}
							else
							{
								builder.Append(dataBlock[i + j].ToString("X2")).Append(' ');
							}
						}
						builder.Append("    ");
						for (int j = 0; j < 16; ++j)
						{
							if ((i + j) >= dataBlock.Length)
							{
								break;
							}
							byte c = dataBlock[i + j];
							// Only bytes 32 through 127 print as characters; every other byte
							// shows as '.'.
							if (c > 31 && c < 128)
							{
								builder.Append((char)c);
							}
							else
							{
								builder.Append('.');
							}
						}
						builder.Append('\n');
					}
					break;
			}
			return builder.ToString();
		}
	}

	public class SnoopData
	{
		public List<SnoopEntry> SnoopEntries;
		public int NextEntry;

		public SnoopData(List<SnoopEntry> entries)
		{
			SnoopEntries = entries;
			if (entries.Count > 0)
			{
				// This assumes the list is ordered by EventNum: a last EventNum of 41 makes
				// NextEntry 42.
				NextEntry = entries[entries.Count - 1].EventNum + 1;
			}
			else
			{
				NextEntry = 0;
			}
		}

		public void AddEntries(List<SnoopEntry> entries)
		{
			// An empty list leaves both the entries and NextEntry unchanged.
			if (entries.Count > 0)
			{
				foreach (SnoopEntry se in entries)
				{
					SnoopEntries.Add(se);
				}
				// NextEntry follows the last element of the added list, not the highest EventNum
				// seen.
				NextEntry = entries[entries.Count - 1].EventNum + 1;
			}
		}
	}

	public class SnoopServerInfo : IXMLExportable
	{
		private string m_name;
		private int m_listenPort;
		private string m_destHost;
		private int m_destPort;

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public int ListenPort
		{
			get
			{
				return m_listenPort;
			}
			set
			{
				m_listenPort = value;
			}
		}

		public string DestHost
		{
			get
			{
				return m_destHost;
			}
			set
			{
				m_destHost = value;
			}
		}

		public int DestPort
		{
			get
			{
				return m_destPort;
			}
			set
			{
				m_destPort = value;
			}
		}

		public SnoopServerInfo(string name, int listenPort, string destHost, int destPort)
		{
			Name = name;
			ListenPort = listenPort;
			DestHost = destHost;
			DestPort = destPort;
		}

		public SnoopServerInfo(XmlElement elem)
		{
			Name = elem.GetAttribute("Name");
			// The ports are parsed with the current culture, matching the plain ToString calls in
			// Export.
			ListenPort = int.Parse(elem.GetAttribute("ListenPort"));
			DestHost = elem.GetAttribute("DestHost");
			DestPort = int.Parse(elem.GetAttribute("DestPort"));
		}

		public XmlElement Export(XmlDocument doc)
		{
			XmlElement ssiElem = doc.CreateElement("SnoopServerInfo");
			ssiElem.SetAttribute("Name", Name);
			ssiElem.SetAttribute("ListenPort", ListenPort.ToString());
			ssiElem.SetAttribute("DestHost", DestHost);
			ssiElem.SetAttribute("DestPort", DestPort.ToString());
			return ssiElem;
		}
	}
	#endregion //structures
}
