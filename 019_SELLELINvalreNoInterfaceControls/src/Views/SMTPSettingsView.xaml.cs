/*
 * Hosts the SMTP settings view model inside a view pane. A MessagePrefix dependency property is
 * bound two-way in code to the view model's SMTPMessagePrefix, so code-behind can change the
 * prefix. The import button reads a chosen text file and assigns its whole content to
 * MessagePrefix, and the binding carries it to the view model. DataContext changes move the Busy
 * and Finished subscriptions that drive the blocking overlay. They also copy the config and edit
 * handler that the context-help command uses for its audit log entry.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls.Views
{
    //-----------------------------------------------------------------------

    /// <summary>
    /// Control for SMTP Settings
    /// </summary>

    public partial class SMTPSettingsView : UserControl, IPaneContent
    {
        /// <summary>
        /// Defaults to an empty string; BindsTwoWayByDefault makes bindings to this property
        /// two-way unless they set their own mode.
        /// </summary>
        public static DependencyProperty MessagePrefixProperty =
           DependencyProperty.Register("MessagePrefix", typeof(string), typeof(SMTPSettingsView), new FrameworkPropertyMetadata("",
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Reference to the ViewPane hosting this control
        /// </summary>

        public ViewPane Host
        {
            get;
            set;
        }

        public SMTPSettingsView()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SMTPSettingsView_DataContextChanged);

            // The path is relative to the DataContext, so the binding follows view model swaps.
            // PropertyChanged pushes each assignment to SMTPMessagePrefix immediately instead of
            // waiting for focus loss.
            Binding binding1 = new Binding("SMTPMessagePrefix");
            binding1.Mode = BindingMode.TwoWay;
            binding1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.SetBinding(SMTPSettingsView.MessagePrefixProperty, binding1);
        }

        void SMTPSettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SMTPSettingsVM vm = e.OldValue as SMTPSettingsVM;
            if (vm != null)
            {
                // New delegate objects still detach the earlier handlers, because removal matches
                // on target and method.
                vm.Busy -= new Action<string>(OnBusy);
                vm.Finished -= new Action(OnFinished);

                // If the new DataContext is not an SMTPSettingsVM, these values from the old view
                // model stay in the fields.
                m_config = vm.m_config;
                m_editHandler = vm.m_editHandler;
            }

            vm = e.NewValue as SMTPSettingsVM;
            if (vm != null)
            {
                vm.Busy += new Action<string>(OnBusy);
                vm.Finished += new Action(OnFinished);

                // These are the config and edit handler used later when ContextHelp_Executed
                // writes its log entry.
                m_config = vm.m_config;
                m_editHandler = vm.m_editHandler;
            }
        }

        /// <summary>
        /// Accessor for the ViewModel on the DataContext
        /// </summary>
        public SMTPSettingsVM ViewModel
        {
            get
            {
                // Returns null when the DataContext is not an SMTPSettingsVM.
                return this.DataContext as SMTPSettingsVM;
            }
        }

        void OnBusy(string msg)
        {
            // The view model supplies the overlay text; OnFinished removes the overlay.
            busyControl.StartBlocking(msg);
        }

        void OnFinished()
        {
            busyControl.StopBlocking();
        }

        /// <summary>
        /// Message prefix control
        /// </summary>

        public string MessagePrefix
        {
            // Reads and writes go through the dependency property so the binding set in the
            // constructor sees every change.
            get { return (string)GetValue(MessagePrefixProperty); }
            set { SetValue(MessagePrefixProperty, value); }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            FileStream fStream;

            FileDlgProperties props = new FileDlgProperties();
            props.CheckFileExists = true;
            props.CheckPathExists = true;
            props.DefaultExt = "txt";
            props.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            props.FilterIndex = 0;
            props.Title = "Import Message Body";
            props.ValidateNames = true;

            string fileName = Util.ShowOpenFileDialog(props);

            // A null file name skips the import and leaves the prefix unchanged.
            if (fileName != null)
            {
                // The file is opened read-only, and the using block disposes the stream even if
                // reading throws.
                using (fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // StreamReader's default encoding reads the file as UTF-8 unless a byte-order
                    // mark indicates another encoding.
                    StreamReader sr = new StreamReader(fStream);

                    // Replaces the whole prefix with the file's full content, and the two-way
                    // binding then updates SMTPMessagePrefix on the view model.
                    MessagePrefix = sr.ReadToEnd();

                    fStream.Close();
                }
            }
        }

        //------------------------
        // Commands: ContexHelp
        //------------------------

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(Application.Current.MainWindow, HelpInterface.ContextIDs.SMTP_Settings);

            string msg = "Help Page: SMTP Settings, accessed from SMTP Settings View";
            // m_config and m_editHandler come from the last SMTPSettingsVM set as DataContext; the
            // command runs on this control's dispatcher.
            LogMessageEditCommand cmd = new LogMessageEditCommand(m_config.ConfigVersion, LogType.AUDIT, msg);
            m_editHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        /**************
         * Attributes 
         **************/

        private IEditHandler m_editHandler;      // For sending log messages

        private Config m_config;
    }
}
