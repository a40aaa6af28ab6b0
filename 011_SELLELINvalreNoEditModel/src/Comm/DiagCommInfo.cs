using System;
using System.Linq;
using System.Globalization;
using System.Xml;

// this file contains various classes that inherit from DiagCommInfo.
// These classes represent the possible sets of parameters for each diagnostic command.

namespace SELLELIN.valreNo.EditModel.Comm
{
	/// <summary>
	/// An abstract class that represents a diagnostic command and its corresponding parameters.
	/// </summary>
	public abstract class DiagCommandInfo : SELLELIN.Tools.IXMLExportable
	{
		private string host;
		
		//Used to determine how to send a command
		public readonly TimeSpan LongTime = TimeSpan.FromSeconds(15); // diagnostic commands that are expected
																	  // to take longer won't return until they
																	  // actually finish
		private int timeout = 4000; //same as in DiagCommandInfoDialog.GetCommandInfo()
		
		/// <summary>
		/// Used to determine if the diagnostic command will be performed on a single computer or
		/// continuously on the group of dipslays designated by a highlight color.
		/// </summary>
		public string Host
		{
			get { return host; }
			set { host = value; }
		}
		
		/// <summary>
		/// A diagnostic command can implement this abstract property to help the driver determine
		/// how to sort it when sending commands.
		/// </summary>
		public abstract bool LongOperation { get; }
		
		/// <summary>
		/// The timeout that is sent in the diagnostic command to limit how long the 
		/// command will attempt to run.
		/// </summary>
		public int Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}
		
		//Used when a diagnostic command is sent to Phoenix
		public abstract string GetCommand();
		
		/// <summary>
		/// Returns the text placed after GetCommand() on the command line, built from the
		/// subclass's own properties.
		/// </summary>
		public abstract string GetArgs();

