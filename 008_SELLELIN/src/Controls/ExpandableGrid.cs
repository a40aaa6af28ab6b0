/*
 * Keeps a WPF Grid's row and column definitions matched to its children and maps pixel positions
 * back to cells. On every measure pass, UpdateRowColDefinitions finds the last row and column any
 * child spans, then adds or removes definitions so the count on each axis with expansion enabled
 * ends exactly there. New definitions are Auto-sized, or take NewColumnWidth or NewRowHeight when
 * those are set. The hit-test helpers turn a point into a cell index and an offset inside that
 * cell. They divide by the fixed size when one is set and otherwise walk the measured ActualWidth
 * or ActualHeight values. The GetItems methods filter Children by each element's start row and
 * column only.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Controls
{
    public class ExpandableGrid : Grid
    {
        private const int DEFAULT_SIZE = 6;

        /// <summary>
        /// When false, UpdateRowColDefinitions leaves ColumnDefinitions as they are, and GetColumn
        /// always walks the measured column widths.
        /// </summary>
        public static readonly DependencyProperty ExpandHorizontalProperty =
            DependencyProperty.Register("ExpandHorizontal", typeof(bool), typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ExpandVerticalProperty =
            DependencyProperty.Register("ExpandVertical", typeof(bool), typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// NaN, the default, makes added columns Auto-sized. Any other value is a fixed pixel width
        /// that GetColumn also divides by.
        /// </summary>
        public static readonly DependencyProperty NewColumnWidthProperty =
            DependencyProperty.Register("NewColumnWidth", typeof(double), typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(Double.NaN));

        public static readonly DependencyProperty NewRowHeightProperty =
            DependencyProperty.Register("NewRowHeight", typeof(double), typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(Double.NaN));

        public bool ExpandHorizontal
        {
            get { return (bool)GetValue(ExpandHorizontalProperty); }
            set { SetValue(ExpandHorizontalProperty, value); }
        }

        public bool ExpandVertical
        {
            get { return (bool)GetValue(ExpandVerticalProperty); }
            set { SetValue(ExpandVerticalProperty, value); }
        }

        public double NewColumnWidth
        {
            get { return (double)GetValue(NewColumnWidthProperty); }
            set { SetValue(NewColumnWidthProperty, value); }
        }

        public double NewRowHeight
        {
            get { return (double)GetValue(NewRowHeightProperty); }
            set { SetValue(NewRowHeightProperty, value); }
        }
        

        /// <summary>
        /// Runs before every measure pass, so definitions added or removed by hand on an expanding
        /// axis are overwritten. For example, a child at column 2 with ColumnSpan 2 ends at column
        /// 3, so four columns remain.
        /// </summary>
        public void UpdateRowColDefinitions()
        {
            int maxColumn = 0;
            int maxRow = 0;
            foreach(UIElement ele in Children)
            {
                // This is the last column the element covers. Column 2 with span 2 gives 2+2-1 =
                // 3.
                maxColumn = Math.Max(maxColumn,Grid.GetColumn(ele)+Grid.GetColumnSpan(ele)-1);
                maxRow = Math.Max(maxRow, Grid.GetRow(ele) + Grid.GetRowSpan(ele) - 1);
            }

            if (ExpandHorizontal)
            {
                // Converts the last index to a count. With no children the maximum stays 0, so one
                // column is still kept.
                maxColumn++;
                // Trailing columns past the last occupied one are removed, including any declared
                // in markup.
                while (ColumnDefinitions.Count > maxColumn)
                {
                    ColumnDefinitions.RemoveAt(ColumnDefinitions.Count - 1);
                }
                while (ColumnDefinitions.Count < maxColumn)
                {
                    ColumnDefinition definition = new ColumnDefinition();
                    // Each new definition is built separately, because a definition object can
                    // belong to only one grid.
                    if (Double.IsNaN(NewColumnWidth))
                    {
                        definition.Width = new GridLength(DEFAULT_SIZE, GridUnitType.Auto);
                    }
                    else
                    {
                        definition.Width = new GridLength(NewColumnWidth);
                    }
                    ColumnDefinitions.Add(definition);
                }
            }

            if (ExpandVertical)
            {
                maxRow++;
                while (RowDefinitions.Count > maxRow)
                {
                    RowDefinitions.RemoveAt(RowDefinitions.Count - 1);
                }
                while (RowDefinitions.Count < maxRow)
                {
                    RowDefinition definition = new RowDefinition();
                    if (Double.IsNaN(NewRowHeight))
                    {
                        definition.Height = new GridLength(DEFAULT_SIZE, GridUnitType.Auto);
                    }
                    else
                    {
                        definition.Height = new GridLength(NewRowHeight);
                    }
                    RowDefinitions.Add(definition);
                }
            }
        }

        /// <summary>
        /// Syncing first means base.MeasureOverride already sees the right number of definitions
        /// when it places children.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            UpdateRowColDefinitions();
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Returns true when the point lies beyond the existing columns, that is, when the index
        /// equals or passes ColumnDefinitions.Count.
        /// </summary>
        public bool GetColumn(Point pos, out int col)
        {
            col = 0;
            if (ExpandHorizontal && !Double.IsNaN(NewColumnWidth))
            {
                // With a fixed width the index comes from division alone. X = 130 with width 50
                // gives 2.6, truncated to 2. This can pass the current column count.
                col = Convert.ToInt32(Math.Truncate(pos.X / NewColumnWidth));
            }
            else
            {
                foreach (var colDef in ColumnDefinitions)
                {
                    // Subtracts each column's measured width until the point falls inside one. A
                    // point exactly on a boundary counts as part of the earlier column. Past the
                    // last column, the index ends equal to the count.
                    if (pos.X <= colDef.ActualWidth)
                        break;
                    col++;
                    pos.X -= colDef.ActualWidth;
                }
            }
            return col >= ColumnDefinitions.Count;
        }

        /// <summary>
        /// Gives the index without the beyond-the-end flag.
        /// </summary>
        public int GetColumn(Point pos)
        {
            int col;
            GetColumn(pos, out col);
            return col;
        }

        public bool GetRow(Point pos, out int row)
        {
            row = 0;
            if (ExpandVertical && !Double.IsNaN(NewRowHeight))
            {
                row = Convert.ToInt32(Math.Truncate(pos.Y / NewRowHeight));
            }
            else
            {
                foreach (var rowDef in RowDefinitions)
                {
                    if (pos.Y <= rowDef.ActualHeight)
                        break;
                    row++;
                    pos.Y -= rowDef.ActualHeight;
                }
            }
            return row >= RowDefinitions.Count;
        }

        public int GetRow(Point pos)
        {
            int row;
            GetRow(pos, out row);
            return row;
        }

        /// <summary>
        /// Each axis is resolved on its own, so a point can lie beyond the rows yet inside the
        /// columns.
        /// </summary>
        public void GetRowCol(Point pos, out int row, out int col)
        {
            row = GetRow(pos);
            col = GetColumn(pos);
        }

        /// <summary>
        /// Unlike GetRow, this checks only NewRowHeight and ignores ExpandVertical.
        /// </summary>
        public double GetInternalRowOffset(Point pos)
        {
            if (!Double.IsNaN(NewRowHeight))
            {
                // Y = 130 with height 50 gives an offset of 30 into the row.
                return pos.Y % NewRowHeight;
            }
            // Uses the same walk as GetRow, so the leftover Y is the distance into the matching
            // row. Past the last row, it is the distance beyond the bottom edge.
            foreach (var rowDef in RowDefinitions)
            {
                if (pos.Y <= rowDef.ActualHeight)
                    break;
                pos.Y -= rowDef.ActualHeight;
            }
            return pos.Y;
        }

        public double GetInternalColOffset(Point pos)
        {
            if (!Double.IsNaN(NewColumnWidth))
            {
                return pos.X % NewColumnWidth;
            }
            foreach (var colDef in ColumnDefinitions)
            {
                if (pos.X <= colDef.ActualWidth)
                    break;
                pos.X -= colDef.ActualWidth;
            }
            return pos.X;
        }

        public Vector GetInternalRowColOffset(Point pos)
        {
            Vector retval = new Vector();
            retval.X = GetInternalColOffset(pos);
            retval.Y = GetInternalRowOffset(pos);
            return retval;
        }

        /// <summary>
        /// Matches only the start column. An element that spans into col from further left is not
        /// returned.
        /// </summary>
        public List<UIElement> GetItemsInCol(int col)
        {
            List<UIElement> retval = new List<UIElement>();
            foreach (UIElement ele in Children)
            {
                if (Grid.GetColumn(ele) == col)
                {
                    retval.Add(ele);
                }
            }
            return retval;
        }

        /// <summary>
        /// The bounds may come in either order and both are inclusive, so (4, 2) covers columns 2,
        /// 3 and 4.
        /// </summary>
        public UIElement[] GetItemsInCols(int range1, int range2)
        {
            int hi = Math.Max(range1, range2);
            int low = Math.Min(range1, range2);
            List<UIElement> retval = new List<UIElement>();
            foreach (UIElement ele in Children)
            {
                int col = Grid.GetColumn(ele);
                if (col >= low && col <= hi)
                {
                    retval.Add(ele);
                }
            }
            return retval.ToArray();
        }

        public List<UIElement> GetItemsInRow(int row)
        {
            List<UIElement> retval = new List<UIElement>();
            foreach (UIElement ele in Children)
            {
                if (Grid.GetRow(ele) == row)
                {
                    retval.Add(ele);
                }
            }
            return retval;
        }

        public UIElement[] GetItemsInRows(int range1, int range2)
        {
            int hi = Math.Max(range1, range2);
            int low = Math.Min(range1, range2);
            List<UIElement> retval = new List<UIElement>();
            foreach (UIElement ele in Children)
            {
                int row = Grid.GetRow(ele);
                if (row >= low && row <= hi)
                {
                    retval.Add(ele);
                }
            }
            return retval.ToArray();
        }
        public List<UIElement> GetItemsInCell(int row, int col)
        {
            List<UIElement> retval = new List<UIElement>();
            foreach (UIElement ele in Children)
            {
                if (Grid.GetColumn(ele) == col && Grid.GetRow(ele) == row)
                {
                    retval.Add(ele);
                }
            }
            return retval;
        }

        /// <summary>
        /// Arguments pair up by axis, not by corner: rows come from rowRange1 and rowRange2,
        /// columns from colRange1 and colRange2.
        /// </summary>
        public UIElement[] GetItemsInCells(int rowRange1, int colRange1, int rowRange2, int colRange2)
        {
            int rowHi = Math.Max(rowRange1, rowRange2);
            int rowLow = Math.Min(rowRange1, rowRange2);
            int colHi = Math.Max(colRange1, colRange2);
            int colLow = Math.Min(colRange1, colRange2);
            List<UIElement> retval = new List<UIElement>();
            foreach (UIElement ele in Children)
            {
                int row = Grid.GetRow(ele);
                int col = Grid.GetColumn(ele);
                if (row >= rowLow && row <= rowHi && col >= colLow && col <= colHi)
                {
                    retval.Add(ele);
                }
            }
            return retval.ToArray();
        }


    }
}
