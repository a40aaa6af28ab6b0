/*
 * Offers to create a missing trigger or endpoint for an adapter by opening the matching new pane,
 * then closes its own pane through Host. The constructor stores the adapter and direction flags
 * and chooses the message and which button shows.
 */
using System.Windows;
using System.Windows.Controls;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.Controls.ViewPaneLibrary;

using MessageBox = System.Windows.MessageBox;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class CreateTriggerEndpointContent
		: ConfigToolContent, IPaneContent
    {
		private ViewPane m_host = null;

        public bool isOutputAdapter { get; set; }
        public bool isInputAdapter { get; set; }
        public SELLELIN.valreNo.EditModel.Adapters.Adapter myAdapter { get; set; }

		public CreateTriggerEndpointContent(SELLELIN.valreNo.EditModel.Adapters.Adapter adap, bool output, bool input)
		{
            this.isInputAdapter = input;
            this.isOutputAdapter = output;
            this.myAdapter = adap;

			InitializeComponent();

            // Text is changed only when exactly one flag is true; with both true, or both false,
            // the text and both buttons stay as the markup defines them.
            if (!isInputAdapter || !isOutputAdapter)
            {
               if (isOutputAdapter)
                {
                    Message.Text = "In order to use this adapter you must create an endpoint. Would you like to create an endpoint now?";
                    // Collapsed removes the trigger button from layout, while the endpoint button
                    // below is only Hidden and keeps its space.
                    this.CreateTriggerButton.Visibility = Visibility.Collapsed;
                }
                else if (isInputAdapter)
                {
                    Message.Text = "In order to use this adapter you must create a trigger. Would you like to create a trigger now?";
                    this.CreateEndpointButton.Visibility = Visibility.Hidden;
                 }         
            }            
		}

		private void CreateTriggerButton_Click(object sender, RoutedEventArgs e)
		{
			// Opens the new pane before closing this one; Host must be set for ClosePane to close
			// the right pane.
			AppContainer.layout.OpenTriggerNewPane(this.myAdapter as Adapter, false);
            PaneManager.ClosePane(Host);                  
		}

        private void CreateEndpointButton_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenNewEndpointPane(this.myAdapter as Adapter, false);
            PaneManager.ClosePane(Host);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without opening anything.
            PaneManager.ClosePane(Host);
        }

        public ViewPane Host
        {
            get
            {
                return this.m_host;
            }

            set
            {
                this.m_host = value;
            }
        }


	}
}
