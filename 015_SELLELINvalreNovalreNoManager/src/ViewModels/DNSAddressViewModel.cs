using SELLELIN.Tools.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    /// <summary>
    /// View model for a single DNS Address entry.
    /// </summary>
    public class DNSAddressViewModel : ViewModelBase
    {
        #region Constructors

        public DNSAddressViewModel(string address)
        {
            SelectableBehavior = new SelectableBehavior(this);

            // keep track of the address.
            Address = address;
        }
        #endregion Constructors

        #region Public members

        /// <summary>
        /// Stores the text of the address.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Returns the raw address, so list and text displays show the entry as-is.
        /// </summary>
        public override string ToString()
        {
            return Address;
        }

        #endregion Public members
    }
}
