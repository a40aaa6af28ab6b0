/*
 * Shows a status table of message paths that is in scope only for online projects. On load, the
 * control takes focus and appends five fixed sample rows. The rows go into the collection that the
 * XAML resource "msgPathStatusCollectionDataSource" exposes through an ObjectDataProvider.
 * msgPathStatusData is a read-only row, and msgPathStatusCollection is the observable list that
 * holds those rows.
 */
using SELLELIN.valreNo.ConfigTool.Layout;
using System;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class MessagePathsStatusContent : ConfigToolContent
    {
        public MessagePathsStatusContent()
        {
            DisplayScope = ProjectType.BF_ONLINE;
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, and InitializeContent appends rather than replaces, so
            // each load adds another five rows.
            this.Focus();
            this.InitializeContent();
        }

        public void InitializeContent()
        {
            // Takes the collection instance from the ObjectDataProvider in the resources rather
            // than creating a new one. Adding to it raises ObservableCollection change
            // notifications that refresh the bound view.
            msgPathStatusCollection mpsc = (this.FindResource("msgPathStatusCollectionDataSource") as System.Windows.Data.ObjectDataProvider).Data as msgPathStatusCollection;
            // Arguments are, in order, name, count, errors, average, minimum and maximum execution
            // time, and size.
            mpsc.Add(new msgPathStatusData("Path1", 5, 0, 104.500, 72.300, 150.870, 452));
            mpsc.Add(new msgPathStatusData("Path2", 29, 0, 221.200, 165.400, 256.150, 346));
            mpsc.Add(new msgPathStatusData("Path3", 105, 0, 104.500, 72.300, 150.870, 453));
            mpsc.Add(new msgPathStatusData("Path4", 225, 2, 44.500, 20.450, 55.330, 20));
            mpsc.Add(new msgPathStatusData("Path5", 15, 0, 543.230, 401.700, 354.720, 1204));
        }
    }

    /// <summary>
    /// One row of the status table, with its values fixed at construction. The properties have only
    /// getters, so bindings to them can only read.
    /// </summary>
    public class msgPathStatusData
    {
        String m_name;
        UInt32 m_count;
        UInt32 m_errors;
        Double m_exeAvg;
        Double m_exeMin;
        Double m_exeMax;
        UInt32 m_size;

        public String name
        {
            get { return m_name; }
        }
        public UInt32 count
        {
            get { return m_count; }
        }
        public UInt32 errors
        {
            get { return m_errors; }
        }
        public Double exeAvg
        {
            get { return m_exeAvg; }
        }
        public Double exeMin
        {
            get { return m_exeMin; }
        }
        public Double exeMax
        {
            get { return m_exeMax; }
        }
        public UInt32 size
        {
            get { return m_size; }
        }

        public msgPathStatusData(String mpName, UInt32 mpCount, UInt32 mpErrors, Double mpExeAvg, Double mpExeMin, Double mpExeMax, UInt32 mpSize)
        {
                    m_name        = mpName;
                    m_count       = mpCount;
                    m_errors      = mpErrors;
                    m_exeAvg      = mpExeAvg;
                    m_exeMin      = mpExeMin;
                    m_exeMax      = mpExeMax;
                    m_size        = mpSize;
                }
    }

    /// <summary>
    /// Gives ObservableCollection&lt;msgPathStatusData&gt; a non-generic named type, which the
    /// ObjectDataProvider resource can create by name.
    /// </summary>
    public class msgPathStatusCollection : System.Collections.ObjectModel.ObservableCollection<msgPathStatusData>
    { }
}
