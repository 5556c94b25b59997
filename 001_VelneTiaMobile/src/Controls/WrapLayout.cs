/*
 * Measures and arranges through one routine, Arrange, so the size it reports matches where
 * children are placed: OnMeasure runs it without placing anything, and LayoutChildren runs it
 * placing each child. Changing either spacing invalidates the layout so it is measured again.
 */
using System;
using Xamarin.Forms;

namespace VelneTia.Mobile.Controls
{
    /// <summary>
    /// Lays children out left to right, starting a new row when the next one doesn't fit.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(propertyName: nameof(RowSpacing), returnType: typeof(double), declaringType: typeof(WrapLayout), defaultValue: 0d, propertyChanged: (b, o, n) => ((WrapLayout)b).InvalidateLayout());
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(propertyName: nameof(ColumnSpacing), returnType: typeof(double), declaringType: typeof(WrapLayout), defaultValue: 0d, propertyChanged: (b, o, n) => ((WrapLayout)b).InvalidateLayout());

        public double RowSpacing
        {
            set { SetValue(RowSpacingProperty, value); }
            get { return (double)GetValue(RowSpacingProperty); }
        }

        public double ColumnSpacing
        {
            set { SetValue(ColumnSpacingProperty, value); }
            get { return (double)GetValue(ColumnSpacingProperty); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Only the width constraint is used; height is unbounded while wrapping, so the
            // requested height is the total of all rows.
            var size = Arrange(0, 0, widthConstraint, false);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(x, y, width, true);
        }

        private Size Arrange(double x, double y, double width, bool layout)
        {
            // left is the next x within the row, top is the current row's y, rowHeight is the
            // tallest child so far in the row, and widest is the furthest right edge reached,
            // trailing column spacing included.
            double left = 0, top = 0, rowHeight = 0, widest = 0;
            foreach (var child in Children)
            {
                // Hidden children take no space and add no spacing.
                if (!child.IsVisible)
                {
                    continue;
                }
                var size = child.Measure(width, double.PositiveInfinity).Request;
                // The left > 0 test keeps a child wider than the whole width on a row of its own
                // instead of wrapping before it. Example: width 100, spacing 0, children 60 and 50
                // wide: the second would start at 60, 60 + 50 > 100, so it moves to a new row at
                // top = first row's height.
                if (left > 0 && left + size.Width > width)
                {
                    left = 0;
                    top += rowHeight + RowSpacing;
                    rowHeight = 0;
                }
                if (layout)
                {
                    LayoutChildIntoBoundingRegion(child, new Rectangle(x + left, y + top, size.Width, size.Height));
                }
                left += size.Width + ColumnSpacing;
                rowHeight = Math.Max(rowHeight, size.Height);
                widest = Math.Max(widest, left);
            }
            // Height is the last row's top plus its height; an empty layout returns 0 by 0.
            return new Size(widest, top + rowHeight);
        }
    }
}