		/// <summary>
		/// Does not do anything.
		/// </summary>
		/// <param name="doc">The XmlDocument that will contain the sterilization</param>
		/// <returns>An empty Xml node.</returns>
		public virtual XmlElement Export(XmlDocument doc)
		{
			//WARNING: Will not work unless this is changed in child class
			return doc.CreateElement("CmdInfo");
		}
		/// <summary>
		/// Returns a specific inherited type of diagnostic command info
		/// based on the passed in serialized Xml node.
		/// </summary>
		/// <param name="elem">An XmlNode that contains all the relevant data to reconstruct
		/// the requested type of DiagCommandInfo.</param>
		/// <returns>The appropriate inherited type of DiagCommandInfo.</returns>
		public static DiagCommandInfo CreateInfo(XmlElement elem)
		{
			// This must match the Type value each subclass's Export writes. A new subclass needs
			// its own case here, or reading its saved XML throws.
			string type = elem.GetAttribute("Type");
			switch (type)
			{
				case "Ping":
					return new PingCommandInfo(elem);
				case "Tracert":
					return new TracertCommandInfo(elem);
                case "PathPing":
                    return new PathPingCommandInfo(elem);
				case "CWBPing":
					return new CWBPingCommandInfo(elem);
				case "IPConfig":
					return new IPConfigCommandInfo(elem);
				default:
					// A missing Type attribute reads as an empty string and ends here too. Callers
					// get an exception, never null.
					throw new Exception("Unknown CmdInfo type: " + type);
			}
		}
	}
	
	/// <summary>
	/// A class that represents the information for a command-line Ping.
	/// </summary>
	public class PingCommandInfo : DiagCommandInfo
	{
		/// <summary>
		/// Default of 4 messages.
		/// </summary>
		private int numMessages = 4;
		public int NumMessages
		{
			get { return numMessages; }
			set { numMessages = value; }
		}
		
		public override bool LongOperation
		{
			// Worst case, every echo waits the full Timeout. With the defaults, 4 × 4000 = 16000
			// ms, which exceeds 15000, so a default ping counts as long. With 3 messages it is
			// 12000 ms and counts as short.
			get { return (NumMessages*Timeout > LongTime.TotalMilliseconds); }
		}
		
		public PingCommandInfo()
			: base()
		{
		}
		
		/// <summary>
		/// Sets every parameter explicitly, so the base class's 4000 ms default is overwritten.
		/// </summary>
		public PingCommandInfo(string host, int numMessages, int timeout)
			: base()
		{
			Host = host;
			NumMessages = numMessages;
			Timeout = timeout;
		}

		/// <summary>
		/// Constructs a PingCommandInfo from an XmlNode.
		/// </summary>
		/// <param name="elem">An XmlNode containing the serialized information about a Ping command.</param>
		public PingCommandInfo(XmlElement elem)
		{
			Host = elem.GetAttribute("Host");
			// int.Parse throws on a missing attribute (empty string). The invariant culture
			// matches the format Export writes.
			NumMessages = int.Parse(elem.GetAttribute("NumMessages"), CultureInfo.InvariantCulture);
			Timeout = int.Parse(elem.GetAttribute("Timeout"), CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Serializes the set of parameters for a Ping command.
		/// </summary>
		/// <param name="doc">The XmlDocument that will contain the element.</param>
		/// <returns>An XmlElement that contains the serialized parameters for a Ping command.</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			// The base class creates the empty CmdInfo element, and every attribute is added here.
			XmlElement result = base.Export(doc);
			result.SetAttribute("Type", "Ping");
			result.SetAttribute("Host", Host);
			result.SetAttribute("NumMessages", NumMessages.ToString(CultureInfo.InvariantCulture.NumberFormat));
			result.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));

			return result;
		}
		
		public override string GetCommand()
		{
			return "ping";
		}
		
		public override string GetArgs()
		{
			// Host goes last and unquoted. Example: 4 messages, 4000 ms and host h give "-n 4 -w
			// 4000 h".
			return "-n " + NumMessages + " -w " + Timeout + " " + Host;
		}
	}

	/// <summary>
	/// A class that represents the information for a command-line Tracert.
	/// </summary>
	public class TracertCommandInfo : DiagCommandInfo
	{
		private bool resolveNames = true;
		public bool ResolveNames
		{
			get { return resolveNames; }
			set { resolveNames = value; }
		}

		private int maxHops = 30;
		public int MaxHops
		{
			get { return maxHops; }
			set { maxHops = value; }
		}

		public override bool LongOperation
		{
			get
			{
				// Same worst-case estimate as ping, per hop. With the defaults, 30 × 4000 = 120000
				// ms, so a default tracert is long. With 30 hops, any timeout above 500 ms makes
				// it long.
				return (MaxHops * Timeout > LongTime.TotalMilliseconds);
			}
		}

		public TracertCommandInfo()
			: base()
		{
		}

		public TracertCommandInfo(string host, bool resolveNames,
			int maxHops, int timeout)
			: base()
		{
			Host = host;
			ResolveNames = resolveNames;
			MaxHops = maxHops;
			Timeout = timeout;
		}

		/// <summary>
		/// Constructs a TracertCommandInfo from an XmlNode.
		/// </summary>
		/// <param name="elem">An XmlNode containing the serialized 
		/// information about a Tracert command.</param>
		public TracertCommandInfo(XmlElement elem)
		{
			Host = elem.GetAttribute("Host");
			// bool.Parse reads the "True"/"False" text that Export writes. It throws if the
			// attribute is missing.
			ResolveNames = bool.Parse(elem.GetAttribute("ResolveNames"));
			MaxHops = int.Parse(elem.GetAttribute("MaxHops"), CultureInfo.InvariantCulture);
			Timeout = int.Parse(elem.GetAttribute("Timeout"), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Serializes the set of parameters for a Tracert command.
		/// </summary>
		/// <param name="doc">The XmlDocument that will contain the element.</param>
		/// <returns>An XmlElement that contains the serialized parameters for a Tracert command.</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement result = base.Export(doc);
			result.SetAttribute("Type", "Tracert");
			result.SetAttribute("Host", Host);
			result.SetAttribute("ResolveNames", ResolveNames.ToString());
			result.SetAttribute("MaxHops", MaxHops.ToString(CultureInfo.InvariantCulture.NumberFormat));
			result.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));

			return result;
		}

		public override string GetCommand()
		{
			return "tracert";
		}

		public override string GetArgs()
		{
			string result = "";
			if (!ResolveNames)
			{
				// -d appears only when names are not resolved. Its trailing space separates it
				// from -h.
				result += "-d ";
			}
			// Example: "-d -h 30 -w 4000 host".
			result += "-h " + MaxHops + " -w " + Timeout + " " + Host;
			return result;
		}
	}

	/// <summary>
	/// A class that represents the information for a command-line PathPing.
	/// </summary>
	public class PathPingCommandInfo : DiagCommandInfo
	{
		private bool resolveNames = true;
		public bool ResolveNames
		{
			get { return resolveNames; }
			set { resolveNames = value; }
		}

		private int maxHops = 30;
		public int MaxHops
		{
			get { return maxHops; }
			set { maxHops = value; }
		}

		private int numQueries = 100;
		public int NumQueries
		{
			get { return numQueries; }
			set { numQueries = value;  }
		}

		private int period = 250;
		public int Period
		{
			get { return period; }
			set { period = value; }
		}
		

		public override bool LongOperation
		{
			// Always sorted as long, whatever the parameters.
			get { return true; }
		}

		public PathPingCommandInfo()
			: base()
		{
			// Only the parameterless constructor uses 3000 ms. The other constructors set Timeout
			// themselves.
			this.Timeout = 3 * 1000;
		}

		public PathPingCommandInfo(string host, bool resolveNames,
			int maxHops, int timeout, int period, int numQueries)
			: base()
		{
			Host = host;
			ResolveNames = resolveNames;
			MaxHops = maxHops;
			Timeout = timeout;
			Period = period;
			NumQueries = numQueries;
		}

		/// <summary>
		/// Constructs a PathPingCommandInfo from an XmlNode.
		/// </summary>
		/// <param name="elem">An XmlNode containing the serialized 
		/// information about a PathPing command.</param>
		public PathPingCommandInfo(XmlElement elem)
		{
			Host = elem.GetAttribute("Host");
			ResolveNames = bool.Parse(elem.GetAttribute("ResolveNames"));
			MaxHops = int.Parse(elem.GetAttribute("MaxHops"), CultureInfo.InvariantCulture);
			Timeout = int.Parse(elem.GetAttribute("Timeout"), CultureInfo.InvariantCulture);
			Period = int.Parse(elem.GetAttribute("Period"), CultureInfo.InvariantCulture);
			NumQueries = int.Parse(elem.GetAttribute("NumQueries"), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Serializes the set of parameters for a PathPing command.
		/// </summary>
		/// <param name="doc">The XmlDocument that will contain the element.</param>
		/// <returns>An XmlElement that contains the serialized parameters for a PathPing command.</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement result = base.Export(doc);
			result.SetAttribute("Type", "PathPing");
			result.SetAttribute("Host", Host);
			result.SetAttribute("ResolveNames", ResolveNames.ToString());
			result.SetAttribute("MaxHops", MaxHops.ToString(CultureInfo.InvariantCulture.NumberFormat));
			result.SetAttribute("Timeout", Timeout.ToString(CultureInfo.InvariantCulture.NumberFormat));
			result.SetAttribute("Period", Period.ToString(CultureInfo.InvariantCulture.NumberFormat));
			result.SetAttribute("NumQueries", NumQueries.ToString(CultureInfo.InvariantCulture.NumberFormat));

			return result;
		}

		public override string GetCommand()
		{
			return "pathping";
		}

		public override string GetArgs()
		{
			// Example: "-h 30 -n -p 250 -q 100 -w 3000 host". -n appears only when names are not
			// resolved.
			string result = "-h " + MaxHops;
			if (!ResolveNames)
			{
				result += " -n";
			}
			result += " -p " + Period + " -q " + NumQueries + " -w " + Timeout + " " + Host;
			return result;
		}
	}

	/// <summary>
	/// A class that represents the information for the CWBPing utility.
	/// </summary>
	public class CWBPingCommandInfo : DiagCommandInfo
	{
		private string args;

		/// <summary>
		/// Gets or sets the arguments that appear after the utility name.
		/// </summary>
		public string Args
		{
			get { return args; }
			set { args = value; }
		}
		
		public override bool LongOperation
		{
			// Never sorted as long, whatever the arguments.
			get { return false; }
		}

		public CWBPingCommandInfo()
		{
		}

		/// <summary>
		/// Creates an instance of the CWBPing info.
		/// </summary>
		/// <param name="args">The arguments that come after "cwbping" on the command line.</param> 
		public CWBPingCommandInfo(string args)
		{
			// Stored as given and returned unchanged by GetArgs. It stays null when the
			// parameterless constructor is used.
			this.args = args;
		}

		/// <summary>
		/// Constructs a CWBPingCommandInfo from the information in the given XmlElement.
		/// </summary>
		/// <param name="elem">An XmlElement containing the serialized 
		/// information about a CWBPing command.</param>
		public CWBPingCommandInfo(XmlElement elem)
		{
			// A missing attribute yields an empty string, not null.
			args = elem.GetAttribute("Args");
		}

		/// <summary>
		/// Serializes the parameters for a CWBPing command.
		/// </summary>
		/// <param name="doc">The XmlDocument that will contain the element</param>
		/// <returns>An XML element that contains the serialized parameters for a CWBPing command.</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement result = base.Export(doc);
			result.SetAttribute("Type", "CWBPing");
			// The whole argument string round-trips through one attribute.
			result.SetAttribute("Args", args);

			return result;
		}

		public override string GetCommand()
		{
			return "cwbping";
		}

		public override string GetArgs()
		{
			return args;
		}
	}
	
	/// <summary>
	/// A class that represents the information for an IPConfig command.
	/// </summary>
	public class IPConfigCommandInfo : DiagCommandInfo
	{
		private string args;

		/// <summary>
		/// Gets or sets the arguments that appear after the utility name.
		/// </summary>
		public string Args
		{
			get { return args; }
			set { args = value; }
		}
		
		public override bool LongOperation
		{
			// Never sorted as long, whatever the arguments.
			get { return false; }
		}

		public IPConfigCommandInfo()
		{
		}

		/// <summary>
		/// Creates an instance of the IPConfig info.
		/// </summary>
		/// <param name="args">The arguments that come after "IPConfig" on the command line.</param> 
		public IPConfigCommandInfo(string args)
		{
			// Stored as given and returned unchanged by GetArgs.
			this.args = args;
		}

		/// <summary>
		/// Constructs an IPConfigCommandInfo from the information in the given XmlElement.
		/// </summary>
		/// <param name="elem">An XmlElement containing the serialized 
		/// information about an IPConfig command.</param>
		public IPConfigCommandInfo(XmlElement elem)
		{
			// A missing attribute yields an empty string, not null.
			args = elem.GetAttribute("Args");
		}

		/// <summary>
		/// Serializes the parameters for an IPConfig command.
		/// </summary>
		/// <param name="doc">The XmlDocument that will contain the element</param>
		/// <returns>An XML element that contains the serialized parameters for an IPConfig command.</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement result = base.Export(doc);
			result.SetAttribute("Type", "IPConfig");
			result.SetAttribute("Args", args);

			return result;
		}

		public override string GetCommand()
		{
			return "ipconfig";
		}

		public override string GetArgs()
		{
			return args;
		}
	}
}
