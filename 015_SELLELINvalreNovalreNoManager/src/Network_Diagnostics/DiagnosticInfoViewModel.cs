/*
 * Base for the network-diagnostic view models. It keeps host and timeout as the raw text the user
 * typed and checks that text with validators registered under the property names. Only text that
 * passes is copied into the command info exposed by the abstract Info. Derived classes create
 * their command info in their own constructor and must then call InitBase. This constructor runs
 * before their fields are set, so it cannot read Info yet.
 */
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using System;
using SELLELIN.Tools.ValidationRules;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Network_Diagnostics
{
    abstract class DiagnosticInfoViewModel : ViewModelBase
    {
        #region Fields

        private String m_host;
        private String m_timeout;
        #endregion

        #region Constructor

        public DiagnosticInfoViewModel()
        {
            ValidationBehavior validationBehavior = new ValidationBehavior(this);

            validationBehavior.RegisterValidation("Host", ValidateHost);
            validationBehavior.RegisterValidation("Timeout", ValidateTimeout);

            this.ValidationBehavior = validationBehavior;

            // Host and timeout checks are on by default. Subclasses whose command has no host or
            // timeout clear this after construction.
            this.HostTimeoutUsed = true;
        }

        protected void InitBase()
        {
            // Seeds the editable strings from the command info's current values, so the fields
            // start out showing its defaults.
            m_host = this.Info.Host;
            m_timeout = this.Info.Timeout.ToString();
        }

        #endregion

        protected bool HostTimeoutUsed { get; set; }

        #region Bindings

        public abstract String Name
        {
            get;
        }

        public abstract DiagnosticCommandInfo Info { get; }

        public String Host
        {
            get { return m_host; }
            set
            {
                if (m_host != value)
                {
                    // The raw text is stored before the lookup because ValidateHost reads
                    // this.Host. Text that fails stays in the field, while Info.Host keeps its
                    // last accepted value.
                    m_host = value;

                    if (String.IsNullOrEmpty(this.ValidationBehavior["Host"]))
                    {
                        this.Info.Host = value;
                    }

                    OnPropertyChanged("Host");
                }
            }
        }

        public String Timeout
        {
            get { return m_timeout; }
            set
            {
                if (m_timeout != value)
                {
                    m_timeout = value;

                    // When the Timeout check reports no error, the text is parsed into
                    // Info.Timeout. For "abc" or "0" the check returns a message, so Info.Timeout
                    // keeps its previous number.
                    if (String.IsNullOrEmpty(this.ValidationBehavior["Timeout"]))
                    {
                        this.Info.Timeout = int.Parse(value);
                    }

                    OnPropertyChanged("Timeout");
                }
            }
        }

        #endregion

        #region Field Checking

        private string ValidateHost(ViewModelBase vm)
        {
            // When host and timeout are unused, every entry is accepted.
            if (!HostTimeoutUsed)
            {
                return null;
            }
            ValidationResult result = RelaxedHostNameValidation.Validate(this.Host);
            if (result.IsValid)
            {
                return null;
            }
            else
            {
                return result.ErrorContent.ToString();
            }
        }

        private string ValidateTimeout(ViewModelBase vm)
        {
            if (!HostTimeoutUsed)
            {
                return null;
            }
            int timeout;
            if (int.TryParse(this.Timeout, out timeout))
            {
                // The accepted range is 1 to 1800000 inclusive. Non-numeric text, including an
                // empty string, fails TryParse and gets the numeric-value message.
                if (timeout <= 0)
                {
                    return "Timeout must be greater than or equal to 1.";
                }
                else if (timeout > 1800000)
                {
                    return "Timeout must be less than or equal to 1800000";
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "Timeout must be a numeric value.";
            }
        }

        #endregion
    }
}
