/*
 * Describes a scan range as one address containing '*' wildcards. An address containing '.' is
 * treated as IPv4, where each '*' becomes 0 for the low bound and 255 for the high bound. An
 * address containing ':' is treated as IPv6, where each '*' becomes 0 or a single F. Both results
 * must parse as IP addresses. Validation and UpdateRange both call GenerateIPAddresses, and it
 * signals failure with ValidationException.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;

using MvvmPearls.ViewModels.Behaviors;

using SELLELIN.Tools;
using SELLELIN.Tools.Strings;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
  public class WildcardSubnet : Subnet
  {
    #region Fields
    private static PropertyChangedEventArgs _wildcardArgs;
    private string m_wildcard;
    #endregion

    static WildcardSubnet()
    {
      _wildcardArgs = ObservableHelper.CreateArgs<WildcardSubnet>(x => x.WildcardAddress);
    }

    public WildcardSubnet()
    {
      OnDemandValidationBehavior<WildcardSubnet> behavior = new OnDemandValidationBehavior<WildcardSubnet>(this);
      behavior.AddRule(subnet => subnet.WildcardAddress, ValidateWildcardAddress);
      ValidationBehavior = behavior;
    }

    #region Properties
    public override string Description
    {
      get { return "Address with wildcards"; }
    }

    /// <summary>
    /// A successful generation means the address is valid. Otherwise the exception's message
    /// becomes the validation message.
    /// </summary>
    private bool ValidateWildcardAddress(string address, out string msg)
    {
      try
      {
        IPAddress low, high;
        GenerateIPAddresses(address, out low, out high);
        msg = null;
        return true;
      }
      catch (ValidationException ex)
      {
        msg = ex.Message;
        return false;
      }
    }

    public string WildcardAddress
    {
      get { return m_wildcard; }
      set
      {
        if (m_wildcard != value)
        {
          m_wildcard = value;
          // The new value is stored before this check, so the range is updated only when that
          // value has no validation error.
          if (!ValidationBehavior.HasPropertyError("WildcardAddress"))
            UpdateRange();
          RaisePropertyChanged(_wildcardArgs);
        }
      }
    }
    #endregion

    #region Private Methods
    private void UpdateRange()
    {
      try
      {
        IPAddress low, high;
        GenerateIPAddresses(WildcardAddress, out low, out high);
        LowAddress = low.GetAddressBytes();
        HighAddress = high.GetAddressBytes();
      }
      catch (ValidationException)
      {
        // Clearing both bounds makes Addresses produce an empty sequence.
        LowAddress = null;
        HighAddress = null;
      }
    }

    private void GenerateIPAddresses(string address, out IPAddress low, out IPAddress high)
    {
      if (String.IsNullOrWhiteSpace(address))
        throw new ValidationException("Wildcard address can't be blank.");

      // Determine what type of adress is being used
      string lowStr, highStr;
      if (address.Contains('.'))
      {
        lowStr = address.Replace("*", "0");
        highStr = address.Replace("*", "255");
      }
      else if (address.Contains(':'))
      {
        lowStr = address.Replace("*", "0");
        highStr = address.Replace("*", "F");
      }
      else
      {
        throw new ValidationException("Wildcard address is not a valid IP address.");
      }

      // Parsing catches any other malformed text, such as a wildcard mixed with digits within one
      // octet.
      if (!IPAddress.TryParse(lowStr, out low) || !IPAddress.TryParse(highStr, out high))
        throw new ValidationException("Wildcard address is not in the correct format.");
    }
    #endregion
  }
}
