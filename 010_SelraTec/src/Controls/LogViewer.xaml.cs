/*
 * A modal window that shows the whole log file in LogText. LoadLogText reads the file
 * synchronously, and any read failure, such as a null or missing path, is swallowed and leaves the
 * text unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Threading.Tasks;

namespace SelraTec.Controls
{
    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : Window
    {
        public LogViewer()
        {
            InitializeComponent();
        }

        public void LoadLogText(string logFileName)
        {
            try
            {
                using (StreamReader reader = new StreamReader(logFileName))
                {
                    LogText.Text = reader.ReadToEnd();
                }
                // The scroll is handed to a pool task that blocks in Dispatcher.Invoke.
                // ScrollToEnd therefore runs only when the window's dispatcher next processes its
                // queue, for example while ShowDialog pumps.
                Task task = new Task(ScrollTask);
                task.Start();
            }
            catch (Exception)
            {
                // squelch; 
            }
        }

        private void ScrollTask()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new UIDelegate(ScrollToEnd));
        }

        public void ScrollToEnd()
        {
            this.LogText.ScrollToEnd();
        }

        delegate void UIDelegate();
    }


}
