using System;
using System.Linq;
using SELLELIN.Tools;
using ValidationRules = SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
	/// <summary>
	/// View model for an IPEntry
	/// </summary>
	public class IPEntryViewModel : ViewModelBase
	{
		/// <summary>
		/// the IPEntry from thr EditModel
		/// </summary>
		public IPEntry Entry
		{
			get;
			private set;
		}

		/// <summary>
		/// initialize a new instance of IPEntryViewModel for an existing IPEntry
		/// </summary>
		/// <param name="entry">editmodel entry</param>
		/// <exception cref="System.ArgumentNullException">thrown if null is passed in</exception>
		public IPEntryViewModel(IPEntry entry)
		{
			if (entry == null)
			{
				throw new ArgumentNullException("entry");
			}

			ValidationBehavior validation = new ValidationBehavior(this);
			ValidationBehavior = validation;
			SelectableBehavior = new SelectableBehavior(this);

			// Validation keys must match the property names "IP" and "Subnet" for errors to reach
			// the matching fields.
			validation.RegisterValidation("IP", ValidateIP);
			validation.RegisterValidation("Subnet", ValidateSubnet);

			Entry = entry;
		}

		/// <summary>
		/// Gets or sets the IP address
		/// </summary>
		public string IP
		{
			get
			{
				// No backing field is kept; reads and writes go straight to the wrapped entry, so
				// changes apply to it immediately.
				return Entry.IPAddress;
			}
			set
			{
				// The setter raises no change notification and does no validation; invalid text is
				// stored on the entry and reported only through the registered validation.
				Entry.IPAddress = value;
			}
		}

		/// <summary>
		/// Gets or sets the Subnet.
		/// </summary>
		public string Subnet
		{
			get
			{
				return Entry.SubnetMask;
			}
			set
			{
				Entry.SubnetMask = value;
			}
		}

		/// <summary>
		/// callback function for IP address validation.  Uses IPValidation class to validate.
		/// </summary>
		/// <param name="vm">not used</param>
		/// <returns>a validation error mesage or null if IP is okay</returns>
		private string ValidateIP(ViewModelBase vm)
		{
			string errorMsg;
			if (!ValidationRules.IPValidation.Validate(IP, out errorMsg))
			{
				// A non-null message marks the field invalid; null means it passed.
				return errorMsg;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// callback function for Subnet validation.  Uses IPValidation class to validate.
		/// </summary>
		/// <param name="vm">not used</param>
		/// <returns>a validation error mesage or null if Subnet is okay</returns>
		private string ValidateSubnet(ViewModelBase vm)
		{
			string errorMsg;
			// The subnet mask is checked with the same rule as an address, so any value that
			// passes as an address is accepted here.
			if (!ValidationRules.IPValidation.Validate(Subnet, out errorMsg))
			{
				return errorMsg;
			}
			else
			{
				return null;
			}
		}
	}
}
