/*
 * Edits a CouchDB endpoint's database name and starts schema import or update for it. Load binds
 * the endpoint as DataContext; the browse button sends an asynchronous database enumeration
 * through the endpoint's adapter and shows the results as a pop-up menu whose selection fills
 * dbName. Valid and both schema buttons depend on dbName holding text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Controls.ViewPaneLibrary;

using MessageBox = System.Windows.MessageBox;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for CouchDBEndpointControl.xaml
    /// </summary>
    public partial class CouchDBEndpointControl
        : UserControl, ICustomContent, IPaneContent
    {
        private CouchDBEndpoint m_endpoint = null;

        public CouchDBEndpointControl()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                // No backing field: the read-only state is dbName's enabled state, so enabling
                // dbName elsewhere changes this value too.
                return !this.dbName.IsEnabled;
            }
            set
            {
                this.dbName.IsEnabled = !value;
                this.dbBrowseButton.IsEnabled = !value;
            }
        }

        public void Load(ConfigObject obj)
        {
            m_endpoint = obj as CouchDBEndpoint;
            // Clearing first forces the bindings to refresh even when the same endpoint is loaded
            // again, because assigning an equal DataContext raises no change.
            this.DataContext = null;
            this.DataContext = m_endpoint;
        }

        public bool Valid(out string message)
        {
            // Only checks that something was entered; a name of spaces still passes.
            if(string.IsNullOrEmpty(dbName.Text))
            {
                message = "The database was not specified for your CouchDB endpoint.";
                return false;
            }

            message = "Validation successful.";
            return true;
        }

        public void ApplyChanges()
        {

        }

        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host { get; set; }

        #region Control Handlers

        private void DBs_Click(object sender, RoutedEventArgs e)
        {
            if (m_endpoint == null)
            {
                return;
            }
			
            AppContainer.configWindow.StartBlocking("Enumerating DBs...");
            // Uses the owning adapter's Path; the context is null because this menu has a single
            // use.
            EnumDBsCommand command = new EnumDBsCommand(m_endpoint.Adapter.Path);
            AppContainer.commClient.SendCommandAsync(command, null, EnumDBsResponse, this.Dispatcher);

        }

        private void EnumDBsResponse(CommandResponse resp, object context)
        {
            // Unblocks before branching so each outcome leaves the window usable; a non-list or
            // empty result ends with no menu.
            AppContainer.configWindow.StopBlocking();
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                StringListResponse slist = resp as StringListResponse;
                if (slist == null || slist.Strings.Count == 0)
                {
                    return;
                }

                System.Windows.Controls.ContextMenu context_menu = new System.Windows.Controls.ContextMenu();

                MenuItem new_item = new MenuItem();
                new_item.Header = "Select Database";
                new_item.FontWeight = System.Windows.FontWeights.Bold;
                new_item.FontStyle = System.Windows.FontStyles.Italic;
                new_item.FontSize = 14;
                new_item.IsEnabled = false;


                Uri myUri = new Uri(new Uri("pack://application:,,,/"), System.Windows.Application.Current.StartupUri);
                Uri imageUri = new Uri(myUri.Scheme + "://" + myUri.DnsSafeHost + "/Images/cursor.png", System.UriKind.RelativeOrAbsolute);
                new_item.Icon = new Image { Source = new BitmapImage(imageUri) };
                context_menu.Items.Add(new_item);

                foreach (string db in slist.Strings)
                {
                    MenuItem submenu_item = new MenuItem(); //SUBMENU SPECIFICALLY

                    // Different from others.  Done to account for "_" in db name. "_" is the access key marker in a header; "__" yields the underscore character instead.
                    submenu_item.Header = db.Replace("_","__");
                    // Tag keeps the unescaped name, e.g. database my_db gets header "my__db",
                    // which shows as my_db, while Tag stays my_db for DBSelectComplete to copy
                    // into dbName.
                    submenu_item.Tag = db;
                    submenu_item.Click += new RoutedEventHandler(DBSelectComplete);
                    context_menu.Items.Add(submenu_item);
                }

                context_menu.PlacementTarget = this.dbBrowseButton;
                context_menu.Placement = PlacementMode.Top;

                context_menu.IsOpen = true;
                return;
            }
            
            
            // Only a non-success status reaches this message.
            AppContainer.ShowMessageBox("Error enumerating databases.");
   }


        void DBSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem sel_item = sender as MenuItem;
            sel_item.Click -= new RoutedEventHandler(DBSelectComplete); //get rid of multitude of event instances.
            // Writing Text lets Valid and the schema buttons see the chosen name.
            dbName.Text = sel_item.Tag as string;
        }

        #endregion

        private void ImportSchema_Click(object sender, RoutedEventArgs e)
        {
            // Both schema actions need a loaded endpoint and a non-empty name, otherwise the click
            // does nothing.
            if (m_endpoint != null && !string.IsNullOrEmpty(dbName.Text))
            {
                // The cast gives null if the endpoint's adapter is not a CouchDBAdapter.
                CouchDBAdapter adap = m_endpoint.Adapter as CouchDBAdapter;
                DatabaseSchemaImport.ExecuteImport(adap, dbName.Text, this.Dispatcher);
            }
        }

        private void UpdateSchema_Click(object sender, RoutedEventArgs e)
        {
            if (m_endpoint != null && !string.IsNullOrEmpty(dbName.Text))
            {
                CouchDBAdapter adap = m_endpoint.Adapter as CouchDBAdapter;
                DatabaseSchemaImport.ExecuteUpdate(adap, dbName.Text, this.Dispatcher);
            }
        }
    }
}
