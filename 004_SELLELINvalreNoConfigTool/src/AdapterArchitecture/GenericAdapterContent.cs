/*
 * Builds an editing pane from a XAML layout file and a GenericAdapter. The constructor loads the
 * layout, links each AdapterValue to a named control and one of its properties, and makes the
 * layout the pane content. LoadValues pushes attribute strings from an XML element into those
 * properties. ApplyChanges reads them back, runs each value's validation rules and saves the
 * results as attributes of an AdapterValues root. Both depend on the WPFControl and Property links
 * set by the constructor. ReadOnly enables or disables every linked control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using System.IO;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.AdapterArchitecture
{
	public class GenericAdapterContent : ConfigToolContent, IEditableContent
	{
		/// <summary>
		/// Each value's control is looked up by Control, or by Attribute when Control is empty. A
		/// missing control is an error only when the value is not nullable. With no Path, Text is
		/// tried first and then Content, so a TextBox binds to Text and a Button to Content. A
		/// found control without the chosen property throws.
		/// </summary>
		public GenericAdapterContent(string path, GenericAdapter adapter)
		{
			m_adapter = adapter;
			// The layout file's root must be a FrameworkElement so FindName can search its name
			// scope.
			FrameworkElement layout = XamlReader.Load(XmlReader.Create(path)) as FrameworkElement;
			if (layout == null)
				throw new XamlParseException("Specific Xaml object does not derive from FrameworkElement.");
			foreach (AdapterValue value in adapter.Values)
			{
				string controlName = String.IsNullOrEmpty(value.Control) ? value.Attribute : value.Control;
				value.WPFControl = layout.FindName(controlName) as FrameworkElement;
				if (!value.IsNullable && value.WPFControl == null)
					throw new XamlParseException(String.Format(CultureInfo.CurrentUICulture,
						"Linked control not found for required adapter value \"{0}.\"",
						value.Attribute));
				// A nullable value without a control stays unlinked; LoadValues, ReadOnly and
				// ApplyChanges all skip values whose WPFControl is null.
				if (value.WPFControl == null)
					continue;
				Type controlType = value.WPFControl.GetType();
				if (String.IsNullOrEmpty(value.Path))
				{
					value.Property = controlType.GetProperty("Text");
					if (value.Property == null)
						value.Property = controlType.GetProperty("Content");
				}
				else
				{
					value.Property = controlType.GetProperty(value.Path);
				}
				if (value.Property == null)
				{
					throw new XamlParseException(
						String.Format("No property found to link required adapter value \"{0}\" to.",
						value.Attribute));
				}
			}
			Content = layout;
		}

		/// <summary>
		/// Attributes missing from values leave their controls unchanged. A property whose type
		/// cannot convert from string is skipped. Text that the converter rejects throws from
		/// ConvertFrom.
		/// </summary>
		public void LoadValues(XmlElement values)
		{
			foreach (AdapterValue value in m_adapter.Values)
			{
				if (values.HasAttribute(value.Attribute) && value.WPFControl != null)
				{
					string newValue = values.GetAttribute(value.Attribute);
					if (value.Property != null)
					{
						TypeConverter converter = TypeDescriptor.GetConverter(value.Property.PropertyType);
						if (converter.CanConvertFrom(typeof(string)))
							value.Property.SetValue(value.WPFControl, converter.ConvertFrom(newValue), null);
					}
				}
			}
		}
		#region IEditableContent Members
		public bool ReadOnly
		{
			get
			{
				return m_readonly;
			}
			set
			{
				m_readonly = value;
				foreach (AdapterValue adapterValue in m_adapter.Values)
				{
					if (adapterValue.WPFControl != null && adapterValue.WPFControl != null)
						adapterValue.WPFControl.IsEnabled = !m_readonly;
				}
			}
		}

		public List<Lock> AcquireLocks()
		{
			return null;
		}

		/// <summary>
		/// Validation stops at the first failing rule, throwing a ValidationException prefixed with
		/// the field name, and the file is then not saved because Save runs after the loop. A null
		/// property value is stored as an empty string. Returns null, so no edit command is
		/// produced.
		/// </summary>
		public EditCommand ApplyChanges()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("AdapterValues");
			doc.AppendChild(root);
			foreach (AdapterValue value in m_adapter.Values)
			{
				if (value.WPFControl == null)
					continue;
				object newValue = value.Property.GetValue(value.WPFControl, null);
				for (int i = 0; i < value.ValidationCount; ++i)
				{
					ValidationResult vResult = value.GetValidation(i).Validate(newValue, CultureInfo.CurrentCulture);
					if (!vResult.IsValid)
					{
						throw new ValidationException(
							String.Format(CultureInfo.CurrentUICulture,
							"Field \"{0}\": {1}",
							value.Attribute, vResult.ErrorContent.ToString()));
					}
				}
				root.SetAttribute(value.Attribute, newValue == null ? String.Empty : newValue.ToString());
			}
			// A relative file name, so it is written to the process's current working directory
			// and replaces any existing file.
			doc.Save("outvalues.xml");
			return null;
		}

		public List<Lock> ApplyChangesComplete()
		{
			return null;
		}

		/// <summary>
		/// Cancelling closes the host pane; no values are reverted.
		/// </summary>
		public List<Lock> CancelChanges()
		{
			PaneManager.ClosePane(Host);
			return null;
		}
		#endregion

		public void GetObjectFocus()
		{
		}

		/// <summary>
		/// A fixed help ID regardless of adapter.
		/// </summary>
		public int GetContextHelpID()
		{
			return 1;
		}

		#region IPaneContent Members

		public ViewPane Host
		{
			get
			{
				return m_host;
			}
			set
			{
				m_host = value;
			}
		}

		#endregion
	 
		#region Private Data Members
		private GenericAdapter m_adapter;
		private ViewPane m_host;
		private bool m_readonly;
		#endregion
		#region IXMLExportable Members

		/// <summary>
		/// Exports the adapter definition, not the values edited in the controls.
		/// </summary>
		public XmlElement ExportEditableObject(XmlDocument newDoc)
		{
			return m_adapter.Export(newDoc);
		}

		#endregion

		#region IXMLConvertable Members

		public override XmlElement Export(XmlDocument doc)
		{
			return base.Export(doc);
		}

		public void Import(XmlElement elem)
		{
		}

		#endregion
	}
}
