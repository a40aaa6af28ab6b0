/*
 * Builds an information dialog that tells the user how to make one message path fit the tManager
 * 5.0+ UI style. The constructor works out the name of the path's current map, and for
 * bidirectional paths its return map, according to the path type. It then fills the text lines
 * with steps: rename the found map to the path's name, or create such a map if no name was found.
 * Closing is only requested through RequestDialogClose, which is raised with true from the OK
 * button, Return or Escape.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Interaction logic for NonUI50Compatible.xaml
    /// </summary>
    public partial class NonUI50Compatible : UserControl, IDialogResponse
    {
        private MessagePath transaction;

        public NonUI50Compatible(MessagePath transaction)
        {
            this.transaction = transaction;
            InitializeComponent();

            // An empty string means no map name was found; it selects the "create a map" wording
            // for step 2 below.
            string mapName = "";
            string returnMapName = "";
            switch (transaction.Type)
            {
                // One-way and SQL insert/update paths take the outgoing Map, while GetData and
                // SQLSelect take the ReturnMap; types not listed in the switch leave both names
                // empty.
                case MessagePathType.UniDirectional:
                case MessagePathType.SQLInsert:
                case MessagePathType.SQLUpdate:
                    if (transaction.Map != null)
                        mapName = transaction.Map.Name;
                    break;
                case MessagePathType.GetData:
                case MessagePathType.SQLSelect:
                    if (transaction.ReturnMap != null)
                        mapName = transaction.ReturnMap.Name;
                    break;
                case MessagePathType.SQLDatabase:
                    if (transaction.Map != null)
                    {
                        // SQLDatabase paths take the name from MapPath rather than Map.Name: the
                        // text before "\OutgoingMap", then its last segment after a backslash. For
                        // example, "Db\Orders\OutgoingMap" gives "Db\Orders" and then "Orders".
                        // Without the marker the name stays empty, and without an earlier
                        // backslash the whole prefix is kept.
                        int index = transaction.MapPath.IndexOf("\\OutgoingMap");
                        if (index != -1)
                        {
                            mapName = transaction.MapPath.Substring(0, index);
                            index = mapName.LastIndexOf("\\");
                            if (index != -1)
                                mapName = mapName.Substring(index + 1);
                        }
                    }
                    break;
                // Only bidirectional paths fill both names; returnMapName stays empty for every
                // other type.
                case MessagePathType.BiDirectional:
                    if (transaction.Map != null)
                        mapName = transaction.Map.Name;
                    if (transaction.ReturnMap != null)
                        returnMapName = transaction.ReturnMap.Name;
                    break;
            }
            line1Text.Text = "The '" + transaction.Name + "' message path is not compatible with the tManager 5.0+ UI Style.";
            line2Text.Text = "Take the following steps to make the '" + transaction.Name + "' message path compatible with the tManager 5.0+ UI Style:";
            line3Text.Text = "\t1) Select 'Classic tManager Style' from the top left 'tMgr 5.0+' menu.";
            if (!string.IsNullOrEmpty(mapName))
                line4Text.Text = "\t2) Rename the message path's map '" + mapName + "' to '" + transaction.Name + "'.";
            else
                line4Text.Text = "\t2) Create a map named: '" + transaction.Name + "' and use it as the map for the message path.";
            if (transaction.Type == MessagePathType.BiDirectional)
            {
                if (!string.IsNullOrEmpty(returnMapName))
                    line5Text.Text = "\t3) Rename the message path's return map '" + returnMapName + "' to '" + transaction.Name + "Return'.";
                else
                    line5Text.Text = "\t3) Create a map named: '" + transaction.Name + "Return' and use it as the return map for the message path.";
                line5Text.Visibility = System.Windows.Visibility.Visible;
            }
            else
                line5Text.Visibility = System.Windows.Visibility.Collapsed;
        }

        public event DialogCloseRequest RequestDialogClose;

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DoClose();
        }

        /// <summary>
        /// With no subscriber nothing happens and the dialog stays open; the argument is true on
        /// every path.
        /// </summary>
        private void DoClose()
        {
            if (RequestDialogClose != null)
            {
                RequestDialogClose(true);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OKButton.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = true;
                    DoClose();
                    break;
                // Escape closes the dialog in the same way as Return and OK, with the same true
                // result.
                case Key.Escape:
                    e.Handled = true;
                    DoClose();
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

    }
}
