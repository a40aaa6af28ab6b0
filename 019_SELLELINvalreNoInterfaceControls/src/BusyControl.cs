namespace SELLELIN.valreNo.InterfaceControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Overlay that blocks the user interface while an operation is running.
    /// </summary>
    public partial class BusyControl : UserControl
    {
        #region Constructors
        /// <summary>Create a new instance of <see cref="BusyControl"/>.
        /// </summary>
        public BusyControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>Gets whether blocking is active
        /// </summary>
        public bool Blocking
        {
            get { return m_busy; }
        }

        #endregion

        /// <summary>Gets or sets whether the background is grayed out
        /// </summary>
        public bool ShowBackground
        {
            get { return m_show; }
            set {
                m_show = value;
                // Only the opacity changes here; the rectangle still covers the content and blocks
                // input while blocking, even when it is fully transparent.
                if (m_show)
                    grayOut.Opacity = 0.5;
                else
                    grayOut.Opacity = 0.0;
                
             
            }
        }

        /// <summary>Start blocking action
        /// </summary>
        public void StartBlocking(string messageStr)
        {
            // Calling again while already blocking only replaces the message, so the overlay is
            // never shown twice and the storyboard is never restarted.
            if (Blocking == false)
            {
                grayOut.Visibility = System.Windows.Visibility.Visible;
                messageBlock.Visibility = System.Windows.Visibility.Visible;

                message.Content = messageStr;
                (FindResource("AnimateCom") as System.Windows.Media.Animation.Storyboard).Begin(this);
                // The flag is set only after the overlay is visible and the dots are animating.
                m_busy = true;
            }
            else
                message.Content = messageStr;
        }

        /// <summary>Update the blocking message
        /// </summary>
        public void UpdateBlockingMessage(string messageStr)
        {
            message.Content = messageStr;
        }

        /// <summary>Stop blocking action
        /// </summary>
        public void StopBlocking()
        {
            // Calling this when not blocking does nothing, so repeated stops are harmless.
            if (m_busy)
            {
                (FindResource("AnimateCom") as System.Windows.Media.Animation.Storyboard).Stop(this);
                grayOut.Visibility = System.Windows.Visibility.Hidden;
                messageBlock.Visibility = System.Windows.Visibility.Hidden;
                m_busy = false;
            }
        }

        #region Progressbar functionality

        /// <summary>Show the progress bar
        /// </summary>
        public void ShowProgressBar()
        {
            progressBar.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Hide the progress bar
        /// </summary>
        public void HideProgressBar()
        {
            progressBar.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>Set the progress bar value
        /// </summary>
        public void SetProgressBarValue(double value)
        {
            // The bar's range is 0 to 100, so a value of 42 shows 42 percent.
            progressBar.Value = value;
        }

        /// <summary>Get the progress bar
        /// </summary>
        public ProgressBar GetProgressBar()
        {
            return progressBar;
        }
        

        #endregion

        #region Private members

        /// <summary>Blocking or non blocking call
        /// </summary>
        private bool m_busy;
        private bool m_show = true;
        #endregion
    }
}
