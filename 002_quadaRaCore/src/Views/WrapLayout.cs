/*
 * Places the visible children in rows and moves to the next row when a child would pass the
 * available width. Measuring and laying out share Arrange, so the size reported to the parent
 * matches where the children are placed, and spacing changes invalidate the layout.
 */
using System;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Lays its visible children out left to right and starts a new row when the next child no
    /// longer fits the width.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty HorizontalSpacingProperty =
            BindableProperty.Create(nameof(HorizontalSpacing), typeof(double), typeof(WrapLayout), 0.0,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public static readonly BindableProperty VerticalSpacingProperty =
            BindableProperty.Create(nameof(VerticalSpacing), typeof(double), typeof(WrapLayout), 0.0,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public double HorizontalSpacing
        {
            get => (double)GetValue(HorizontalSpacingProperty);
            set => SetValue(HorizontalSpacingProperty, value);
        }

        public double VerticalSpacing
        {
            get => (double)GetValue(VerticalSpacingProperty);
            set => SetValue(VerticalSpacingProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Only the width constraint is used; the height comes from the rows.
            return new SizeRequest(Arrange(widthConstraint, null));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, new Point(x, y));
        }

        /// <summary>
        /// Measures the rows for the given width and, when an origin is given, also places the
        /// children there.
        /// </summary>
        private Size Arrange(double width, Point? origin)
        {
            // rowX is the next free position in the current row, rowY the top of that row, and
            // usedWidth the furthest right edge of any child so far.
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var size = child.Measure(width, double.PositiveInfinity).Request;
                // A new row starts only when the current one already holds a child, so a child
                // wider than the layout sits alone on its own row. With width 100, spacing 10 and
                // three children 40 wide, the first two go at 0 and 50 and the third starts a new
                // row.
                if (rowX > 0 && rowX + size.Width > width)
                {
                    rowX = 0;
                    rowY += rowHeight + VerticalSpacing;
                    rowHeight = 0;
                }

                if (origin.HasValue)
                {
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + rowX, origin.Value.Y + rowY, size.Width, size.Height));
                }

                // Trailing spacing is not counted, so the example reports a width of 90, not 100.
                usedWidth = Math.Max(usedWidth, rowX + size.Width);
                rowX += size.Width + HorizontalSpacing;
                rowHeight = Math.Max(rowHeight, size.Height);
            }

            // The height is the last row's top plus its height; with no visible children the size
            // is 0 by 0.
            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}
