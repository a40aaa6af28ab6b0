namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Adapter wizard for the data source. Source is set to true.
    /// </summary>
    public class DataFromWizard : AdapterWizard
    {
        public DataFromWizard()
            : base()
        {
            Source = true;
        }

        public override void Start()
        {
            base.Start();

            // Start off the wizard with a page to select the adapter type
            AdapterPage_AdapterType p = new AdapterPage_AdapterType();
            m_start = p;
            Next(p);
        }
    }
}
