namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Adapter wizard for the data destination. Source is set to false.
    /// </summary>
    public class DataToWizard : AdapterWizard
    {
        public DataToWizard()
            : base()
        {
            Source = false;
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
