/*
 * View model for the trace-route diagnostic. On top of the base host and timeout, it edits a
 * maximum hop count as text and a resolve-names flag that goes straight to the TracertCommandInfo.
 * The constructor creates the command info, copies its MaxHops default into the text field and
 * calls InitBase. It then registers ValidateMaxHops on the ValidationBehavior set up by the base.
 */
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using SELLELIN.Tools.ViewModels;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Network_Diagnostics
{
    /// <summary>
    /// This is the data model for the Trace Route function view-model
    /// </summary>
    class TraceRouteViewModel : DiagnosticInfoViewModel
    {
        #region Fields

        private TracertCommandInfo m_info;
        private string m_maxHops;

        #endregion
        #region Bindings

        public override string Name
        {
            get { return "Trace Route"; }
        }

        public override DiagnosticCommandInfo Info
        {
            get { return m_info; }
        }

        public TraceRouteViewModel()
        {
            this.m_info = new TracertCommandInfo();

            this.m_maxHops = this.m_info.MaxHops.ToString();

            InitBase();

            this.ValidationBehavior.RegisterValidation("MaxHops", ValidateMaxHops);
        }

        

        /// <summary>
        /// This property has no validation and raises no PropertyChanged; the flag lives only in
        /// the command info.
        /// </summary>
        public bool ResolveNames
        {
            get
            {
                return m_info.ResolveNames;
            }
            set
            {
                m_info.ResolveNames = value;
            }
        }

        public string MaxHops
        {
            get { return m_maxHops; }
            set
            {
                if (m_maxHops != value)
                {
                    // Saved before validation since ValidateMaxHops reads MaxHops. Only text in
                    // range is parsed into m_info.MaxHops.
                    m_maxHops = value;

                    if (string.IsNullOrEmpty(this.ValidationBehavior["MaxHops"]))
                    {
                        m_info.MaxHops = int.Parse(value);
                    }

                    OnPropertyChanged("MaxHops");
                }
            }
        }

        #endregion

        #region Field Checking

        private string ValidateMaxHops(ViewModelBase vm)
        {
            int maxHops;
            // Accepts 1 to 100 inclusive. For example, "150" fails the upper bound and "ten" fails
            // TryParse.
            if (int.TryParse(this.MaxHops, out maxHops))
            {
                if (maxHops <= 0)
                {
                    return "Max hops must be greater than or equal to 1.";
                }
                else if (maxHops > 100)
                {
                    return "Max hops must be less than or equal to 100";
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "Max hops must be a numeric value.";
            }
        }

        #endregion
    }
}
