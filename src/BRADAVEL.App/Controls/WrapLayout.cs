using System;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// Places the children left to right at their requested size and starts a new row when the
    /// next child does not fit the width. A row is as tall as its tallest child.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(widthConstraint, heightConstraint, false, 0, 0);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, height, true, x, y);
        }

        /// <summary>
        /// Walks the visible children in order, placing them when <paramref name="layout"/> is
        /// set, and gives the size the rows take.
        /// </summary>
        private Size Arrange(double width, double height, bool layout, double x, double y)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var request = child.Measure(width, height, MeasureFlags.IncludeMargins).Request;
                var childWidth = Math.Min(request.Width, width);

                // A child that does not fit the rest of the row starts the next one; the first
                // child of a row always stays on it.
                if (rowX > 0 && rowX + childWidth > width)
                {
                    rowY += rowHeight;
                    rowX = 0;
                    rowHeight = 0;
                }

                if (layout)
                {
                    LayoutChildIntoBoundingRegion(child, new Rectangle(x + rowX, y + rowY, childWidth, request.Height));
                }

                rowX += childWidth;
                rowHeight = Math.Max(rowHeight, request.Height);
                usedWidth = Math.Max(usedWidth, rowX);
            }

            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}
