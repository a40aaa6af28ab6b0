/*
 * Edits one gateway entry for the network settings screen and writes gateway and metric changes
 * straight into the wrapped entry. A metric of 0 stands for automatic. The view keeps a separate
 * metric text and an auto flag, and each change to either one recomputes the entry's integer
 * metric. Validation is registered for the gateway address and for the metric text. The remove
 * command hands this view model back to its parent for removal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using MvvmPearls.Commands;
using MvvmPearls.Utilities;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.ValidationRules;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
   public class GatewayEntryViewModel : ViewModelBase
    {
        private string m_metricStr;
        private DelegateCommand m_removeCmd;
        private IChildRemovable<GatewayEntryViewModel> m_parent;
        private bool m_autoMetric;

        public SELLELIN.valreNo.CommBase.GatewayEntry Entry { get; private set; }

        public GatewayEntryViewModel(IChildRemovable<GatewayEntryViewModel> parent, SELLELIN.valreNo.CommBase.GatewayEntry entry)
        {
            m_parent = parent;
            Entry = entry;
            // A stored metric of 0 means automatic, so the text starts empty; for example, a
            // metric of 20 gives AutoMetric false and the text "20".
            m_autoMetric = entry.Metric == 0;
            m_metricStr = entry.Metric != 0 ? entry.Metric.ToString() : "";
            m_removeCmd = new DelegateCommand(Remove, false);
            SelectableBehavior = new SelectableBehavior(this);

            ValidationBehavior = new ValidationBehavior(this);
            ValidationBehavior.RegisterValidation("Gateway", ValidateGateway);
            ValidationBehavior.RegisterValidation("MetricStr", ValidateMetric);
        }

        /// <summary>
        /// When this is true, an empty gateway passes validation and the IP check is skipped.
        /// </summary>
        public bool AllowEmptyGateway { get; set; }

        #region SellelinBind
        public string Gateway
        {
            get { return Entry.Gateway; }
            set
            {
                // This hack allows me to represent my temporary empty IP segment.
                if (value == "...")
                {
                    // The literal "..." is stored as an empty gateway, so an address whose
                    // segments are all blank reads back as empty.
                    Entry.Gateway = "";
                }
                else
                {
                    Entry.Gateway = value;
                }

                OnPropertyChanged("Gateway");
            }
        }
        public string MetricDisplay
        {
            get
            {
                // For example, Metric 0 shows "Automatic" and Metric 15 shows "15".
                return Metric != 0 ? Metric.ToString() : "Automatic";
            }
        }
        public int Metric
        {
            get { return Entry.Metric; }
            set
            {
                Entry.Metric = value;
                OnPropertyChanged("Metric");
                // MetricDisplay is derived from Metric, so it is raised too.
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
                // Typing recomputes Metric at once, even when the text is not a valid number.
                UpdateMetric();
            }
        }
        public bool AutoMetric
        {
            get { return m_autoMetric; }
            set
            {
                m_autoMetric = value;
                OnPropertyChanged("AutoMetric");
                // ManualMetric is the inverse of AutoMetric, so both are raised.
                OnPropertyChanged("ManualMetric");
                UpdateMetric();
            }
        }
        public bool ManualMetric
        {
            get { return !AutoMetric; }
            set { AutoMetric = !value; }
        }
        #endregion

        private void UpdateMetric()
        {
            int x;
            // When automatic, or when the text does not parse, 0 is stored. With manual entry,
            // "abc" stores 0 and "25" stores 25. The 1 to 9999 range is enforced only in
            // ValidateMetric, so a parsed value such as 10000 still reaches the entry.
            if (!m_autoMetric && Int32.TryParse(m_metricStr, out x))
            {
                Metric = x;
            }
            else
            {
                Metric = 0;
            }
        }

        #region SellelinBindedErrors
        private string ValidateGateway(ViewModelBase vm)
        {
            if (this.AllowEmptyGateway && String.IsNullOrEmpty(this.Gateway))
            {
                return null;
            }
            return IPValidator.Validate(Gateway);
        }
        private string ValidateMetric(ViewModelBase vm)
        {
            // An automatic metric is never checked; a manual one must parse as an integer and lie
            // between 1 and 9999 inclusive.
            if (!m_autoMetric)
            {
                int i;
                if (!Int32.TryParse(m_metricStr, out i))
                {
                    return "The metric field must contain an integer value.";
                }
                if (i < 1 || i > 9999)
                {
                    return "The metric value must be between 1 and 9999";
                }
            }
            return null;
        }
        #endregion
        public ICommand RemoveCmd
        {
            get { return m_removeCmd; }
        }

        public void Remove()
        {
            m_parent.Remove(this);
        }
    }
}
