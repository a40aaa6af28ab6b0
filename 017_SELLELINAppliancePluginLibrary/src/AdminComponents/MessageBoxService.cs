/*
 * Shows notices and yes/no questions through the shared message box service. GetService creates
 * one instance on its first call and returns that same instance afterwards. NotifyService shows an
 * OK-only box with an information icon on success and an error icon otherwise. Query maps the
 * query type to an icon and a default button and reports whether the user chose Yes.
 */
using System.Windows;
using SELLELIN.Tools.Services;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents
{
    public class MessageBoxService : IQueryService
    {
        #region Properties

        private static MessageBoxService _service;

        #endregion



        #region Accessors
    
        public static IQueryService GetService()
        {
            if (_service == null)
            {
                _service = new MessageBoxService();
            }
            return _service;
        }

        public static void NotifyService(object sender, NotifyEventArgs args)
        {

            ServicesContainer.MessageBox.Show(args.Message, args.Reason, MessageBoxButton.OK, args.Success ? MessageBoxImage.Information : MessageBoxImage.Error, MessageBoxResult.OK);

        }

        public bool Query(QueryType type, string reason, string message)
        {
            MessageBoxImage image;
            MessageBoxResult result;
            switch (type)
            {
                // Warning uses the hand icon with Yes as the default answer.
                case QueryType.Warning:
                    {
                        image = MessageBoxImage.Hand;
                        result = MessageBoxResult.Yes;

                    } break;
                // Attention defaults to No, so pressing Enter declines.
                case QueryType.Attention:
                    {
                        image = MessageBoxImage.Exclamation;
                        result = MessageBoxResult.No;
                    } break;
                case (QueryType.Generic):
                default:
                    {
                        image = MessageBoxImage.Question;
                        result = MessageBoxResult.Yes;

                    } break;

            }
            MessageBoxResult query = ServicesContainer.MessageBox.Show(message, reason, MessageBoxButton.YesNo, image, result);
            // Any answer other than Yes returns false.
            return query == MessageBoxResult.Yes;
        }

        #endregion

    }


}
