/*
 * Exposes trace-route options to the view. ResolveNames passes straight through to a
 * TracertCommandInfo, while MaxHops is kept as text so the view can bind any input. The text is
 * copied into the command info as an integer only when the validation behavior reports no error
 * for MaxHops.
 */
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Appliance;
using System.Windows.Data;

using System.Net.NetworkInformation;

using System.Windows.Controls;
using MvvmPearls.ViewModels.Behaviors;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace {
  /// <summary>
  /// View model for the trace route operation.
  /// </summary>
  class TraceRouteViewModel : DiagnosticInfoViewModel {

    // The command information - backing for info
    private TracertCommandInfo m_info;
    // Binding of max hops to view
    private string m_maxHops;

    public TraceRouteViewModel() {
      m_info = new TracertCommandInfo();
      InitBase();
      // Seeded from the command info's own hop count, so the text starts in step with the value
      // that will be sent.
      m_maxHops = m_info.MaxHops.ToString();
      ValidationBehavior.RegisterValidation("MaxHops", ValidateMaxHops);
    }

    public override string Name {
      get { return "Trace Route"; }
    }

    public override DiagCommandInfo Info {
      get { return m_info; }
    }

    public bool ResolveNames {
      get { return m_info.ResolveNames; }
      set { m_info.ResolveNames = value; }
    }

    public string MaxHops {
      get { return m_maxHops; }
      set {
        if (m_maxHops != value) {
          m_maxHops = value;
          // Parsing happens only when "MaxHops" has no validation error, so non-numeric or
          // out-of-range text stays in m_maxHops while m_info keeps its last accepted hop count.
          if (string.IsNullOrEmpty(ValidationBehavior["MaxHops"])) {
            m_info.MaxHops = int.Parse(value);
          }
          OnPropertyChanged("MaxHops");
        }
      }
    }

    /// <summary>
    /// Reads the MaxHops property, not the vm argument. Accepts 1 through 100: "0" gives the
    /// lower-bound message, "101" the upper-bound one, "abc" the numeric one, and a null result
    /// means valid.
    /// </summary>
    private string ValidateMaxHops(ViewModelBase vm) {
      int hops;
      if (int.TryParse(MaxHops, out hops)) {
        if (hops <= 0) {
          return "Max hops must be greater than or equal to 1.";
        } else if (hops > 100) {
          return "Max hops must be less than or equal to 100";
        } else {
          return null;
        }
      } else {
        return "Max hops must be a numeric value.";
      }
    }
  }
}
