/*
 * Supplies the email adapter section of an adapter editor, optionally in a notification-only mode
 * chosen at construction. InitializeSpecificContent records the hosting BaseAdapterControl, binds
 * the adapter and hides the parent's connection timeout row. Setting ReadOnly to false then
 * substitutes a clone or a newly created adapter, and each assignment also reaches the parent's
 * m_editAdapter. ValidateSpecificContent copies the mode flag onto the adapter, and the help ID
 * depends on that flag.
 */
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Xml;
using System.Windows;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for SmtpAdapterContent.xaml
    /// </summary>
    public partial class SmtpAdapterContent : UserControl, IAdapterContent
    {
        /// <summary>
        /// This mode is passed to the factory for new adapters and applied by
        /// ValidateSpecificContent. It stays false when the parameterless constructor is used.
        /// </summary>
        private bool bNotificationOnly = false;
        public SmtpAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set 
            {
                m_editAdapter = value;
                // ParentControl must already be set, which InitializeSpecificContent ensures
                // before it assigns.
                ParentControl.m_editAdapter = value;
            }
        }
        private SmtpAdapter m_editAdapter;

        private BaseAdapterControl ParentControl;
        private bool m_readonly;        

        public SmtpAdapterContent()
        {
            InitializeComponent();  
            CheckForAdapterChangeInPathsAndEndpoints = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML is initialized before the mode is
        /// stored.
        /// </summary>
        public SmtpAdapterContent(bool bNotificationOnly) : this()
        {
            this.bNotificationOnly = bNotificationOnly;
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        #region IAdapterContent Members

        public EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd)
        {
            return cmd;
        }

        public void InitializeSpecificContent(Adapter a, BaseAdapterControl parent)
        {
            ParentControl = parent;

            if (a != null)
            {
                EditAdapter = a as SmtpAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            // The parent's connection timeout label and field are collapsed on every call,
            // including when the adapter is null.
            ParentControl.ConnTimeoutLabel.Visibility = Visibility.Collapsed;
            ParentControl.ConnectionTimeout.Visibility= Visibility.Collapsed;
            DataContext = EditAdapter;
        }

        public bool ReadOnly
        {
            get{ return m_readonly; }
            set
            {
                m_readonly = value;
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as SmtpAdapter;
                    }
                    else
                    {
                        // The factory receives the mode, so a new adapter can be created as
                        // notification-only. The name starts with Email and is unique among the
                        // project's adapters.
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateSmtpAdapter(AppContainer.Project, bNotificationOnly);
                        EditAdapter.Name = StringUtility.GetUniqueName("Email", 
                            new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForAdapterNameUsed));
                        // This default port applies to new adapters only; clones keep theirs.
                        EditAdapter.Port = 2809;
                    }

                    DataContext = EditAdapter;
                }
            }
        }

        public int GetContextHelpID()
        {
            // This reads the adapter's own flag, so an adapter must be set. Notification-only
            // adapters get a separate help ID.
            return m_editAdapter.NotificationOnly ? 86 : 61;
        }


        public void Save(){}


        public void ValidateSpecificContent()
        {
            //This property has to be set before validation is called, because we cannot start the validation
            //prior to this being set.
            if(string.IsNullOrEmpty(ParentControl.AdapterName))
            {
                // An adapter whose name is already filled in keeps the NotificationOnly value it
                // has.
                EditAdapter.NotificationOnly = bNotificationOnly;
            }
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            return m_editAdapter.Export(xmlDoc);
        }

        public bool IsInvalidFields(out string msg)
        {
            msg = "Validation successful.";
            return false;
        }

        #endregion
    }
}
