/*
 * Points FTP-using settings at a profile either by name, meaning one kept in the configuration's
 * FTPProfiles collection, or by holding an embedded FTPProfile of its own. A non-empty ProfileName
 * selects reference mode. In that mode Export writes only the name, and ResolveReferences must be
 * called with the configuration to fill Profile from the shared collection. With an empty name the
 * profile is local: it is exported as a child element and deep-copied by Clone. MakeProfileLocal
 * turns a resolved reference into a private copy.
 */
using System;
using System.ComponentModel;
using log4net;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	public class FTPSettings:IXMLExportable, ICloneable, INotifyPropertyChanged
	{
		private readonly static ILog systemLog = LogManager.GetLogger("SystemLog");

		public event PropertyChangedEventHandler PropertyChanged;       // Fires when a UI should update bound data

		private void OnPropertyChanged(String propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		private string profileName;

		public string ProfileName 
		{
			get {return profileName;}
			set
			{
				if (profileName != value)
				{
					profileName = value;
					OnPropertyChanged("ProfileName");
				}
			}
		}

		private FTPProfile profile;

		public FTPProfile Profile 
		{
			get {return profile;}
			set
			{
				if (profile != value)
				{
					profile = value;
					OnPropertyChanged("Profile");
				}
			}
		}

		public FTPSettings()
		{
			this.Profile = new FTPProfile();
		}
		
		public FTPSettings(string name)
		{
			this.profileName = name;
		}
		
		/// <summary>
		/// Three layouts are accepted, checked in this order: a nested FTPProfile element, a
		/// ProfileName attribute (Profile left for ResolveReferences), or the profile's attributes
		/// directly on this element.
		/// </summary>
		public FTPSettings(IXmlElement elem)
		{
			IXmlElement ftpProfileElem = elem.SelectSingleNode("FTPProfile") as IXmlElement;

			if (ftpProfileElem != null)
				this.Profile=new FTPProfile(ftpProfileElem);
			else if (elem.HasAttribute("ProfileName"))
			{
				profileName = elem.GetAttribute("ProfileName");
			}
			else
				this.Profile=new FTPProfile(elem);
		}
		public IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement definitionElem = doc.CreateElement("FTPSettings");

            // The name wins, so after resolution the shared profile is not written into this
            // element.
            if (!string.IsNullOrEmpty(this.ProfileName))
            {
                definitionElem.SetAttribute("ProfileName", profileName);
            }                
            else if (this.Profile != null)
			{
				IXmlElement profileElem = this.Profile.Export(doc);
				definitionElem.AppendChild(profileElem);
			}

			return definitionElem;
		}

		/// <summary>
		/// Copies the referenced profile to become a local object if this settings
		/// object refers to a profile stored in the configentities
		/// </summary>
		public void MakeProfileLocal()
		{

			if (!string.IsNullOrEmpty(profileName))
			{
				this.profile=(FTPProfile)profile.Clone();
				this.profileName="";
			}
		}

		public object Clone()
		{
			// MemberwiseClone shares the profile reference; only a local profile is copied, so
			// clones of a reference keep pointing at the same shared object.
			FTPSettings clone=(FTPSettings)this.MemberwiseClone();

			if (string.IsNullOrEmpty(profileName))
			{
				clone.profile=(FTPProfile)clone.profile.Clone();
			}

			return clone;
		}

		public void ResolveReferences(ConfigBase cfg)
		{
			if (!string.IsNullOrEmpty(profileName))
			{
				FTPProfile referencedProfile;
				// An unknown name is logged and replaced by a fresh default profile, but the name
				// itself is kept, so Export still writes it.
				if (cfg.FTPProfiles.TryGetValue(profileName, out referencedProfile))
				{
					this.Profile=referencedProfile;
				}
				else
				{
					systemLog.Error("FTP settings referenced a FTP profile that did not exist: " + profileName);
					this.Profile=new FTPProfile();
				}

			}
		}
	}
}
