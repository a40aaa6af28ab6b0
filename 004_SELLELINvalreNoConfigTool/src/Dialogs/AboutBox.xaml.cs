using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.ConfigTool.Exceptions;
using FluentFTP;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Dialog box that will show the application's version info.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(string version, Visibility javaVisibility)
        {
            InitializeComponent();

            Version.Content = version;
            JavaIcon.Visibility = javaVisibility;
            // The end year is read from the local clock each time the box opens, so it follows the
            // current year with no code change.
            CopyrightLabel.Content = string.Format("Copyright 2022-{0} Northwind Software", DateTime.Now.Year);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // focus on OK button
            OKButton.Focus();
        }

        private void SnekkyButton_Click(object sender, RoutedEventArgs e)
        {
            FtpClient client = new FtpClient("192.168.1.4", "<ftp-user>", "<ftp-password>");

            client.Config.ConnectTimeout = 10000;
            client.Config.ReadTimeout = 10000;
            client.Config.DataConnectionType = FtpDataConnectionType.AutoPassive;

            client.Connect();
            client.GetNameListing("/ftp/FTPTest0.xml");

            string parentPath = "/ftp/";
            string root = "FTPTest";
            IEnumerable<FtpListItem> matchItems = client.GetListing(parentPath).Where(x => x.FullName.Contains(root));
            // Where the number starts: "/ftp/" is 5 characters and "FTPTest" is 7, so the number
            // begins at index 12.
            int firstIndex = (parentPath + root).Length;
            // The number runs from index 12 up to the first '.' after it. For "/ftp/FTPTest12.xml"
            // the '.' is at index 14, so 2 characters are read, giving "12".
            int max = matchItems.Select(x => 
                {
                    int tmp;
                    if(int.TryParse(x.FullName.Substring(firstIndex, x.FullName.IndexOf('.', firstIndex) - firstIndex), out tmp))
                    {
                        return tmp;
                    }
                    else
                    {
                        // Names whose middle part is not a number count as -1, so they do not
                        // raise the maximum above any real numbered file.
                        return -1;
                    }
                }).Max();
            MessageBox.Show($"Max = {max}");

            return;
        }
    }
}
