/*
 * Shows a list of active error messages in a grid backed by an observable collection that the XAML
 * supplies as a resource. On each load, the control gets that collection through its
 * ObjectDataProvider, appends two fixed error lines and puts keyboard focus on the grid. Whenever
 * the control itself later gets focus, it passes focus on to the grid.
 */
using SELLELIN.valreNo.ConfigTool.Layout;
using System.Windows;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for ActiveErrorsContent.xaml
	/// </summary>
	public partial class ActiveErrorsContent : ConfigToolContent
	{
		public ActiveErrorsContent()
			: base()
		{
			// Set before InitializeComponent, so the scope is already in place while the XAML is
			// being built.
			this.DisplayScope = ProjectType.BF_ONLINE;
			InitializeComponent();
		}

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeContent();

            this.activeErrorGrid.Focus();
        }

        private void InitializeContent(){
            // Both casts use as, so a resource of another type gives null here and the Add calls
            // below throw NullReferenceException; this runs on every Loaded event, so each load
            // appends the same two entries again.
            activeErrorCollection ac = (this.FindResource("activeErrorCollectionDataSource") as ObjectDataProvider).Data as activeErrorCollection;
            ac.Add(new activeErrorData("Err 201h: CLXBP general failure reading Logix2\\Tag1, sequence 3, Message Path 'Path1'"));
            ac.Add(new activeErrorData("Err 202h: CLXBP bad parameter reading PLC2\\Int1, sequence 1, Message Path 'Path3'"));
        }

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			activeErrorGrid.Focus();
		}
	}

    /// <summary>
    /// Holds one error line; the text is fixed in the constructor and can only be read back through
    /// errorText.
    /// </summary>
    public class activeErrorData
    {
        private string m_errorText;
        
        public string errorText
        {
            get { return m_errorText; }
        }

        public activeErrorData(string activeErrorText)
        {
            this.m_errorText = activeErrorText;
        }
    }
    /// <summary>
    /// ObservableCollection raises change notifications, so entries added after binding show up in
    /// bound views.
    /// </summary>
    public class activeErrorCollection : ObservableCollection<activeErrorData>
    {
        public activeErrorCollection()
        {
        }
    }

}
