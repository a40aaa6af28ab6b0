using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Dialog content that offers a list of strings; Selection holds the chosen one after OK and
    /// stays empty when the dialog is cancelled. The caller's state rides along in context.
    /// </summary>
    public partial class StringSelectControl : UserControl, IPaneContent
    {
        public object context;

        public StringSelectControl()
        {
            InitializeComponent();
            Selection = "";
        }

        public ViewPane Host { get; set; }

        public string Selection { get; private set; }

        public void FillList(List<string> items)
        {
            list.ItemsSource = items;
            if (items.Count > 0)
                list.SelectedIndex = 0;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Selection = list.SelectedItem as string ?? "";
            if (Host != null)
                Host.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Selection = "";
            if (Host != null)
                Host.Close();
        }

        private void list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (list.SelectedItem != null)
                OK_Click(sender, e);
        }
    }
}
