using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase {
	/// <summary>
	/// Provides basic xml and X2X specific functionality for system configuration.
	/// </summary>
	public abstract partial class ConfigObject : ICloneable, INotifyPropertyChanged, IXMLExportable {

		#region Event Handlers

		/// <summary>
		/// Used to notify other objects that a property was changed for this object.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion	// Event Handlers

		#region Helpers

		/// <summary>
		/// Invoke the PropertyChanged event.
		/// </summary>
		/// <param name="propName">Name of the property that has change, as defined via reflection.</param>
		protected void OnPropertyChanged(string propName) {
			// An exception from a handler is swallowed so the setter that raised the event still
			// completes; handlers after the throwing one in the invocation list are not called.
			if (PropertyChanged != null) {
				try { PropertyChanged(this, new PropertyChangedEventArgs(propName)); } catch (Exception) { }
			}
		}

		/// <summary>
		/// This is for debug only!  Verify that the given property exists
		/// for this class.
		/// </summary>
		/// <param name="property">The name of the property to be verified</param>
		[Conditional("DEBUG")]
		void VerifyProperty(string property) {
			// Calls to this method are removed unless DEBUG is defined, so the check costs nothing
			// in release builds.
			Type objType = GetType();
			PropertyInfo info = objType.GetProperty(property);
			if (info == null)
				throw new ArgumentException(String.Format("Property \"{0}\" does not exist in type {1}!", property, objType.Name));
		}

		#endregion	// Helpers

		/// <summary>
		/// Protected instance of the name for this config object.
		/// </summary>
		protected string m_name;

		/// <summary>
		/// Represents if the this configuration object is valid based on a configured test.
		/// <value>true if valid; false otherwise</value>
		/// </summary>
		bool isValid = true;

		/// <summary>
		/// Represents if the string is more details describing how the configuration object is invalid.
		/// </summary>
		string reasonInvalid;

		/// <summary>
		/// Gets and/or sets if the this configuration object is valid based on a configured test.
		/// <value>true if valid; false otherwise</value>
		/// </summary>
		public bool IsValid {
			get {
				return isValid;
			}
			set {
				// The event is raised only on an actual change; assigning the same value is
				// silent.
				if (isValid != value) {
					isValid = value;
					OnPropertyChanged("IsValid");
				}
			}
		}
		/// <summary>
		/// Gets and/or sets a string description of why this configuration object is invalid.
		/// </summary>
		public string ReasonInvalid {
			get {
				return reasonInvalid;
			}
			set {
				if (reasonInvalid != value) {
					reasonInvalid = value;
					OnPropertyChanged("ReasonInvalid");
				}
			}
		}

		/// <summary>
		/// Extended data attached to the configuration object.
		/// </summary>
		private object m_extData = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ConfigObject() {
		}

		/// <summary>
		/// Constructor given the name of the config object.
		/// </summary>
		/// <param name="name">The name of the configuration object.</param>
		public ConfigObject(string name) {
			// This goes through the virtual Name setter, so a derived override runs before the
			// derived constructor body has run.
			this.Name = name;
		}

		/// <summary>
		/// Constructor given an xml element.
		/// </summary>
		/// <param name="elem">Xml element node to initilize this configuration object with its
		/// XML configuration information.</param>
		public ConfigObject(IXmlElement elem) {
			// The field is set directly, bypassing the virtual Name setter, so no PropertyChanged
			// is raised and no override runs during construction.
			this.m_name = elem.GetAttribute("Name");
			string validStr = elem.GetAttribute("_Valid");
			// A missing or empty _Valid means valid. Boolean.Parse accepts only "True" or "False"
			// (any case) and throws FormatException otherwise.
			if (!String.IsNullOrEmpty(validStr)) {
				IsValid = Boolean.Parse(validStr);
			} else {
				IsValid = true;
			}
			// Set through the field, so no change event is raised while loading.
			reasonInvalid = elem.GetAttribute("ReasonInvalid");
		}

		/// <summary>
		/// Export the configuration object as a XML element given a non-default XML element name.
		/// </summary>
		/// <param name="elemName">Name of the XML element that the configuration object
		/// is to be export with.</param>
		/// <param name="doc">Parent XML document.</param>
		/// <returns>Xml element exported given the input element name.</returns>
		public virtual IXmlElement Export(string elemName, IXmlDocument doc) {
			IXmlElement elem = doc.CreateElement(elemName);

			elem.SetAttribute("Name", Name);

			// only exported when invalid, since all config objects are valid initially
			if (!IsValid) {
				// Guarded by !IsValid, so this only ever writes "False", which Boolean.Parse reads
				// back on import.
				elem.SetAttribute("_Valid", IsValid.ToString());
			}

			if (!String.IsNullOrEmpty(reasonInvalid))
				elem.SetAttribute("ReasonInvalid", reasonInvalid);

			return elem;
		}

		/// <summary>
		/// Types exported under a fixed element name override this; the base has no element name to
		/// use.
		/// </summary>
		public virtual IXmlElement Export(IXmlDocument doc) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets and/or set the name of the configuration object.
		/// </summary>
		public virtual string Name {
			get {
				return m_name;
			}
			set {
				if (value != m_name) {
					m_name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Gets and/or sets the extended data attached to the configuration object.
		/// </summary>
		public virtual object ExtendedData {
			get { return this.m_extData; }
			set {
				// != on object compares references, so assigning an equal but distinct boxed value
				// still raises the event.
				if (this.m_extData != value) {
					this.m_extData = value;
					OnPropertyChanged("ExtendedData");
				}
			}
		}

		/// <summary>
		/// Clone a new instance of the existing configuration object.
		/// </summary>
		/// <returns>Cloned configuration object.</returns>
		public virtual object Clone() {
			// The copy is shallow: it shares m_extData and the PropertyChanged handlers, so a
			// change on the clone notifies the original's subscribers.
			return this.MemberwiseClone();
		}

		/// <summary>
		/// The default string being returned of the object. Currently, this returns its name.
		/// </summary>
		/// <returns>Name of the configuration object..</returns>
		public override string ToString() {
			// Returns null when no name was given.
			return this.Name;
		}

	}
}
