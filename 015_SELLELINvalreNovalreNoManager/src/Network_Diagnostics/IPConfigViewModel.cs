/*
 * View model for the IPConfig diagnostic. Like the CWB ping view model, it exposes only an
 * argument string written straight to its command info, and it disables the base host and timeout
 * validation.
 */
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using SELLELIN.Tools.ViewModels;
using System.Windows.Controls;
using SELLELIN.Tools.ValidationRules;

namespace SELLELIN.valreNo.valreNoManager.Network_Diagnostics
{
    /// <summary>
    /// This is the data model for the IPConfig function view-model
    /// </summary>
    class IPConfigViewModel : DiagnosticInfoViewModel
    {
        #region Fields

        private IPConfigCommandInfo m_info;

        #endregion

        #region Bindings

        public override string Name
        {
            get { return "IPConfig"; }
        }

        public override DiagnosticCommandInfo Info
        {
            get { return m_info; }
        }

        public IPConfigViewModel()
        {
            m_info = new IPConfigCommandInfo();

            // InitBase reads Info, so it has to follow the assignment of m_info; calling it
            // earlier would read a null field.
            InitBase();

            HostTimeoutUsed = false;
        }

        public string Arguments
        {
            get
            {
                return m_info.Args;
            }
            set
            {
                m_info.Args = value;
            }
        }

        #endregion
    }
}
