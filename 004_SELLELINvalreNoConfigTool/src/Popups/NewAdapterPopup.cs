/*
 * Builds and opens a context menu for creating adapters, but only when the current config holds
 * fewer adapters than the system limit. The constructor counts adapters with a visitor over
 * AppContainer.Config. At or above the limit it shows an error and builds no menu. Otherwise
 * GetMenuList supplies the items, and each item stores the caller's completion callback in its
 * Tag. A click runs a static handler that checks the licence for that adapter type, opens a new
 * adapter pane, and passes the pane to SetupCallback, which reads the callback back from the Tag
 * and subscribes it to the pane's EditDialog. GetMenuList does not check the limit itself, so
 * building items through it directly skips that check.
 */
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.EditModel;


namespace SELLELIN.valreNo.ConfigTool.Popups
{
    /// <summary>
    /// Holds no fields or state, and the constructor does all the work, so creating an instance is
    /// what checks the limit and shows the menu.
    /// </summary>
    public class NewAdapterPopup
    {
        /// <summary>
        /// The four placement arguments pass unchanged to the ContextMenu.
        /// newAdapterCompleteCallback is never invoked here; it only travels through the menu
        /// items' Tag until a dialog is opened.
        /// </summary>
        public NewAdapterPopup(UIElement placementTarget, PlacementMode placementMode, double horizontalOffset, double verticalOffset, EventHandler newAdapterCompleteCallback)
        {
            // Check to see if we are at the limit for number of adapters
            var configCountVisitor = new ConfigObjectCountVisitor();
            // The visitor walks the whole current config and tallies objects; only its
            // AdapterCount is read here.
            AppContainer.Config.accept(configCountVisitor);
            // The comparison is >=, so with MaxAdapters = 10, a config holding 10 adapters is
            // refused, while one holding 9 opens the menu and allows the tenth to be created.
            if (configCountVisitor.AdapterCount >= SystemLimits.Instance.MaxAdapters)
            {
                // On this branch no menu exists, so the callback is never attached and no pane can
                // be opened from here.
                AppContainer.ShowMessageBox("Maximum number of adapters has been reached for this appliance.\nYou cannot create a new adapter.", "Error");
            }
            else
            {
                ContextMenu menu = new ContextMenu();

                // The loop variable is typed Control rather than MenuItem because the list also
                // holds a Separator; a foreach typed MenuItem would throw InvalidCastException
                // when it reached that entry.
                foreach (Control menuItem in GetMenuList(newAdapterCompleteCallback))
                {
                    menu.Items.Add(menuItem);
                }

                // Add the context menu to the form's button
                menu.PlacementTarget = placementTarget;
                // All placement values are set before IsOpen, so the popup is positioned against
                // the target at the moment it opens.
                menu.Placement = placementMode;
                menu.HorizontalOffset = horizontalOffset;
                menu.VerticalOffset = verticalOffset;

                // Open the context menu popup
                menu.IsOpen = true;
            }
        }


