/*
 * Represents one account: a name that raises PropertyChanged, lists of role and permission names,
 * and a hashed password with its salt. Both lists are created as ObservableCollection but exposed
 * as IList, and ObsRoles and ObsPermissions cast them back. The XML constructor and Export mirror
 * each other: Name, Password and Salt attributes, then Role and Permission child elements. Clone
 * copies the lists item by item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Security
{
    public class User : IXMLExportable, INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // Raised on every assignment, including one that leaves the value unchanged.
                if (null != PropertyChanged)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public ObservableCollection<string> ObsRoles
        {
            // Roles is readonly and always an ObservableCollection, so this cast never yields
            // null.
            get { return this.Roles as ObservableCollection<string>; }
        }

        public ObservableCollection<string> ObsPermissions
        {
            // Permissions can be reassigned, so this yields null if it is replaced by a list of
            // another type.
            get { return this.Permissions as ObservableCollection<string>; }
        }

        public readonly IList<string> Roles = new ObservableCollection<string>();

        public IList<string> Permissions = new ObservableCollection<string>();

        public string HashedPassword;

        public string Salt;

        /// <summary>
        /// It has no role(s), no password and no salt
        /// </summary>
        public User(string name)
        {
            this.Name = name;
        }

        public User(string name, string hashedPass, string salt)
        {
            this.Name = name;
            this.HashedPassword = hashedPass;
            this.Salt = salt;
        }

        public User(XmlElement elem)
        {
            // GetAttribute returns an empty string for a missing attribute, so HashedPassword and
            // Salt become empty rather than null.
            this.Name = elem.GetAttribute("Name");
            this.HashedPassword = elem.GetAttribute("Password");
            this.Salt = elem.GetAttribute("Salt");

            foreach (XmlElement roleElement in elem.SelectNodes("Role"))
            {
                Roles.Add(roleElement.GetAttribute("Name"));
            }

            foreach (XmlElement permissionElement in elem.SelectNodes("Permission"))
            {
                Permissions.Add(permissionElement.GetAttribute("Name"));
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("User");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("Password", HashedPassword);
            elem.SetAttribute("Salt", Salt);

            // Role and permission names are written in list order, the order the XML constructor
            // reads them back.
            foreach (string role in Roles)
            {
                XmlElement roleElement = doc.CreateElement("Role");
                roleElement.SetAttribute("Name", role);
                elem.AppendChild(roleElement);
            }

            foreach (string perm in Permissions)
            {
                XmlElement permElement = doc.CreateElement("Permission");
                permElement.SetAttribute("Name", perm);
                elem.AppendChild(permElement);
            }

            return elem;
        }

        public object Clone()
        {
            // Strings are immutable and each list is filled anew, so editing the clone's lists
            // leaves the original's untouched. The new object starts with no PropertyChanged
            // subscribers.
            User result = new User(Name, HashedPassword, Salt);
            foreach (string role in Roles)
            {
                result.Roles.Add(role);
            }
            foreach (string perm in Permissions)
            {
                result.Permissions.Add(perm);
            }
            return result;
        }
    }
}
