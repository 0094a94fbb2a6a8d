/*
 * Keeps annotation positions on the page. The X and Y path methods account for the path geometry's
 * own offset from its origin, keep the current position when that shifted edge would go negative,
 * and otherwise clamp the value to the page. CheckFarestCoordinate takes four corner coordinates
 * on one axis and moves the left-top one so the corner furthest outside comes back inside.
 */
using System;
using System.Windows;
using System.Windows.Shapes;

namespace Welletec.Pilot.XpsRender.Annotations
{
    internal static class PositioningHelper
    {
        public static double CoerceXPathPositionValue(double value, double currentValue, Size pageSize, Path path)
        {
            // The right edge relative to the path origin, so clamping the origin to page width
            // minus this keeps the drawn right edge on the page.
            var pathWidth = path.Data.Bounds.Width + path.Data.Bounds.X;
            var newValue = value + path.Data.Bounds.X;
            var newCoercedValue = CoercePositionValue(newValue, pageSize.Width, pathWidth);

            if (newCoercedValue <= 0 && newValue < 0)
            {
                // path is out of bounds
                return currentValue;
            }

            var coercedValue = CoercePositionValue(value, pageSize.Width, pathWidth);

            // Example: value -5 with Bounds.X 10 gives newValue 5; the clamp below turns -5 into
            // 0, but the drawn edge at 5 is already inside, so the raw -5 is returned.
            if (coercedValue <= 0 && newValue > 0)
            {
                //path is getting back
                return value;
            }

            return coercedValue;
        }

        /// <summary>
        /// Same rules as the X version, using Bounds.Y and height against the page height.
        /// </summary>
        public static double CoerceYPathPositionValue(double value, double currentValue, Size pageSize, Path path)
        {
            var pathHeight = path.Data.Bounds.Height + path.Data.Bounds.Y;
            var newValue = value + path.Data.Bounds.Y;
            var newCoercedValue = CoercePositionValue(newValue, pageSize.Height, pathHeight);

            if (newCoercedValue <= 0 && newValue < 0)
            {
                return currentValue; // path is out of bounds 
            }

            var coercedValue = CoercePositionValue(value, pageSize.Height, pathHeight);

            if (coercedValue <= 0 && newValue > 0)
            {
                return value; //path is getting back
            }

            return coercedValue;
        }

        /// <summary>
        /// The upper bound is checked first, so when the control is larger than the page the result
        /// can be negative; otherwise NaN and negatives become 0.
        /// </summary>
        public static double CoercePositionValue(double value, double pageDimension, double controlDimension)
        {
            if (value > pageDimension - controlDimension)
                return pageDimension - controlDimension;

            return CoercePositionValue(value);
        }

        public static double CoercePositionValue(double value)
        {
            return double.IsNaN(value) || value < 0 ? 0 : value;
        }

        /// <summary>
        /// Among corners outside 0..dimensionSize, keeps the one of greatest magnitude; on a tie
        /// the earlier one wins, in the order left-top, left-bottom, right-top, right-bottom.
        /// </summary>
        public static double CheckFarestCoordinate(double leftTop, double rightTop, double rightBottom, double leftBottom, double dimensionSize)
        {
            var farestValue = 0.0;
            if (leftTop < 0.0 || leftTop > dimensionSize)
            {
                if (Math.Abs(farestValue) < Math.Abs(leftTop))
                    farestValue = leftTop;
            }

            if (leftBottom < 0.0 || leftBottom > dimensionSize)
            {
                if (Math.Abs(farestValue) < Math.Abs(leftBottom))
                    farestValue = leftBottom;
            }

            if (rightTop < 0.0 || rightTop > dimensionSize)
            {
                if (Math.Abs(farestValue) < Math.Abs(rightTop))
                    farestValue = rightTop;
            }

            if (rightBottom < 0.0 || rightBottom > dimensionSize)
            {
                if (Math.Abs(farestValue) < Math.Abs(rightBottom))
                    farestValue = rightBottom;
            }

            // Example with size 100, left-top 90 and right-top 130: the result is 100 - 40 = 60.
            // With left-top -20 furthest, it is -20 - (-20) = 0. With no corner outside, left-top
            // is returned unchanged.
            var currentPosition = leftTop;
            if (farestValue > dimensionSize)
            {
                currentPosition = dimensionSize - Math.Abs(farestValue - leftTop);
            }

            if (farestValue < 0)
            {
                currentPosition = leftTop - farestValue;
            }

            return currentPosition;
        }
    }
}
