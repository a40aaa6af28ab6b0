/*
 * Wraps a GatewayEntry for editing. Gateway and Metric pass straight through to the entry, while
 * the metric text and the auto/manual choice are kept locally. Setting either the text or the
 * choice recomputes Metric: a manual choice with parsable text stores that number, and anything
 * else stores 0, which displays as "Automatic". Validation checks the gateway as an IP address,
 * optionally allowing it to be empty, and checks a manual metric against 1 to 9999.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.ValidationRules;

using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    public class GatewayEntryViewModel : ViewModelBase
    {
        #region Constructors

        public GatewayEntryViewModel(GatewayEntry gateway)
        {
            // Checked before any behavior is created, so no validation is registered for a null
            // entry.
            if (gateway == null)
                throw new ArgumentNullException("gateway");

            ValidationBehavior behavior = new ValidationBehavior(this);
            ValidationBehavior = behavior;

            SelectableBehavior = new SelectableBehavior(this);

            behavior.RegisterValidation("Gateway", ValidateGateway);
            behavior.RegisterValidation("MetricStr", ValidateMetric);

            Entry = gateway;
        }

        #endregion Constructors

        #region public members

        /// <summary>
        /// Gets the Gateway object.
        /// </summary>
        public GatewayEntry Entry { get; private set; }

        /// <summary>
        /// When true, an empty gateway passes validation instead of being checked as an IP address.
        /// </summary>
        public bool AllowEmptyGateway { get; set; }

        public string Gateway
        {
            get { return Entry.Gateway; }
            // A value of exactly "..." is stored as an empty string, so an input holding only the
            // separators counts as cleared.
            set
            {
                // the textbox may have been cleared, so set it to blank.
                if (value == "...")
                    Entry.Gateway = "";
                // otherwise accept the value.
                else
                    Entry.Gateway = value;

                OnPropertyChanged("Gateway");
            }
        }

        private string m_metricStr;

        public string MetricDisplay
        {
            get 
            {
                // A metric of 0 displays as "Automatic"; for example, 25 displays as "25".
                if (Metric != 0)
                    return Metric.ToString();
                return "Automatic";
            }
        }

        public int Metric
        {
            get { return Entry.Metric; }
            set
            {
                Entry.Metric = value;
                OnPropertyChanged("Metric");
                OnPropertyChanged("MetricDisplay");
            }
        }

        public string MetricStr
        {
            get { return m_metricStr; }
            set
            {
                m_metricStr = value;
                OnPropertyChanged("MetricStr");
                UpdateMetric();
            }
        }

        /// <summary>
        /// Starts in automatic mode, but Entry.Metric is left unchanged until MetricStr or
        /// AutoMetric is first set.
        /// </summary>
        private bool m_autoMetric = true;
        public bool AutoMetric
        {
            get { return m_autoMetric; }
            set
            {
                m_autoMetric = value;
                OnPropertyChanged("AutoMetric");
                OnPropertyChanged("ManualMetric");
                UpdateMetric();
            }
        }

        public bool ManualMetric
        {
            get { return !AutoMetric; }
            set { AutoMetric = !value; }
        }
        #endregion public members
        #region private members

        /// <summary>
        /// For example, manual mode with "20" stores 20, while manual mode with "abc" or automatic
        /// mode stores 0. No range check is done here, so manual "12000" is stored while
        /// ValidateMetric reports it.
        /// </summary>
        private void UpdateMetric()
        {
            int newValue;
            if ((m_autoMetric == false) && (Int32.TryParse(m_metricStr, out newValue) == true))
                Metric = newValue;
            else
                Metric = 0;
        }

        private string ValidateGateway(ViewModelBase vm)
        {
            // Validates the value as stored in the entry, so the "..." input is seen here as
            // empty.
            if(AllowEmptyGateway == true && String.IsNullOrEmpty(Gateway))
                return null;

            string error;
            if (IPValidation.Validate(Gateway, out error) == false)
                return error;

            return null;
        }

        private string ValidateMetric(ViewModelBase vm)
        {
            // Automatic mode never produces a metric error, whatever text is held.
            if (m_autoMetric == false)
            {
                int newValue;
                if (Int32.TryParse(m_metricStr, out newValue) == false)
                    return "The metric field must contain an integer value.";

                if (newValue < 1 || newValue > 9999)
                    return "The metric value must be between 1 and 9999";
            }
            return null;
        }

        #endregion private members
    }
}
