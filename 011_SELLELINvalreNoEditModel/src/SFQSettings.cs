/*
 * Holds the settings of an SFQ (a size limit in bytes, a per-message TTL in seconds, a
 * DiscardOldest flag and optional SMTP settings) and a status record of counters. Both classes
 * write their values as XML attributes and parse them back using the invariant culture.
 * SFQSettings is built from an element, its SMTPSettings is then resolved against a Config by
 * ResolveReferences, and Export writes it back. SFQStatus raises PropertyChanged from each
 * property setter. Import, CopySettings and direct writes to its public fields can change values
 * without any notification.
 */
namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Xml;
	using System.Globalization;
    using EvriRoUtils;

    /// <summary>
	/// Summary description for SFQSettings.
	/// </summary>
	public class SFQSettings : IXMLExportable, ICloneable
	{
		/// <summary>
		/// Size limit in bytes; the parameterless constructor sets 1 MB (1024 * 1024 = 1048576),
		/// and the XML constructor takes it from the FileSize attribute.
		/// </summary>
		private long fileSize; //bytes
		public long FileSize
		{
			get => fileSize;
			set => fileSize = value;
		}

		private bool discardOldest;
		public bool DiscardOldest
		{
			get => discardOldest;
			set => discardOldest = value;
		}

		/// <summary>
		/// Null unless a caller sets it or the element has an SMTPSettings child; Export and
		/// ResolveReferences both skip it when it is null.
		/// </summary>
		public SMTPSettings SMTPSettings;

		/// <summary>
		/// The 3600 initializer never lasts: the parameterless constructor replaces it with
		/// int.MaxValue, and the XML constructor replaces it with the TTL attribute.
		/// </summary>
		public int TTL = 3600; //seconds TTL (per message)

		public SFQSettings()
		{
			this.DiscardOldest = false;
			this.FileSize = 1024 * 1024; //1MB
			this.TTL = int.MaxValue;
		}

		/// <summary>
		/// Create an SFQSettings object from an XmlElement.
		/// </summary>
		/// <param name="elem"></param>
		public SFQSettings(XmlElement elem)
		{
			// Each of these attributes is required: a missing one comes back as an empty string,
			// which makes long.Parse, int.Parse or bool.Parse throw FormatException.
			FileSize = long.Parse(elem.GetAttribute("FileSize"), CultureInfo.InvariantCulture);
			TTL = int.Parse(elem.GetAttribute("TTL"), CultureInfo.InvariantCulture);
			DiscardOldest = bool.Parse(elem.GetAttribute("DiscardOldest"));

			// Only a direct child named SMTPSettings is read; a profile it names by reference
			// stays unresolved until ResolveReferences is called.
			XmlElement smtpElem = (XmlElement)elem.SelectSingleNode("SMTPSettings");
			if (smtpElem != null)
				this.SMTPSettings = new SMTPSettings(smtpElem);
		}

		/// <summary>
		/// Export an SFQSettings object to an XmlElement.
		/// </summary>
		/// <param name="doc">Document factory for the returned XmlElement</param>
		/// <returns>An XmlElement representation of this object.</returns>
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement retElem = doc.CreateElement("SFQSettings");
			retElem.SetAttribute("FileSize", this.FileSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("TTL", TTL.ToString(CultureInfo.InvariantCulture.NumberFormat));
			// bool.ToString gives "True" or "False", which bool.Parse in the XML constructor reads
			// back.
			retElem.SetAttribute("DiscardOldest", this.DiscardOldest.ToString());
			if (SMTPSettings != null)
				retElem.AppendChild(SMTPSettings.Export(doc));

			return retElem;
		}

		// compares on FileSize and TTL and DiscardOldest only, as SMTPSettings was added later - keep that in mind for updating
		public override bool Equals(object obj)
		{
			SFQSettings settingsB = (SFQSettings)obj;
			return (FileSize == settingsB.FileSize) &&
				(TTL == settingsB.TTL) &&
				(DiscardOldest == settingsB.DiscardOldest);
		}
		/// <summary>
		/// Uses the same three fields as Equals, so settings that compare equal get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return FileSize.GetHashCode() + TTL.GetHashCode() + DiscardOldest.GetHashCode();
		}

        public object Clone()
        {
            // Shallow copy: the clone shares the same SMTPSettings instance, so changing the SMTP
            // settings through one copy also changes them in the other.
            return this.MemberwiseClone();
        }

		/// <summary>
		/// Call this after building from XML, so that an SMTPSettings naming a profile gets that
		/// profile from config.
		/// </summary>
		public void ResolveReferences(Config config)
		{
			if (this.SMTPSettings != null)
				this.SMTPSettings.ResolveReferences(config);
		}
    }

	public class SFQStatus : System.ComponentModel.INotifyPropertyChanged, IXMLConvertable, IXMLExportable, ICloneable
	{
		/// <summary>
		/// Public fields: writing them directly bypasses the properties, so no PropertyChanged is
		/// raised.
		/// </summary>
		public string endpointPath;
		public uint numDropped;
		public uint numExpired;
		public int numInSFQ;
		public double percentFull;
		public int numActive;
		/// <summary>
		/// Import does not read this field, Export does not write it and CopySettings does not copy
		/// it; only Clone carries it over.
		/// </summary>
		public DateTime resetFailoverTime = DateTime.MinValue;
		private int currentEndpointIndex;
		private int currentMessageRetries;

		public SFQStatus()
		{
		}
		public SFQStatus(string endpointPath)
		{
			this.endpointPath = endpointPath;
		}
		public SFQStatus(XmlElement elem)
		{
			Import(elem);
		}
		public void Import(XmlElement elem)
		{
			EndpointPath = elem.GetAttribute("EndpointPath");
			NumDropped = uint.Parse(elem.GetAttribute("NumDropped"), CultureInfo.InvariantCulture);
			NumExpired = uint.Parse(elem.GetAttribute("NumExpired"), CultureInfo.InvariantCulture);
			NumInSFQ = int.Parse(elem.GetAttribute("NumInSFQ"), CultureInfo.InvariantCulture);
			PercentFull = double.Parse(elem.GetAttribute("PercentFull"), CultureInfo.InvariantCulture);
			CurrentEndpointIndex = int.Parse(elem.GetAttribute("CurrentEndpointIndex"), CultureInfo.InvariantCulture);
			CurrentMessageRetries = int.Parse(elem.GetAttribute("CurrentMessageRetries"), CultureInfo.InvariantCulture);
			// NumActive is optional: TryParse leaves numActive at 0 when the attribute is missing
			// or unparsable. It writes the field directly, so no PropertyChanged fires for
			// NumActive.
			int.TryParse(elem.GetAttribute("NumActive"), NumberStyles.Integer, CultureInfo.InvariantCulture, out numActive);
		}

		public XmlElement Export(XmlDocument doc)
		{
			XmlElement retElem = doc.CreateElement("SFQStatus");
			retElem.SetAttribute("EndpointPath", EndpointPath);
			retElem.SetAttribute("NumDropped", NumDropped.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("NumExpired", NumExpired.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("NumInSFQ", NumInSFQ.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("PercentFull", PercentFull.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("CurrentEndpointIndex", CurrentEndpointIndex.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("CurrentMessageRetries", CurrentMessageRetries.ToString(CultureInfo.InvariantCulture.NumberFormat));
			retElem.SetAttribute("NumActive", this.numActive.ToString(CultureInfo.InvariantCulture.NumberFormat));
			return retElem;
		}

		/// <summary>
		/// Copies each exported value through its property, so each one raises PropertyChanged. The
		/// exception is numActive, which is assigned to the field without notification;
		/// resetFailoverTime is not copied.
		/// </summary>
		public void CopySettings(SFQStatus sfqStatus)
		{
			this.EndpointPath = sfqStatus.EndpointPath;
			this.NumDropped = sfqStatus.NumDropped;
			this.NumExpired = sfqStatus.NumExpired;
			this.NumInSFQ = sfqStatus.NumInSFQ;
			this.PercentFull = sfqStatus.PercentFull;
			this.CurrentEndpointIndex = sfqStatus.CurrentEndpointIndex;
			this.CurrentMessageRetries = sfqStatus.CurrentMessageRetries;
			this.numActive = sfqStatus.numActive;
		}

		#region Properties
		public string EndpointPath
		{
			get => endpointPath;
			set
			{
				endpointPath = value;
				OnPropertyChanged();
			}
		}
		public uint NumDropped
		{
			get => numDropped;
			set
			{
				numDropped = value;
				OnPropertyChanged();
			}
		}
		public uint NumExpired
		{
			get => numExpired;
			set
			{
				numExpired = value;
				OnPropertyChanged();
			}
		}
		public int NumInSFQ
		{
			get => numInSFQ;
			set
			{
				numInSFQ = value;
				OnPropertyChanged();
			}
		}
		public int NumActive
		{
			get => numActive;
			set
			{
				numActive = value;
				OnPropertyChanged();
			}
		}
		public double PercentFull
		{
			get => percentFull;
			set
			{
				percentFull = value;
				OnPropertyChanged();
			}
		}
		public int CurrentEndpointIndex
		{
			get => currentEndpointIndex;
			set
			{
				currentEndpointIndex = value;
				OnPropertyChanged();
			}
		}
		public int CurrentMessageRetries
		{
			get => currentMessageRetries;
			set
			{
				currentMessageRetries = value;
				OnPropertyChanged();
			}
		}
		#endregion

		/// <summary>
		/// Event handler for notification of property changes.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called whenever a property of this object is changed.
		/// </summary>
		/// <param name="propName">The name of the property that changed.</param>
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
		{
			// CallerMemberName supplies the name of the calling property; the null-conditional
			// call skips raising the event when there are no subscribers.
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
		}

		/// <summary>
		/// MemberwiseClone also copies the PropertyChanged delegate, so the clone notifies the same
		/// subscribers as the original.
		/// </summary>
		public object Clone() => this.MemberwiseClone();
	}
}
