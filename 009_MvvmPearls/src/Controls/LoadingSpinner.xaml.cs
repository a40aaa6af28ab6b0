/*
 * Shows a spinner only while an assigned IOperation is running, with the operation's message as
 * its tooltip. Setting Operation clears the bindings to any previous operation. It then binds
 * Visibility to IsRunning through a boolean-to-visibility converter, and ToolTip to Message.
 * Setting Operation to null leaves the spinner unbound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SELLELIN.Tools.Converters;
using SELLELIN.Tools.Tasking;

namespace MvvmPearls.Controls
{
    /// <summary>
    /// Interaction logic for LoadingSpinner.xaml
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        /// <summary>
        /// Default true; it is read only at the moment an operation is assigned.
        /// </summary>
        public static readonly DependencyProperty CollapseProperty =
            DependencyProperty.Register("Collapse", typeof(bool), typeof(LoadingSpinner), new UIPropertyMetadata(true));
        public static readonly DependencyProperty OperationProperty =
            DependencyProperty.Register("Operation", typeof(IOperation), typeof(LoadingSpinner), new UIPropertyMetadata(null, OnOperationChanged));

        public LoadingSpinner()
        {
            InitializeComponent();
        }

        public bool Collapse
        {
            get { return (bool)GetValue(CollapseProperty); }
            set { SetValue(CollapseProperty, value); }
        }

        public IOperation Operation
        {
            get { return (IOperation)GetValue(OperationProperty); }
            set { SetValue(OperationProperty, value); }
        }

        private static void OnOperationChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Same swap order as in LoadingControl: the old bindings go before the new ones are
            // made.
            LoadingSpinner target = depObj as LoadingSpinner;
            var old = e.OldValue as IOperation;
            if (old != null)
                target.Clear(old);

            var n = e.NewValue as IOperation;
            if (n != null)
                target.Set(n);
        }

        private void Set(IOperation n)
        {
            var isRunningBind = new Binding("IsRunning");
            isRunningBind.Source = n;
            // Collapse is copied into the converter when the binding is created, so a later change
            // to Collapse takes effect only after Operation is reassigned.
            isRunningBind.Converter = new BoolToVisibleConverter { Collapse = this.Collapse, ShowWhenTrue = true };
            this.SetBinding(UserControl.VisibilityProperty, isRunningBind);

            var tooltipBind = new Binding("Message");
            tooltipBind.Source = n;
            this.SetBinding(UserControl.ToolTipProperty, tooltipBind);
        }

        private void Clear(IOperation old)
        {
            // Clearing the Visibility binding returns the spinner to its default or styled
            // Visibility rather than hiding it.
            BindingOperations.ClearBinding(this, UserControl.VisibilityProperty);
            BindingOperations.ClearBinding(this, UserControl.ToolTipProperty);
        }
    }
}
