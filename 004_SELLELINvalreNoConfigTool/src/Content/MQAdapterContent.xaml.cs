/*
 * Holds one adapter name for a configuration pane that is shown in both offline and online
 * projects, and writes that name out to XML and reads it back. The adapter string is the pane's
 * only state: InitializeContent sets it, Import calls InitializeContent with the XML attribute,
 * and Export and GetKeyContent read it back. The edit, lock and object-export members return null
 * and store nothing.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class MQAdapterContent : ConfigToolContent, IEditableContent, IConfigToolCommand, IPaneContent, IKeyContent, IXMLConvertable, IXMLExportable
    {
        String m_adapter;

        public MQAdapterContent()
        {
            // Both project-type flags are OR-ed together, so the pane is in scope for offline and
            // online projects alike.
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The size is set in the Loaded handler, so it overrides any size given in the markup
            // each time the control loads.
            this.Width = 300;
            this.Height = 200;
        }

        /// <summary>
        /// Import calls this method, so anything added here also runs on XML import.
        /// </summary>
        public void InitializeContent(String adapter)
        {
            m_adapter = adapter;
        }

        #region IEditableContent
        ViewPane m_host;
        public ViewPane Host
        {
            get { return m_host; }
            set { m_host = value; }
        }
        bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set { m_readonly = value; }
        }

        public List<Lock> AcquireLocks()
        {
            return null;
        }

        public EditCommand ApplyChanges()
        {
            return null;
        }

        public List<Lock> ApplyChangesComplete()
        {
            return null;
        }

        public List<Lock> CancelChanges()
        {
            return null;
        }
        #endregion

        public void GetObjectFocus()
        {
            return;
        }

        #region IConfigToolCommand

        public int GetContextHelpID()
        {
            return 1;
        }
        #endregion // IConfigToolCommand

        #region IXMLExportable "structural interface"

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return null;
        }
        #endregion // IXMLExportable

        #region IKeyContent
        /// <summary>
        /// Returns a new one-element array each call, built the same way as CreateKeyContent, so
        /// the two keys compare element for element.
        /// </summary>
        public String[] GetKeyContent()
        {
            String[] keyContent = { m_adapter };
            return keyContent;
        }

        /// <summary>
        /// Builds the same key as GetKeyContent from a bare adapter name, so a caller can work out
        /// an adapter's key without creating the pane.
        /// </summary>
        public static String[] CreateKeyContent(String adapter)
        {
            String[] keyContent = { adapter };
            return keyContent;
        }
        #endregion // IKeyContent

        #region IXMLConvertable

        public override XmlElement Export(XmlDocument doc)
        {
            // Import reads the "Adapter" attribute name written here, so the two names must change
            // together.
            XmlElement res = doc.CreateElement("MQAdapterContent");
            res.SetAttribute("Adapter", m_adapter);
            return res;
        }

        public void Import(XmlElement elem)
        {
            try
            {
                // If the attribute is missing, GetNamedItem returns null and reading Value throws.
                // The catch below turns that, or any other failure, into an XmlException that
                // keeps the original as its inner exception.
                InitializeContent((String)elem.Attributes.GetNamedItem("Adapter").Value);
            }
            catch (Exception ex)
            {
                throw new System.Xml.XmlException("Unexpected XML format at MQAdapterContent.Import(XmlElement)", ex);
            }
        }
        #endregion // IXMLConvertable
    }
}
