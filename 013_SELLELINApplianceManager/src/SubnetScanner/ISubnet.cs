using System.Collections.Generic;
using System.ComponentModel;
using System.Net;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
  /// <summary>
  /// A range of addresses to scan, described in one of the forms the user can choose.
  /// </summary>
  public interface ISubnet : IDataErrorInfo
  {
    string Description { get; }
    IEnumerable<IPAddress> Addresses { get; }
  }
}
