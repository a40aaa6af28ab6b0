/*
 * View model for the CWB ping diagnostic, which edits only a free-form argument string. It creates
 * its command info, lets InitBase copy the host and timeout defaults, then turns off the base host
 * and timeout checks.
 */
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using SELLELIN.Tools.ViewModels;
using System.Windows.Controls;
using SELLELIN.Tools.ValidationRules;

namespace SELLELIN.valreNo.valreNoManager.Network_Diagnostics
{
    /// <summary>
    /// This is the data model for the CWB Ping function view-model
    /// </summary>
    class CWBPingViewModel : DiagnosticInfoViewModel
    {
        #region Fields

        private CWBPingCommandInfo m_info;

        #endregion

        #region Bindings

        public override string Name
        {
            get { return "CWBPing"; }
        }

        public override DiagnosticCommandInfo Info
        {
            get { return m_info; }
        }

        public CWBPingViewModel()
        {
            m_info = new CWBPingCommandInfo();

            InitBase();

            // The base constructor ran first and set this to true, so clearing it here makes both
            // base validators accept any text.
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
