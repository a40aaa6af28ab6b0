/*
 * Code-behind for a card that shows one map reference in a search-and-replace list. Each
 * dependency property pushes its value straight into a named XAML element from its change
 * callback. Path and Highlight go to the name text, and the Item1 and Item2 values go to the
 * MyItem and DestItem parts. IsOutputReference decides which side each part sits on, and
 * IsSelected and IsValid together pick the border colours. WPF runs these callbacks only when a
 * value changes, so each element keeps its markup look until the bound value first differs from
 * the registered default.
 */
using SELLELIN.valreNo.EditModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for MapReferenceView.xaml
    /// </summary>
    public partial class MapReferenceView : UserControl
    {
        public MapReferenceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selection only restyles the border. It shares UpdateBorder with IsValid, so the two
        /// flags are always combined rather than applied separately.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(MapReferenceView), new UIPropertyMetadata(false, OnIsSelectedChanged));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as MapReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Picks one of four looks from the two flags. Valid and selected gives light blue with a
        /// black border, and valid alone gives light grey with grey. The invalid pair takes its
        /// backgrounds from the SelectInvalid and Invalid resources and keeps the same black or
        /// grey border as the valid case.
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
                    // FindResource searches this control, its ancestors and the application
                    // resources, and throws if the key is absent. The as-cast leaves a null
                    // background if the resource is not a Brush.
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
        /// The default is an empty string, so the callback first runs when a non-empty path is
        /// bound. The value is copied as-is into the ItemName text element.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(MapReferenceView), new UIPropertyMetadata("", OnPathChanged));
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        private static void OnPathChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.ItemName.Text = ctrl.Path;
        }


        /// <summary>
        /// Forwarded to the name element's SearchText as the search term to mark. Clearing it back
        /// to null is passed through unchanged.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight", typeof(string), typeof(MapReferenceView), new UIPropertyMetadata(null, OnHighlightChanged));
        public string Highlight
        {
            get { return (string)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        private static void OnHighlightChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.ItemName.SearchText = ctrl.Highlight;
        }

        /// <summary>
        /// An illegal reference stays visible but is dimmed to 40 percent opacity with the
        /// IllegalText notice shown. A legal one is fully opaque with the notice collapsed.
        /// </summary>
        public static readonly DependencyProperty IsLegalProperty = DependencyProperty.Register("IsLegal", typeof(bool), typeof(MapReferenceView), new UIPropertyMetadata(true, OnIsLegalChanged));
        public bool IsLegal
        {
            get { return (bool)GetValue(IsLegalProperty); }
            set { SetValue(IsLegalProperty, value); }
        }

        private static void OnIsLegalChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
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

        /// <summary>
        /// Validity of the reference as a whole. The per-item flags Item1Valid and Item2Valid are
        /// separate and go to the item parts, not to the border.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool), typeof(MapReferenceView), new UIPropertyMetadata(true, OnIsValidChanged));
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        private static void OnIsValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as MapReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Defaults to true. The callback swaps grid columns 0 and 2 and the connector flags
        /// together. For an output reference, MyItem sits in column 0 with only HasOutput set, and
        /// DestItem sits in column 2 with only HasInput set. False mirrors both the columns and the
        /// flags.
        /// </summary>
        public static readonly DependencyProperty IsOutputReferenceProperty = DependencyProperty.Register("IsOutputReference", typeof(bool), typeof(MapReferenceView), new UIPropertyMetadata(true, OnIsOutputReference));
        public bool IsOutputReference
        {
            get { return (bool)GetValue(IsOutputReferenceProperty); }
            set { SetValue(IsOutputReferenceProperty, value); }
        }

        private static void OnIsOutputReference(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            if (ctrl.IsOutputReference)
            {
                Grid.SetColumn(ctrl.MyItem, 0);
                Grid.SetColumn(ctrl.DestItem, 2);

                ctrl.MyItem.HasOutput = true;
                ctrl.MyItem.HasInput = false;
                ctrl.DestItem.HasOutput = false;
                ctrl.DestItem.HasInput = true;
            }
            else
            {
                Grid.SetColumn(ctrl.MyItem, 2);
                Grid.SetColumn(ctrl.DestItem, 0);

                ctrl.MyItem.HasOutput = false;
                ctrl.MyItem.HasInput = true;
                ctrl.DestItem.HasOutput = true;
                ctrl.DestItem.HasInput = false;
            }
        }

        /// <summary>
        /// The Item1 properties describe this control's own item and are forwarded one-to-one to
        /// MyItem. The Item2 properties below do the same for DestItem.
        /// </summary>
        public static readonly DependencyProperty Item1NameProperty = DependencyProperty.Register("Item1Name", typeof(string), typeof(MapReferenceView), new UIPropertyMetadata("", OnItem1NameChanged));
        public string Item1Name
        {
            get { return (string)GetValue(Item1NameProperty); }
            set { SetValue(Item1NameProperty, value); }
        }

        private static void OnItem1NameChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.MyItem.ItemName = ctrl.Item1Name;
        }

        public static readonly DependencyProperty Item1TypeProperty = DependencyProperty.Register("Item1Type", typeof(DataType), typeof(MapReferenceView), new UIPropertyMetadata(null, OnItem1TypeChanged));
        public DataType Item1Type
        {
            get { return (DataType)GetValue(Item1TypeProperty); }
            set { SetValue(Item1TypeProperty, value); }
        }

        private static void OnItem1TypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.MyItem.Type = ctrl.Item1Type;
        }

        public static readonly DependencyProperty Item1ValidProperty = DependencyProperty.Register("Item1Valid", typeof(bool), typeof(MapReferenceView), new UIPropertyMetadata(true, OnItem1ValidChanged));
        public bool Item1Valid
        {
            get { return (bool)GetValue(Item1ValidProperty); }
            set { SetValue(Item1ValidProperty, value); }
        }

        private static void OnItem1ValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.MyItem.IsValid = ctrl.Item1Valid;
        }

        /// <summary>
        /// Unlike Item1Name, the default here is null, so an empty string bound at start does
        /// trigger the callback and is passed on to DestItem.
        /// </summary>
        public static readonly DependencyProperty Item2NameProperty = DependencyProperty.Register("Item2Name", typeof(string), typeof(MapReferenceView), new UIPropertyMetadata(null, OnItem2NameChanged));
        public string Item2Name
        {
            get { return (string)GetValue(Item2NameProperty); }
            set { SetValue(Item2NameProperty, value); }
        }

        private static void OnItem2NameChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.DestItem.ItemName = ctrl.Item2Name;
        }

        public static readonly DependencyProperty Item2TypeProperty = DependencyProperty.Register("Item2Type", typeof(DataType), typeof(MapReferenceView), new UIPropertyMetadata(null, OnItem2TypeChanged));
        public DataType Item2Type
        {
            get { return (DataType)GetValue(Item2TypeProperty); }
            set { SetValue(Item2TypeProperty, value); }
        }

        private static void OnItem2TypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.DestItem.Type = ctrl.Item2Type;
        }

        public static readonly DependencyProperty Item2ValidProperty = DependencyProperty.Register("Item2Valid", typeof(bool), typeof(MapReferenceView), new UIPropertyMetadata(true, OnItem2ValidChanged));
        public bool Item2Valid
        {
            get { return (bool)GetValue(Item2ValidProperty); }
            set { SetValue(Item2ValidProperty, value); }
        }

        private static void OnItem2ValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            ctrl.DestItem.IsValid = ctrl.Item2Valid;
        }

        /// <summary>
        /// The default is Tag, so a reference that is a tag from the start never runs the callback
        /// and shows whatever icon the markup sets.
        /// </summary>
        public static readonly DependencyProperty ItemReplaceTypeProperty = DependencyProperty.Register("ItemReplaceType", typeof(ReplaceType), typeof(MapReferenceView), new UIPropertyMetadata(ReplaceType.Tag, OnItemReplaceTypeChanged));
        public ReplaceType ItemReplaceType
        {
            get { return (ReplaceType)GetValue(ItemReplaceTypeProperty); }
            set { SetValue(ItemReplaceTypeProperty, value); }
        }

        private static void OnItemReplaceTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = depObj as MapReferenceView;
            // Schema, SchemaEntry and Column share the colImg resource. Any other value leaves the
            // current icon in place.
            switch (ctrl.ItemReplaceType)
            {
                case ReplaceType.Tag:
                    ctrl.Icon.Content = ctrl.FindResource("tagImg");
                    break;
                case ReplaceType.Schema:
                    ctrl.Icon.Content = ctrl.FindResource("colImg");
                    break;
                case ReplaceType.SchemaEntry:
                    ctrl.Icon.Content = ctrl.FindResource("colImg");
                    break;
                case ReplaceType.Parameter:
                    ctrl.Icon.Content = ctrl.FindResource("paramImg");
                    break;
                case ReplaceType.Column:
                    ctrl.Icon.Content = ctrl.FindResource("colImg");
                    break;
            }
        }
    }
}
