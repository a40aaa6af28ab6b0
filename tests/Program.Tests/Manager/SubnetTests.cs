/*
 * Exercises the static address-form parsers of Subnet (range, CIDR, mask and wildcard), its
 * address counting, its refusal of malformed input, and a short scan. Each parser returns the
 * first and last address through out parameters, and CalculateNumAddresses counts both ends.
 */
using System;
using System.Net;
using System.Threading;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using Xunit;

namespace Program.Tests.Manager
{
    /// <summary>
    /// The network browser's subnet model as the Manager's SubnetSettingsControl and NetControl use it
    /// (address forms, address counts, scanning). Only 127.0.0.0/8 is used.
    /// </summary>
    public class SubnetTests
    {
        private static long Count(IPAddress start, IPAddress end)
        {
            return Subnet.CalculateNumAddresses(start, end);
        }

        [Fact]
        public void EachAddressFormGivesItsRange()
        {
            IPAddress start, end;

            Subnet.GetAddressRange("127.0.0.1", "127.0.0.10", out start, out end);
            Assert.Equal(10, Count(start, end));

            Subnet.GetCidrSubnet("127.0.1.77/24", out start, out end);
            Assert.Equal(IPAddress.Parse("127.0.1.0"), start);
            Assert.Equal(IPAddress.Parse("127.0.1.255"), end);

            Subnet.GetMaskSubnet("255.255.255.252", "127.0.2.9", out start, out end);
            Assert.Equal(IPAddress.Parse("127.0.2.8"), start);
            Assert.Equal(4, Count(start, end));

            // The * octet spans 0 to 255 while the other octets stay fixed.
            Subnet.GetSingleAddress("127.0.*.1", out start, out end);
            Assert.Equal(IPAddress.Parse("127.0.0.1"), start);
            Assert.Equal(IPAddress.Parse("127.0.255.1"), end);
        }

        [Fact]
        public void InvalidRangesAreRefused()
        {
            IPAddress start, end;
            // Each of these throws: a start after its end, a mask whose one-bits are not
            // contiguous, and a prefix longer than 32 bits.
            Assert.Throws<ArgumentException>(() => Subnet.GetAddressRange("127.0.0.9", "127.0.0.1", out start, out end));
            Assert.Throws<ArgumentException>(() => Subnet.GetMaskSubnet("255.0.255.0", "127.0.0.0", out start, out end));
            Assert.Throws<ArgumentException>(() => Subnet.GetCidrSubnet("127.0.0.0/33", out start, out end));
        }

        [Fact]
        public void ScanOfAddressesWithoutApplianceFindsNone()
        {
            Subnet subnet = new Subnet(null, new CommandFactory(new ConfigObjectFactory()), new ConfigObjectFactory());
            subnet.SetAddressRange("127.0.0.2", "127.0.0.4");
            subnet.ScanAsync();
            // Polls up to 100 times at 100 ms, giving the scan about ten seconds to finish before
            // Scanning is asserted false.
            for (int i = 0; i < 100 && subnet.Scanning; i++)
                Thread.Sleep(100);
            Assert.False(subnet.Scanning);
            // A finished scan reports ScanProgress as 100.0, and with no appliance on these
            // addresses the list stays empty.
            Assert.Equal(100.0, subnet.ScanProgress);
            Assert.Empty(subnet.Appliances);
        }
    }
}
