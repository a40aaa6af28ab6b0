/*
 * Settings objects for a configuration that round-trip through XML: each has a constructor that
 * reads an XmlElement and an Export that writes the matching element. FailoverSettings holds a
 * retry count, an ordered list of endpoint paths and a reset time, and supports value equality and
 * deep cloning. FtpSettings either names a shared FtpProfile, which ResolveReferences later fills
 * in from the config's profile table, or owns an inline profile; Export writes whichever form
 * applies. FtpProfile is a ConfigObject whose host, port, user, password and folder raise change
 * notifications, and GeneralInfo carries three free-text fields.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
	public class FailoverSettings : System.ICloneable, IXMLExportable
	{
		private int numRetries;
		private ObservableCollection<string> endpointList = new ObservableCollection<string>();
		private int resetTime;

		public int NumRetries { get { return numRetries; } set { numRetries = value; } }
		public ObservableCollection<string> EndpointList { get { return endpointList; } }
		public int ResetTime { get { return resetTime; } set { resetTime = value; } }

		/// <summary>
		/// The collection passed in is stored as is, not copied, so later changes made through
		/// either reference show in both. ResetTime starts at -1, the same value the XML
		/// constructor uses for an absent reset time.
		/// </summary>
		public FailoverSettings(int numRetries, ObservableCollection<string> endpointList)
		{
			NumRetries = numRetries;
			this.endpointList = endpointList;
			resetTime = -1;
		}

		public FailoverSettings(XmlElement elem)
		{
			NumRetries = int.Parse(elem.GetAttribute("NumRetries"), System.Globalization.CultureInfo.InvariantCulture);

			foreach (XmlElement f in elem.SelectNodes("FailoverEndpoint"))
				endpointList.Add(f.GetAttribute("Path"));

			string resetTimeStr = elem.GetAttribute("ResetTime");
			// An absent or empty ResetTime attribute maps to -1. A present value is parsed with
			// the invariant culture, falling back to the current culture for older files.
			if (!String.IsNullOrEmpty(resetTimeStr))
				resetTime = int.TryParse(resetTimeStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out resetTime) ? resetTime : int.Parse(resetTimeStr);
			else
				resetTime = -1;
		}

		public XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("FailoverSettings");

			elem.SetAttribute("NumRetries", NumRetries.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			// ResetTime is always written, so -1 round-trips as a present attribute that parses
			// back to -1.
			elem.SetAttribute("ResetTime", resetTime.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

			foreach (string s in endpointList)
			{
				XmlElement endpoint = doc.CreateElement("FailoverEndpoint");
				endpoint.SetAttribute("Path", s);
				elem.AppendChild(endpoint);
			}

			return elem;
		}

		public override bool Equals(object obj)
		{
			// Any argument that is not FailoverSettings, including null, compares unequal.
			FailoverSettings other = obj as FailoverSettings;
			if (other == null)
				return false;
			if (NumRetries != other.NumRetries)
				return false;
			if (resetTime != other.resetTime)
				return false;
			if (endpointList.Count != other.endpointList.Count)
				return false;
			for (int i = 0; i < endpointList.Count; i++)
			{
				if (endpointList[i] != other.endpointList[i])
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Sums the hashes of every field Equals compares. A sum ignores order, but objects
			// that Equals accepts hold the same values and so still produce the same hash.
			int result = NumRetries.GetHashCode() + resetTime.GetHashCode();
			foreach (string v in endpointList)
				result += v.GetHashCode();
			return result;
		}

		public object Clone()
		{
			FailoverSettings clone = this.MemberwiseClone() as FailoverSettings;
			// MemberwiseClone would share the endpoint list, so the clone gets a new list holding
			// the same strings.
			clone.endpointList = new ObservableCollection<string>();
			for (int i = 0; i < endpointList.Count; i++)
				clone.endpointList.Add(endpointList[i]);
			return clone;
		}
	}

	public class FtpSettings : IXMLExportable, ICloneable, System.ComponentModel.INotifyPropertyChanged
	{
		private static readonly log4net.ILog SystemLog = log4net.LogManager.GetLogger("SystemLog");
		
		private string _profileName;
		private FtpProfile _profile;

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		public string ProfileName
		{
			get { return _profileName; }
			set
			{
				if (_profileName != value)
				{
					_profileName = value;
					OnPropertyChanged();
				}
			}
		}

		public FtpProfile Profile
		{
			get { return _profile; }
			set
			{
				if (_profile != value)
				{
					_profile = value;
					OnPropertyChanged();
				}
			}
		}

		public FtpSettings()
		{
			Profile = new FtpProfile();
		}

		public FtpSettings(string name)
		{
			_profileName = name;
		}

		/// <summary>
		/// Three layouts are accepted. A child FTPProfile element gives an inline profile. A
		/// ProfileName attribute gives only a name and leaves Profile null until ResolveReferences
		/// runs. Otherwise the profile attributes are read from this element itself.
		/// </summary>
		public FtpSettings(XmlElement elem)
		{
			XmlElement profileElem = elem.SelectSingleNode("FTPProfile") as XmlElement;
			if (profileElem != null)
				Profile = new FtpProfile(profileElem);
			else if (elem.HasAttribute("ProfileName"))
				_profileName = elem.GetAttribute("ProfileName");
			else
				Profile = new FtpProfile(elem);
		}

		// IXMLExportable...
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("FTPSettings");

			// A non-empty name takes priority, so a resolved shared profile is written as a
			// reference only and its contents are not written here.
			if (!String.IsNullOrEmpty(ProfileName))
				elem.SetAttribute("ProfileName", _profileName);
			else if (Profile != null)
			{
				XmlElement profileElem = Profile.Export(doc);
				elem.AppendChild(profileElem);
			}

			return elem;
		}

		/// <summary>
		/// Replaces the shared profile with a private copy and clears the name, so later edits and
		/// Export affect only this setting. _profile must already be set, for example by
		/// ResolveReferences, because Clone is called on it.
		/// </summary>
		public void MakeProfileLocal()
		{
			if (!String.IsNullOrEmpty(_profileName))
			{
				_profile = (FtpProfile)_profile.Clone();
				_profileName = "";
			}
		}

		public object Clone()
		{
			FtpSettings clone = (FtpSettings)this.MemberwiseClone();
			// A named profile stays shared between the original and the clone; only an inline
			// profile is deep-copied.
			if (String.IsNullOrEmpty(_profileName))
				clone._profile = (FtpProfile)clone._profile.Clone();

			return clone;
		}

		public void ResolveReferences(Config config)
		{
			if (!String.IsNullOrEmpty(_profileName))
			{
				FtpProfile profile;
				if (config.FTPProfiles.TryGetValue(_profileName, out profile))
					Profile = profile;
				else
				{
					SystemLog.Error("FTP settings referenced a FTP profile that did not exist: " + _profileName);
					Profile = new FtpProfile();
				}
			}
		}
	}

	public class FtpProfile : ConfigObject
	{
		private string _host;
		/// <summary>
		/// Profiles built in code start with port 21, an empty password and folder "/"; the XML
		/// constructor sets all five properties from attributes.
		/// </summary>
		private int _port = 21;
		private string _user;
		private string _password = "";
		private string _folder = "/";

		public string Host
		{
			get { return _host; }
			set
			{
				if (_host != value)
				{
					_host = value;
					OnPropertyChanged("Host");
				}
			}
		}

		public int Port
		{
			get { return _port; }
			set
			{
				if (_port != value)
				{
					_port = value;
					OnPropertyChanged("Port");
				}
			}
		}

		public string User
		{
			get { return _user; }
			set
			{
				if (_user != value)
				{
					_user = value;
					OnPropertyChanged("User");
				}
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (_password != value)
				{
					_password = value;
					OnPropertyChanged("Password");
				}
			}
		}

		public string Folder
		{
			get { return _folder; }
			set
			{
				if (_folder != value)
				{
					_folder = value;
					OnPropertyChanged("Folder");
				}
			}
		}

		public FtpProfile() : base() { }

		public FtpProfile(string name)
		{
			Name = name;
		}

		public FtpProfile(XmlElement elem)
			: base(elem)
		{
			Host = elem.GetAttribute("Host");
			// Uses the invariant culture like Export; an absent Port attribute gives an empty
			// string, and int.Parse throws on it.
			Port = int.Parse(elem.GetAttribute("Port"), CultureInfo.InvariantCulture);
			User = elem.GetAttribute("User");
			// The stored attribute passes through Util.PasswordFromBase64 here and
			// Util.PasswordToBase64 in Export, so the two must stay paired for files to
			// round-trip.
			Password = Util.PasswordFromBase64(elem.GetAttribute("Password"));
			Folder = elem.GetAttribute("Folder");
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export("FTPProfile", doc);
			elem.SetAttribute("Host", Host);
			elem.SetAttribute("Port", Port.ToString(CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("User", User);
			elem.SetAttribute("Password", Util.PasswordToBase64(Password));
			elem.SetAttribute("Folder", Folder);
			return elem;
		}

		public void CopySettings(FtpProfile other)
		{
			Name = other.Name;
			// Host through Folder go through their setters, so only those whose value actually
			// differs raise a change notification.
			Host = other.Host;
			Port = other.Port;
			User = other.User;
			Password = other.Password;
			Folder = other.Folder;
		}
	}

	public class GeneralInfo : IXMLExportable
	{
		public string Description;
		public string Location;
		public string Contact;

		public GeneralInfo()
		{
		}

		public GeneralInfo(XmlElement elem)
		{
			Description = elem.GetAttribute("Description");
			Location = elem.GetAttribute("Location");
			Contact = elem.GetAttribute("Contact");
		}
		
		// IXMLExportable members...
		public XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = doc.CreateElement("GeneralInfo");

			elem.SetAttribute("Description", Description);
			elem.SetAttribute("Location", Location);
			elem.SetAttribute("Contact", Contact);

			return elem;
		}
	}
}
