using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.Tools;
using SELLELIN.Tools.Comparers;
using SELLELIN.Tools.Strings;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
    /// <summary>
    /// A subnet object for specifying an ip address range.
    /// </summary>
    public class AddrRangeSubnet : Subnet
    {
        /// <summary>
        /// Hold the last successfully parsed addresses; an unparsable edit leaves them, and the
        /// range, at their previous values.
        /// </summary>
        private IPAddress m_firstIP;
        private IPAddress m_secondIP;

        // Start property support
        private string m_firstAddr;
        /// <summary>
        /// Cached once per type so each change notification reuses the same args instead of
        /// rebuilding them from the expression.
        /// </summary>
        private static PropertyChangedEventArgs _firstAddrArgs =
            ObservableHelper.CreateArgs<AddrRangeSubnet>(x => x.FirstAddress);
        // End property support

        // Start property support
        private string m_secondAddr;
        private static PropertyChangedEventArgs _secondAddrArgs =
            ObservableHelper.CreateArgs<AddrRangeSubnet>(x => x.SecondAddress);
        // End property support

        /// <summary>
        /// Constructor
        /// </summary>
        public AddrRangeSubnet()
        {
            var validationBehavior = new OnDemandValidationBehavior<AddrRangeSubnet>(this);
            validationBehavior.AddRule(subnet => subnet.FirstAddress, addr => addr.IsIP(), "First address must be a valid IP address.");
            validationBehavior.AddRule(subnet => subnet.SecondAddress, addr => addr.IsIP(), "Second address must be a valid IP address.");
            // Both addresses must parse, so an IPv4 and an IPv6 end (4 vs 16 bytes) fail this rule
            // even when each is valid on its own.
            validationBehavior.AddRule(subnet => ValidateAddressLengths(), "Low addresses and high address must be the same length.");

            this.ValidationBehavior = validationBehavior;
        }

        public override string Description
        {
            get { return "Address range"; }
        }

        /// <summary>
        /// Validates that the first address and the second address are the same length.
        /// </summary>
        /// <returns>True, if the first address and the second address are the same length; false, otherwise.</returns>
        private bool ValidateAddressLengths()
        {
            // Compares byte counts only, so mixing an IPv4 and an IPv6 address is what makes this
            // false.
            return m_firstIP != null && m_secondIP != null && m_firstIP.GetAddressBytes().Length == m_secondIP.GetAddressBytes().Length;
        }

        /// <summary>
        /// Validate the address as a network mask.
        /// </summary>
        /// <param name="addr">Address to be used as mask.</param>
        /// <returns>True, if mask is valid; false, otherwise.</returns>
        private bool ValidateMask(string addr)
        {
            IPAddress ip;
            if (addr == null || !IPAddress.TryParse(addr, out ip))
                return false;

            var bytes = ip.GetAddressBytes();
            var hitOff = false;

            // The loop starts at byte 1, so the first byte is never checked; once a clear bit is
            // seen, any later set bit rejects the mask.
            for (var i = 1; i < bytes.Length; i++)
            {
                for (var j = 0; j < 8; j++)
                {
                    if (hitOff)
                    {
                        if (bytes[i].GetBit(j))
                            return false;
                    }
                    else
                    {
                        if (bytes[i].GetBit(j) == false)
                            hitOff = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// First address to include in subnet.
        /// </summary>
        public string FirstAddress
        {
            get { return m_firstAddr; }
            set
            {
                // The raw text is stored even when it does not parse, so the validation rules can
                // report on what the user typed.
                if (m_firstAddr != value)
                {
                    m_firstAddr = value;

                    IPAddress addr;
                    if (IPAddress.TryParse(value, out addr))
                    {
                        m_firstIP = addr;

                        // The range is only recomputed once both ends have parsed at least once.
                        if (m_secondIP != null)
                            UpdateRange();
                    }

                    RaisePropertyChanged(_firstAddrArgs);
                }
            }
        }

        /// <summary>
        /// Second address to end range on.
        /// </summary>
        public string SecondAddress
        {
            get { return m_secondAddr; }
            set
            {
                if (m_secondAddr != value)
                {
                    m_secondAddr = value;

                    IPAddress addr;
                    if (IPAddress.TryParse(value, out addr))
                    {
                        m_secondIP = addr;

                        // Mirrors FirstAddress: the range waits until the first address has also
                        // parsed.
                        if (m_firstIP != null)
                            UpdateRange();
                    }

                    RaisePropertyChanged(_secondAddrArgs);
                }
            }
        }

        /// <summary>
        /// Update the last known range.
        /// </summary>
        private void UpdateRange()
        {
            // Compare the two addresses, use whichever one is less as the low address of the range.
            if (IPComparer.CompareAddresses(m_firstIP, m_secondIP) < 0)
            {
                // Whichever address compares lower becomes LowAddress, so the user may enter the
                // two ends in either order.
                this.LowAddress = m_firstIP.GetAddressBytes();
                this.HighAddress = m_secondIP.GetAddressBytes();
            }
            else
            {
                this.LowAddress = m_secondIP.GetAddressBytes();
                this.HighAddress = m_firstIP.GetAddressBytes();
            }
        }
    }
}
