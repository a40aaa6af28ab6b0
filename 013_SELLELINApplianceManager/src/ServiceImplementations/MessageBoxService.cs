/*
 * Every box is built and shown on the UI thread through OnUIThread, wrapped in a modal overlay
 * that closes itself when the box raises Finished. Its Result, and for Ask its Value, is read once
 * the show call returns. The shorter overloads only fill in defaults and pass on.
 */
using System;
using System.Windows;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.ApplianceManager.Controls;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    /// <summary>
    /// Message and query boxes shown as modal overlays over the main window.
    /// </summary>
    public class MessageBoxService : IMessageBox
    {
        public MessageBoxResult Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// The box is filled first, then shown as a modal overlay; its Result is read after
        /// ShowModal returns.
        /// </summary>
        public MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return OnUIThread(() =>
            {
                var box = new CustomMessageBox();
                box.Show(caption, message, icon, buttons, defaultResult);
                ShowModal(box, h => box.Finished += h);
                return box.Result;
            });
        }

        /// <summary>
        /// The owner window is not used; every box is shown over the main window like the others.
        /// </summary>
        public MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(message, caption, buttons, icon, defaultResult);
        }

        public bool Query(string message, string caption, bool important = false)
        {
            var icon = important ? MessageBoxImage.Warning : MessageBoxImage.Question;
            // The default is No, and any answer other than Yes gives false.
            return Show(message, caption, MessageBoxButton.YesNo, icon, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        public MessageBoxResult Ask(string caption, string label, out string input)
        {
            return Ask(new AskDetails() { Caption = caption, Label = label }, out input);
        }

        public MessageBoxResult Ask(string caption, string label, MessageBoxButton buttons, MessageBoxResult defaultResult, out string input)
        {
            return Ask(new AskDetails() { Caption = caption, Label = label, Buttons = buttons, DefaultResult = defaultResult }, out input);
        }

        public MessageBoxResult Ask(AskDetails details, out string input)
        {
            // A local is needed because C# does not let a lambda assign an out parameter; it is
            // copied to input after the call.
            string value = null;
            var result = OnUIThread(() =>
            {
                var box = new CustomQueryBox();
                box.Show(details);
                ShowModal(box, h => box.Finished += h);
                value = box.Value;
                return box.Result;
            });
            input = value;
            return result;
        }

        private static void ShowModal(FrameworkElement box, Action<EventHandler> onFinished)
        {
            IOverlay overlay = ServicesContainer.ModalOverlays.Create(new OverlayDetails(box));
            // The overlay is closed when the box raises Finished.
            onFinished((s, e) => overlay.Close());
            ServicesContainer.ModalOverlays.Show(overlay);
        }

        private static MessageBoxResult OnUIThread(Func<MessageBoxResult> show)
        {
            var dispatcher = Application.Current.Dispatcher;
            // On the UI thread the call runs directly; from any other thread Dispatcher.Invoke
            // runs it there and waits for its result.
            return dispatcher.CheckAccess() ? show() : dispatcher.Invoke(show);
        }
    }
}
