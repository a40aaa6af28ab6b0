/*
 * Holds one logged event (numeric id, message text and log4net level) and converts it to and from
 * an EventEntry XML element whose three attributes carry those values. The XML constructor
 * reverses Export, reading the level back through a fixed table of names.
 */
using System;
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using log4net.Core;

namespace SELLELIN.valreNo.EditModel
{
	public class EventEntry : IXMLExportable
	{
		public static string NoEntryMessage = "All of the events have been flushed from the queue because of reset. Please examine the system log for event details.";

		public int Id { get; private set; }
		public string Message { get; private set; }
		public Level Level { get; private set; }

		public EventEntry(int id, string message, Level level)
		{
			Id = id;
			Message = message;
			Level = level;
		}

		public EventEntry(XmlElement elem)
		{
			// GetAttribute yields an empty string when Id is absent, and int.Parse rejects that
			// with a FormatException. Parsing uses the invariant culture to match Export.
			Id = int.Parse(elem.GetAttribute("Id"), CultureInfo.InvariantCulture);
			Message = elem.GetAttribute("Message");
			Level = StringToLevel(elem.GetAttribute("Level"));
		}

		// IXMLExportable members...
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("EventEntry");

			elem.SetAttribute("Id", Id.ToString(CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("Message", Message);
			elem.SetAttribute("Level", Level.ToString());

			return elem;
		}

		// Helper functions...
		private Level StringToLevel(string s)
		{
			// Only DEBUG, INFO, WARN, ERROR and FATAL map back to a level; any other text,
			// including an empty attribute, throws.
			switch (s)
			{
				case "DEBUG":
					{
						return Level.Debug;
					}
				case "INFO":
					{
						return Level.Info;
					}
				case "WARN":
					{
						return Level.Warn;
					}
				case "ERROR":
					{
						return Level.Error;
					}
				case "FATAL":
					{
						return Level.Fatal;
					}
				default:
					{
						throw new Exception("Unknown log level: " + s);
					}
			}
		}

	}
}
