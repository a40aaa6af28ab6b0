/*
 * Represents a user account as a name, a stored password hash with its salt, and lists of role and
 * permission names. These are read from and written to a User XML element with Role and Permission
 * children. Roles and Permissions start as ObservableCollection instances so UI grids can bind
 * through ObsRoles and ObsPermissions, and setting Name raises PropertyChanged. Clone builds an
 * independent copy for editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel; // Observable collections are used for GridView bindings

using System.Collections;
using System.ComponentModel;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Security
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
                // No handler is attached during construction, so the constructors set Name without
                // raising an event.
                if (null != PropertyChanged)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public ObservableCollection<string> ObsRoles
        {
            get
            {
                // Roles is readonly and initialised as an ObservableCollection, so this cast
                // always succeeds.
                return this.Roles as ObservableCollection<string>;
            }
        }

        public ObservableCollection<string> ObsPermissions
        {
            get
            {
                // Permissions is a writable field; if it is replaced with an IList that isn't an
                // ObservableCollection, the as cast yields null.
                return this.Permissions as ObservableCollection<string>;
            }
        }

        public readonly IList<string> Roles = new ObservableCollection<string>();

        public IList<string> Permissions = new ObservableCollection<string>();

        public string HashedPassword;

        public string Salt;

        /// <summary>
        /// It has no role(s), no password and no salt
        /// </summary>
        /// <param name="name"></param>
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

        public User(IXmlElement elem)
        {
            this.Name = elem.GetAttribute("Name");
            // The Password attribute holds the hashed value, and Export writes HashedPassword back
            // under the same attribute name.
            this.HashedPassword = elem.GetAttribute("Password");
            this.Salt = elem.GetAttribute("Salt");

            IXmlNodeList children = elem.SelectNodes("Role");

            foreach (IXmlElement roleElement in children)
            {
                Roles.Add(roleElement.GetAttribute("Name"));
            }

            children = elem.SelectNodes("Permission");

            foreach (IXmlElement permissionElement in children)
            {
                Permissions.Add(permissionElement.GetAttribute("Name"));
            }
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("User");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("Password", HashedPassword);
            elem.SetAttribute("Salt", Salt);

            IXmlElement roleElement;
            foreach (string role in Roles)
            {
                roleElement = doc.CreateElement("Role");
                roleElement.SetAttribute("Name", role);
                elem.AppendChild(roleElement);
            }

            IXmlElement permElement;
            foreach (string perm in Permissions)
            {
                permElement = doc.CreateElement("Permission");
                permElement.SetAttribute("Name", perm);
                elem.AppendChild(permElement);
            }

            return elem;
        }

        public object Clone()
        {
            // New collections are filled with the same strings, so adding or removing roles or
            // permissions on the clone leaves the original unchanged; event subscribers are not
            // carried over.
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
