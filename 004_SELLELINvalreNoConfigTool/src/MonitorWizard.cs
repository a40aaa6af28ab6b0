/*
 * Non-tutorial wizard that brings up the monitor page in the layout on Start and closes that page
 * on Stop.
 */
using SELLELIN.valreNo.ConfigTool.Layout;

namespace SELLELIN.valreNo.ConfigTool
{
    public class MonitorWizard : TaskWizard
    {
        #region Data members
        private PanePage m_monitorPage = new PanePage(AppContainer.layout);
        #endregion

        public MonitorWizard()
            : base()
        {
            Tutorial = false;
        }

        public override void Start()
        {
            base.Start();

            // An existing monitor page is reused and activated. Otherwise the overlay of that name
            // is opened, or a default monitor page is built and imported. Whichever page is then
            // active is kept for Stop to close.
            m_monitorPage = AppContainer.layout.FindPage("Monitor Page", true);

            if (m_monitorPage != null)
            {
                AppContainer.layout.ActivePage = m_monitorPage;
            }
            else
            {
                if (!AppContainer.layout.OpenOverlay("Monitor Page"))
                {
                    AppContainer.layout.ImportPage(DefaultLayoutBuilder.BuildMonitorPage(), true);
                }

                m_monitorPage = AppContainer.layout.ActivePage;
            }
        }

        public override void Stop()
        {
            base.Stop();

            AppContainer.layout.ClosePage(m_monitorPage);
        }
    }
}
