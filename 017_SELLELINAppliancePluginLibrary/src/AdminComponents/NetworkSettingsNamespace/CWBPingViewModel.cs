/*
 * Edits the host and timeout of a diagnostic command's settings object. The typed text is held
 * separately, checked through registered validators, and copied into Info only when it has no
 * error. DiagnosticInfoViewModel does the shared work, while each subclass supplies Info and must
 * create it before calling InitBase, because InitBase reads it. CWBPingViewModel switches host and
 * timeout validation off and adds a free-text Arguments value.
 */
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    public abstract class DiagnosticInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// These keep the text exactly as typed, which may be invalid, while Info keeps the last
        /// value that passed validation.
        /// </summary>
        private string m_host;
        private string m_timeout;

        public abstract string Name { get; }
        public abstract DiagCommandInfo Info { get; }

        /// <summary>
        /// When false, both validators return null, so no host or timeout error is ever reported.
        /// </summary>
        protected bool HostTimeoutUsed { get; set; }

        /// <summary>
        /// Called by the derived constructor once Info exists, since Info is abstract and supplied
        /// by the subclass. Host and timeout are used and validated unless the subclass says not.
        /// </summary>
        protected void InitBase()
        {
            // Info must already be non-null here; the numeric timeout is turned into text for
            // editing.
            m_host = Info.Host;
            m_timeout = Info.Timeout.ToString();   
            HostTimeoutUsed = true;
            ValidationBehavior = new ValidationBehavior(this);
            ValidationBehavior.RegisterValidation("Host", ValidateHost);
            ValidationBehavior.RegisterValidation("Timeout", ValidateTimeout);
        }

        #region Properties

        public string Host
        {
            get { return m_host; }

            set
            {
                if (m_host != value)
                {
                    m_host = value;

                    // The field is assigned before this lookup because the registered validator
                    // reads the Host property, which returns m_host.
                    string hostErr = ValidationBehavior["Host"];

                    // Only go in this section if there is not an error with the Host text
                    if (string.IsNullOrEmpty(hostErr))
                    {
                        Info.Host = value;
                    }

                    OnPropertyChanged("Host");
                }
            }
        }

        public string Timeout
        {
            get { return m_timeout; }

            set
            {
                if (m_timeout != value)
                {
                    m_timeout = value;

                    string timeoutErr = ValidationBehavior["Timeout"];

                    // Only go in this section if there is not an error with the Timeout text
                    if (string.IsNullOrEmpty(timeoutErr))
                    {
                        // With validation on, only a whole number from 1 to 1800000 gets here.
                        // Typing "0" keeps the text in the box but leaves Info.Timeout at its old
                        // value.
                        Info.Timeout = int.Parse(value);
                    }

                    OnPropertyChanged("Timeout");
                }
            }
        }

        #endregion Properties

        #region Methods - Validation

        /// <summary>
        /// Determines whether the Host text is valid.
        /// </summary>
        private string ValidateHost(ViewModelBase vm)
        {
            if (!HostTimeoutUsed)
                return null;

            return HostNameValidator.Validate(Host);
        }

        /// <summary>
        /// Determines whether the Timeout text is valid.
        /// </summary>
        private string ValidateTimeout(ViewModelBase vm)
        {
            if (!HostTimeoutUsed)
                return null;

            int timeout;
            
            // TryParse fails on empty text, non-digits and values beyond the int range, and all of
            // these give the numeric-value message.
            bool isNumber = int.TryParse(Timeout, out timeout);
            
            if (isNumber)
            {
                // The accepted range is 1 to 1800000 inclusive: "1800000" passes, while "1800001"
                // and "0" do not.
                if (timeout <= 0)
                    return "Timeout must be greater than or equal to " + 1 + ".";
                else if (timeout > 1800000)
                    return "Timeout must be less than or equal to 1800000";
                else
                    return null;
            }
            else
            {
                return "Timeout must be a numeric value.";
            }
        }
        #endregion Methods - Validation
    }


    class CWBPingViewModel : DiagnosticInfoViewModel
    {
        #region Data Members

        CWBPingCommandInfo m_info;

        public override string Name
        {
            get { return "CWBPing"; }
        }

        public override DiagCommandInfo Info
        {
            get { return m_info; }
        }

        #endregion Data Members

        #region Constructor, and Properties

        public CWBPingViewModel()
        {
            m_info = new CWBPingCommandInfo();

            // InitBase turns validation on, so it is switched off only after that call.
            InitBase();
            HostTimeoutUsed = false;
        }

        public string Arguments
        {
            get { return m_info.Args; }
            set
            {
                // Goes straight to the command info with no validation and no change notification.
                m_info.Args = value;
            }
        }

        #endregion Constructor, and Properties
    }
}
