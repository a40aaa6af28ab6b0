/*
 * Provides the row control that displays a search-and-replace reference, and the abstract view
 * model for references found in a map's WHERE clause. WhereReferenceView exposes dependency
 * properties whose change callbacks update named parts of its markup. IsValid and IsSelected
 * together set the border colours. Path and Highlight set the label, IsLegal dims the row, and
 * ItemType sets the icon and panels. WhereReferenceVM fills the reference fields itself rather
 * than through a base constructor, recording the operation, the other name and whether the item
 * sits on the left side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public partial class WhereReferenceView : UserControl
    {
        public WhereReferenceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false. The change callback fires only when the value actually changes, so
        /// the initial border comes from the markup until IsSelected or IsValid first changes.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(WhereReferenceView),
                                        new UIPropertyMetadata(false, OnIsSelectedChanged));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as WhereReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Picks one of four looks from IsValid and IsSelected. Valid rows use light blue or light
        /// gray fills, and invalid rows use the SelectInvalid or Invalid resources. A selected row
        /// always gets a black border and an unselected one a gray border.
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
                    // FindResource throws if the key is not found up the element tree, so both
                    // brush keys must be defined wherever this control is used.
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


        static public readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(WhereReferenceView), new UIPropertyMetadata(null, OnPathChanged));
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
        /// <summary>
        /// Copies the new Path straight into the text of NameLabel.
        /// </summary>
        private static void OnPathChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as WhereReferenceView;
            ((TextBlock)view.NameLabel).Text = view.Path;
        }

        static public readonly DependencyProperty HighlightProperty =
            DependencyProperty.Register("Highlight", typeof(string), typeof(WhereReferenceView), new UIPropertyMetadata(null, OnHighlightChanged));
        public string Highlight
        {
            get { return (string)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }
        /// <summary>
        /// Passes the highlight string, including null, to NameLabel.SearchText.
        /// </summary>
        private static void OnHighlightChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as WhereReferenceView;
            view.NameLabel.SearchText = view.Highlight;
        }

        /// <summary>
        /// Defaults to true. An illegal row shows IllegalText and fades the border to 40% opacity;
        /// becoming legal again restores full opacity and collapses the text.
        /// </summary>
        static public readonly DependencyProperty IsLegalProperty =
            DependencyProperty.Register("IsLegal", typeof(bool), typeof(WhereReferenceView), new UIPropertyMetadata(true, OnIsLegalChanged));
        public bool IsLegal
        {
            get { return (bool)GetValue(IsLegalProperty); }
            set { SetValue(IsLegalProperty, value); }
        }

        private static void OnIsLegalChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as WhereReferenceView;
            if (view.IsLegal)
            {
                view.IllegalText.Visibility = Visibility.Collapsed;
                view.Bd.Opacity = 1.0;
            }
            else
            {
                view.IllegalText.Visibility = Visibility.Visible;
                view.Bd.Opacity = 0.4;
            }
        }

        /// <summary>
        /// Defaults to true and, like IsSelected, redraws the border through UpdateBorder when it
        /// changes.
        /// </summary>
        static public readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(WhereReferenceView), new UIPropertyMetadata(true, OnIsValidChanged));
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        private static void OnIsValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            (depObj as WhereReferenceView).UpdateBorder();
        }

        /// <summary>
        /// Has no change callback, so setting ItemName updates no part of the control from this
        /// code.
        /// </summary>
        static public readonly DependencyProperty ItemNameProperty =
            DependencyProperty.Register("ItemName", typeof(string), typeof(WhereReferenceView), new UIPropertyMetadata(null));
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        /// <summary>
        /// Defaults to Tag. Because the callback runs only on a change, setting Tag on a new
        /// control leaves the panels and icon as the markup set them.
        /// </summary>
        static public readonly DependencyProperty ItemTypeProperty =
            DependencyProperty.Register("ItemType", typeof(ReplaceType), typeof(WhereReferenceView), new UIPropertyMetadata(ReplaceType.Tag, OnItemTypeChanged));
        public ReplaceType ItemType
        {
            get { return (ReplaceType)GetValue(ItemTypeProperty); }
            set { SetValue(ItemTypeProperty, value); }
        }
        /// <summary>
        /// Tag shows the tag image and panel, and Column shows the column image and panel. Any
        /// other type hides both panels and clears the image. Hidden, unlike Collapsed, keeps each
        /// panel's layout space.
        /// </summary>
        private static void OnItemTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var view = depObj as WhereReferenceView;
            switch (view.ItemType)
            {
                case ReplaceType.Tag:
                    view.ItemImg.Content = view.FindResource("tagImg");
                    view.colDisplay.Visibility = Visibility.Hidden;
                    view.tagDisplay.Visibility = Visibility.Visible;
                    break;
                case ReplaceType.Column:
                    view.ItemImg.Content = view.FindResource("colImg");
                    view.colDisplay.Visibility = Visibility.Visible;
                    view.tagDisplay.Visibility = Visibility.Hidden;
                    break;
                default:
                    view.colDisplay.Visibility = Visibility.Hidden;
                    view.tagDisplay.Visibility = Visibility.Hidden;
                    view.ItemImg.Content = null;
                    break;
            }
        }


    }

    /// <summary>
    /// Abstract base for WHERE clause references. Both constructors fix the usage reason and usage,
    /// and set the reference type to Map.
    /// </summary>
    public abstract class WhereReferenceVM : ReferenceViewModel
    {
        /// <summary>
        /// The string returned by RelatedObject: column in the first constructor, otherName in the
        /// second.
        /// </summary>
        private string m_relatedObject;
        /// <summary>
        /// Used when the map element is the referenced item. Its name becomes OldPath, column fills
        /// both OtherName and RelatedObject, and LeftSide is false.
        /// </summary>
        public WhereReferenceVM(MapElement itemElem, string mp, ConfigObject mpObj, string operation, string column)
        {
            OldPath = itemElem.Name;
            OldType = itemElem.Type;
            IsOldValid = itemElem.IsValid;
            ReasonOldInvalid = itemElem.ReasonInvalid;
            ReferencedFromObject = mpObj;
            ReferenceFromPath = mp;
            ReferenceFromType = ReferenceType.Map;
            UsageReason = "WHERE clause";
            Usage = ReferenceUsage.WHEREClause;
            Operation = operation;
            OtherName = column;
            m_relatedObject = column;
            LeftSide = false;
            // Called last, after every reference field above has been assigned.
            InitProjectPath();
        }
        /// <summary>
        /// Used when a column is the referenced item, with its type and validity passed in
        /// directly. LeftSide is true, and otherName fills both OtherName and RelatedObject.
        /// </summary>
        public WhereReferenceVM(string column, DataType type, string mapName, bool valid, string reasonInvalid, string mp, ConfigObject mpObj, string operation, string otherName)
        {
            OldPath = column;
            OldType = type;
            IsOldValid = valid;
            ReasonOldInvalid = reasonInvalid;
            ReferencedFromObject = mpObj;
            ReferenceFromPath = mp;
            ReferenceFromType = ReferenceType.Map;
            UsageReason = "WHERE clause";
            Usage = ReferenceUsage.WHEREClause;
            Operation = operation;
            OtherName = otherName;
            m_relatedObject = otherName;
            LeftSide = true;
            InitProjectPath();
        }
        public string OtherName
        {
            get;
            private set;
        }
        public string Operation
        {
            get;
            private set;
        }
        public bool LeftSide
        {
            get;
            private set;
        }
        /// <summary>
        /// Returns the string kept at construction, not a resolved object.
        /// </summary>
        public override object RelatedObject
        {
            get
            {
                return m_relatedObject;
            }
        }

    }
}
