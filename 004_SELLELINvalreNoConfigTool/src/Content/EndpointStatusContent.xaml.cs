using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// EndpointStatusContent.xaml.cs : Code Behind for EndpointStatusContent.xaml.  This class displays the
    ///         status information for a single endpoint.
    ///         
    ///         This content page is a pane that will live in any layout, so it must handle serialization (import and export).
    /// </summary>
    public partial class EndpointStatusContent : ConfigToolContent, IXMLConvertable, IKeyContent, IPaneContent
    {
        Endpoint m_endpoint;
        bool m_polling;                 // Indicates if we're listening for events
        private ViewPane m_host;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public EndpointStatusContent()
            : base()
        {
            DisplayScope = ProjectType.BF_ONLINE;

            InitializeComponent();
        }

        private void ConfigToolContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Enable/disable buttons
            bool bHasPermission = AppContainer.CheckPermission(ProjectPermission.RUN);
            this.ResetStats.IsEnabled = bHasPermission;
            this.FlushQueue.IsEnabled = bHasPermission;
            this.ResetFailover.IsEnabled = bHasPermission;

            // Loaded runs on every re-show; m_polling keeps a second StartEndpointUpdate from
            // being registered while one is active.
            if ((m_endpoint != null) && (m_polling == false) && (AppContainer.onlineCommandHandler != null))
            {
                // Status is fetched once immediately so the pane does not wait a full poll period
                // for its first values.
                AppContainer.onlineCommandHandler.GetEndpointStatus(m_endpoint.Path, this.Dispatcher);
                AppContainer.onlineCommandHandler.StartEndpointUpdate(m_endpoint, AppContainer.pollPeriod, this.Dispatcher);
                m_polling = true;
            }

            this.ResetStats.Focus();
        }

        private void ConfigToolContent_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_endpoint != null)
            {
                // The handler is detached on unload but reattached only in InitializeContent, so
                // after a reload title updates stop until the content is initialized again.
                m_endpoint.PropertyChanged -= endpoint_PropertyChanged;
            }
            if (m_polling == true)
            {
                if (AppContainer.onlineCommandHandler != null)
                {
                    // Unloaded clears m_polling so the next Loaded restarts polling for the same
                    // endpoint.
                    AppContainer.onlineCommandHandler.StopUpdate(m_endpoint);
                }
                m_polling = false;
            }
        }


            
        /// <summary>
        /// Initializes the Endpoint Editor based on the information provided.
        /// Parameter:
        ///     endpoint = Endpoint information to be shopwn in the Endpoint Status page.
        /// </summary>
        public void InitializeContent(Endpoint endpoint)
        {
            m_endpoint = endpoint;
            this.DataContext = m_endpoint;

            // When polling is already active the endpoint and DataContext still change, but
            // polling and the Name subscription stay on the old endpoint.
            if ((m_endpoint != null) && (!m_polling))
            {
                // this code only gets called when this is the first time thru.
                m_endpoint.PropertyChanged += endpoint_PropertyChanged;
                if (AppContainer.onlineCommandHandler != null)
                {
                    AppContainer.onlineCommandHandler.GetEndpointStatus(m_endpoint.Path, this.Dispatcher);   
                    AppContainer.onlineCommandHandler.StartEndpointUpdate(m_endpoint, AppContainer.pollPeriod, this.Dispatcher);
                    // m_polling is left false when the handler is null so Loaded can start polling
                    // later.
                    m_polling = true;
                }
            }
        }

        private void endpoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a rename changes the pane title; other property changes reach the view through
            // binding.
            if (e.PropertyName == "Name")
            {
                if (m_host != null)
                    m_host.Title = m_endpoint.Path + " Status";
            }
        }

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

        /// <summary>
        /// Exports the current content into an XML element.
        /// Parameter:
        ///     doc = XML doc that holds the Endpoint element.
        /// </summary>
        /// <returns>XML Element</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            // Endpoint Properties

            XmlElement endpointElement = doc.CreateElement("EndpointStatusContent");
            if (m_endpoint != null)
            {
                endpointElement.SetAttribute("Endpoint", m_endpoint.Path);
            }
            return endpointElement;
        }

        /// <summary>
        /// Imports Endpoint from the XML Element.
        /// Parameter:
        ///     elem = the XML element with all the endpoint information.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                if (elem.HasAttribute("Endpoint"))
                {
                    // An unknown path leaves the pane uninitialized with no error; only exceptions
                    // are turned into XmlException.
                    String eavPath = elem.Attributes.GetNamedItem("Endpoint").Value;
                    Endpoint eavEndpoint = AppContainer.Config.ResolveEndpoint(eavPath);
                    if (eavEndpoint != null)
                    {
                        InitializeContent(eavEndpoint);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new XmlException("Unexpected XML format at EndpointStatusContent.Import(XmlElement)", ex);
            }
        }

        public string[] GetKeyContent()
        {
            // Null when no endpoint is set, so callers must handle a missing key.
            if (m_endpoint != null )
            {
                return new string[] { m_endpoint.Path };
            }
            return null;
        }

        public static string[] CreateKeyContent(string endpointPath)
        {
            return new string[] { endpointPath };
        }

        #region Control event handlers
        /// <summary>
        ///  Click Handler for Reset Stats
        /// </summary>
        private void ResetStats_Click(object sender, RoutedEventArgs e)
        {
            // Initialize the message box properties.
            if (AppContainer.ShowMessageBox("Are you sure you want to reset the statistics of this endpoint?", "Confirm Clear Status",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ClearEndpointStatusCommand cmd = new ClearEndpointStatusCommand(new List<string> { m_endpoint.Path });
                AppContainer.commClient.SendCommandAsync(cmd, null, null, null);
            }
        }

        /// <summary>
        ///  Click Handler for Flush Queue
        /// </summary>
        private void FlushQueue_Click(object sender, RoutedEventArgs e)
        {
            // Initialize the message box properties.
            if (AppContainer.ShowMessageBox("Are you sure you want to flush the messages for this endpoint?", "Confirm Flush Queue",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ClearSFQCommand cmd = new ClearSFQCommand(m_endpoint.Path);
                AppContainer.commClient.SendCommandAsync(cmd, null, null, null);
            }
        }

        /// <summary>
        ///  Click Handler for Reset Failover
        /// </summary>
        private void ResetFailover_Click(object sender, RoutedEventArgs e)
        {
            // Sent with no confirmation and no callback, so a failure is not shown.
            ResetFailoverCommand cmd = new ResetFailoverCommand(m_endpoint.Path);
            AppContainer.commClient.SendCommandAsync(cmd, null, null, null);
        }

        /// <summary>
        ///  Failover Index change
        /// </summary>
        private void FailoverIndex_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The "FailoverIndex" slider is invoked when there is a change in the slider's position, and also
            // whenever there is a change in the value of the slider control's "Maximum" property. This
            // handler will make the necessary changes to the display of the failover endpoint.
            if (FailoverIndex.Value > 0)
            {
                // The failover index value indicates that the endpoint has failed, so let's
                // display the detail in the text blocks indicating the failed endpoint name.
                FailoverDesc.Foreground = this.FindResource("ActiveFailoverBrush") as Brush;
                FailoverDesc.Text = "Failed To:";

                // Calculate the current index in the array element
                int FailoverRedundantIndex = Convert.ToInt32(this.FailoverIndex.Value) - 1;
                // Guards against a value above the current count while Maximum and the list are
                // changing; in that case DestName keeps its old text.
                if (FailoverRedundantIndex < this.m_endpoint.FailoverSettings.EndpointList.Count)
                {
                    DestName.Text = this.m_endpoint.FailoverSettings.EndpointList[FailoverRedundantIndex];
                }
            }
            else
            {
                // The failover index value indicates that the endpoint has not failed, so let's
                // clear the failed endpoint name from the status detail box,
                FailoverDesc.Foreground = this.FindResource("NoFailoverBrush") as Brush;
                FailoverDesc.Text = "No Failover";
                DestName.Text = "";
            }
        }
        #endregion


        /// <summary>
        /// Click handler to go to content specific help page.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Endpoint_Status);
            string strText = "Help Page: " + "Endpoint Status" + ", accessed from " + "Endpoint Status Content" + " page";
            LogMessageEditCommand clientCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, strText);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(clientCommand, null, this.Dispatcher, null);
        }
    }
}
