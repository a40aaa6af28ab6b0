/*
 * A WPF user control that shows one search-and-replace reference as a bordered row. Each
 * dependency property has a change callback that pushes the new value into a named element of the
 * markup. The path and highlight text go to ItemName, legality toggles IllegalText and the
 * border's opacity, and the two type properties pick icon resources for RefImg and MyImg.
 * IsSelected and IsValid share UpdateBorder, which chooses the border colours from both values
 * together. Callbacks run only when a value actually changes, so each element keeps its markup
 * appearance until its property moves away from the default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Interaction logic for ReferenceView.xaml
    /// </summary>
    public partial class ReferenceView : UserControl
    {
        public ReferenceView()
        {
            InitializeComponent();
        }

        #region IsSelected
        /// <summary>
        /// Whether the row is shown as selected; together with IsValid it decides the border
        /// colours.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ReferenceView),
                new UIPropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Redraws the border on every selection change. UpdateBorder reads both IsSelected and
        /// IsValid, so the order in which the two are set doesn't matter.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ReferenceView op = depObj as ReferenceView;
            op.UpdateBorder();
        }
        #endregion

        #region UpdateBorder
        /// <summary>
        /// Picks one of four looks from IsValid and IsSelected. Valid rows use light blue when
        /// selected and light gray otherwise, and invalid rows use the "SelectInvalid" or "Invalid"
        /// resource brushes. The border itself is black when selected and gray otherwise.
        /// </summary>
        private void UpdateBorder()
        {
            if (IsValid)
            {
                if (IsSelected)
                {
                    Bd.Background = System.Windows.Media.Brushes.LightBlue;
                    Bd.BorderBrush = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    Bd.Background = System.Windows.Media.Brushes.LightGray;
                    Bd.BorderBrush = System.Windows.Media.Brushes.Gray;
                }
            }
            else
            {
                if (IsSelected)
                {
                    // FindResource throws when the key can't be found, so the "SelectInvalid" and
                    // "Invalid" brushes must be reachable from this control's resources.
                    Bd.Background = FindResource("SelectInvalid") as Brush;
                    Bd.BorderBrush = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    Bd.Background = FindResource("Invalid") as Brush;
                    Bd.BorderBrush = System.Windows.Media.Brushes.Gray;
                }
            }
        }
        #endregion

        #region Path
        /// <summary>
        /// Text shown in ItemName; each change copies the new value there.
        /// </summary>
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(ReferenceView), new UIPropertyMetadata(null, OnPathChanged));

        private static void OnPathChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctl = depObj as ReferenceView;
            ctl.ItemName.Text = ctl.Path;
        }

        #endregion Path

        #region Highlight
        /// <summary>
        /// The control only forwards this value to ItemName.SearchText on each change; ItemName
        /// decides how it is shown.
        /// </summary>
        public string Highlight
        {
            get { return (string)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }
        public static readonly DependencyProperty HighlightProperty =
            DependencyProperty.Register("Highlight", typeof(string), typeof(ReferenceView), new UIPropertyMetadata(null, OnHighlightChanged));

        private static void OnHighlightChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctl = depObj as ReferenceView;
            ctl.ItemName.SearchText = ctl.Highlight;
        }

        #endregion Highlight

        #region IsLegal
        /// <summary>
        /// Defaults to true. Setting it false shows IllegalText and dims the whole border to 40%
        /// opacity; setting it back collapses the text and restores full opacity.
        /// </summary>
        public bool IsLegal
        {
            get { return (bool)GetValue(IsLegalProperty); }
            set { SetValue(IsLegalProperty, value); }
        }
        public static readonly DependencyProperty IsLegalProperty =
            DependencyProperty.Register("IsLegal", typeof(bool), typeof(ReferenceView), new UIPropertyMetadata(true, OnIsLegalChanged));

        private static void OnIsLegalChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var ctl = depObj as ReferenceView;

            if (ctl.IsLegal)
            {
                ctl.IllegalText.Visibility = Visibility.Collapsed;
                ctl.Bd.Opacity = 1.0;
            }
            else
            {
                ctl.IllegalText.Visibility = Visibility.Visible;
                ctl.Bd.Opacity = 0.4;
            }
        }

        #endregion IsLegal

        #region IsValid
        /// <summary>
        /// Defaults to true; a change redraws the border through UpdateBorder, which then switches
        /// between the normal and the invalid brushes.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(ReferenceView), new UIPropertyMetadata(true, OnIsValidChanged));

        private static void OnIsValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ReferenceView op = depObj as ReferenceView;
            op.UpdateBorder();
        }
        #endregion IsValid

        #region ReferenceType
        public ReferenceType ReferenceType
        {
            get { return (ReferenceType)GetValue(ReferenceTypeProperty); }
            set { SetValue(ReferenceTypeProperty, value); }
        }
        public static readonly DependencyProperty ReferenceTypeProperty =
            DependencyProperty.Register("ReferenceType", typeof(ReferenceType), typeof(ReferenceView),
                new UIPropertyMetadata(ReferenceType.Project, OnReferenceTypeChanged));

        /// <summary>
        /// Maps the kind of referencing object to an icon resource; a value with no case leaves
        /// RefImg's content as it was. Because the callback doesn't run for the default Project,
        /// RefImg keeps its markup content until a different value is set.
        /// </summary>
        private static void OnReferenceTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ReferenceView op = depObj as ReferenceView;
            switch(op.ReferenceType)
            {
            case ReferenceType.Endpoint:
                op.RefImg.Content = op.FindResource("endpointImg");
                break;
            case ReferenceType.Map:
                op.RefImg.Content = op.FindResource("mapImg");
                break;
            case ReferenceType.MessagePath:
                op.RefImg.Content = op.FindResource("messagePathImg");
                break;
            case ReferenceType.Project:
                op.RefImg.Content = op.FindResource("projectImg");
                break;
            case ReferenceType.Trigger:
                op.RefImg.Content = op.FindResource("triggerImg");
                break;

            }

        }
        #endregion ReferenceType

        #region ItemType
        public ReplaceType ItemType
        {
            get { return (ReplaceType)GetValue(ItemTypeProperty); }
            set { SetValue(ItemTypeProperty, value); }
        }
        public static readonly DependencyProperty ItemTypeProperty =
            DependencyProperty.Register("ItemType", typeof(ReplaceType), typeof(ReferenceView),
                new UIPropertyMetadata(ReplaceType.Tag, OnItemTypeChanged));

        /// <summary>
        /// Maps the referenced item's kind to an icon, and Schema, SchemaEntry and Column all share
        /// "schemaImg". Any other value leaves MyImg unchanged, and the default Tag doesn't run
        /// this callback until the value changes.
        /// </summary>
        private static void OnItemTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ReferenceView op = depObj as ReferenceView;
            switch(op.ItemType)
            {
            case ReplaceType.Parameter:
                op.MyImg.Content = op.FindResource("paramImg");
                break;
            case ReplaceType.Schema:
            case ReplaceType.SchemaEntry:
            case ReplaceType.Column:
                op.MyImg.Content = op.FindResource("schemaImg");
                break;
            case ReplaceType.Tag:
                op.MyImg.Content = op.FindResource("tagImg");
                break;
            }
        }
        #endregion ItemType
    }
}
