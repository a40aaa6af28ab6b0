/*
 * View model for the ping diagnostic, adding a message count to the base host and timeout fields.
 * It keeps the user's text in _numMessages and copies it into the PingCommandInfo only after
 * ValidateNumMessages passes. The constructor creates the command info, seeds the text from its
 * default count and calls InitBase. It then registers the extra validator on the base's
 * ValidationBehavior.
 */
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using SELLELIN.Tools.ViewModels;
using System.Windows.Controls;

namespace SELLELIN.valreNo.valreNoManager.Network_Diagnostics
{
    /// <summary>
    /// This is the data model for the Ping function view-model
    /// </summary>
    class PingViewModel : DiagnosticInfoViewModel
    {
        #region Fields

        /// <summary>
        /// Backing store for variables
        /// </summary>
        private PingCommandInfo _info;

        /// <summary>
        /// Backing store for the number of messages
        /// </summary>
        private string _numMessages;

        #endregion

        #region Bindings

        public override string Name
        {
            get { return "Ping"; }
        }

        public override DiagnosticCommandInfo Info
        {
            get { return _info; }
        }

        public PingViewModel()
        {
            this._info = new PingCommandInfo();

            this._numMessages = this._info.NumMessages.ToString();

            InitBase();

            this.ValidationBehavior.RegisterValidation("NumMessages", ValidateNumMessages);
        }

        public string NumMessages
        {
            get { return _numMessages; }
            set
            {
                if (_numMessages != value)
                {
                    // The text is saved before the check because ValidateNumMessages reads
                    // NumMessages. Failing text such as "0" stays visible while _info.NumMessages
                    // is unchanged.
                    _numMessages = value;

                    if (string.IsNullOrEmpty(this.ValidationBehavior["NumMessages"]))
                    {
                        _info.NumMessages = int.Parse(value);
                    }

                    OnPropertyChanged("NumMessages");
                }
            }
        }

        #endregion

        #region Field Checking

        private string ValidateNumMessages(ViewModelBase vm)
        {
            int numMessages;
            int maxValue = 100;
            // Accepts whole numbers from 1 to 100. "101" gets the less-than-or-equal message, and
            // text that is not an integer gets the numeric one.
            if (int.TryParse(this.NumMessages, out numMessages))
            {
                if (numMessages <= 0)
                {
                    return "Number of messages must be greater than or equal to 1.";
                }
                else if (numMessages > maxValue)
                {
                    return string.Format("Number of messages must be less than or equal to {0}", maxValue);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return "Number of messages must be a numeric value.";
            }
        }

        #endregion
    }
}
