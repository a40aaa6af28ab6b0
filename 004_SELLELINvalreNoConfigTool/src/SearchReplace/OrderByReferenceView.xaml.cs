/*
 * Code-behind for a card that shows one order-by reference in a search-and-replace list. The
 * selection and validity flags jointly choose the border colours through UpdateBorder. Path and
 * Highlight feed the NameLabel element, and IsLegal dims the card and shows the IllegalText
 * notice. ItemName has no change callback, so this code copies it into no element.
 */
using SELLELIN.valreNo.EditModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for OrderByReferenceView.xaml
    /// </summary>
    public partial class OrderByReferenceView : UserControl
    {
        public OrderByReferenceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selection and validity both route through UpdateBorder, so the border always reflects
        /// the two flags together.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(OrderByReferenceView), new UIPropertyMetadata(false, OnIsSelectedChanged));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as OrderByReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Four looks: valid and selected is light blue with a black border, and valid only is
        /// light grey with grey. Invalid takes its background from the SelectInvalid or Invalid
        /// resource, which FindResource throws on if missing, while keeping the black or grey
        /// border.
        /// </summary>
        private void UpdateBorder()
        {
            if (IsValid)
            {
                if (IsSelected)
                {
                    Bd.Background = Brushes.LightBlue;
                    Bd.BorderBrush = Brushes.Black;
                }
                else
                {
                    Bd.Background = Brushes.LightGray;
                    Bd.BorderBrush = Brushes.Gray;
                }
            }
            else
            {
                if (IsSelected)
                {
                    Bd.Background = FindResource("SelectInvalid") as Brush;
                    Bd.BorderBrush = Brushes.Black;
                }
                else
                {
                    Bd.Background = FindResource("Invalid") as Brush;
                    Bd.BorderBrush = Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// The default is null here, so even an empty string bound at start runs the callback and
        /// is written into NameLabel.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(OrderByReferenceView), new UIPropertyMetadata(null, OnPathChanged));
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        private static void OnPathChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as OrderByReferenceView;
            ctrl.NameLabel.Text = ctrl.Path;
        }

        public static readonly DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight", typeof(string), typeof(OrderByReferenceView), new UIPropertyMetadata(null, OnHighlightChanged));
        public string Highlight
        {
            get { return (string)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        /// <summary>
        /// Passes the search term to NameLabel's SearchText; clearing it sends null through.
        /// </summary>
        private static void OnHighlightChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as OrderByReferenceView;
            ctrl.NameLabel.SearchText = ctrl.Highlight;
        }

        public static readonly DependencyProperty IsLegalProperty = DependencyProperty.Register("IsLegal", typeof(bool), typeof(OrderByReferenceView), new UIPropertyMetadata(true, OnIsLegalChanged));
        public bool IsLegal
        {
            get { return (bool)GetValue(IsLegalProperty); }
            set { SetValue(IsLegalProperty, value); }
        }

        /// <summary>
        /// Illegal references are kept but drawn at 40 percent opacity with IllegalText shown,
        /// while legal ones are opaque with the notice collapsed. The callback runs only on a
        /// change, so the initial true state relies on the markup.
        /// </summary>
        private static void OnIsLegalChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as OrderByReferenceView;
            if (ctrl.IsLegal)
            {
                ctrl.IllegalText.Visibility = Visibility.Collapsed;
                ctrl.Bd.Opacity = 1;
            }
            else
            {
                ctrl.IllegalText.Visibility = Visibility.Visible;
                ctrl.Bd.Opacity = 0.4;
            }
        }

        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool), typeof(OrderByReferenceView), new UIPropertyMetadata(true, OnIsValidChanged));
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        private static void OnIsValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as OrderByReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Registered without a change callback, so setting it updates no element in this code.
        /// </summary>
        public static readonly DependencyProperty ItemNameProperty = DependencyProperty.Register("ItemName", typeof(string), typeof(OrderByReferenceView), new UIPropertyMetadata(null));
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }
    }
}