        /// <summary>
        /// Retrieves the menu list (separate from the UI).
        /// </summary>
        public static IList<Control> GetMenuList(EventHandler newAdapterCompleteCallback)
        {
            // Create the menu list
            List<Control> menulist = new List<Control>();


            // Every entry below follows the same pattern: header text, a static click handler, and
            // the callback stored in Tag. Because the handlers are static, the Tag on the sender
            // is their only route back to the callback.
            MenuItem oracle = new MenuItem();
            oracle.Header = "Create New Oracle Adapter...";
            oracle.Click += OnCreateOracleAdapter;
            // SetupCallback only attaches the callback if this Tag holds an EventHandler. A null
            // callback therefore leaves the Tag null, and nothing is attached later.
            oracle.Tag = newAdapterCompleteCallback;
            menulist.Add(oracle);

            MenuItem mssql = new MenuItem();
            mssql.Header = "Create New MSSQL Adapter...";
            mssql.Click += OnCreateMSSQLAdapter;
            mssql.Tag = newAdapterCompleteCallback;
            menulist.Add(mssql);

            MenuItem mysql = new MenuItem();
            mysql.Header = "Create New MySQL Adapter...";
            mysql.Click += OnCreateMySQLAdapter;
            mysql.Tag = newAdapterCompleteCallback;
            menulist.Add(mysql);

            MenuItem postgresql = new MenuItem();
            postgresql.Header = "Create New PostgreSql Adapter...";
            postgresql.Click += OnCreatePostgreSqlAdapter;
            postgresql.Tag = newAdapterCompleteCallback;
            menulist.Add(postgresql);

            MenuItem iDB2 = new MenuItem();
            iDB2.Header = "Create New DB2 for System i Adapter...";
            iDB2.Click += OnCreateiDB2Adapter;
            iDB2.Tag = newAdapterCompleteCallback;
            menulist.Add(iDB2);

            MenuItem zDB2 = new MenuItem();
            zDB2.Header = "Create New DB2 for System z Adapter...";
            zDB2.Click += OnCreatezDB2Adapter;
            zDB2.Tag = newAdapterCompleteCallback;
            menulist.Add(zDB2);

            // This entry is wired to OnCreateDB2Adapter and is distinct from the System i and
            // System z DB2 entries above it; each has its own licence check and pane opener.
            MenuItem adoSQLAdapter = new MenuItem();
            adoSQLAdapter.Header = "Create New DB2 Adapter...";
            adoSQLAdapter.Click += OnCreateDB2Adapter;
            adoSQLAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(adoSQLAdapter);

            MenuItem couchdb = new MenuItem();
            couchdb.Header = "Create New CouchDB Adapter...";
            couchdb.Click += OnCreateCouchDBAdapter;
            couchdb.Tag = newAdapterCompleteCallback;
            menulist.Add(couchdb);

            MenuItem mongodb = new MenuItem();
            mongodb.Header = "Create New MongoDB Adapter...";
            mongodb.Click += OnCreateMongoDBAdapter;
            mongodb.Tag = newAdapterCompleteCallback;
            menulist.Add(mongodb);

            MenuItem accessExcel = new MenuItem();
            accessExcel.Header = "Create New Access/Excel Adapter...";
            accessExcel.Click += OnCreateAccessAdapter;
            accessExcel.Tag = newAdapterCompleteCallback;
            menulist.Add(accessExcel);

            // The separator divides the first ten entries from the rest. It has no Tag or Click
            // handler and is the reason the list is typed as Control.
            menulist.Add(new Separator());

            MenuItem jmsAdapter = new MenuItem();
            jmsAdapter.Header = "Create New JMS Adapter...";
            jmsAdapter.Click += OnCreateJMSAdapter;
            jmsAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(jmsAdapter);

            MenuItem jmsOWLAdapter = new MenuItem();
            jmsOWLAdapter.Header = "Create New JMS OWL Adapter...";
            jmsOWLAdapter.Click += OnCreateJMSOWLAdapter;
            jmsOWLAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(jmsOWLAdapter);

            MenuItem jmsAMQAdapter = new MenuItem();
            jmsAMQAdapter.Header = "Create New JMS AMQ Adapter...";
            jmsAMQAdapter.Click += OnCreateJMSAMQAdapter;
            jmsAMQAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(jmsAMQAdapter);

            MenuItem jmsXMSAdapter = new MenuItem();
            jmsXMSAdapter.Header = "Create New JMS XMS Adapter...";
            jmsXMSAdapter.Click += OnCreateJMSXMSAdapter;
            jmsXMSAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(jmsXMSAdapter);

            MenuItem wmqAdapter = new MenuItem();
            wmqAdapter.Header = "Create New WMQ Adapter...";
            wmqAdapter.Click += OnCreateWMQAdapter;
            wmqAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(wmqAdapter);

            MenuItem mqttAdapter = new MenuItem();
            mqttAdapter.Header = "Create New MQTT Adapter...";
            mqttAdapter.Click += OnCreateMqttAdapter;
            mqttAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(mqttAdapter);

            MenuItem msmqAdapter = new MenuItem();
            msmqAdapter.Header = "Create New MSMQ Adapter...";
            msmqAdapter.Click += OnCreateMSMQAdapter;
            msmqAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(msmqAdapter);

            MenuItem tcpAdapter = new MenuItem();
            tcpAdapter.Header = "Create New TCP/IP Adapter...";
            tcpAdapter.Click += OnCreateTCPAdapter;
            tcpAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(tcpAdapter);

            MenuItem wsAdapter = new MenuItem();
            wsAdapter.Header = "Create New Web Service Adapter...";
            wsAdapter.Click += OnCreateWSAdapter;
            wsAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(wsAdapter);

            MenuItem wsClientAdapter = new MenuItem();
            wsClientAdapter.Header = "Create New Web Service Client Adapter...";
            wsClientAdapter.Click += OnCreateWSClientAdapter;
            wsClientAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(wsClientAdapter);

            MenuItem restWSAdapter = new MenuItem();
            restWSAdapter.Header = "Create New REST Web Service Adapter...";
            restWSAdapter.Click += OnCreateRESTWSAdapter;
            restWSAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(restWSAdapter);

            MenuItem restWSClientAdapter = new MenuItem();
            restWSClientAdapter.Header = "Create New REST Web Service Client Adapter...";
            restWSClientAdapter.Click += OnCreateRESTWSClientAdapter;
            restWSClientAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(restWSClientAdapter);

            MenuItem restClientAdapter = new MenuItem();
            restClientAdapter.Header = "Create New REST Client Adapter...";
            restClientAdapter.Click += OnCreateRESTClientAdapter;
            restClientAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(restClientAdapter);

            // The header reads Email, but the item is wired to the Smtp licence check and pane
            // opener.
            MenuItem smtpAdapter = new MenuItem();
            smtpAdapter.Header = "Create New Email Adapter...";
            smtpAdapter.Click += OnCreateSmtpAdapter;
            smtpAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(smtpAdapter);

            MenuItem ftpAdapter = new MenuItem();
            ftpAdapter.Header = "Create New Ftp Adapter...";
            ftpAdapter.Click += OnCreateFtpAdapter;
            ftpAdapter.Tag = newAdapterCompleteCallback;
            menulist.Add(ftpAdapter);

            // List order is the on-screen order: 25 MenuItems and one Separator, 26 controls in
            // all.
            return menulist;
        }


