/*
 * Holds one configurable value of an adapter: the XML attribute it is stored under, the name of
 * the WPF control it links to, an optional property path on that control, a nullable flag and a
 * list of validation rules. The XML constructor reads underscore-prefixed attributes and treats
 * each child element as a rule. The child's element name names a ValidationRule subclass, and its
 * attributes become settings that AddValidation applies by reflection. Export writes the same
 * shape back with the original setting strings. WPFControl and Property are never persisted;
 * GenericAdapterContent fills them when it binds the value to a loaded layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Xml;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.AdapterArchitecture
{
	/// <summary>
	/// Specifies an individual value that is assigned to, validated and
	/// persisted within an Adapter object.
	/// </summary>
	public class AdapterValue : IXMLExportable
	{
		#region Struct Definitions
		/// <summary>
		/// Pairs the constructed rule with the raw name/value pairs used to configure it, so Export
		/// can write the original strings back instead of reading them from the rule object.
		/// </summary>
		private struct ValidationObject
		{
			public ValidationRule validation;
			public ObjectProperty[] properties;
		}
		#endregion
		#region IXMLExportable Members

		/// <summary>
		/// Key under which the value is read and written in the values XML; GenericAdapterContent
		/// also uses it as the control name when Control is null or empty.
		/// </summary>
		public string Attribute
		{
			get
			{
				return m_attribute;
			}
			set
			{
				m_attribute = value;
			}
		}

		/// <summary>
		/// Null when the XML has no _Control attribute, in which case the Attribute name is used to
		/// find the control.
		/// </summary>
		public string Control
		{
			get
			{
				return m_controlName;
			}
			set
			{
				m_controlName = value;
			}
		}

		/// <summary>
		/// Runtime link only; Export never writes it.
		/// </summary>
		public FrameworkElement WPFControl
		{
			get
			{
				return m_control;
			}
			set
			{
				m_control = value;
			}
		}

		/// <summary>
		/// Name of the control property to read and write; when null or empty,
		/// GenericAdapterContent falls back to Text, then Content.
		/// </summary>
		public string Path
		{
			get
			{
				return m_propertyName;
			}
			set
			{
				m_propertyName = value;
			}
		}

		public PropertyInfo Property
		{
			get
			{
				return m_property;
			}
			set
			{
				m_property = value;
			}
		}
		
		public int ValidationCount
		{
			get
			{
				return m_validations.Count;
			}
		}

		/// <summary>
		/// Rules are kept in the order they were added; an index outside 0..ValidationCount-1
		/// throws ArgumentOutOfRangeException from the list.
		/// </summary>
		public ValidationRule GetValidation(int index)
		{
			return m_validations[index].validation;
		}

		public void ClearValidations()
		{
			m_validations.Clear();
		}

		/// <summary>
		/// Tries name under each namespace in searchPaths in order and stops at the first type
		/// found. The type must derive from ValidationRule and have a public parameterless
		/// constructor, otherwise false is returned and nothing is added. Each ObjectProperty
		/// string is converted to its property's type and assigned. An unknown property name or an
		/// unconvertible type throws, and because the Add happens last, a throw leaves the list
		/// unchanged.
		/// </summary>
		public bool AddValidation(string name, params ObjectProperty[] properties)
		{
			// The assembly is resolved by name on every call; if it cannot be found, Assembly.Load
			// throws rather than returning false.
			Assembly toolsAssembly = Assembly.Load(new AssemblyName("EvriRo"));
			string[] searchPaths = { "SELLELIN.Tools", "SELLELIN.Controls", "SELLELIN.Controls.ViewPaneLibrary" };
			Type validationType = null;

			for (int i = 0; validationType == null && i < searchPaths.Length; ++i)
			{
				string path = searchPaths[i] + "." + name;
				validationType = toolsAssembly.GetType(path);
			}

			if (validationType != null && validationType.IsSubclassOf(typeof(ValidationRule)))
			{
				// An empty Type array matches only a public parameterless constructor.
				ConstructorInfo constructor = validationType.GetConstructor(new Type[] { });
				if (constructor != null)
				{
					ValidationObject validator;
					validator.validation = constructor.Invoke(null) as ValidationRule;
					foreach (ObjectProperty property in properties)
					{
						PropertyInfo fieldInfo = validationType.GetProperty(property.PropertyName);
						if (fieldInfo != null)
						{
							TypeConverter converter = TypeDescriptor.GetConverter(fieldInfo.PropertyType);
							if (converter == null)
							{
								throw new NotSupportedException(
									String.Format(CultureInfo.CurrentUICulture, 
									"No converter for the specified property type, {0}, for property {1}!",
									fieldInfo.PropertyType.Name, property.PropertyName));
							}
							else if (converter.CanConvertFrom(typeof(string)))
							{
								// ConvertFrom may throw if the string is not valid for the target
								// type, e.g. non-numeric text for an int property.
								fieldInfo.SetValue(validator.validation, converter.ConvertFrom(property.PropertyValue), null);
							}
							else
							{
								throw new NotSupportedException(
									String.Format(CultureInfo.CurrentUICulture, 
									"Can't convert from string to the specified property type, {0}, for property {1}.",
									fieldInfo.PropertyType.Name, property.PropertyName));
							}
						}
						else
						{
							throw new NotImplementedException(
								String.Format(CultureInfo.CurrentUICulture, 
								"The following property was not found: {0}.",
								property.PropertyName));
						}
					}
					// The caller's array is kept as-is so Export reproduces exactly the settings
					// that were applied.
					validator.properties = properties;
					m_validations.Add(validator);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// When true, a missing linked control in the layout is tolerated instead of raising an
		/// error.
		/// </summary>
		public bool IsNullable
		{
			get
			{
				return m_nullable;
			}
			set
			{
				m_nullable = value;
			}
		}
		#endregion
		#region Data Members

		private string m_attribute;
		private string m_controlName;
		private List<ValidationObject> m_validations = new List<ValidationObject>();
		private FrameworkElement m_control;
		private string m_propertyName;
		private PropertyInfo m_property;
		private bool m_nullable;
		#endregion

		public AdapterValue()
		{
		}

		/// <summary>
		/// A missing _Attribute yields an empty string from GetAttribute, while missing _Control
		/// and _Path become null. _Nullable goes through Boolean.Parse, which accepts "True" or
		/// "false" in any case and throws FormatException for other text. It defaults to false when
		/// absent.
		/// </summary>
		public AdapterValue(XmlElement elem)
		{
			m_attribute = elem.GetAttribute("_Attribute");

			if (elem.HasAttribute("_Control"))
				m_controlName = elem.GetAttribute("_Control");
			else
				m_controlName = null;

			if (elem.HasAttribute("_Path"))
				m_propertyName = elem.GetAttribute("_Path");
			else
				m_propertyName = null;
			if (elem.HasAttribute("_Nullable"))
				m_nullable = Boolean.Parse(elem.GetAttribute("_Nullable"));
			else
				m_nullable = false;

			// Only element children become rules; text and comment nodes are skipped. The bool
			// returned by AddValidation is not checked, so a name that resolves to no
			// ValidationRule type adds nothing.
			foreach (XmlNode child in elem.ChildNodes)
			{
				if (child is XmlElement)
				{
					List<ObjectProperty> properties = new List<ObjectProperty>();
					foreach (XmlAttribute property in child.Attributes)
					{
						properties.Add(new ObjectProperty(property.Name, property.Value));
					}
					AddValidation(child.Name, properties.ToArray());
				}
			}
		}

		/// <summary>
		/// Exports the current AdapterValue object so that it can be persisted.
		/// </summary>
		/// <param name="doc">The XmlDocument to add the AdapterValue to.</param>
		/// <returns>An XmlElement containing the AdapterValue with its validation rules.</returns>
		public XmlElement Export(XmlDocument doc)
		{
			// _Control and _Path are written only when non-empty, and _Nullable only when true,
			// mirroring the constructor's defaults so a read-then-export round trip keeps the same
			// values.
			XmlElement vElem = doc.CreateElement("AdapterValue");
			vElem.SetAttribute("_Attribute", Attribute);

			if (!String.IsNullOrEmpty(Control))
				vElem.SetAttribute("_Control", Control);
			if (!String.IsNullOrEmpty(Path))
				vElem.SetAttribute("_Path", Path);
			if (m_nullable)
				vElem.SetAttribute("_Nullable", "True");
			foreach (ValidationObject validation in m_validations)
			{
				// GetType().Name is the short class name, which AddValidation resolves again
				// through its namespace list on the next load.
				XmlElement vRule = doc.CreateElement(validation.validation.GetType().Name);
				foreach (ObjectProperty property in validation.properties)
				{
					vRule.SetAttribute(property.PropertyName, property.PropertyValue);
				}
				vElem.AppendChild(vRule);
			}
			return vElem;
		}
	}
}
