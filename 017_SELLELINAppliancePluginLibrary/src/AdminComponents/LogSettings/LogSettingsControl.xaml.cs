/*
 * Keeps a log settings panel's error-notification section in step with the DataContext:
 * HasErrorNotification is bound to SupportsErrorNotification, and each change to it shows or
 * collapses the errSettings element.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
    {
    /// <summary>
    /// Interaction logic for LogSettingsControl.xaml
    /// </summary>
    public partial class LogSettingsControl : UserControl
        {
        public LogSettingsControl()
            {
            InitializeComponent();

            // A Binding given only a path reads from the control's DataContext, so the source is
            // whatever object the panel is bound to.
            var bind = new System.Windows.Data.Binding("SupportsErrorNotification");
            this.SetBinding(HasErrorNotificationProperty, bind);
            }

        #region HasErrorNotification

        public bool HasErrorNotification
            {
            get { return (bool)GetValue(HasErrorNotificationProperty); }
            set { SetValue(HasErrorNotificationProperty, value); }
            }

        /// <summary>
        /// The default is true, and the callback runs only when the value actually changes, so
        /// while it stays true errSettings keeps the visibility set in XAML.
        /// </summary>
        public static readonly DependencyProperty HasErrorNotificationProperty = DependencyProperty.Register(
            "HasErrorNotification",
            typeof(bool),
            typeof(LogSettingsControl),
            new UIPropertyMetadata(
                true,
                OnHasErrorNotificationChanged));

        static void OnHasErrorNotificationChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
            {
            LogSettingsControl ownerControl = depObj as LogSettingsControl;

            bool hasError = (bool)e.NewValue;

            ownerControl.errSettings.Visibility = hasError ? Visibility.Visible : Visibility.Collapsed;
            }

        #endregion
        }
    }
