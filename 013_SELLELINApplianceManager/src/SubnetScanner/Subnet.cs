/*
 * Base view model for the subnet kinds. Subclasses fill LowAddress and HighAddress, and Addresses
 * lazily lists every address from low to high by counting with BigInteger. Validation errors are
 * exposed through IDataErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Numerics;

using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;

using SELLELIN.Tools;
using SELLELIN.Tools.Strings;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
  public abstract class Subnet : ViewModelBase, ISubnet, IDataErrorInfo
  {
    #region Properties
    public abstract string Description { get; }

    /// <summary>
    /// This will only work with IPv4 addresses.
    /// </summary>
    protected byte[] LowAddress { get; set; }
    /// <summary>
    /// This will only work with IPv4 addresses.
    /// </summary>
    protected byte[] HighAddress { get; set; }

    protected IEnumerable<byte[]> ByteAddresses
    {
      get
      {
        // With either bound unset, no addresses are produced.
        if (LowAddress == null || HighAddress == null)
          return Enumerable.Empty<byte[]>();

        var low = new BigInteger(LowAddress.Reverse().Concat(new byte[] { 0 }).ToArray());
        var high = new BigInteger(HighAddress.Reverse().Concat(new byte[] { 0 }).ToArray());
        var length = LowAddress.Length;
        var addresses = IEnumerableUtility.RecursiveTraverse(low, (BigInteger num, out BigInteger next) =>
        {
          // Each step moves to num + 1 and continues while the result is still at or below high.
          next = num + 1;
          return next <= high;
        });
        return addresses.Select(num => num.ToByteArray().Concat(new byte[length]).Take(length).Reverse().ToArray());
      }
    }

    public IEnumerable<IPAddress> Addresses
    {
      get { return ByteAddresses.Select(addr => new IPAddress(addr)); }
    }
    #endregion
  }
}