        /// <summary>
        /// Each handler has the same shape: the licence check for its adapter type runs first. When
        /// it returns false, no pane is opened and the callback is not attached, so the caller is
        /// never notified for that click.
        /// </summary>
        private static void OnCreateOracleAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsOracleLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewOracleAdapterPane();
                // Here sender is the clicked MenuItem, which is what lets SetupCallback find the
                // callback in its Tag.
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateMSSQLAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsMSSQLLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewMSSQLAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateMySQLAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsMySQLLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewMySQLAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreatePostgreSqlAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsPostgreSqlLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewPostgreSqlAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateiDB2Adapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsiDB2Licensed(true))
            {
                var pane = AppContainer.layout.OpenNewiDB2AdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreatezDB2Adapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IszDB2Licensed(true)) 
            {
                var pane = AppContainer.layout.OpenNewzDB2AdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateDB2Adapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsDB2Licensed(true))
            {
                var pane = AppContainer.layout.OpenNewDB2AdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateCouchDBAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsCouchDBLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewCouchDBAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateMongoDBAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsMongoDBLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewMongoDBAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateAccessAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsAccessLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewAccessAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateJMSAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsJMSLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewJMSAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateJMSOWLAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsJMSOWLLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewJMSOWLAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateJMSAMQAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsJMSAMQLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewJMSAMQAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateJMSXMSAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsJMSXMSLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewJMSXMSAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateWMQAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsWMQLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewWMQAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateMqttAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsMqttLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewMqttAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateMSMQAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsMSMQLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewMSMQAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateTCPAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsTCPLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewTCPAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateWSAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsWSLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewWSAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateWSClientAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsWSClientLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewWSClientAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateRESTWSAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsRESTWSLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewRESTWSAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateRESTWSClientAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsRESTWSClientLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewRESTWSClientAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateRESTClientAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsRESTClientLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewRESTClientAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateSmtpAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsSmtpLicensed(true))
            {
                // This is the only pane opener here that takes an argument; the rest of the
                // handler matches the others.
                var pane = AppContainer.layout.OpenNewSmtpAdapterPane(false);
                SetupCallback(sender, pane);
            }
        }

        private static void OnCreateFtpAdapter(object sender, RoutedEventArgs e)
        {
            if (AppContainer.LicenseActivation.IsFtpLicensed(true))
            {
                var pane = AppContainer.layout.OpenNewFtpAdapterPane();
                SetupCallback(sender, pane);
            }
        }

        /// <summary>
        /// Attaching the callback requires three type checks to pass in turn: sender is a MenuItem,
        /// its Tag is an EventHandler, and the pane's Content is an EditDialog. If any check fails,
        /// the method returns without doing anything or raising an error, so the pane stays open
        /// but the caller is never notified.
        /// </summary>
        private static void SetupCallback(object sender, ViewPane pane)
        {
            if (sender is MenuItem menuItem)
            {
                if (menuItem.Tag is EventHandler callback)
                {
                    if (pane.Content is EditDialog dialog)
                    {
                        // The handler is added with +=, so the callback runs every time this
                        // dialog raises ChangesApplied, which may be more than once for the same
                        // pane.
                        dialog.ChangesApplied += callback;
                    }
                }
            }
        }
    }
}
