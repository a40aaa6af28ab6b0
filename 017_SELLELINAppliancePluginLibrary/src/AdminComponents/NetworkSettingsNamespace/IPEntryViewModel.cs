using MvvmPearls.Utilities;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.Commands;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    /// <summary>
    /// Wraps one IPEntry; IP and Subnet read and write straight through to the model, so edits
    /// change the entry at once.
    /// </summary>
    public class IPEntryViewModel
        : ViewModelBase
    {
        private DelegateCommand m_removeCmd;

        public IPEntryViewModel(IChildRemovable<IPEntryViewModel> parent, IPEntry entry)
        {
            m_parent = parent;
            Entry = entry;
            m_removeCmd = new DelegateCommand(Remove, false);
            SelectableBehavior = new SelectableBehavior(this);

            ValidationBehavior = new ValidationBehavior(this);
            ValidationBehavior.RegisterValidation("IP", ValidateIP);
            ValidationBehavior.RegisterValidation("Subnet", ValidateSubnet);
        }

        // The commbase model containing relevant data for this entry
        public IPEntry Entry { get; private set; }

        /// <summary>
        /// The IP Address from the entry
        /// </summary>
        public string IP
        {
            get { return Entry.IPAddress; }
            set
            {
                Entry.IPAddress = value;
            }
        }

        /// <summary>
        /// The Subnet Mask from the entry
        /// </summary>
        public string Subnet
        {
            get { return Entry.SubnetMask; }
            set { Entry.SubnetMask = value; }
        }

        /// <summary>
        /// Method to check if the IP Address is valid
        /// </summary>
        private string ValidateIP(ViewModelBase vm)
        {
            // Both validators take the vm argument only to fit the callback shape; they check this
            // entry's own values.
            return IPValidator.Validate(IP);
        }

        /// <summary>
        /// Method to check if the Subnet is valid
        /// </summary>
        private string ValidateSubnet(ViewModelBase vm)
        {
            // Subnet masks go through the same IPValidator as addresses.
            return IPValidator.Validate(Subnet);
        }

        /// <summary>
        /// Add the remove cmd ICommand so it can be executed from the view.
        /// </summary>
        public ICommand RemoveCmd
        {
            get { return m_removeCmd; }
        }

        // Private member to save the parent
        private IChildRemovable<IPEntryViewModel> m_parent;

        /// <summary>
        /// Method to remove the entry from its parent.
        /// </summary>
        public void Remove()
        {
            // m_parent must be set before this is called, or it throws NullReferenceException.
            m_parent.Remove(this);
        }
        
    }
}
