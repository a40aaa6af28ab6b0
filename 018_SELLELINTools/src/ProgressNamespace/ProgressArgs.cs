namespace SELLELIN.Tools.ProgressNamespace
{
    public class ProgressPercentageArgs : IProgressPercentage
    {
        private double m_perc;

        /// <summary>
        /// Virtual so subclasses can compute the value from their own fields; for them m_perc stays
        /// 0.
        /// </summary>
        public virtual double CompletionPercent
        {
            get { return m_perc; }
        }

        //Subclasses will need to handle percent on their own
        protected ProgressPercentageArgs()
        { }

        /// <summary>
        /// The value is stored as given, with no range check.
        /// </summary>
        public ProgressPercentageArgs(double perc)
        {
            m_perc = perc;
        }
    }

    /// <summary>
    /// Event args for percentage completion, accompanied by a description of what work is being done. (ex: 50%, "Downloading...")
    /// </summary>
    public class ProgressDetailArgs : ProgressPercentageArgs, IProgressDetail
    {
        public string Detail { get; private set; }

        public ProgressDetailArgs(string detail, double perc)
            : base(perc)
        {
            Detail = detail;
        }
    }
}
