/*
 * Holds the FTP profile that some setting uses. The profile is either referenced by name or kept
 * as a local object owned by these settings. When ProfileName is non-empty, Export writes only the
 * name. ResolveReferences later sets Profile to the matching entry in the config's FTPProfiles, or
 * to a new empty profile if no entry matches. MakeProfileLocal turns a referenced profile into a
 * private copy. Clone copies the profile only when it is local, so clones share a referenced
 * profile.
 */
using System;
using System.ComponentModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.EditModel
{
    public class FTPSettings : IXMLExportable, ICloneable, INotifyPropertyChanged
    {
        private string profileName;
        private FTPProfile profile;

        /// <summary>
        /// Used only by ResolveReferences to record names that matched no profile.
        /// </summary>
        private static readonly log4net.ILog systemLog = log4net.LogManager.GetLogger("SystemLog");

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public string ProfileName
        {
            get { return this.profileName; }
            set
            {
                if (this.profileName != value)
                {
                    this.profileName = value;
                    this.OnPropertyChanged("ProfileName");
                }
            }
        }

        public FTPProfile Profile
        {
            get { return this.profile; }
            set
            {
                if (this.profile != value)
                {
                    this.profile = value;
                    this.OnPropertyChanged("Profile");
                }
            }
        }

        public FTPSettings()
        {
            // The default constructor starts with a local empty profile. The name constructor
            // leaves Profile null until ResolveReferences runs.
            this.Profile = new FTPProfile();
        }

        public FTPSettings(string name)
        {
            this.profileName = name;
        }

        public FTPSettings(System.Xml.XmlElement elem)
        {
            // Three layouts are tried in order: a direct FTPProfile child element, giving a local
            // profile; a ProfileName attribute, giving a reference; or profile attributes written
            // directly on this element.
            System.Xml.XmlElement profileElem = elem.SelectSingleNode("FTPProfile") as System.Xml.XmlElement;
            if (profileElem != null)
            {
                this.Profile = new FTPProfile(profileElem);
            }
            else if (elem.HasAttribute("ProfileName")) // Old version
            {
                this.profileName = elem.GetAttribute("ProfileName");
            }
            else
            {
                this.Profile = new FTPProfile(elem);
            }
        }

        public System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement elem = doc.CreateElement("FTPSettings");

            // A name takes precedence over the object, so a resolved reference is exported as its
            // name only. With no name and a null Profile, the element is written with no
            // attributes or children.
            if (!string.IsNullOrEmpty(this.ProfileName))
            {
                elem.SetAttribute("ProfileName", this.profileName);
            }
            else if (this.Profile != null)
            {
                System.Xml.XmlElement profileElem = this.Profile.Export(doc);
                elem.AppendChild(profileElem);
            }
            return elem;
        }

        public void MakeProfileLocal()
        {
            // Does nothing for a local profile. Precondition: Profile must already be resolved,
            // because the current profile object is the one cloned.
            if (!string.IsNullOrEmpty(this.profileName))
            {
                this.profile = (FTPProfile)this.profile.Clone();
                // With the name cleared, Export and Clone treat the copied profile as local from
                // now on. Both fields are set directly, so no PropertyChanged is raised.
                this.profileName = "";
            }
        }

        #region ICloneable Members
        public object Clone()
        {
            // MemberwiseClone also copies the event's delegate field, so the clone starts with the
            // same PropertyChanged subscribers.
            FTPSettings other = (FTPSettings)this.MemberwiseClone();
            if (string.IsNullOrEmpty(this.profileName))
            {
                // Only a local profile gets its own copy; a referenced one stays shared with the
                // config's entry.
                other.profile = (FTPProfile)other.profile.Clone();
            }
            return other;
        }
        #endregion

        public void ResolveReferences(Config config)
        {
            if (!string.IsNullOrEmpty(this.profileName))
            {
                FTPProfile x;
                if (config.FTPProfiles.TryGetValue(this.profileName, out x))
                {
                    this.Profile = x;
                }
                else
                {
                    // keep a track of failed references
                    systemLog.Error("FTP settings referenced a FTP profile that did not exist: " + this.profileName);
                    // The name is kept, so Export still writes the reference, while Profile is
                    // never left null after this call when a name is set.
                    this.Profile = new FTPProfile();
                }
            }
        }
    }
}
