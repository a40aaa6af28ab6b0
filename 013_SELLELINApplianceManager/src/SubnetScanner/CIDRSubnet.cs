using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Net;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.Tools;
using SELLELIN.Tools.Strings;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
    /// <summary>
    /// Defines a subnet using CIDR notation.
    /// </summary>
    public class CIDRSubnet : Subnet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CIDRSubnet()
        {
            var validationBehavior = new OnDemandValidationBehavior<CIDRSubnet>(this);
            // This rule returns a message string, or null when the address and prefix together
            // form a usable subnet.
            validationBehavior.AddRule(subnet => subnet.ValidateAddress(subnet.NetworkAddress, subnet.Postfix));
            validationBehavior.AddRule(subnet => subnet.NetworkAddress, addr => addr.IsIP(), "Network address must be a valid IP address");
            validationBehavior.AddRule(subnet => subnet.Postfix, addr => addr.IsInt(), "CIDR prefix must be an integer");

            this.ValidationBehavior = validationBehavior;
        }

        /// <summary>
        /// Description of the subnet definition type.
        /// </summary>
        public override string Description
        {
            get { return "CIDR notation"; }
        }

        // Start property support
        private string m_netAddress;
        private static PropertyChangedEventArgs _netAddrArgs =
            ObservableHelper.CreateArgs<CIDRSubnet>(x => x.NetworkAddress);

        /// <summary>
        /// Network address to use when parsing.
        /// </summary>
        public string NetworkAddress
        {
            get { return m_netAddress; }
            set
            {
                if (m_netAddress != value)
                {
                    // Save the current value.
                    this.m_netAddress = value;

                    // Validate the new value and update the range if the value is valid.
                    string msg;
                    // The range only moves for a valid address/prefix pair; otherwise LowAddress
                    // and HighAddress keep their last values.
                    if (this.ValidateAddress(m_netAddress, m_postfix, out msg))
                        this.UpdateRange();

                    // Notify any observers that the property has been updated.
                    RaisePropertyChanged(_netAddrArgs);
                }
            }
        }
        // End property support

        /// <summary>
        /// Validates the CIDR address and postfix.
        /// </summary>
        /// <param name="address">CIDR network address. Used with postfix to define subnet.</param>
        /// <param name="postfix">CIDR postfix used to define subnet.</param>
        /// <returns>Null, when the address and postfix are valid; otherwise, a message that indicates what failed parsing.</returns>
        private string ValidateAddress(string address, string postfix)
        {
            string msg;
            return this.ValidateAddress(address, postfix, out msg) ? null : msg;
        }

        /// <summary>
        /// Validates the CIDR address and postfix.
        /// </summary>
        /// <param name="address">CIDR network address. Used with postfix to define subnet.</param>
        /// <param name="postfix">CIDR postfix used to define subnet.</param>
        /// <param name="msg">Message that indicates what failed parsing when the function returns false.</param>
        /// <returns>True, when the address and postfix can be converted to a valid subnet; false otherwise.</returns>
        private bool ValidateAddress(string address, string postfix, out string msg)
        {
            if (address == null)
            {
                msg = "Address is null.";
                return false;
            }

            IPAddress ip;
            // Accepts both IPv4 and IPv6 text, so the allowed prefix depends on the family (under
            // 32 or under 128).
            if (IPAddress.TryParse(address, out ip) == false)
            {
                msg = "Address is not a valid IP address.";
                return false;
            }

            int postfixVal;

            // Verify the postfix is numeric.
            if (int.TryParse(postfix, NumberStyles.Integer, CultureInfo.InvariantCulture, out postfixVal) == false)
            {
                msg = "Prefix is not a numeric value.";
                return false;
            }

            // Get address values and verify that the address is not zero (i.e. we're scanning our own device).
            var ipValues = ip.GetAddressBytes();
            if (!IPAddressUtility.ValidateIPBytes(ipValues))
            {
                // "0.0.0.0" means that we're scanning our own device.
                msg = @"""0.0.0.0"" is not a valid target address.";
                return false;
            }

            // Calculate the number of bits governed by the IP address.
            var addrBits = ipValues.Length * 8;

            if (postfixVal < 0)
            {
                msg = "Prefix can't be negative.";
                return false;
            }

            // Verify that the postfix is valid for the address given.
            // i.e. the postfix is less than the address' length.
            if (postfixVal >= addrBits)
            {
                msg = string.Format("Prefix can't be greater than or equal to address bit length.");
                return false;
            }

            msg = null;
            return true;
        }

        // Start property support
        private string m_postfix;
        private static PropertyChangedEventArgs _postfixArgs =
            ObservableHelper.CreateArgs<CIDRSubnet>(x => x.Postfix);

        /// <summary>
        /// Network address postfix to use when parsing.
        /// </summary>
        public string Postfix
        {
            get { return m_postfix; }
            set
            {
                if (m_postfix != value)
                {
                    this.m_postfix = value;

                    string msg;
                    // Same order as NetworkAddress: store the text, update the range only if
                    // valid, then notify.
                    if (this.ValidateAddress(m_netAddress, m_postfix, out msg))
                        this.UpdateRange();

                    RaisePropertyChanged(_postfixArgs);
                }
            }
        }
        // End property support

        /// <summary>
        /// Update the low/high address for the subnet.
        /// </summary>
        private void UpdateRange()
        {
            // Attempt to parse the address and postfix values into something useful.
            IPAddress ip;
            int postfixValue;
            // Parsing again guards against either value being unparsable when this is called.
            if (IPAddress.TryParse(m_netAddress, out ip) == false)
                return;
            if (int.TryParse(m_postfix, NumberStyles.Integer, CultureInfo.InvariantCulture, out postfixValue) == false)
                return;

            var lowAddress = ip.GetAddressBytes();
            var highAddress = new byte[lowAddress.Length];
            lowAddress.CopyTo(highAddress, 0);

            // Find the offset into the network address of the last bit in the subnet.
            var byteOffset = postfixValue / 8;
            var bitOffset = postfixValue % 8;

            // Generate a mask to clear all bits previous to the offset
            var mask = (byte)(0xff >> bitOffset);

            // Set all bits ahead of the address offset.
            highAddress[byteOffset] |= mask;

            // Clear all bits after the address offset.
            mask = (byte)~mask;
            // The low address keeps only the network bits, so the range starts at the subnet base,
            // not at the typed host address.
            lowAddress[byteOffset] &= mask;

            // Free the remaining bytes after the offset.
            byteOffset++;
            // Bytes after the partial byte are fully host bits: 0x00 in the low address and 0xFF
            // in the high address.
            for (; byteOffset < lowAddress.Length; byteOffset++)
            {
                highAddress[byteOffset] = 0xff;
                lowAddress[byteOffset] = 0x0;
            }

            // Set the low/high subnet range on the object.
            this.LowAddress = lowAddress;
            this.HighAddress = highAddress;
        }
    }
}
