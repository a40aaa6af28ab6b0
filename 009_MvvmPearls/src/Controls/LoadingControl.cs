/*
 * Shows the progress of an operation through four template visual states (Loading, Failed,
 * Successful and Cleared), chosen from three boolean dependency properties. Assigning Operation
 * binds those properties, plus ErrorMessage and the tooltip, to the matching properties of the
 * IOperation. Reassigning it drops the old bindings first. Each change of IsLoading, HasError or
 * WasSuccessful reruns UpdateViewState, but only once the control has loaded. The Loaded handler
 * then applies whatever state built up before that.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Automation;
using System.Windows.Data;
using SELLELIN.Tools.Converters;
using SELLELIN.Tools.Tasking;

namespace MvvmPearls.Controls
{
    /// <summary>
    /// The control template is expected to define these states in the LoadingState group;
    /// VisualStateManager.GoToState returns false and changes nothing for a state the template
    /// lacks.
    /// </summary>
    [TemplateVisualState(GroupName = "LoadingState", Name = "Loading")]
    [TemplateVisualState(GroupName = "LoadingState", Name = "Failed")]
    [TemplateVisualState(GroupName = "LoadingState", Name = "Successful")]
    [TemplateVisualState(GroupName = "LoadingState", Name = "Cleared")]
    public class LoadingControl : Control
    {
        /// <summary>
        /// Default false; its callback, like those of HasError and WasSuccessful, only refreshes
        /// the visual state.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoadingControl), new UIPropertyMetadata(false, OnIsLoadingChanged));
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(LoadingControl), new UIPropertyMetadata(false, OnError_SuccessChanged));
        public static readonly DependencyProperty WasSuccessfulProperty =
            DependencyProperty.Register("WasSuccessful", typeof(bool), typeof(LoadingControl), new UIPropertyMetadata(false, OnError_SuccessChanged));
        /// <summary>
        /// Takes no part in choosing the visual state; while an Operation is set it follows the
        /// operation's ErrorMessage.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
			DependencyProperty.Register("ErrorMessage", typeof(string), typeof(LoadingControl), new UIPropertyMetadata(null));
		public static readonly DependencyProperty ShowSuccessProperty =
			DependencyProperty.Register("ShowSuccess", typeof(bool), typeof(LoadingControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Changing this rebinds all the status properties at once; see OnOperationChanged.
        /// </summary>
        public static readonly DependencyProperty OperationProperty =
            DependencyProperty.Register("Operation", typeof(IOperation), typeof(LoadingControl), new UIPropertyMetadata(null, OnOperationChanged));

        static LoadingControl()
        {
            // Makes WPF look up the default style, and with it the template, keyed by this type in
            // the theme resources.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingControl), new FrameworkPropertyMetadata(typeof(LoadingControl)));
        }
        public LoadingControl()
        {
            // The property callbacks skip updates until IsLoaded is true, so the state accumulated
            // before loading is applied here once.
            this.Loaded += OnLoaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateViewState();
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        private static void OnIsLoadingChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            LoadingControl target = depObj as LoadingControl;
            // Before loading, the template may not be in place yet, so the update is left to
            // OnLoaded.
            if (target.IsLoaded)
            {
                target.UpdateViewState();
            }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public bool WasSuccessful
        {
            get { return (bool)GetValue(WasSuccessfulProperty); }
            set { SetValue(WasSuccessfulProperty, value); }
        }

        private static void OnError_SuccessChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            LoadingControl target = depObj as LoadingControl;
            if (target.IsLoaded)
            {
                target.UpdateViewState();
            }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        /// <summary>
        /// Picks exactly one state by priority: loading first, then failure, then success, else
        /// cleared. For example, IsLoading false, HasError true and WasSuccessful true yields
        /// Failed, not Successful. The true argument asks for animated transitions.
        /// </summary>
        private void UpdateViewState()
        {
            if (IsLoading)
            {
                VisualStateManager.GoToState(this, "Loading", true);
            }
            else
            {
                if (HasError)
                {
                    VisualStateManager.GoToState(this, "Failed", true);
                }
                else if (WasSuccessful)
                {
                    VisualStateManager.GoToState(this, "Successful", true);
                }
                else
                {
                    VisualStateManager.GoToState(this, "Cleared", true);
                }
            }
        }

		public bool ShowSuccess
		{
			get { return (bool)GetValue(ShowSuccessProperty); }
			set { SetValue(ShowSuccessProperty, value); }
		}

		public IOperation Operation
        {
            get { return (IOperation)GetValue(OperationProperty); }
            set { SetValue(OperationProperty, value); }
        }

        /// <summary>
        /// Old bindings are removed before new ones are made, so setting Operation to null leaves
        /// nothing bound to the previous operation.
        /// </summary>
        private static void OnOperationChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            LoadingControl target = depObj as LoadingControl;
            var old = e.OldValue as IOperation;
            if (old != null)
                target.Clear(old);

            var n = e.NewValue as IOperation;
            if (n != null)
                target.Set(n);
        }

        /// <summary>
        /// Each binding has the operation itself as its source, so change notifications from the
        /// operation update IsLoading, HasError and WasSuccessful, whose callbacks then call
        /// UpdateViewState. SetBinding replaces any local value set earlier.
        /// </summary>
        private void Set(IOperation n)
        {
            var isRunningBind = new Binding("IsRunning");
            isRunningBind.Source = n;
            this.SetBinding(IsLoadingProperty, isRunningBind);

            var tooltipBind = new Binding("Message");
            tooltipBind.Source = n;
            this.SetBinding(UserControl.ToolTipProperty, tooltipBind);

            var hasError = new Binding("HasError");
            hasError.Source = n;
            this.SetBinding(HasErrorProperty, hasError);

            var errorMessage = new Binding("ErrorMessage");
            errorMessage.Source = n;
            this.SetBinding(ErrorMessageProperty, errorMessage);

            var wasSuccessful = new Binding("WasSuccessful");
            wasSuccessful.Source = n;
            this.SetBinding(WasSuccessfulProperty, wasSuccessful);
        }

        /// <summary>
        /// ClearBinding removes the value along with the binding, so each property falls back to
        /// its default or styled value. Because IsLoading, HasError and WasSuccessful all default
        /// to false, a loaded control can end up in Cleared.
        /// </summary>
        private void Clear(IOperation old)
        {
            BindingOperations.ClearBinding(this, IsLoadingProperty);
            BindingOperations.ClearBinding(this, UserControl.ToolTipProperty);
            BindingOperations.ClearBinding(this, HasErrorProperty);
            BindingOperations.ClearBinding(this, ErrorMessageProperty);
            BindingOperations.ClearBinding(this, WasSuccessfulProperty);
        }
    }
}
