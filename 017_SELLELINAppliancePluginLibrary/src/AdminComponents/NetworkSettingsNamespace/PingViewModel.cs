/*
 * Ping diagnostic view model that keeps the message count as bound text. It copies the count into
 * PingCommandInfo only when the text passes validation, which requires an integer from 1 to 50.
 */
using System;
using System.ComponentModel;
using MvvmPearls.Metadata;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;


namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
  internal class PingViewModel : DiagnosticInfoViewModel
  {
    public override string Name
    {
      get { return "Ping"; }
    }

    private PingCommandInfo m_info;

    public PingViewModel()
    {
      m_info = new PingCommandInfo();
      InitBase();
      // The text starts from the info object's default so the two begin in sync.
      m_numMsgs = m_info.NumMessages.ToString();
      ValidationBehavior.RegisterValidation("NumMessages", ValidateNumMessages);
    }

    public override DiagCommandInfo Info
    {
      get
      {
        return m_info;
      }
    }

    //============================================================
    //NumMessages Property
    private string m_numMsgs;
    public string NumMessages
    {
      get
      {
        return m_numMsgs;
      }
      set
      {
        if (m_numMsgs != value)
        {
          // The text is stored before validation runs, because ValidateNumMessages reads the
          // NumMessages property. Invalid text such as "0" is kept for display while m_info keeps
          // the last valid count, so int.Parse only sees text that has already passed validation.
          m_numMsgs = value;

          //validate
          if (String.IsNullOrEmpty(((IDataErrorInfo)this.ValidationBehavior)["NumMessages"]))
          {
            m_info.NumMessages = int.Parse(value);
          }

          this.OnPropertyChanged("NumMessages");
        }
      }
    }
    /// <summary>
    /// For example, "51" fails the upper bound, "-3" the lower, and "abc" or an empty string the
    /// numeric check.
    /// </summary>
    private string ValidateNumMessages(ViewModelBase vm)
    {
      Int32 ports;
      if (Int32.TryParse(NumMessages, out ports))
      {
        if (ports <= 0)
        {
          return "Number of messages must be greater than or equal to 1.";
        }
        else if (ports > 50)
        {
          return "Number of messages must be less than or equal to 50";
        }
        return null;
      }
      return "Number of messages must be a numeric value.";
    }
  }
}
