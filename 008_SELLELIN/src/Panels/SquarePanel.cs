/*
 * Lays children out in a grid of equal cells, each as large as the biggest child, picking row and
 * column counts so the grid comes out as near square as the cell proportions allow.
 * MeasureOverride writes the cell size and counts into shared fields and ArrangeOverride reads
 * them back, so arranging relies on a measure pass having run first. Order sets whether children
 * fill across rows or down columns, and Favor picks the grid shape when neither near-square shape
 * fits on its own.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace SELLELIN.Panels
{
    public class SquarePanel : Panel
    {
        /// <summary>
        /// Changing this invalidates measure, so the row and column counts are recomputed for the
        /// new fill direction.
        /// </summary>
        public static readonly DependencyProperty OrderProperty =
            DependencyProperty.Register("Order", typeof(PlacementOrder), typeof(SquarePanel),
            new FrameworkPropertyMetadata(PlacementOrder.Column, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public PlacementOrder Order
        {
            get { return (PlacementOrder)GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }

        /// <summary>
        /// Null lets the cell proportions choose between the two grid shapes; Vertical or
        /// Horizontal forces one of them.
        /// </summary>
        public static readonly DependencyProperty FavorProperty =
            DependencyProperty.Register("Favor", typeof(Orientation?), typeof(SquarePanel),
            new FrameworkPropertyMetadata((Orientation?)null, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public Orientation? Favor
        {
            get { return (Orientation?)GetValue(FavorProperty); }
            set { SetValue(FavorProperty, value); }
        }

        private Size m_itemSize;
        private int m_rows;
        private int m_cols;

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                // Each child is measured with unbounded space so it reports its natural size,
                // which can only widen or heighten the shared cell.
                child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                m_itemSize.Width = Math.Max(m_itemSize.Width, child.DesiredSize.Width);
                m_itemSize.Height = Math.Max(m_itemSize.Height, child.DesiredSize.Height);
            }

            // With no children or a zero-area cell, the grid collapses to 0 by 0 and the panel
            // asks for no space.
            if (Children.Count == 0 || m_itemSize.Width == 0 || m_itemSize.Height == 0)
            {
                m_rows = 0;
                m_cols = 0;
                return new Size(0, 0);
            }

            // Both cell sides are non-zero here, so this ratio is finite and positive.
            double itemRatio = m_itemSize.Height / m_itemSize.Width;


            int count = Children.Count;
            // Solving width × height = count with height = width × itemRatio gives fractional grid
            // sides; for 6 square children both are √6 ≈ 2.449.
            double width = Math.Sqrt(count / itemRatio);
            double height = width * itemRatio;

            double walf = Math.Floor(height);
            double half = Math.Floor(width);
            double wceil = Math.Ceiling(height);
            double hceil = Math.Ceiling(width);
            // Each flag is true when one floor-by-ceiling pairing already holds every child; for 6
            // square children 2 × 3 = 6 makes both true, while for 3 square children 1 × 2 = 2
            // makes both false.
            bool ffinsufficient = walf * hceil >= count;
            bool fcinsufficient = half * wceil >= count;
            
            
            // Determine size based on whether the square would be insufficient to fit all items (if it is insufficient,
            // the extra row of cols will be the opposite WRT smaller side).
            if (!ffinsufficient && !fcinsufficient)
            {
                // Neither pairing fits, so both sides round up; 3 square children get a 2 by 2
                // grid.
                m_rows = (int)hceil;
                m_cols = (int)wceil;
            }
            else if (!fcinsufficient)
            {
                m_rows = (int)hceil;
                m_cols = (int)walf;
            }
            else if (!ffinsufficient)
            {
                m_rows = (int)half;
                m_cols = (int)wceil;
            }
            else
            {
                // Since fit is possible, down favor have more columns or rows.
                if (Favor != null)
                {
                    if (Favor == Orientation.Vertical)
                    {
                        m_rows = (int)hceil;
                        m_cols = (int)walf;
                    }
                    else
                    {
                        m_rows = (int)half;
                        m_cols = (int)wceil;
                    }
                }
                else
                {
                    // With no Favor, the side whose rounded-up extent is shorter gets the extra
                    // cells; for 6 square children both extents are 3, so the grid becomes 3 rows
                    // by 2 columns.
                    double rowHeight = hceil * m_itemSize.Height;
                    double colWidth = wceil * m_itemSize.Width;
                    if (rowHeight < colWidth)
                    {
                        m_rows = (int)half;
                        m_cols = (int)wceil;
                    }
                    else
                    {
                        m_rows = (int)hceil;
                        m_cols = (int)walf;
                    }   
                }
            }

            // Ensure that in-order / column first placements have the right remaining spaces.
            if (Order == PlacementOrder.Column)
            {
                // Trailing rows, or columns for the other order, left wholly empty are dropped; 3
                // rows by 2 columns for 6 children stays as is because 2 × 2 = 4 is less than 6.
                while ((m_rows - 1) * m_cols >= count)
                {
                    m_rows--;
                }
            }
            else
            {
                while ((m_cols - 1) * m_rows >= count)
                {
                    m_cols--;
                }
            }

            return new Size(m_itemSize.Width * m_cols, m_itemSize.Height * m_rows);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int index = 0;

            // With Column order children fill each row left to right before moving down; otherwise
            // they fill each column top to bottom before moving right.
            if (Order == PlacementOrder.Column)
            {
                double h = 0;
                for (int r = 0; r < m_rows; r++)
                {

                    double w = 0;
                    for (int c = 0; c < m_cols; c++)
                    {
                        if (index >= Children.Count) break;
                        Children[index].Arrange(new Rect(w, h, m_itemSize.Width, m_itemSize.Height));
                        w += m_itemSize.Width;
                        index++;
                    }

                    h += m_itemSize.Height;
                }
            }
            else
            {
                // Otherwise, pack like arrange horizontally
                double w = 0;
                for (int c = 0; c < m_cols; c++)
                {

                    double h = 0;
                    for (int r = 0; r < m_rows; r++)
                    {
                        if (index >= Children.Count) break;
                        Children[index].Arrange(new Rect(w, h, m_itemSize.Width, m_itemSize.Height));
                        h += m_itemSize.Height;
                        index++;
                    }

                    w += m_itemSize.Width;
                }
            }

            // Returns the grid size from measure rather than finalSize, so extra space offered by
            // the parent stays unused.
            return new Size(m_itemSize.Width * m_cols, m_itemSize.Height * m_rows);
        }
    }
}
