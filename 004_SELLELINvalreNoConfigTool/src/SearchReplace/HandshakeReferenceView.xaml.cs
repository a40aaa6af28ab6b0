/*
 * Card that shows one reference path in the search-and-replace list, driven by five dependency
 * properties. Selection and validity pick the background and border colors. Legality dims the card
 * and shows a warning text, and the path and highlight text go to the ItemName element. Each
 * change callback updates the visuals directly, and WPF runs these callbacks only when a value
 * changes. So the defaults (not selected, legal, valid) leave the look set in XAML untouched until
 * a property changes.
 */
using SELLELIN.valreNo.EditModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for HandshakeReferenceView.xaml
    /// </summary>
    public partial class HandshakeReferenceView : UserControl
    {
        /// <summary>
        /// Default false; a change redraws the border through UpdateBorder.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(HandshakeReferenceView),
            new UIPropertyMetadata(false, OnIsSelectedChanged));

        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            nameof(Path), typeof(string), typeof(HandshakeReferenceView),
            new UIPropertyMetadata(null, OnPathChanged));

        public static readonly DependencyProperty HighlightProperty = DependencyProperty.Register(
            nameof(Highlight), typeof(string), typeof(HandshakeReferenceView),
            new UIPropertyMetadata(null, OnHighlightChanged));

        /// <summary>
        /// Default true; false dims the card and shows IllegalText.
        /// </summary>
        public static readonly DependencyProperty IsLegalProperty = DependencyProperty.Register(
            nameof(IsLegal), typeof(bool), typeof(HandshakeReferenceView),
            new UIPropertyMetadata(true, OnIsLegalChanged));

        /// <summary>
        /// Default true; a change redraws the border, since validity and selection share one color
        /// choice.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(
            nameof(IsValid), typeof(bool), typeof(HandshakeReferenceView),
            new UIPropertyMetadata(true, OnIsValidChanged));

        public HandshakeReferenceView()
        {
            InitializeComponent();
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as HandshakeReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Picks one of four looks. Valid and selected is light blue with a black border, and valid
        /// but not selected is light gray with a gray border. The two invalid looks take their
        /// background from the "SelectInvalid" or "Invalid" resources, with the same black-or-gray
        /// border rule.
        /// </summary>
        private void UpdateBorder()
        {
            if (this.IsValid)
            {
                if (this.IsSelected)
                {
                    Bd.Background = Brushes.LightBlue;
                    Bd.BorderBrush = Brushes.Black;
                }
                else
                {
                    Bd.Background = Brushes.LightGray;
                    Bd.BorderBrush = Brushes.Gray;
                }
            } else
            {
                if (this.IsSelected)
                {
                    // FindResource throws if the key is not found in the element tree or
                    // application resources.
                    Bd.Background = this.FindResource("SelectInvalid") as Brush;
                    Bd.BorderBrush = Brushes.Black;
                }
                else
                {
                    Bd.Background = this.FindResource("Invalid") as Brush;
                    Bd.BorderBrush = Brushes.Gray;
                }
            }
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        static void OnPathChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as HandshakeReferenceView;
            view.ItemName.Text = view.Path;
        }

        public string Highlight
        {
            get { return (string)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        static void OnHighlightChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as HandshakeReferenceView;
            // Hands the highlight text to ItemName as its search text, separate from the path it
            // displays.
            view.ItemName.SearchText = view.Highlight;
        }

        public bool IsLegal
        {
            get { return (bool)GetValue(IsLegalProperty); }
            set { SetValue(IsLegalProperty, value); }
        }

        static void OnIsLegalChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as HandshakeReferenceView;
            if (view.IsLegal)
            {
                view.IllegalText.Visibility = Visibility.Collapsed;
                view.Bd.Opacity = 1.0;
            }
            else
            {
                view.IllegalText.Visibility = Visibility.Visible;
                // An opacity of 0.4 dims the whole card while the warning is visible; 1.0 restores
                // it.
                view.Bd.Opacity = 0.4;
            }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        static void OnIsValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as HandshakeReferenceView).UpdateBorder();
        }
    }
}
