/*
 * Describes a scan range as a network address plus a subnet mask, both entered as text. Each
 * setter stores the string and, when it parses as an IP address, also keeps the parsed value. Once
 * both parsed values exist, UpdateRange turns them into the inherited LowAddress and HighAddress
 * bounds. On-demand validation rules require both strings to be IP addresses, the two to have the
 * same byte length, and the mask to have contiguous set bits.
 */
using System;
using System.ComponentModel;
using System.Net;

using MvvmPearls.ViewModels.Behaviors;

using SELLELIN.Tools;
using SELLELIN.Tools.Strings;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
  public class MaskSubnet : Subnet
  {
    #region Fields
    /// <summary>
    /// Last successfully parsed forms of NetworkAddress and SubnetMask; both must be non-null
    /// before a range is computed or the length rule can pass.
    /// </summary>
    private IPAddress m_netIP;
    private IPAddress m_maskIP;

    private static PropertyChangedEventArgs _networkAddrArgs;
    private string m_networkAddr;

    private static PropertyChangedEventArgs _maskArgs;
    private string m_mask;
    #endregion

    static MaskSubnet()
    {
      _networkAddrArgs = ObservableHelper.CreateArgs<MaskSubnet>(x => x.NetworkAddress);
      _maskArgs = ObservableHelper.CreateArgs<MaskSubnet>(x => x.SubnetMask);
    }

    public MaskSubnet()
    {
      OnDemandValidationBehavior<MaskSubnet> validation = new OnDemandValidationBehavior<MaskSubnet>(this);
      validation.AddRule(subnet => subnet.NetworkAddress, addr => addr.IsIP(), "Network address must be a valid IP address.");
      validation.AddRule(subnet => subnet.SubnetMask, addr => addr.IsIP(), "Subnet mask must be a valid IP address.");
      // This rule compares the parsed values rather than the strings, so it fails until both
      // properties have parsed at least once.
      validation.AddRule(subnet => ValidateAddressLengths(), "Mask and network addresses must be the same length.");
      validation.AddRule(subnet => subnet.SubnetMask, addr => ValidateMask(addr), "Subnet mask is in an invalid format.");
      ValidationBehavior = validation;
    }

    #region Properties
    public override string Description
    {
      get { return "Subnet mask"; }
    }

    private bool ValidateAddressLengths()
    {
      return m_netIP != null && m_maskIP != null && m_netIP.GetAddressBytes().Length == m_maskIP.GetAddressBytes().Length;
    }

    /// <summary>
    /// Null or unparsable text is invalid. Bits are read with GetBit starting at byte index 1: the
    /// first cleared bit sets zerosFound, and any set bit after that rejects the mask.
    /// </summary>
    private bool ValidateMask(string addr)
    {
      IPAddress parsed;
      if (addr == null || !IPAddress.TryParse(addr, out parsed))
        return false;

      byte[] bytes = parsed.GetAddressBytes();
      bool zerosFound = false;
      for (int i = 1; i < bytes.Length; i++)
      {
        for (int j = 0; j < 8; j++)
        {
          if (zerosFound && bytes[i].GetBit(j))
            return false;
          else if (!bytes[i].GetBit(j))
            zerosFound = true;
        }
      }

      return true;
    }

    public string NetworkAddress
    {
      get { return m_networkAddr; }
      set
      {
        // Assigning an equal value returns early, so no range update or change notification
        // happens.
        if (m_networkAddr != value)
        {
          m_networkAddr = value;
          IPAddress parsed;
          if (IPAddress.TryParse(value, out parsed))
          {
            m_netIP = parsed;
            if (m_maskIP != null)
              UpdateRange();
          }
          RaisePropertyChanged(_networkAddrArgs);
        }
      }
    }
    public string SubnetMask
    {
      get { return m_mask; }
      set
      {
        if (m_mask != value)
        {
          m_mask = value;
          IPAddress parsed;
          if (IPAddress.TryParse(value, out parsed))
          {
            m_maskIP = parsed;
            if (m_netIP != null)
              UpdateRange();
          }
          RaisePropertyChanged(_maskArgs);
        }
      }
    }
    #endregion

    #region Private Methods
    private void UpdateRange()
    {
      byte[] mask = m_maskIP.GetAddressBytes();
      byte[] low = m_netIP.GetAddressBytes();
      if (mask.Length != low.Length)
        return;
      byte[] high = new byte[low.Length];
      low.CopyTo(high, 0);

      for (int i = 0; i < mask.Length; ++i)
      {
        low[i] &= mask[i];      // all the bits that are set in the mask keep the values from the netIP, all else is false.
        // The mask byte is inverted in place only after low has used it, so these three steps must
        // stay in this order.
        mask[i] = (byte)~mask[i];
        high[i] |= mask[i];     // all the bits that are set in the mask keep the values from the netIP, all else are true.
      }

      LowAddress = low;
      HighAddress = high;
    }
    #endregion
  }
}
