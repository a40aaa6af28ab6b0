/*
 * Backs the "Path Ping" diagnostic with a PathPingCommandInfo that starts with default values and
 * is exposed through Info. Max hops, query count and period are bound as text. Each setter stores
 * the text, looks up the error from the validator registered for that name, and writes the parsed
 * number into the info only when there is no error. Invalid text therefore stays visible while the
 * info keeps its last valid value.
 */
using SELLELIN.valreNo.CommBase;
using System;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    class PathPingViewModel : DiagnosticInfoViewModel
    {
        /// <summary>
        /// Default command settings, also used to seed the text fields in the constructor.
        /// </summary>
        private PathPingCommandInfo m_info = new PathPingCommandInfo
        {
            Host = "127.0.0.1",
            MaxHops = 30,
            NumQueries = 3,
            Period = 250,            
            ResolveNames = true
        };
        /// <summary>
        /// Raw user text for the three numeric fields; it can hold invalid input that the info
        /// never receives.
        /// </summary>
        private string m_maxHops;
        private string m_numQueries;
        private string m_period;

        /// <summary>
        /// The text fields are seeded from the defaults before the validators are registered, so
        /// each validator has text to parse from the start.
        /// </summary>
        public PathPingViewModel()
        {
            InitBase();
            m_maxHops = m_info.MaxHops.ToString();
            m_numQueries = m_info.NumQueries.ToString();
            m_period = m_info.Period.ToString();
            ValidationBehavior.RegisterValidation("MaxHops", ValidateMaxHops);
            ValidationBehavior.RegisterValidation("NumQueries", ValidateNumQueries);
            ValidationBehavior.RegisterValidation("Period", ValidatePeriod);
        }

        public override string Name
        {
            get { return "Path Ping"; }
        }

        public override DiagCommandInfo Info
        {
            get { return m_info; }
        }
        
        /// <summary>
        /// Passes the value straight into the info with no validation and no change notification.
        /// </summary>
        public bool ResolveNames
        {
            get { return m_info.ResolveNames; }
            set 
            {
                m_info.ResolveNames = value;
            }
        }

        /// <summary>
        /// The field is updated before the error lookup because ValidateMaxHops reads the MaxHops
        /// getter. For example, "abc" or "0" gives an error and m_info.MaxHops stays 30, while "50"
        /// passes and sets it to 50. int.Parse cannot fail here, because no error means TryParse
        /// already succeeded on the same text.
        /// </summary>
        public string MaxHops
        {
            get { return m_maxHops; }
            set
            {
                if (m_maxHops != value)
                {
                    m_maxHops = value;
                    var error = ValidationBehavior["MaxHops"];
                    if (String.IsNullOrEmpty(error))
                    {
                        m_info.MaxHops = int.Parse(value);
                    }
                    OnPropertyChanged("MaxHops");
                }
            }
        }

        /// <summary>
        /// Same pattern as MaxHops: the info receives the number only when it passes
        /// ValidateNumQueries.
        /// </summary>
        public string NumQueries
        {
            get { return m_numQueries; }
            set
            {
                if (m_numQueries != value)
                {
                    m_numQueries = value;
                    var error = ValidationBehavior["NumQueries"];
                    if (String.IsNullOrEmpty(error))
                    {
                        m_info.NumQueries = int.Parse(value);
                    }
                    OnPropertyChanged("NumQueries");
                }
            }
        }
        
        /// <summary>
        /// Same pattern as MaxHops: the info receives the number only when it passes
        /// ValidatePeriod.
        /// </summary>
        public string Period
        {
            get { return m_period; }
            set
            {
                if (m_period != value)
                {
                    m_period = value;
                    var error = ValidationBehavior["Period"];
                    if (String.IsNullOrEmpty(error))
                    {
                        m_info.Period = int.Parse(value);
                    }
                    OnPropertyChanged("Period");
                }
            }
        }
        
        /// <summary>
        /// Accepts whole numbers from 1 to 100. For example, "100" returns null, "101" returns the
        /// upper-bound message, and "1.5" fails TryParse and returns the numeric message.
        /// </summary>
        private string ValidateMaxHops(SELLELIN.Tools.ViewModels.ViewModelBase vm)
        {
            int val;
            if (int.TryParse(MaxHops, out val))
            {
                if (val <= 0)
                {
                    return "Max hops must be greater than or equal to 1.";
                }
                else if (val > 100)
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
        
        /// <summary>
        /// Accepts whole numbers from 1 to 1000; non-numeric text and values outside that range
        /// return a message.
        /// </summary>
        private string ValidateNumQueries(SELLELIN.Tools.ViewModels.ViewModelBase vm)
        {
            int val;
            if (int.TryParse(NumQueries, out val))
            {
                if (val <= 0)
                {
                    return "Number of queries must be greater than or equal to 1.";
                }
                else if (val > 1000)
                {
                    return "Number of queries must be less than or equal to 1000";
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
        
        /// <summary>
        /// Accepts whole numbers from 1 to 600000; for example, "-5" gets the lower-bound message
        /// and "600001" gets the upper one.
        /// </summary>
        private string ValidatePeriod(SELLELIN.Tools.ViewModels.ViewModelBase vm)
        {
            int val;
            if (int.TryParse(Period, out val))
            {
                if (val <= 0)
                {
                    return "Period must be greater than or equal to 1.";
                }
                else if (val > 600000)
                {
                    return "Period must be less than or equal to 600000";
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
    }
}
