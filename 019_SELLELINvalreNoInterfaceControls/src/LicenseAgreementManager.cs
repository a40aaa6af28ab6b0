using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Opens a dialog pane in the host window (ConfigWindow.OpenDialog, MainWindow.OpenDialog).
    /// </summary>
    public delegate ViewPane OpenDialogDelegate(string title, FrameworkElement content);

    /// <summary>
    /// The licence-agreement gate run after connecting and before a licence update: the user must
    /// accept the agreements the appliance has no acceptance record of (LicenseRecord). Agree sends
    /// AcceptLicensesCommand and completes with true; Decline completes with false (the hosts then
    /// disconnect or drop the licence update). Nothing to accept completes with true at once.
    /// </summary>
    public class LicenseAgreementManager
    {
        private readonly Window m_owner;
        private readonly Config m_config;
        private readonly IEditHandler m_editHandler;
        private readonly ICommClient m_comm;
        private readonly LicenseInfo m_info;
        private readonly OpenDialogDelegate m_openDialog;
        private readonly Action<bool, object> m_completed;
        private readonly object m_context;

        public LicenseAgreementManager(Window owner, Config config, IEditHandler editHandler, ICommClient comm, LicenseInfo info,
            OpenDialogDelegate openDialog, Action<bool, object> completed, object context)
        {
            m_owner = owner;
            m_config = config;
            m_editHandler = editHandler;
            m_comm = comm;
            m_info = info;
            m_openDialog = openDialog;
            m_completed = completed;
            m_context = context;
        }

        public void HandleLicenseAgreements()
        {
            // Like the platform list of 017's BasePlugin, the agreements do not depend on the
            // licensed options (m_info); only those the appliance has not recorded are shown.
            LicenseRecord record = LicenseRecord.Instance;
            List<string> titles = LegalAgreementDlg.PlatformAgreements.Select(a => a[0])
                .Where(t => record == null || !record.AcceptedLicenses.ContainsKey(t)).ToList();
            if (titles.Count == 0)
            {
                m_completed(true, m_context);
                return;
            }

            LegalAgreementDlg dlg = new LegalAgreementDlg(m_owner);
            dlg.InitializeContent(m_config, m_editHandler, titles);
            dlg.Answered += agreed =>
            {
                if (!agreed)
                {
                    m_completed(false, m_context);
                    return;
                }
                m_comm.SendCommandAsync(new AcceptLicensesCommand(titles), null, (resp, contextObj) =>
                {
                    if (resp != null && resp.Status == CommandResponse.CommandStatus.Success && record != null)
                    {
                        titles.ForEach(t => record.AcceptedLicenses[t] = "");
                    }
                    m_completed(true, m_context);
                }, dlg.Dispatcher);
            };
            ViewPane pane = m_openDialog("License Agreement", dlg);
            dlg.Host = pane;
        }
    }
}
