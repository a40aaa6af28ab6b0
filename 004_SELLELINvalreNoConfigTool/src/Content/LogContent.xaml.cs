/*
 * Hosts a log viewer in a pane limited to online projects and forwards nearly every operation to
 * the embedded viewer. This covers initialization, key content, XML export and import. Setting
 * Host passes the pane to the viewer too. On Loaded, the viewer is given the layout's add-pane
 * operation. An import first connects the viewer to the communication client, config and edit
 * handler, then restores its state from XML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Layout;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for LogContent.xaml
    /// </summary>
    public partial class LogContent : ConfigToolContent, IKeyContent, SELLELIN.Tools.IXMLConvertable
    {
        public LogContent()
        {
            // Online scope only, whereas the map editor in this program also allows offline
            // projects.
            this.DisplayScope = ProjectType.BF_ONLINE;
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(LogContent_Loaded);
        }

        void LogContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Supplies the layout's add-pane method, so the viewer can open further panes without
            // positioning them.
            this.log.AssignOpenPaneOperation(AppContainer.layout.AddPaneWithoutPositioning);
        }

        private ViewPane m_host;
        public ViewPane Host
        {
            get { return m_host; }
            set { this.m_host = value; this.log.Host = value; }
        }

        public void InitializeContent(LogType type, string path)
        {
            this.log.InitializeContent(AppContainer.CurAppliance.Config, AppContainer.CurAppliance.EditHandler, AppContainer.commClient, type, path);
        }

        #region IKeyContent Members

        public string[] GetKeyContent()
        {
            return this.log.GetKeyContent();
        }

        public static string[] CreateKeyContent(LogType type, string path)
        {
            return LogViewer.CreateKeyContent(type, path);
        }

        #endregion
        #region IXMLExportable Members

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            return this.log.Export(doc);
        }

        #endregion

        #region IXMLConvertable Members

        public void Import(System.Xml.XmlElement elem)
        {
            // A pane restored from XML never goes through InitializeContent, so the connection is
            // set up here before the viewer reads the element.
            this.log.InitializeConnection(AppContainer.commClient, AppContainer.CurAppliance.Config, AppContainer.CurAppliance.EditHandler);
            this.log.Import(elem);
        }

        #endregion
    }
}
