/*
 * Grid that sizes its own column and row definitions to fit its children and maps pixel positions
 * back to cells. Before every measure pass UpdateRowColDefinitions reads each child's attached
 * column, row and spans, then adds or trims definitions at the end so the count reaches the
 * furthest occupied cell, per axis, only when that axis's Expand flag is set. The point lookups
 * either divide by the fixed NewColumnWidth/NewRowHeight or walk the definitions'
 * ActualWidth/ActualHeight, so the walking path needs a finished layout. The item queries filter
 * Children by their attached starting row and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Controls;

public class ExpandableGrid : Grid
{
    /// <summary>
    /// Defaults to true; when false, UpdateRowColDefinitions leaves ColumnDefinitions untouched and
    /// GetColumn always walks the actual column widths.
    /// </summary>
    public static readonly DependencyProperty ExpandHorizontalProperty =
        DependencyProperty.Register(
            "ExpandHorizontal",
            typeof(bool),
            typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(true));

    public bool ExpandHorizontal
    {
        get { return (bool)GetValue(ExpandHorizontalProperty); }
        set { SetValue(ExpandHorizontalProperty, value); }
    }

    public static readonly DependencyProperty ExpandVerticalProperty =
        DependencyProperty.Register(
            "ExpandVertical",
            typeof(bool),
            typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(true));

    public bool ExpandVertical
    {
        get { return (bool)GetValue(ExpandVerticalProperty); }
        set { SetValue(ExpandVerticalProperty, value); }
    }

    /// <summary>
    /// NaN means new columns are Auto sized; a number is a pixel width given only to columns added
    /// later, while existing ones keep theirs, and GetColumn and GetInternalColOffset also divide
    /// by it.
    /// </summary>
    public static readonly DependencyProperty NewColumnWidthProperty =
        DependencyProperty.Register(
            "NewColumnWidth",
            typeof(double),
            typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(double.NaN)); // auto

    public double NewColumnWidth
    {
        get { return (double)GetValue(NewColumnWidthProperty); }
        set { SetValue(NewColumnWidthProperty, value); }
    }

    public static readonly DependencyProperty NewRowHeightProperty =
        DependencyProperty.Register(
            "NewRowHeight",
            typeof(double),
            typeof(ExpandableGrid),
            new FrameworkPropertyMetadata(double.NaN)); // auto

    public double NewRowHeight
    {
        get { return (double)GetValue(NewRowHeightProperty); }
        set { SetValue(NewRowHeightProperty, value); }
    }

    private const int DEFAULT_SIZE = 6;

    /// <summary>
    /// Can be called directly to resync outside a layout pass; a trimmed definition loses whatever
    /// size was set on it, and if it is re-added later it gets the New* size instead.
    /// </summary>
    public void UpdateRowColDefinitions()
    {
        // Starting at 0 means an empty grid still keeps one column and one row.
        int maxColIndex = 0;
        int maxRowIndex = 0;

        foreach (UIElement c in Children)
        {
            // Last index the child covers: column 2 with span 2 covers 2 and 3, so 3; after the +1
            // below the grid needs 4 columns.
            maxColIndex = Math.Max(maxColIndex, GetColumn(c) + GetColumnSpan(c) - 1);
            maxRowIndex = Math.Max(maxRowIndex, GetRow(c) + GetRowSpan(c) - 1);
        }

        if (ExpandHorizontal)
        {
            maxColIndex += 1;

            // Extra definitions are trimmed from the end, so columns beyond the last occupied one
            // disappear, including ones added by hand.
            while (ColumnDefinitions.Count > maxColIndex)
            {
                ColumnDefinitions.RemoveAt(ColumnDefinitions.Count - 1);
            }

            while (ColumnDefinitions.Count < maxColIndex)
            {
                var newCol = new ColumnDefinition();

                if (double.IsNaN(NewColumnWidth))
                {
                    newCol.Width = GridLength.Auto;
                }
                else
                {
                    newCol.Width = new GridLength(NewColumnWidth);
                }

                ColumnDefinitions.Add(newCol);
            }
        }

        if (ExpandVertical)
        {
            maxRowIndex += 1;

            while (RowDefinitions.Count > maxRowIndex)
            {
                RowDefinitions.RemoveAt(RowDefinitions.Count - 1);
            }

            while (RowDefinitions.Count < maxRowIndex)
            {
                var newRow = new RowDefinition();

                if (double.IsNaN(NewRowHeight))
                {
                    // Produces an Auto-height row, the row counterpart of the GridLength.Auto used
                    // for columns.
                    newRow.Height = new GridLength(DEFAULT_SIZE, GridUnitType.Auto);
                }
                else
                {
                    newRow.Height = new GridLength(NewRowHeight);
                }

                RowDefinitions.Add(newRow);
            }
        }
    }

    /// <summary>
    /// Resyncing here keeps the definitions matched to the children before the base Grid measures
    /// them on each pass.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        UpdateRowColDefinitions();
        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Converts a position in grid coordinates to a column index and returns true when that index
    /// is at or past the column count, meaning the point lies outside the defined columns.
    /// </summary>
    public bool GetColumn(Point pos, out int col)
    {
        col = 0;

        if (ExpandHorizontal && !double.IsNaN(NewColumnWidth))
        {
            // Fixed-width case: X 250 with width 100 gives 2.5, truncated to 2; a negative X such
            // as -150 gives -1.
            col = Convert.ToInt32(Math.Truncate(pos.X / NewColumnWidth));
        }
        else
        {
            foreach (ColumnDefinition def in ColumnDefinitions)
            {
                // The strict comparison puts a point exactly on a boundary in the left column; a
                // point past every column ends with col equal to the count.
                if (pos.X > def.ActualWidth)
                {
                    col++;
                    pos.X -= def.ActualWidth;
                }
                else
                {
                    break;
                }
            }
        }

        return col >= ColumnDefinitions.Count;
    }

    /// <summary>
    /// Same lookup without the out-of-range flag; the one-argument GetColumn(ch) calls further down
    /// take a UIElement and resolve to Grid's static attached-property getter, not this overload.
    /// </summary>
    public int GetColumn(Point pos)
    {
        GetColumn(pos, out int col);
        return col;
    }

    public bool GetRow(Point pos, out int row)
    {
        row = 0;

        if (ExpandVertical && !double.IsNaN(NewRowHeight))
        {
            row = Convert.ToInt32(Math.Truncate(pos.Y / NewRowHeight));
        }
        else
        {
            foreach (RowDefinition def in RowDefinitions)
            {
                if (pos.Y > def.ActualHeight)
                {
                    row++;
                    pos.Y -= def.ActualHeight;
                }
                else
                {
                    break;
                }
            }
        }

        return row >= RowDefinitions.Count;
    }

    public int GetRow(Point pos)
    {
        GetRow(pos, out int row);
        return row;
    }

    public void GetRowCol(Point pos, out int row, out int col)
    {
        row = GetRow(pos);
        col = GetColumn(pos);
    }

    /// <summary>
    /// Distance of the point from the top of its row: with a fixed NewRowHeight of 50, Y 130 gives
    /// 30. Unlike GetRow, this takes the modulo path whenever NewRowHeight is a number, whatever
    /// ExpandVertical is.
    /// </summary>
    public double GetInternalRowOffset(Point pos)
    {
        if (!double.IsNaN(NewRowHeight))
        {
            return pos.Y % NewRowHeight;
        }
        else
        {
            // Walks rows the same way GetRow does; past the last row, the remainder beyond all
            // rows is returned.
            foreach (RowDefinition def in RowDefinitions)
            {
                if (pos.Y > def.ActualHeight)
                {
                    pos.Y -= def.ActualHeight;
                }
                else
                {
                    break;
                }
            }
            return pos.Y;
        }
    }

    public double GetInternalColOffset(Point pos)
    {
        if (!double.IsNaN(NewColumnWidth))
        {
            return pos.X % NewColumnWidth;
        }
        else
        {
            foreach (ColumnDefinition def in ColumnDefinitions)
            {
                if (pos.X > def.ActualWidth)
                {
                    pos.X -= def.ActualWidth;
                }
                else
                {
                    break;
                }
            }
            return pos.X;
        }
    }

    /// <summary>
    /// X holds the column offset and Y the row offset.
    /// </summary>
    public Vector GetInternalRowColOffset(Point pos)
    {
        return new Vector(GetInternalColOffset(pos), GetInternalRowOffset(pos));
    }

    /// <summary>
    /// Matches on the child's starting column only, so an element spanning columns 1 to 3 is
    /// returned for 1 but not for 2 or 3.
    /// </summary>
    public List<UIElement> GetItemsInCol(int col)
    {
        var objects = new List<UIElement>();

        foreach (UIElement ch in Children)
        {
            if (GetColumn(ch) == col)
            {
                objects.Add(ch);
            }
        }

        return objects;
    }

    /// <summary>
    /// Bounds may come in either order, and both ends are included.
    /// </summary>
    public UIElement[] GetItemsInCols(int range1, int range2)
    {
        int maxCol = Math.Max(range1, range2);
        int minCol = Math.Min(range1, range2);

        var objects = new List<UIElement>();

        foreach (UIElement ch in Children)
        {
            var col = GetColumn(ch);
            if (col >= minCol && col <= maxCol)
            {
                objects.Add(ch);
            }
        }

        return objects.ToArray();
    }

    public List<UIElement> GetItemsInRow(int row)
    {
        var objects = new List<UIElement>();

        foreach (UIElement ch in Children)
        {
            if (GetRow(ch) == row)
            {
                objects.Add(ch);
            }
        }

        return objects;
    }

    public UIElement[] GetItemsInRows(int range1, int range2)
    {
        int maxRow = Math.Max(range1, range2);
        int minRow = Math.Min(range1, range2);

        var objects = new List<UIElement>();

        foreach (UIElement ch in Children)
        {
            var row = GetRow(ch);
            if (row >= minRow && row <= maxRow)
            {
                objects.Add(ch);
            }
        }

        return objects.ToArray();
    }

    public List<UIElement> GetItemsInCell(int row, int col)
    {
        var objects = new List<UIElement>();

        foreach (UIElement ch in Children)
        {
            if (GetColumn(ch) == col && GetRow(ch) == row)
            {
                objects.Add(ch);
            }
        }

        return objects;
    }

    /// <summary>
    /// Arguments are two corners, each given as row then column; each axis is normalised and
    /// inclusive, and again only starting cells are compared.
    /// </summary>
    public UIElement[] GetItemsInCells(int rowRange1, int colRange1, int rowRange2, int colRange2)
    {
        int maxRow = Math.Max(rowRange1, rowRange2);
        int minRow = Math.Min(rowRange1, rowRange2);

        int maxCol = Math.Max(colRange1, colRange2);
        int minCol = Math.Min(colRange1, colRange2);

        var objects = new List<UIElement>();

        foreach (UIElement ch in Children)
        {
            var row = GetRow(ch);
            var col = GetColumn(ch);
            if (row >= minRow && row <= maxRow &&
                col >= minCol && col <= maxCol)
            {
                objects.Add(ch);
            }
        }

        return objects.ToArray();
    }
}
