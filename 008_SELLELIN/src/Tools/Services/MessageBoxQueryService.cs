using System.Windows;

namespace SELLELIN.Tools.Services
{
    /// <summary>
    /// Query service that asks the user by showing a message box.
    /// </summary>
    public class MessageBoxQueryService : IQueryService
    {
        static IQueryService m_service;

        /// <summary>
        /// Gets the shared instance of the service, creating it on first use.
        /// </summary>
        public static IQueryService GetService()
        {
            // Created on the first call and reused by every later call.
            if (m_service == null)
            {
                m_service = new MessageBoxQueryService();
            }
            return m_service;
        }

        /// <summary>
        /// Shows the notification in a message box owned by the main window.
        /// </summary>
        public static void NotifyService(object sender, NotifyEventArgs args)
        {
            // The box is owned by the application's main window, so Application.Current and its
            // MainWindow must exist. Success picks the Information icon, failure the Error icon.
            MessageBox.Show(Application.Current.MainWindow, args.Message, args.Reason, MessageBoxButton.OK,
                args.Success ? MessageBoxImage.Information : MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// Asks a yes/no question, returns true if the user answered yes.
        /// </summary>
        public bool Query(QueryType type, string reason, string message)
        {
            MessageBoxImage image;
            MessageBoxResult defaultResult;
            switch (type)
            {
                case QueryType.ERROR:
                    image = MessageBoxImage.Error;
                    defaultResult = MessageBoxResult.Yes;
                    break;

                case QueryType.IMPORTANT:
                    image = MessageBoxImage.Warning;
                    // IMPORTANT defaults to No, so pressing Enter declines a warning. ERROR and
                    // every other type default to Yes.
                    defaultResult = MessageBoxResult.No;
                    break;

                default:
                    image = MessageBoxImage.Question;
                    defaultResult = MessageBoxResult.Yes;
                    break;
            }
            MessageBoxResult result = MessageBox.Show(message, reason, MessageBoxButton.YesNo, image, defaultResult);
            // Only Yes counts as agreement; any other result returns false.
            return result == MessageBoxResult.Yes;
        }
    }
}
