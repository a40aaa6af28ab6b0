/*
 * Opens editor panes for connection adapters of several kinds: CouchDB, MongoDB, Access/Excel,
 * four JMS variants, WMQ, MQTT and MSMQ. Each kind has a "new" opener and a path-based opener,
 * except CouchDB, which has only the path-based one. A path-based opener first asks ActivePage to
 * activate a pane matching a key built from the wrapper control type and the path, and builds a
 * pane only when none is found. Building means chaining adapter content, then a wrapper control,
 * then an EditDialog, then a ViewPane that is opened from the right. The "new" openers skip the
 * lookup and always build a fresh pane that is not serialized.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

using SELLELIN.Tools;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;
using SELLELIN.Tools.Services;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
	public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
	{
        #region Adapter Panes

        /// <summary>
        /// Shows the CouchDB adapter stored at path and returns its pane, reusing a matching pane
        /// when the lookup finds one. The same steps recur in every path-based opener below,
        /// differing only in the content class, wrapper type and title, so a change to one usually
        /// has to be mirrored in the others.
        /// </summary>
        public ViewPane OpenCouchDBAdapterPane(string path, bool openInEditMode)
        {
            // The key combines the dialog type, the wrapper control type and a key derived from
            // the path. The adapter content type is not part of it. When the status is notFound,
            // ret is reassigned below; otherwise the out value is what gets returned.
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(
                    typeof(ConnectionAdapterControl),
                    ConnectionAdapterControl.CreateKeyContent(path)),
                out ViewPane ret);

            // Only notFound leads to building a pane. For any other status, the pane from the
            // lookup is returned unchanged, apart from the lock step further down.
            if (status == PanePage.ActivePaneStatus.notFound)
            {
                CouchDBAdapterContent dbAdaptContent = new CouchDBAdapterContent();
                // The same content instance is handed to the wrapper's constructor and is also
                // added as a child of the wrapper's MainStackPanel. The control therefore both
                // refers to it and displays it.
                ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(dbAdaptContent);

                conAdaptControl.MainStackPanel.Children.Add(dbAdaptContent);

                // Initialization runs after the content has been added to the panel. It receives
                // the same path that went into the lookup key.
                conAdaptControl.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                // The edit-mode flag is set only on a freshly built dialog. A dialog that already
                // exists gets edit mode through AcquireLocks below.
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = conAdaptControl;

                // The title is a fixed prefix plus the path, so the path "Adapters/Couch1" gives
                // the title "CouchDB Adapter: Adapters/Couch1". The icon is shown at 16 by 16.
                ret = CreateContentPane("CouchDB Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
                // Host cannot be set earlier, because the pane exists only once CreateContentPane
                // returns. This assignment makes the dialog refer back to the pane that holds it.
                editDialog.Host = ret;
                ActivePage.OpenPaneFromRight(ret);
            }

            // This block runs only for a pane that was found but not open, and only when edit mode
            // is requested. A pane built in this call has status notFound and skips it, and so
            // does any other status. For example, openInEditMode true with status notFound uses
            // the OpenInEditMode flag instead.
            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                // The as cast together with ?. lets a pane whose content is not an EditDialog pass
                // through without acquiring locks and without throwing.
                EditDialog editDialog = ret.Content as EditDialog;
                editDialog?.AcquireLocks();
            }

			// The result is the reused pane or the one built above, depending on the lookup
			// status.
			return ret;
		}

		/// <summary>
		/// Builds a pane for a MongoDB adapter that has no path yet. No lookup is made, so each
		/// call adds another pane.
		/// </summary>
		public ViewPane OpenNewMongoDBAdapterPane()
		{
			MongoDBAdapterContent dbAdaptContent = new MongoDBAdapterContent();
			ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(dbAdaptContent);

			conAdaptControl.MainStackPanel.Children.Add(dbAdaptContent);

			// InitializeNewContent takes no path, unlike InitializeContent in the path-based
			// openers. The content is still added to the panel first, in the same order.
			conAdaptControl.InitializeNewContent();

			// New-item dialogs use the constructor that takes true, and they never set
			// OpenInEditMode.
			EditDialog editDialog = new EditDialog(true);
			editDialog.EditableContent = conAdaptControl;

			// The title carries no path, because the item has none yet.
			ViewPane ret = CreateContentPane("New MongoDB Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
			// Serialize is turned off only in the "new" openers. Panes opened by path keep
			// whatever CreateContentPane gave them.
			ret.Serialize = false;
			// Host again follows pane creation, for the same reason as in the path-based openers.
			editDialog.Host = ret;

			ActivePage.OpenPaneFromRight(ret);

			return ret;
		}

		/// <summary>
		/// This follows the CouchDB opener step for step. The key is built from
		/// ConnectionAdapterControl and the path in the same way, and only the content class and
		/// the "MongoDB Adapter: " title differ.
		/// </summary>
		public ViewPane OpenMongoDBAdapterPane(string path, bool openInEditMode)
		{
			PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
				typeof(EditDialog),
				EditDialog.CreateKeyContent(
					typeof(ConnectionAdapterControl),
					ConnectionAdapterControl.CreateKeyContent(path)),
				out ViewPane ret);

			if (status == PanePage.ActivePaneStatus.notFound)
			{
                MongoDBAdapterContent dbAdaptContent = new MongoDBAdapterContent();
				ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(dbAdaptContent);

				conAdaptControl.MainStackPanel.Children.Add(dbAdaptContent);

				conAdaptControl.InitializeContent(path);

				EditDialog editDialog = new EditDialog();
				editDialog.OpenInEditMode = openInEditMode;
				editDialog.EditableContent = conAdaptControl;

				ret = CreateContentPane("MongoDB Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
				editDialog.Host = ret;
				ActivePage.OpenPaneFromRight(ret);
			}

			// The lock step here matches the one in every other path-based opener: only a
			// found-but-not-open pane with edit mode requested acquires locks.
			if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
			{
				EditDialog editDialog = ret.Content as EditDialog;
				editDialog?.AcquireLocks();
			}

			return ret;
		}
		/// <summary>
		/// Access/Excel adapters are wrapped in BaseAdapterControl instead of
		/// ConnectionAdapterControl. The remaining new-item steps are unchanged.
		/// </summary>
		public ViewPane OpenNewAccessAdapterPane()
		{
			AccessAdapterContent aAdaptContent = new AccessAdapterContent();
			BaseAdapterControl baseAdaptControl = new BaseAdapterControl(aAdaptContent);

			baseAdaptControl.MainStackPanel.Children.Add(aAdaptContent);

			baseAdaptControl.InitializeNewContent();

			EditDialog editDialog = new EditDialog(true);
			editDialog.EditableContent = baseAdaptControl;

			ViewPane ret = CreateContentPane("New Access/Excel Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
			ret.Serialize = false;
			editDialog.Host = ret;

			ActivePage.OpenPaneFromRight(ret);

			return ret;
		}

		public ViewPane OpenAccessAdapterPane(string path, bool openInEditMode)
		{
			// The control type passed into the key is BaseAdapterControl, which matches the
			// wrapper built below. It comes with BaseAdapterControl.CreateKeyContent rather than
			// the ConnectionAdapterControl one.
			PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
				typeof(EditDialog),
				EditDialog.CreateKeyContent(
					typeof(BaseAdapterControl),
					BaseAdapterControl.CreateKeyContent(path)),
				out ViewPane ret);

			if (status == PanePage.ActivePaneStatus.notFound)
			{
				AccessAdapterContent aAdaptContent = new AccessAdapterContent();
				BaseAdapterControl baseAdaptControl = new BaseAdapterControl(aAdaptContent);

				// The content is added to the BaseAdapterControl panel before InitializeContent
				// runs, the same order the connection-based openers use.
				baseAdaptControl.MainStackPanel.Children.Add(aAdaptContent);

				baseAdaptControl.InitializeContent(path);

				EditDialog editDialog = new EditDialog();
				editDialog.OpenInEditMode = openInEditMode;
				editDialog.EditableContent = baseAdaptControl;

				// The title prefix "Access/Excel Adapter: " is followed by the path.
				ret = CreateContentPane("Access/Excel Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
				editDialog.Host = ret;
				ActivePage.OpenPaneFromRight(ret);
			}

			if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
			{
				EditDialog editDialog = ret.Content as EditDialog;
				editDialog?.AcquireLocks();
			}

			return ret;
		}

		/// <summary>
		/// New JMS adapter pane built around JMSAdapterContent and ConnectionAdapterControl. Every
		/// call creates a separate, unserialized pane.
		/// </summary>
		public ViewPane OpenNewJMSAdapterPane()
		{
			JMSAdapterContent jmsAdaptContent = new JMSAdapterContent();
			ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsAdaptContent);

			conAdaptControl.MainStackPanel.Children.Add(jmsAdaptContent);

			conAdaptControl.InitializeNewContent();

			EditDialog editDialog = new EditDialog(true);
			editDialog.EditableContent = conAdaptControl;

			ViewPane ret = CreateContentPane("New JMS Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
			ret.Serialize = false;
			editDialog.Host = ret;

			ActivePage.OpenPaneFromRight(ret);

			return ret;
		}

		/// <summary>
		/// Path-based JMS opener. It uses the ConnectionAdapterControl key, builds only on
		/// notFound, and acquires locks for a found-but-not-open pane in edit mode.
		/// </summary>
		public ViewPane OpenJMSAdapterPane(string path, bool openInEditMode)
		{
			PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
				typeof(EditDialog),
				EditDialog.CreateKeyContent(
					typeof(ConnectionAdapterControl),
					ConnectionAdapterControl.CreateKeyContent(path)),
				out ViewPane ret);

			if (status == PanePage.ActivePaneStatus.notFound)
			{
				JMSAdapterContent jmsAdaptContent = new JMSAdapterContent();
				ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsAdaptContent);

				conAdaptControl.MainStackPanel.Children.Add(jmsAdaptContent);

				conAdaptControl.InitializeContent(path);

				EditDialog editDialog = new EditDialog();
				editDialog.OpenInEditMode = openInEditMode;
				editDialog.EditableContent = conAdaptControl;

				// The title is "JMS Adapter: " followed by the path, for example "JMS Adapter:
				// Queues/A".
				ret = CreateContentPane("JMS Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
				editDialog.Host = ret;
				ActivePage.OpenPaneFromRight(ret);
			}

			if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
			{
				EditDialog editDialog = ret.Content as EditDialog;
				editDialog?.AcquireLocks();
			}

            return ret;
		}

		/// <summary>
		/// New JMS OWL adapter pane. Its steps are the same as the other connection-based "new"
		/// openers, with JMSOWLAdapterContent as the content.
		/// </summary>
		public ViewPane OpenNewJMSOWLAdapterPane()
        {
            JMSOWLAdapterContent jmsOwlAdaptContent = new JMSOWLAdapterContent();
            ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsOwlAdaptContent);

            conAdaptControl.MainStackPanel.Children.Add(jmsOwlAdaptContent);

            conAdaptControl.InitializeNewContent();

            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = conAdaptControl;

            ViewPane ret = CreateContentPane("New JMS OWL Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
            ret.Serialize = false;
            editDialog.Host = ret;

            ActivePage.OpenPaneFromRight(ret);

            return ret;
        }

        /// <summary>
        /// Path-based JMS OWL opener. The lookup, building and lock steps match the JMS opener
        /// above, and only the content class and title change.
        /// </summary>
        public ViewPane OpenJMSOWLAdapterPane(string path, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(
                    typeof(ConnectionAdapterControl),
                    ConnectionAdapterControl.CreateKeyContent(path)),
                out ViewPane ret);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                JMSOWLAdapterContent jmsOwlAdaptContent = new JMSOWLAdapterContent();
                ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsOwlAdaptContent);

                conAdaptControl.MainStackPanel.Children.Add(jmsOwlAdaptContent);

                conAdaptControl.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = conAdaptControl;

                ret = CreateContentPane("JMS OWL Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
                editDialog.Host = ret;
                ActivePage.OpenPaneFromRight(ret);
            }

            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                EditDialog editDialog = ret.Content as EditDialog;
                editDialog?.AcquireLocks();
            }

            return ret;
        }

        /// <summary>
        /// New JMS AMQ adapter pane, built with JMSAMQAdapterContent inside a
        /// ConnectionAdapterControl.
        /// </summary>
        public ViewPane OpenNewJMSAMQAdapterPane()
        {
            JMSAMQAdapterContent jmsAmqAdaptContent = new JMSAMQAdapterContent();
            ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsAmqAdaptContent);

            conAdaptControl.MainStackPanel.Children.Add(jmsAmqAdaptContent);

            conAdaptControl.InitializeNewContent();

            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = conAdaptControl;

            ViewPane ret = CreateContentPane("New JMS AMQ Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
            ret.Serialize = false;
            editDialog.Host = ret;

            ActivePage.OpenPaneFromRight(ret);

            return ret;
        }

        /// <summary>
        /// Path-based JMS AMQ opener. On notFound it builds JMSAMQAdapterContent and titles the
        /// pane "JMS AMQ Adapter: " plus the path.
        /// </summary>
        public ViewPane OpenJMSAMQAdapterPane(string path, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(
                    typeof(ConnectionAdapterControl),
                    ConnectionAdapterControl.CreateKeyContent(path)),
                out ViewPane ret);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                JMSAMQAdapterContent jmsAmqAdaptContent = new JMSAMQAdapterContent();
                ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsAmqAdaptContent);

                conAdaptControl.MainStackPanel.Children.Add(jmsAmqAdaptContent);

                conAdaptControl.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = conAdaptControl;

                ret = CreateContentPane("JMS AMQ Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
                editDialog.Host = ret;
                ActivePage.OpenPaneFromRight(ret);
            }

            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                EditDialog editDialog = ret.Content as EditDialog;
                editDialog?.AcquireLocks();
            }

            return ret;
        }


        /// <summary>
        /// New JMS XMS adapter pane. It has no lookup, has serialization turned off, and gets a
        /// fixed title.
        /// </summary>
        public ViewPane OpenNewJMSXMSAdapterPane()
        {
            JMSXMSAdapterContent jmsXmsAdaptContent = new JMSXMSAdapterContent();
            ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsXmsAdaptContent);

            conAdaptControl.MainStackPanel.Children.Add(jmsXmsAdaptContent);

            conAdaptControl.InitializeNewContent();

            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = conAdaptControl;

            ViewPane ret = CreateContentPane("New JMS XMS Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
            ret.Serialize = false;
            editDialog.Host = ret;

            ActivePage.OpenPaneFromRight(ret);

            return ret;
        }

        /// <summary>
        /// Path-based JMS XMS opener, following the same reuse-or-build pattern with
        /// JMSXMSAdapterContent.
        /// </summary>
        public ViewPane OpenJMSXMSAdapterPane(string path, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(
                    typeof(ConnectionAdapterControl),
                    ConnectionAdapterControl.CreateKeyContent(path)),
                out ViewPane ret);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                JMSXMSAdapterContent jmsXmsAdaptContent = new JMSXMSAdapterContent();
                ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(jmsXmsAdaptContent);

                conAdaptControl.MainStackPanel.Children.Add(jmsXmsAdaptContent);

                conAdaptControl.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = conAdaptControl;

                ret = CreateContentPane("JMS XMS Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
                editDialog.Host = ret;
                ActivePage.OpenPaneFromRight(ret);
            }

            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                EditDialog editDialog = ret.Content as EditDialog;
                editDialog?.AcquireLocks();
            }

            return ret;
        }


        /// <summary>
        /// New WMQ adapter pane, built with WMQAdapterContent inside a ConnectionAdapterControl.
        /// </summary>
        public ViewPane OpenNewWMQAdapterPane()
		{
			WMQAdapterContent wmqAdaptContent = new WMQAdapterContent();
			ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(wmqAdaptContent);

			conAdaptControl.MainStackPanel.Children.Add(wmqAdaptContent);

			conAdaptControl.InitializeNewContent();

			EditDialog editDialog = new EditDialog(true);
			editDialog.EditableContent = conAdaptControl;

			ViewPane ret = CreateContentPane("New WMQ Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
			ret.Serialize = false;
			editDialog.Host = ret;

            ActivePage.OpenPaneFromRight(ret);

			return ret;
		}

		/// <summary>
		/// Path-based WMQ opener. The key comes from ConnectionAdapterControl and the path, and a
		/// pane is built only when the lookup reports notFound.
		/// </summary>
		public ViewPane OpenWMQAdapterPane(string path, bool openInEditMode)
		{
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
				typeof(EditDialog),
				EditDialog.CreateKeyContent(
					typeof(ConnectionAdapterControl),
					ConnectionAdapterControl.CreateKeyContent(path)),
				out ViewPane ret);

			if (status == PanePage.ActivePaneStatus.notFound)
			{
				WMQAdapterContent wmqAdaptContent = new WMQAdapterContent();
				ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(wmqAdaptContent);

				conAdaptControl.MainStackPanel.Children.Add(wmqAdaptContent);

				conAdaptControl.InitializeContent(path);

				EditDialog editDialog = new EditDialog();
				editDialog.OpenInEditMode = openInEditMode;
				editDialog.EditableContent = conAdaptControl;

				ret = CreateContentPane("WMQ Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
				editDialog.Host = ret;
				ActivePage.OpenPaneFromRight(ret);
			}

			if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
			{
                EditDialog editDialog = ret.Content as EditDialog;
				editDialog?.AcquireLocks();
			}

			return ret;
		}
		/// <summary>
		/// New MQTT adapter pane. Like Access/Excel, it wraps its content in BaseAdapterControl
		/// rather than ConnectionAdapterControl.
		/// </summary>
		public ViewPane OpenNewMqttAdapterPane()
		{
			MqttAdapterContent mqttAdaptContent = new MqttAdapterContent();
			BaseAdapterControl baseAdaptControl = new BaseAdapterControl(mqttAdaptContent);

			baseAdaptControl.MainStackPanel.Children.Add(mqttAdaptContent);

			baseAdaptControl.InitializeNewContent();

			EditDialog editDialog = new EditDialog(true);
			editDialog.EditableContent = baseAdaptControl;

			ViewPane ret = CreateContentPane("New MQTT Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
			ret.Serialize = false;
			editDialog.Host = ret;

			ActivePage.OpenPaneFromRight(ret);

			return ret;
		}

		/// <summary>
		/// Path-based MQTT opener, keyed on BaseAdapterControl to match the wrapper it builds on
		/// notFound.
		/// </summary>
		public ViewPane OpenMqttAdapterPane(string path, bool openInEditMode)
		{
			PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
				typeof(EditDialog),
				EditDialog.CreateKeyContent(
					typeof(BaseAdapterControl),
					BaseAdapterControl.CreateKeyContent(path)),
				out ViewPane ret);

			if (status == PanePage.ActivePaneStatus.notFound)
			{
				MqttAdapterContent mqttAdaptContent = new MqttAdapterContent();
				BaseAdapterControl baseAdaptControl = new BaseAdapterControl(mqttAdaptContent);

				baseAdaptControl.MainStackPanel.Children.Add(mqttAdaptContent);

				baseAdaptControl.InitializeContent(path);

				EditDialog editDialog = new EditDialog();
				editDialog.OpenInEditMode = openInEditMode;
				editDialog.EditableContent = baseAdaptControl;

				// The title is "MQTT Adapter: " followed by the path.
				ret = CreateContentPane("MQTT Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
				editDialog.Host = ret;
				ActivePage.OpenPaneFromRight(ret);
			}

			if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
			{
				EditDialog editDialog = ret.Content as EditDialog;
				editDialog?.AcquireLocks();
			}

			return ret;
		}

        /// <summary>
        /// New MSMQ adapter pane, built with MSMQAdapterContent inside a ConnectionAdapterControl
        /// and left unserialized.
        /// </summary>
        public ViewPane OpenNewMSMQAdapterPane()
        {
            MSMQAdapterContent msmqAdaptContent = new MSMQAdapterContent();
            ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(msmqAdaptContent);

            conAdaptControl.MainStackPanel.Children.Add(msmqAdaptContent);

            conAdaptControl.InitializeNewContent();

            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = conAdaptControl;

            ViewPane ret = CreateContentPane("New MSMQ Adapter", "Images\\device.png", new Size(16, 16), editDialog, true);
            ret.Serialize = false;
            editDialog.Host = ret;

            ActivePage.OpenPaneFromRight(ret);

            return ret;
        }

        /// <summary>
        /// Path-based MSMQ opener. It reuses a matching pane when one is found and otherwise builds
        /// one titled "MSMQ Adapter: " plus the path.
        /// </summary>
        public ViewPane OpenMSMQAdapterPane(string path, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(
                    typeof(ConnectionAdapterControl),
                    ConnectionAdapterControl.CreateKeyContent(path)),
                out ViewPane ret);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                MSMQAdapterContent msmqAdaptContent = new MSMQAdapterContent();
                ConnectionAdapterControl conAdaptControl = new ConnectionAdapterControl(msmqAdaptContent);

                conAdaptControl.MainStackPanel.Children.Add(msmqAdaptContent);

                conAdaptControl.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = conAdaptControl;

                ret = CreateContentPane("MSMQ Adapter: " + path, "Images\\device.png", new Size(16, 16), editDialog, true);
                editDialog.Host = ret;
                ActivePage.OpenPaneFromRight(ret);
            }

            // A found-but-not-open pane in edit mode acquires its dialog's locks. Any other status
            // leaves the pane as the lookup returned it.
            if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                EditDialog editDialog = ret.Content as EditDialog;
                editDialog?.AcquireLocks();
            }

            // The result is the reused pane or the pane built above, depending on the lookup
            // status.
            return ret;
        }

        #endregion
    }
}
