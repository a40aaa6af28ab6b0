/*
 * Wizard that starts at TriggerFlow_GetPath and carries the path, project and trigger names that
 * its pages share.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    public class TriggerFlowWizard : TaskWizard
    {
        #region Data members
        private string m_pathName;
        private string m_projectName;
        private string m_triggerName;
        #endregion

        public TriggerFlowWizard()
            : base()
        {
        }

        public override void Start()
        {
            base.Start();
            TriggerFlow_GetPath p = new TriggerFlow_GetPath();
            // m_start keeps the first page. Next hands that page this wizard and shows it in the
            // frame that base.Start opened.
            m_start = p;
            Next(p);
        }

        #region Properties
        public string Path
        {
            get { return m_pathName; }
            set { m_pathName = value; }
        }

        public string Project
        {
            get { return m_projectName; }
            set { m_projectName = value; }
        }

        public string Trigger
        {
            get { return m_triggerName; }
            set { m_triggerName = value; }
        }
        #endregion
    }
}
