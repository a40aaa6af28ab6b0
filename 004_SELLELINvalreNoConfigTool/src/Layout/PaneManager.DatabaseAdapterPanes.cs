/*
 * Opens workspace panes for adapters and endpoints in the PaneManager's active page.
 * OpenAdapterPane picks a pane opener from the adapter's runtime type, first asking the license
 * activation service whether that kind is licensed and returning null if it is not. Most database
 * kinds here have a pair of openers. One builds an empty editor for a new adapter and always opens
 * a fresh pane with Serialize cleared. The other looks up an existing pane by adapter path and
 * builds one only when none is found. Every adapter editor is layered the same way: a
 * kind-specific content control inside a ConnectionAdapterControl, wrapped by an EditDialog,
 * hosted in a ViewPane whose reference is then handed back to the dialog as its Host.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Content.AdapterControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
    /// <summary>
    /// Manages the addition and removal of panes
    /// </summary>
    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        #region Open Adapters Control
        /// <summary>
        /// Opens an adapter pane.
        /// </summary>
        /// <param name="adapter">The adapter connection information container.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenAdapterPane(Adapter adapter, bool openInEditMode)
        {
            // The path is read before any type test, so a null adapter throws here. For the
            // automation kind it is read but never passed on.
            string path = adapter.Path;
            // Type tests run in this order and the first match wins. Because is also matches
            // derived types, an adapter whose class derives from a type tested earlier is handled
            // by that earlier branch. Each licensed branch returns null when its check fails,
            // which the caller cannot tell apart from the unmatched case at the end.
            if (adapter is AutomationAdapter)
            {
                // The automation kind skips any license check and ignores both the path and
                // openInEditMode, since OpenPLCAdapterPane takes no arguments.
                return OpenPLCAdapterPane();
            }
            if (adapter is OracleAdapter)
            {
                // A false license result returns null before any pane is looked up or created.
                // Every branch below repeats this gate with its own license query, always passing
                // true.
                if (!AppContainer.LicenseActivation.IsOracleLicensed(true)) return null;
                // The path and edit flag pass straight through. The opener decides whether to
                // reuse an existing pane or build a new one.
                return OpenOracleAdapterPane(path, openInEditMode);
            }
            if (adapter is MsSqlAdapter)
            {
                if (!AppContainer.LicenseActivation.IsMSSQLLicensed(true)) return null;
                return OpenMSSQLAdapterPane(path, openInEditMode);
            }
            if (adapter is MySqlAdapter)
            {
                if (!AppContainer.LicenseActivation.IsMySQLLicensed(true)) return null;
                return OpenMySQLAdapterPane(path, openInEditMode);
            }
            if (adapter is PostgreSqlAdapter)
            {
                if (!AppContainer.LicenseActivation.IsPostgreSqlLicensed(true)) return null;
                return OpenPostgreSqlAdapterPane(path, openInEditMode);
            }
            if (adapter is CouchDBAdapter)
            {
                if (!AppContainer.LicenseActivation.IsCouchDBLicensed(true)) return null;
                return OpenCouchDBAdapterPane(path, openInEditMode);
            }
            if (adapter is MongoDBAdapter)
            {
                if (!AppContainer.LicenseActivation.IsMongoDBLicensed(true)) return null;
                return OpenMongoDBAdapterPane(path, openInEditMode);
            }
            if (adapter is AccessAdapter)
            {
                if (!AppContainer.LicenseActivation.IsAccessLicensed(true)) return null;
                return OpenAccessAdapterPane(path, openInEditMode);
            }
            if (adapter is JmsAdapter)
            {
                if (!AppContainer.LicenseActivation.IsJMSLicensed(true)) return null;
                return OpenJMSAdapterPane(path, openInEditMode);
            }
            if (adapter is JmsOWLAdapter)
            {
                if (!AppContainer.LicenseActivation.IsJMSOWLLicensed(true)) return null;
                return OpenJMSOWLAdapterPane(path, openInEditMode);
            }
            if (adapter is JmsAMQAdapter)
            {
                if (!AppContainer.LicenseActivation.IsJMSAMQLicensed(true)) return null;
                return OpenJMSAMQAdapterPane(path, openInEditMode);
            }
            if (adapter is JmsXMSAdapter)
            {
                if (!AppContainer.LicenseActivation.IsJMSXMSLicensed(true)) return null;
                return OpenJMSXMSAdapterPane(path, openInEditMode);
            }
            if (adapter is WmqAdapter)
            {
                if (!AppContainer.LicenseActivation.IsWMQLicensed(true)) return null;
                return OpenWMQAdapterPane(path, openInEditMode);
            }
            if (adapter is MqttAdapter)
            {
                if (!AppContainer.LicenseActivation.IsMqttLicensed(true)) return null;
                return OpenMqttAdapterPane(path, openInEditMode);
            }
            if (adapter is MsMqAdapter)
            {
                if (!AppContainer.LicenseActivation.IsMSMQLicensed(true)) return null;
                return OpenMSMQAdapterPane(path, openInEditMode);
            }
            if (adapter is TCPAdapter)
            {
                if (!AppContainer.LicenseActivation.IsTCPLicensed(true)) return null;
                return OpenTCPAdapterPane(path, openInEditMode);
            }
            if (adapter is WSAdapter)
            {
                if (!AppContainer.LicenseActivation.IsWSLicensed(true)) return null;
                return OpenWSAdapterPane(path, openInEditMode);
            }
            if (adapter is WSClientAdapter)
            {
                if (!AppContainer.LicenseActivation.IsWSClientLicensed(true)) return null;
                return OpenWSClientAdapterPane(path, openInEditMode);
            }
            if (adapter is RESTWSAdapter)
            {
                if (!AppContainer.LicenseActivation.IsRESTWSLicensed(true)) return null;
                return OpenRESTWSAdapterPane(path, openInEditMode);
            }
            if (adapter is RESTWSClientAdapter)
            {
                if (!AppContainer.LicenseActivation.IsRESTWSClientLicensed(true)) return null;
                return OpenRESTWSClientAdapterPane(path, openInEditMode);
            }
            if (adapter is RESTClientAdapter)
            {
                if (!AppContainer.LicenseActivation.IsRESTClientLicensed(true)) return null;
                return OpenRESTClientAdapterPane(path, openInEditMode);
            }
            // The SMTP branch is the only one whose license check is conditional on a property of
            // the adapter.
            if (adapter is SELLELIN.valreNo.EditModel.Adapters.SmtpAdapter)
            {
                var smtpAdapter = adapter as SELLELIN.valreNo.EditModel.Adapters.SmtpAdapter;
                // The is test above already matched, so the as cast yields a non-null value. The
                // license query therefore runs exactly when NotificationOnly is false, and a
                // notification-only SMTP adapter opens without one.
                if (smtpAdapter == null || !smtpAdapter.NotificationOnly)
                    if (!AppContainer.LicenseActivation.IsSmtpLicensed(true)) return null;
                return OpenSmtpAdapterPane(path, openInEditMode);
            }
            if (adapter is FtpAdapter)
            {
                if (!AppContainer.LicenseActivation.IsFtpLicensed(true)) return null;
                return OpenFtpAdapterPane(path, openInEditMode);
            }
            // Any adapter whose type matches none of the tests above yields null. Callers must
            // handle null both for unmatched kinds and for unlicensed ones.
            return null;
        }
        #endregion

        #region Open Endpoint Status Control
        /// <summary>
        /// Opens the endpoint status pane.
        /// </summary>
        /// <param name="endpoint">The endpoint connection information container.</param>
        /// <returns></returns>
        public ViewPane OpenEndpointStatusPane(Endpoint endpoint)
        {
            // Stays null when there is no active page, and that null is what gets returned.
            ViewPane connectionStatus = null;
            if (ActivePage != null)
            {
                // The lookup is keyed by the content type plus a one-element array holding the
                // endpoint path, so repeated calls for the same endpoint path find the same pane.
                // When one is found, TryActivatePane supplies it through the out parameter.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EndpointStatusContent), new string[] { endpoint.Path }, out connectionStatus);
                // Only notFound builds a new pane. Any other status returns the pane
                // TryActivatePane supplied, without reinitializing its content.
                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    EndpointStatusContent statusContent = new EndpointStatusContent();
                    // The content is initialized from the endpoint before any pane exists to host
                    // it.
                    statusContent.InitializeContent(endpoint);
                    // For an endpoint at path Plant/Line1 the pane title becomes "Plant/Line1
                    // Status".
                    connectionStatus = CreateContentPane(endpoint.Path + " Status", @"Images\endpoint.png", new Size(16, 16), statusContent, true);
                    // Gives the content a back reference to the pane that wraps it. This must
                    // follow CreateContentPane, because the pane does not exist until that call
                    // returns.
                    statusContent.Host = connectionStatus;
                    // Unlike the adapter openers below, the status pane is added with OpenPane
                    // rather than OpenPaneFromRight.
                    ActivePage.OpenPane(connectionStatus, true);
                }
            }
            return connectionStatus;
        }

        #endregion

        #region Open Oracle Adapter Control

        /// <summary>
        /// Opens a new Oracle adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewOracleAdapterPane()
        {
            // No lookup is done for new adapters, so every call builds and opens a separate pane.
            // ActivePage is used here without the null check that OpenEndpointStatusPane makes.
            OracleAdapterContent adapterContent = new OracleAdapterContent();
            // The same adapterContent instance is given to the ConnectionAdapterControl
            // constructor and then added to its MainStackPanel, so the wrapper both holds a
            // reference to it and displays it.
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            // InitializeNewContent runs after the kind-specific control is already in the panel.
            // It takes no path because no adapter exists yet.
            connectionContent.InitializeNewContent();
            // A new-adapter dialog is constructed with true. The existing-path openers use the
            // parameterless constructor and set OpenInEditMode instead.
            Content.EditDialog EditDialog = new Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            ViewPane result = CreateContentPane("New Oracle Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            // Serialize is cleared only on new-adapter panes. Panes for existing paths keep
            // whatever CreateContentPane set.
            result.Serialize = false;
            // Host can only be assigned once CreateContentPane has produced the pane that wraps
            // the dialog.
            EditDialog.Host = result;
            // The pane is opened on the active page only after its content and host link are fully
            // wired.
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens an Oracle adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenOracleAdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // The lookup key is built only from the path: EditDialog holding a
                // ConnectionAdapterControl keyed by path. Nothing in the arguments identifies
                // Oracle, and every existing-path opener in this file builds the same key from the
                // same path.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                // A new editor is built only when no pane matches. For any other status, result
                // already holds the matched pane.
                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    OracleAdapterContent adapterContent = new OracleAdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    // The existing-path opener hands the path to InitializeContent, where the
                    // new-pane opener calls InitializeNewContent with no path.
                    connectionContent.InitializeContent(path);
                    Content.EditDialog EditDialog = new Content.EditDialog();
                    // The edit flag is set on the dialog before its content is attached, the same
                    // order used in every existing-path opener here.
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives the title "Oracle Adapter:
                    // Adapters/Orders".
                    result = CreateContentPane("Oracle Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Only a pane that was found but not open gets AcquireLocks when edit mode is
                // requested. A freshly built pane relies on OpenInEditMode instead. A pane that
                // was already open is returned as is, and openInEditMode has no effect on it.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                     result != null)
                {
                    // The dialog is read back from the pane's Content. If that is not an
                    // EditDialog, the as cast gives null and no locks are taken.
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }
                // Result is null only if TryActivatePane reported a found status without supplying
                // a pane.
                return result;
            }
        }
        #endregion

        #region Open MSSQL Adapter Control

        /// <summary>
        /// Opens a new MS-SQL adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewMSSQLAdapterPane()
        {
            // Built the same way as OpenNewOracleAdapterPane, with MSSQLAdapterContent as the
            // kind-specific control.
            MSSQLAdapterContent adapterContent = new MSSQLAdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            Content.EditDialog EditDialog = new Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            // Each new-adapter pane gets a fixed title with no path, since the adapter has none
            // yet.
            ViewPane result = CreateContentPane("New MSSQL Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens an MS-SQL adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenMSSQLAdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // The TryActivatePane arguments carry only the path, not the adapter kind, so the
                // lookup is indistinguishable from the Oracle one for the same path.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    MSSQLAdapterContent adapterContent = new MSSQLAdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    // Receives the path before the dialog is created, as in the Oracle opener.
                    connectionContent.InitializeContent(path);
                    Content.EditDialog EditDialog = new Content.EditDialog();
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives "MSSQL Adapter: Adapters/Orders".
                    result = CreateContentPane("MSSQL Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Lock acquisition follows the same three-way rule as the Oracle opener: locks
                // only for a found-but-not-open pane in edit mode.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                    result != null)
                {
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }

                return result;
            }
        }
        #endregion

        #region Open MySQL Adapter Control

        /// <summary>
        /// Opens a new MySQL adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewMySQLAdapterPane()
        {
            // A fresh MySQL editor on every call, with no lookup and Serialize cleared below.
            MySQLAdapterContent adapterContent = new MySQLAdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            Content.EditDialog EditDialog = new Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            ViewPane result = CreateContentPane("New MySQL Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens a MySQL adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenMySQLAdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // Same path-only lookup key as the other existing-path openers.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    MySQLAdapterContent adapterContent = new MySQLAdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    connectionContent.InitializeContent(path);
                    // EditDialog is written with its full namespace here. It names the same class
                    // as Content.EditDialog in the other openers.
                    SELLELIN.valreNo.ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog();
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives "MySQL Adapter: Adapters/Orders".
                    result = CreateContentPane("MySQL Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Locks are requested only for a reused pane that was not open, and only in edit
                // mode.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                    result != null)
                {
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }
                return result;
            }
        }
        #endregion


        #region Open Postgre Sql Adapter Control

        /// <summary>
        /// Opens a new Postgresql adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewPostgreSqlAdapterPane()
        {
            // A fresh PostgreSql editor on every call, opened from the right like the other
            // new-adapter panes.
            PostgreSqlAdapterContent adapterContent = new PostgreSqlAdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            Content.EditDialog EditDialog = new Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            // The icon and its 16 by 16 size are the same for every adapter pane in this file.
            ViewPane result = CreateContentPane("New PostgreSql Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens a Postgre Sql adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenPostgreSqlAdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // Same path-only lookup key as the other existing-path openers, so no adapter kind
                // takes part in matching.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    PostgreSqlAdapterContent adapterContent = new PostgreSqlAdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    connectionContent.InitializeContent(path);
                    SELLELIN.valreNo.ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog();
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives "PostgreSql Adapter: Adapters/Orders".
                    result = CreateContentPane("PostgreSql Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Same lock rule as the other existing-path openers.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                    result != null)
                {
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }
                return result;
            }
        }
        #endregion

        #region Open iDB2 Adapter Control

        /// <summary>
        /// Opens a new iDB2 adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewiDB2AdapterPane()
        {
            // A fresh iDB2 editor on every call. Its title below uses the wording "DB2 for System
            // i" rather than the type name.
            iDB2AdapterContent adapterContent = new iDB2AdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            // ConfigTool.Content.EditDialog resolves from the enclosing
            // SELLELIN.valreNo.ConfigTool namespace, so both sides name the same class.
            ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            ViewPane result = CreateContentPane("New DB2 for System i Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens an iDB2 adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpeniDB2AdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // Same path-only lookup key, so the iDB2 opener shares lookups with every other
                // existing-path opener for the same path.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    iDB2AdapterContent adapterContent = new iDB2AdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    connectionContent.InitializeContent(path);
                    ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog();
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives "DB2 for System i Adapter:
                    // Adapters/Orders".
                    result = CreateContentPane("DB2 for System i Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Same lock rule: AcquireLocks only for a found-but-not-open pane in edit mode.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                    result != null)
                {
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }
                return result;
            }
        }
        #endregion

        #region Open ZDB2 Adapter Control

        /// <summary>
        /// Opens a new ZDB2 adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewzDB2AdapterPane()
        {
            // A fresh zDB2 editor on every call. Its title below uses the wording "DB2 for System
            // z".
            zDB2AdapterContent adapterContent = new zDB2AdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            ViewPane result = CreateContentPane("New DB2 for System z Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens a ZDB2 adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenzDB2AdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // Same path-only lookup key as the other existing-path openers.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    zDB2AdapterContent adapterContent = new zDB2AdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    connectionContent.InitializeContent(path);
                    ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog();
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives "DB2 for System z Adapter:
                    // Adapters/Orders".
                    result = CreateContentPane("DB2 for System z Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Same lock rule as the other existing-path openers.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                    result != null)
                {
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }
                return result;
            }
        }
        #endregion

        #region Open DB2 Adapter Control

        /// <summary>
        /// Opens a new DB2 adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewDB2AdapterPane()
        {
            // A fresh DB2 editor on every call, with no lookup, so repeated calls open separate
            // panes.
            DB2AdapterContent adapterContent = new DB2AdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            ViewPane result = CreateContentPane("New DB2 Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }

        /// <summary>
        /// Opens a DB2 adapter pane.
        /// </summary>
        /// <param name="path">The path of the adapter to open.</param>
        /// <param name="openInEditMode">Optionally open in Edit mode (default is view mode)</param>
        /// <returns></returns>
        public ViewPane OpenDB2AdapterPane(string path, bool openInEditMode)
        {
            {
                ViewPane result;
                // Same path-only lookup key as the other existing-path openers.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(typeof(Content.EditDialog), Content.EditDialog.CreateKeyContent(typeof(Content.AdapterControls.ConnectionAdapterControl), Content.AdapterControls.ConnectionAdapterControl.CreateKeyContent(path)), out result);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    DB2AdapterContent adapterContent = new DB2AdapterContent();
                    ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
                    connectionContent.MainStackPanel.Children.Add(adapterContent);
                    connectionContent.InitializeContent(path);
                    ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog();
                    EditDialog.OpenInEditMode = openInEditMode;
                    EditDialog.EditableContent = connectionContent;
                    // Example: path Adapters/Orders gives "DB2 Adapter: Adapters/Orders".
                    result = CreateContentPane("DB2 Adapter: " + path, @"Images\device.png", new Size(16, 16), EditDialog, true);
                    EditDialog.Host = result;
                    ActivePage.OpenPaneFromRight(result);
                }
                // Same lock rule: the found-but-not-open status in edit mode is the only case that
                // calls AcquireLocks.
                if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen &&
                     result != null)
                {
                    var editDialog = (result as ContentControl).Content as SELLELIN.valreNo.ConfigTool.Content.EditDialog;
                    if (editDialog != null) editDialog.AcquireLocks();
                }
                return result;
            }
        }
        #endregion

        #region Open CouchDB Adapter Control

        /// <summary>
        /// Opens a new couchdb adapter pane.
        /// </summary>
        /// <returns></returns>
        public ViewPane OpenNewCouchDBAdapterPane()
        {

            // A fresh CouchDB editor on every call, layered like the other new-adapter editors:
            // the kind-specific control inside a ConnectionAdapterControl inside an EditDialog.
            CouchDBAdapterContent adapterContent = new CouchDBAdapterContent();
            ConnectionAdapterControl connectionContent = new ConnectionAdapterControl(adapterContent);
            connectionContent.MainStackPanel.Children.Add(adapterContent);
            connectionContent.InitializeNewContent();
            ConfigTool.Content.EditDialog EditDialog = new SELLELIN.valreNo.ConfigTool.Content.EditDialog(true);
            EditDialog.EditableContent = connectionContent;
            ViewPane result = CreateContentPane("New CouchDB Adapter", @"Images\device.png", new Size(16, 16), EditDialog, true);
            // As with every new-adapter pane here, Serialize is cleared before the pane is opened.
            result.Serialize = false;
            EditDialog.Host = result;
            ActivePage.OpenPaneFromRight(result);
            return result;
        }
        #endregion
    }
}
