/*
 * Builds and opens editor panes for communication adapters (TCP/IP, web service, REST, email, FTP,
 * message queue), plus the cross-reference, automation and usability-requirements panes. The "new"
 * methods create a protocol-specific content control, wrap it in an adapter control, place that in
 * an EditDialog built in its new-item mode, and open the pane from the right without any lookup.
 * The path-based methods first ask the active page for a pane keyed by content type and adapter
 * path. They build and open a pane only when none is found, and reacquire the dialog's locks when
 * a found pane is not open and edit mode is requested. Each build follows the same order: the
 * content is created, added to MainStackPanel and initialized; the dialog receives it; the pane is
 * created; dialog.Host is set; then the pane opens.
 */
using log4net;
using Newtonsoft.Json;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;
using System.Windows.Controls;
using System.Windows;
using SELLELIN.Controls;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        /// <summary>
        /// Open a pane for a new TCP/IP adapter.
        /// </summary>
        public ViewPane OpenNewTCPAdapterPane()
        {
            // The content control holds the protocol-specific fields. The base adapter control
            // gets it twice: as a constructor argument and as a child of its MainStackPanel, so it
            // appears inside the shared adapter fields.
            TCPAdapterContent c = new TCPAdapterContent();
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            // InitializeNewContent prepares the control for an adapter that is not yet in the
            // model. The path-based methods call InitializeContent(path) instead.
            baseAdapterCtrl.InitializeNewContent();
            // The true argument selects the dialog's new-item mode. The path-based methods use the
            // parameterless constructor and set OpenInEditMode instead.
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New TCP/IP Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            // Only panes for new adapters are marked here as not serialized. The path-based
            // methods do not touch Serialize, so their panes keep whatever setting
            // CreateContentPane gives them.
            viewPane.Serialize = false;
            // The pane and dialog reference each other. CreateContentPane takes the dialog, and
            // only then can Host point back at the finished pane, so this assignment must follow
            // pane creation.
            dialog.Host = viewPane;
            // There is no lookup before opening, so every call to a "new" method yields a separate
            // pane.
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing TCP/IP adapter.
        /// </summary>
        public ViewPane OpenTCPAdapterPane(string path, bool openInEditMode)
        {
            // The key joins the dialog's editable content type with a key built from the path. A
            // second call for the same path therefore finds the first pane instead of opening a
            // duplicate, and viewPane comes back through the out parameter.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            // A pane is built only when the lookup finds nothing. It is then fully assembled
            // before it is opened on the active page.
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                TCPAdapterContent c = new TCPAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                // Loads the adapter at path into the control and its embedded content.
                baseAdapterCtrl.InitializeContent(path);
                EditDialog dialog = new EditDialog();
                // Edit mode is set on the dialog before the content is attached and before the
                // pane is opened.
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                // The title embeds the path; for example, path "Adapters/Tcp1" gives "TCP/IP
                // Adapter: Adapters/Tcp1".
                viewPane = CreateContentPane($"TCP/IP Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if(openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                // Locks are reacquired only when the pane exists but is not open and edit mode is
                // requested, and only if its content is an EditDialog. Any other found status
                // returns the pane unchanged. A call without edit mode never takes locks here.
                if(viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            // Returns either the pane just opened or the one the lookup found.
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new web service adapter.
        /// </summary>
        public ViewPane OpenNewWSAdapterPane()
        {
            // Uses the same construction as the new TCP/IP pane, but with the web service content
            // control.
            WSAdapterContent c = new WSAdapterContent();
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            baseAdapterCtrl.InitializeNewContent();
            baseAdapterCtrl.ConnTimeoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws connection timeout
            baseAdapterCtrl.TransTimoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws transaction timeout
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New Web Service Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing web service adapter.
        /// </summary>
        public ViewPane OpenWSAdapterPane(string path, bool openInEditMode)
        {
            // The key again uses the BaseAdapterControl type plus the path, exactly as for TCP/IP.
            // The key therefore separates adapters by path, not by protocol.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                WSAdapterContent c = new WSAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                baseAdapterCtrl.InitializeContent(path);
                // The timeout fields are hidden only on a pane built here. A pane found by the
                // lookup keeps the state it already has.
                baseAdapterCtrl.ConnTimeoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws connection timeout
                baseAdapterCtrl.TransTimoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws transaction timeout
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                viewPane = CreateContentPane($"Web Service Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new web service client adapter.
        /// </summary>
        public ViewPane OpenNewWSClientAdapterPane()
        {
            // Web service client adapters keep both timeout fields visible, unlike plain web
            // service adapters.
            WSClientAdapterContent c = new WSClientAdapterContent();
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            baseAdapterCtrl.InitializeNewContent();
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New Web Service Client Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing web service client adapter.
        /// </summary>
        public ViewPane OpenWSClientAdapterPane(string path, bool openInEditMode)
        {
            // Follows the same path-keyed lookup. The build and lock steps match the other
            // BaseAdapterControl methods.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                WSClientAdapterContent c = new WSClientAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                baseAdapterCtrl.InitializeContent(path);
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                viewPane = CreateContentPane($"Web Service Client Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new REST web service adapter.
        /// </summary>
        public ViewPane OpenNewRESTWSAdapterPane()
        {
            // Both timeout fields are collapsed below, as for the plain web service adapter.
            RESTWSAdapterContent c = new RESTWSAdapterContent();
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            baseAdapterCtrl.InitializeNewContent();
            baseAdapterCtrl.ConnTimeoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws connection timeout
            baseAdapterCtrl.TransTimoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws transaction timeout
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New REST Web Service Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing REST web service adapter.
        /// </summary>
        public ViewPane OpenRESTWSAdapterPane(string path, bool openInEditMode)
        {
            // Lookup, build and lock handling match the web service adapter, including hiding the
            // timeout fields on a newly built pane.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                RESTWSAdapterContent c = new RESTWSAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                baseAdapterCtrl.InitializeContent(path);
                baseAdapterCtrl.ConnTimeoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws connection timeout
                baseAdapterCtrl.TransTimoutField.Visibility = System.Windows.Visibility.Collapsed; //no ws transaction timeout
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                viewPane = CreateContentPane($"REST Web Service Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new REST web service client adapter.
        /// </summary>
        public ViewPane OpenNewRESTWSClientAdapterPane()
        {
            // Like the web service client adapter, this one keeps both timeout fields visible.
            RESTWSClientAdapterContent c = new RESTWSClientAdapterContent();
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            baseAdapterCtrl.InitializeNewContent();
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New REST Web Service Client Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing REST web service client adapter.
        /// </summary>
        public ViewPane OpenRESTWSClientAdapterPane(string path, bool openInEditMode)
        {
            // Uses the same path-based key with BaseAdapterControl, so the REST client adapter
            // kinds share one key scheme.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                RESTWSClientAdapterContent c = new RESTWSClientAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                baseAdapterCtrl.InitializeContent(path);
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                viewPane = CreateContentPane($"REST Web Service Client Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new REST client adapter.
        /// </summary>
        public ViewPane OpenNewRESTClientAdapterPane()
        {
            // The REST client adapter pane is built with the same steps as the other
            // BaseAdapterControl adapters.
            RESTClientAdapterContent c = new RESTClientAdapterContent();
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            baseAdapterCtrl.InitializeNewContent();
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New REST Client Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing REST client adapter.
        /// </summary>
        public ViewPane OpenRESTClientAdapterPane(string path, bool openInEditMode)
        {
            // Reopens by path with the same lookup, build and lock handling as the other
            // BaseAdapterControl adapters.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                RESTClientAdapterContent c = new RESTClientAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                baseAdapterCtrl.InitializeContent(path);
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                viewPane = CreateContentPane($"REST Client Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new email adapter.
        /// </summary>
        public ViewPane OpenNewSmtpAdapterPane(bool bNotificationOnly)
        {
            // bNotificationOnly is passed to the content constructor and also chooses the pane
            // title below.
            SmtpAdapterContent c = new SmtpAdapterContent(bNotificationOnly);
            BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
            baseAdapterCtrl.MainStackPanel.Children.Add(c);
            baseAdapterCtrl.InitializeNewContent();
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = baseAdapterCtrl;
            string name;
            // For example, true gives "New Email Notification Adapter" and false gives "New Email
            // Adapter".
            if (bNotificationOnly)
            {
                name = "New Email Notification Adapter";
            }
            else
            {
                name = "New Email Adapter";
            }
            ViewPane viewPane = CreateContentPane(name, "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing email adapter.
        /// </summary>
        public ViewPane OpenSmtpAdapterPane(string path, bool openInEditMode)
        {
            // The key is built from the path alone with BaseAdapterControl, so it has no part that
            // reflects the notification flag.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(BaseAdapterControl), BaseAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                // When an existing email adapter is opened, its content comes from the
                // parameterless constructor. The title is "Email Adapter: " plus the path for
                // either kind.
                SmtpAdapterContent c = new SmtpAdapterContent();
                BaseAdapterControl baseAdapterCtrl = new BaseAdapterControl(c);
                baseAdapterCtrl.MainStackPanel.Children.Add(c);
                baseAdapterCtrl.InitializeContent(path);
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = baseAdapterCtrl;
                viewPane = CreateContentPane($"Email Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open a pane for a new Ftp adapter.
        /// </summary>
        public ViewPane OpenNewFtpAdapterPane()
        {
            // Ftp is the only adapter in this file wrapped in ConnectionAdapterControl rather than
            // BaseAdapterControl. The other steps match.
            FtpAdapterContent c = new FtpAdapterContent();
            ConnectionAdapterControl connAdapterCtrl = new ConnectionAdapterControl(c);
            connAdapterCtrl.MainStackPanel.Children.Add(c);
            connAdapterCtrl.InitializeNewContent();
            EditDialog dialog = new EditDialog(true);
            dialog.EditableContent = connAdapterCtrl;
            ViewPane viewPane = CreateContentPane("New Ftp Adapter", "Images\\device.png", new Size(16, 16), dialog, canResize: true);
            viewPane.Serialize = false;
            dialog.Host = viewPane;
            ActivePage.OpenPaneFromRight(viewPane);
            return viewPane;
        }

        /// <summary>
        /// Open the pane of an existing Ftp adapter.
        /// </summary>
        public ViewPane OpenFtpAdapterPane(string path, bool openInEditMode)
        {
            // The key uses the ConnectionAdapterControl type and that class's own
            // CreateKeyContent, matching the control built below.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(ConnectionAdapterControl), ConnectionAdapterControl.CreateKeyContent(path)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                FtpAdapterContent c = new FtpAdapterContent();
                ConnectionAdapterControl connAdapterCtrl = new ConnectionAdapterControl(c);
                connAdapterCtrl.MainStackPanel.Children.Add(c);
                // Loads the Ftp adapter at path through the connection adapter control, which also
                // holds the embedded Ftp content.
                connAdapterCtrl.InitializeContent(path);
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = connAdapterCtrl;
                viewPane = CreateContentPane($"Ftp Adapter: {path}",
                    "Images\\device.png", new Size(16, 16), dialog, canResize: true);
                dialog.Host = viewPane;
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }

        /// <summary>
        /// Open the pane of a message queue adapter.
        /// </summary>
        public ViewPane OpenMQAdapterPane(string name, bool openInEditMode)
        {
            // The key type is MQAdapterContent inside the EditDialog, and the name parameter
            // plays the role that path plays in the other adapters.
            PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(MQAdapterContent), MQAdapterContent.CreateKeyContent(name)), out ViewPane viewPane);
            if (paneStatus == PanePage.ActivePaneStatus.notFound)
            {
                // For example, name "Queue1" gives the title "Adapter: Queue1". Unlike the other
                // adapter titles, this one has no protocol prefix.
                string paneTitle = "Adapter: " + name;
                // No wrapper control is used: MQAdapterContent itself becomes the dialog's
                // editable content and is initialized with the name.
                MQAdapterContent mqAdapterContent = new MQAdapterContent();
                mqAdapterContent.InitializeContent(name);
                EditDialog dialog = new EditDialog();
                dialog.OpenInEditMode = openInEditMode;
                dialog.EditableContent = mqAdapterContent;
                // Unlike the other adapter panes, this one cannot be resized.
                viewPane = CreateContentPane(paneTitle, "Images\\device.png", new Size(16, 16), dialog, canResize: false);
                (dialog).Host = viewPane;
                // Opens from the right like the other adapter panes. Serialize is not set here.
                ActivePage.OpenPaneFromRight(viewPane);
            }
            else if (openInEditMode && paneStatus == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                if (viewPane.Content is EditDialog dialog)
                {
                    dialog.AcquireLocks();
                }
            }
            return viewPane;
        }


        /// <summary>
        /// Open the usability requirements dialog of an adapter.
        /// </summary>
        public ViewPane OpenCreateTriggerEndpointPane(Adapter adapter)
        {
            // The content receives the adapter along with its OutputAdapter and InputAdapter. The
            // title appends " Usability Requirements" to the adapter name; for example, "Tcp1"
            // gives "Tcp1 Usability Requirements".
            CreateTriggerEndpointContent content = new CreateTriggerEndpointContent(adapter, adapter.OutputAdapter, adapter.InputAdapter);
            ViewPane viewpane = CreateContentPane(adapter.Name + " Usability Requirements", "Images\\device.png", new Size(16, 16), content, canResize: false);
            content.Host = viewpane;
            // This pane is neither looked up nor docked on the active page. It goes to the config
            // window's OpenDialog, so each call creates a new one.
            AppContainer.configWindow.OpenDialog(viewpane);
            return viewpane;
        }

        /// <summary>
        /// Open a <see cref="CrossReferenceContent"/> in a <see cref="ViewPane"/>. If the 
        /// corresponding pane already exists it becomes the active one.
        /// </summary>
        /// <returns>The CrossReferenceTablesPane</returns>
        public ViewPane OpenCrossReferencePane()
        {
            // Passes a fresh info object with position false. Because RestoreCrossReferencePane
            // runs only when position is true, this overload never applies the info.
            return OpenCrossReferencePane(new CrossReferenceContent.CrossReferenceContentInfo(), false);
        }

        /// <summary>
        /// Opens a <see cref="CrossReferenceContent"/> in a <see cref="ViewPane"/>. If the 
        /// corresponding pane already exists it becomes the active one.
        /// </summary>
        /// <param name="info">The <see cref="CrossReferenceContent.CrossReferenceContentInfo"/> with ui state info.</param>
        /// <param name="position">Position the docking-in-progress pane at the current DockingAdorner location and orientation.</param>
        /// <returns>The CrossReferenceTablesPane</returns>
        public ViewPane OpenCrossReferencePane(CrossReferenceContent.CrossReferenceContentInfo info, bool position)
        {
            // If there is no active page, nothing is opened and null is returned.
            if (ActivePage != null)
            {
                // The key content is null, so the pane is matched by its content type alone, with
                // no per-item part.
                PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(CrossReferenceContent), null, out ViewPane viewPane);
                if (paneStatus == PanePage.ActivePaneStatus.notFound)
                {
                    string paneTitle = "Cross References";
                    CrossReferenceContent content = new CrossReferenceContent();
                    // This overload of CreateContentPane takes the sizes 600 and 884 instead of an
                    // icon path and icon size.
                    viewPane = CreateContentPane(paneTitle, content, canResize: true, 600, 884);
                    // The cross-reference pane is not serialized, like the panes for new adapters.
                    viewPane.Serialize = false;
                    content.Host = viewPane;
                    // Uses OpenPane with the caller's position flag, unlike the adapter panes,
                    // which use OpenPaneFromRight.
                    ActivePage.OpenPane(viewPane, position);
                }
                // Saved UI state is restored on a pane that was just created or found, but only
                // when position is true. The null check skips the restore if no pane came back.
                if ((viewPane != null) && position)
                {
                    // Restoring happens only when the pane's content really is a
                    // CrossReferenceContent.
                    if (viewPane.Content is CrossReferenceContent content)
                    {
                        content.RestoreCrossReferencePane(info);
                    }
                }
                return viewPane;
            }
            // Callers must handle null here, since without an active page there is no pane to
            // return.
            return null;
        }

        /// <summary>
        /// Opens automation adapter pane.
        /// </summary>
        /// <returns>Returns automation adapter pane.</returns>
        public ViewPane OpenPLCAdapterPane()
        {
            if (ActivePage != null)
            {
                // Also matched by content type alone, with a null key, just like the
                // cross-reference pane.
                PanePage.ActivePaneStatus paneStatus = ActivePage.TryActivatePane(typeof(AutomationConfigContent), null, out ViewPane viewPane);
                if (paneStatus == PanePage.ActivePaneStatus.notFound)
                {
                    string paneTitle = "Adapter: Automation";
                    AutomationConfigContent content = new AutomationConfigContent();
                    // This pane uses the rack icon, unlike the device icon on the adapter panes.
                    viewPane = CreateContentPane(paneTitle, "Images\\rack.gif", new Size(16, 16), content, canResize: true);
                    // Layer 0 and offsets 216 and 0 are set before OpenPane is called with
                    // position false, so the pane opens with this placement.
                    viewPane.Layer = 0;
                    viewPane.XOffset = 216;
                    viewPane.YOffset = 0;
                    ActivePage.OpenPane(viewPane, false);
                    // The menu control's automationPane field is set only when a pane is newly
                    // created. A found pane does not reassign it.
                    AppContainer.configWindow.menuCtrl.automationPane = viewPane;
                }
                // Returns the found or newly opened automation pane, or null is returned below
                // when there is no active page.
                return viewPane;
            }
            return null;
        }
    }
}
