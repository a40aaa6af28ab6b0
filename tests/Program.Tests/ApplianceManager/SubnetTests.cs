/*
 * Each of the four subnet kinds is built from strings, then its Error text and the dotted
 * addresses it enumerates are checked. Valid input must leave Error null. Bad input must set Error
 * instead of throwing, and in the wildcard case it must also give an empty range. Ranges are
 * compared as ordered string arrays, so they must start at the lowest address and include both
 * ends.
 */
using System.Linq;
using SELLELIN.ApplianceManager.SubnetScanner;
using Xunit;

namespace Program.Tests.ApplianceManager
{
    /// <summary>
    /// The four ways the subnet scanner takes a range (013 SubnetScanner), on 127.0.0.0/8 (one range runs on to 128.0.0.1).
    /// </summary>
    public class SubnetTests
    {
        /// <summary>
        /// Dotted strings let a whole range be checked with one Assert.Equal, which compares order
        /// as well as content.
        /// </summary>
        static string[] Addresses(Subnet subnet)
        {
            return subnet.Addresses.Select(a => a.ToString()).ToArray();
        }

        [Fact]
        public void MaskSubnetCoversTheNetworkOfTheAddress()
        {
            // Mask .252 keeps the top 30 bits. The last byte 9 (00001001) AND 252 (11111100) gives
            // 8, so the range runs from 8 to 11, counting both the network and the broadcast
            // address.
            var subnet = new MaskSubnet { NetworkAddress = "127.0.0.9", SubnetMask = "255.255.255.252" };

            Assert.Null(subnet.Error);
            Assert.Equal(new[] { "127.0.0.8", "127.0.0.9", "127.0.0.10", "127.0.0.11" }, Addresses(subnet));
        }

        [Fact]
        public void MaskWithOnesAfterZerosIsRefused()
        {
            var subnet = new MaskSubnet { NetworkAddress = "127.0.0.0", SubnetMask = "255.0.255.0" };

            Assert.Contains("Subnet mask is in an invalid format.", subnet.Error);
        }

        [Fact]
        public void WildcardStandsForEveryValueOfItsByte()
        {
            var subnet = new WildcardSubnet { WildcardAddress = "127.0.3.*" };

            string[] addresses = Addresses(subnet);
            Assert.Null(subnet.Error);
            // 256 means every value of the last byte, from 0 through 255.
            Assert.Equal(256, addresses.Length);
            Assert.Equal("127.0.3.0", addresses.First());
            Assert.Equal("127.0.3.255", addresses.Last());
        }

        [Fact]
        public void WildcardThatIsNoAddressGivesAnErrorAndNoRange()
        {
            // The text does not parse as an address, so both an error and an empty enumeration are
            // required.
            var subnet = new WildcardSubnet { WildcardAddress = "appliance-*" };

            Assert.NotNull(subnet.Error);
            Assert.Empty(subnet.Addresses);
        }

        [Fact]
        public void RangeRunsFromTheLowerToTheHigherAddressInEitherOrder()
        {
            // The addresses are given high first, and the expected result still runs upward.
            var subnet = new AddrRangeSubnet { FirstAddress = "127.0.0.20", SecondAddress = "127.0.0.17" };

            Assert.Null(subnet.Error);
            Assert.Equal(new[] { "127.0.0.17", "127.0.0.18", "127.0.0.19", "127.0.0.20" }, Addresses(subnet));
        }

        [Fact]
        public void MaskOfAnotherAddressFamilyIsAnErrorNotAnException()
        {
            // A 4-byte IPv4 address paired with a 16-byte IPv6 mask.
            var subnet = new MaskSubnet { NetworkAddress = "127.0.0.9", SubnetMask = "ffff::" };

            Assert.Contains("Mask and network addresses must be the same length.", subnet.Error);
        }

        [Fact]
        public void RangeAcross128Point0Point0Point0HoldsEveryAddress()
        {
            var subnet = new AddrRangeSubnet { FirstAddress = "127.255.255.254", SecondAddress = "128.0.0.1" };

            Assert.Null(subnet.Error);
            Assert.Equal(new[] { "127.255.255.254", "127.255.255.255", "128.0.0.0", "128.0.0.1" }, Addresses(subnet));
        }

        [Fact]
        public void CidrPrefixKeepsTheNetworkBits()
        {
            // /30 clears the low two bits, so 5 (101) becomes 4 and the range runs from 4 to 7.
            var subnet = new CIDRSubnet { NetworkAddress = "127.0.0.5", Postfix = "30" };

            Assert.Null(subnet.Error);
            Assert.Equal(new[] { "127.0.0.4", "127.0.0.5", "127.0.0.6", "127.0.0.7" }, Addresses(subnet));
        }

        /// <summary>
        /// The three refused cases are an all-zero target, a prefix of 32 that equals IPv4's bit
        /// length, and a prefix that is not a number. Assert.Contains lets the error hold more
        /// text.
        /// </summary>
        [Theory]
        [InlineData("0.0.0.0", "8", "\"0.0.0.0\" is not a valid target address.")]
        [InlineData("127.0.0.1", "32", "Prefix can't be greater than or equal to address bit length.")]
        [InlineData("127.0.0.1", "x", "CIDR prefix must be an integer")]
        public void CidrRefusesWhatNamesNoRange(string address, string prefix, string error)
        {
            var subnet = new CIDRSubnet { NetworkAddress = address, Postfix = prefix };

            Assert.Contains(error, subnet.Error);
        }
    }
}
