namespace MvvmPearls.Controls
{
    /// <summary>
    /// One item of a MasterDetailControl: what the selector lists (Master) and what is shown when it
    /// is selected (Detail).
    /// </summary>
    public class MasterDetail
    {
        public object Master { get; set; }

        public object Detail { get; set; }
    }
}
