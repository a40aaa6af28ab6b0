using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Shows the legal agreements of the appliance (title and text) with Agree and Decline. Closing
    /// the pane any other way counts as Decline. After DisableAgree it only shows them.
    /// </summary>
    public partial class LegalAgreementDlg : UserControl, IPaneContent
    {
        /// <summary>
        /// One agreement: its title (the name the appliance records the acceptance under) and text.
        /// </summary>
        public class Agreement
        {
            public string Title { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// The agreements every appliance ships with, as text files in the program folder
        /// (the same two platform agreements 017's BasePlugin lists).
        /// </summary>
        public static readonly string[][] PlatformAgreements =
        {
            new[] { "Appliance License Agreement", "LicenseAgreement.txt" },
            new[] { "3rd Party License Agreements", "THIRDPARTYLICENSEREADME.txt" }
        };

        private readonly Window m_owner;
        private Config m_config;
        private IEditHandler m_editHandler;
        private ViewPane m_host;
        private bool? m_agreed;

        /// <summary>
        /// Raised once with true (Agree) or false (Decline or closed).
        /// </summary>
        public event Action<bool> Answered;

        public LegalAgreementDlg(Window owner)
        {
            m_owner = owner;
            InitializeComponent();
        }

        /// <summary>
        /// Shows every platform agreement.
        /// </summary>
        public void InitializeContent(Config config, IEditHandler handler)
        {
            InitializeContent(config, handler, PlatformAgreements.Select(a => a[0]));
        }

        /// <summary>
        /// Shows the named platform agreements; a text file that is not installed is named instead.
        /// </summary>
        public void InitializeContent(Config config, IEditHandler handler, IEnumerable<string> titles)
        {
            m_config = config;
            m_editHandler = handler;
            List<Agreement> list = new List<Agreement>();
            foreach (string[] agreement in PlatformAgreements.Where(a => titles.Contains(a[0])))
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, agreement[1]);
                list.Add(new Agreement
                {
                    Title = agreement[0],
                    Text = File.Exists(file) ? File.ReadAllText(file) : "The text of this agreement (" + file + ") is not installed."
                });
            }
            agreements.ItemsSource = list;
            if (list.Count > 0)
                agreements.SelectedIndex = 0;
        }

        /// <summary>
        /// Read-only view: no Agree, and Decline becomes Close.
        /// </summary>
        public void DisableAgree()
        {
            AgreeButton.Visibility = Visibility.Collapsed;
            CloseButton.Content = "Close";
        }

        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                if (m_host != null) m_host.Closed -= host_Closed;
                m_host = value;
                if (m_host != null) m_host.Closed += host_Closed;
            }
        }

        private void Answer(bool agreed)
        {
            if (m_agreed.HasValue)
                return;
            m_agreed = agreed;
            if (m_host != null) m_host.Close();
            if (Answered != null) Answered(agreed);
        }

        private void host_Closed(object sender, RoutedEventArgs e)
        {
            Answer(false);
        }

        private void Agree_Click(object sender, RoutedEventArgs e)
        {
            Answer(true);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Answer(false);
        }

        private void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(m_owner, ContextIDs.License_Management);
            if (m_config != null && m_editHandler != null)
            {
                LogMessageEditCommand cmd = new LogMessageEditCommand(m_config.ConfigVersion, LogType.AUDIT,
                    "Help Page: License Management, accessed from License Agreement Dialog");
                m_editHandler.ExecuteCommand(cmd, null, Dispatcher, null);
            }
        }
    }
}
