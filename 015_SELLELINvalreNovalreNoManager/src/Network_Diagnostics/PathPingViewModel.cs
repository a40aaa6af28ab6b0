/*
 * View model for the path-ping diagnostic. Besides the host and timeout handled by the base, it
 * edits maximum hops, query count and period as text, and pushes each into the PathPingCommandInfo
 * only when its own range check passes. The constructor creates the command info, copies its three
 * numeric defaults into the text fields and calls InitBase for host and timeout. Finally it adds
 * three validators to the ValidationBehavior that the base constructor already created. Host and
 * timeout checking stays on here because HostTimeoutUsed is left as the base set it.
 */
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using SELLELIN.Tools.ViewModels;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Network_Diagnostics
{
    /// <summary>
    /// This is the data model for the Path Ping function view-model
    /// </summary>
    class PathPingViewModel : DiagnosticInfoViewModel
    {
        #region Fields

        private PathPingCommandInfo m_info;
        private string m_numQueries = "10";
        private string m_period = "1000";
        private string m_maxHops;

        #endregion

        #region Bindings

        public override string Name
        {
            get { return "Path Ping"; }
        }

        public override DiagnosticCommandInfo Info
        {
            get { return m_info; }
        }

        public PathPingViewModel()
        {
            m_info = new PathPingCommandInfo();

            // The text fields are filled from the command info so they start in step with the
            // values held there.
            this.m_maxHops = this.m_info.MaxHops.ToString();
            this.m_numQueries = this.m_info.NumQueries.ToString();
            this.m_period = this.m_info.Period.ToString();

            InitBase();

            // Registration has to come after the base constructor, which is where
            // ValidationBehavior is assigned.
            this.ValidationBehavior.RegisterValidation("MaxHops", ValidateMaxHops);
            this.ValidationBehavior.RegisterValidation("NumQueries", ValidateNumQueries);
            this.ValidationBehavior.RegisterValidation("Period", ValidatePeriod);
        }

        /// <summary>
        /// Bound straight to the command info. A plain flag needs no text validation, and this
        /// setter raises no PropertyChanged.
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
                    // The text is stored before the check because ValidateMaxHops reads the
                    // MaxHops property. Rejected text stays in the field while m_info.MaxHops
                    // keeps the last valid number.
                    m_maxHops = value;

                    if (string.IsNullOrEmpty(this.ValidationBehavior["MaxHops"]))
                    {
                        m_info.MaxHops = int.Parse(value);
                    }

                    OnPropertyChanged("MaxHops");
                }
            }
        }

        public string NumQueries
        {
            get { return m_numQueries; }
            set
            {
                if (m_numQueries != value)
                {
                    m_numQueries = value;

                    if (string.IsNullOrEmpty(this.ValidationBehavior["NumQueries"]))
                    {
                        m_info.NumQueries = int.Parse(value);
                    }

                    OnPropertyChanged("NumQueries");
                }
            }
        }

        public string Period
        {
            get { return m_period; }
            set
            {
                if (m_period != value)
                {
                    m_period = value;

                    // Same store-then-validate pattern as MaxHops. For example, "600001" fails
                    // ValidatePeriod and m_info.Period is left unchanged.
                    if (string.IsNullOrEmpty(this.ValidationBehavior["Period"]))
                    {
                        m_info.Period = int.Parse(value);
                    }

                    OnPropertyChanged("Period");
                }
            }
        }

        #endregion

        #region Field Checking

        private string ValidateMaxHops(ViewModelBase vm)
        {
            int maxHops;
            // Accepts 1 to 100 inclusive. "0", "-5" and "101" get range messages, and any
            // non-integer text, including empty, gets the numeric message.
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

        private string ValidateNumQueries(ViewModelBase vm)
        {
            int numQueries;
            // Same 1 to 100 window as max hops, with the upper bound held in a local so the
            // message can format it.
            int maxQueries = 100;
            if (int.TryParse(this.NumQueries, out numQueries))
            {
                if (numQueries <= 0)
                {
                    return "Number of queries must be greater than or equal to 1.";
                }
                else if (numQueries > maxQueries)
                {
                    return string.Format("Number of queries must be less than or equal to {0}", maxQueries);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "Number of queries  must be a numeric value.";
            }
        }

        private string ValidatePeriod(ViewModelBase vm)
        {
            int period;
            // 10 * 60 * 1000 is 600000, so the allowed period is 1 to 600000 inclusive.
            int maxPeriodValue = 10 * 60 * 1000;
            if (int.TryParse(this.Period, out period))
            {
                if (period <= 0)
                {
                    return "Period must be greater than or equal to 1.";
                }
                else if (period > maxPeriodValue)
                {
                    return string.Format("Period must be less than or equal to {0}", maxPeriodValue);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "Period must be a numeric value.";
            }
        }

        #endregion
    }
}
