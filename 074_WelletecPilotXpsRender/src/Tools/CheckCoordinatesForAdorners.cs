/*
 * Keeps an object's box inside the page along one axis at a time by moving its top-left corner.
 * CheckX and CheckY run the same steps. They build the four corners from the top-left point and
 * desiredSize, rotate three of them about the top-left point by rotationAngle, pick the off-page
 * corner with the largest coordinate on that axis, and shift the top-left coordinate by that
 * corner's overrun. Neither method keeps state, so they can be called in either order, and each
 * returns the top-left coordinate for its own axis.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class CheckCoordinatesForAdorners
    {
        //Проверка вхождения распознанного объекта в пределы страницы (по Х)
        public static double CheckX (double leftTopX, double leftTopY, Size desiredSize, Size pageSize, double rotationAngle)
        {
            // The top-left corner is the pivot of the rotation, so it is the one corner used
            // without transforming.
            var leftTopPoint = new Point(leftTopX, leftTopY);
            var leftBottomPoint = new Point(leftTopX, leftTopY + desiredSize.Height);
            var rightTopPoint = new Point(leftTopX + desiredSize.Width, leftTopY);
            var rightBottomPoint = new Point(leftTopX + desiredSize.Width, leftTopY + desiredSize.Height);

            Matrix matrix = Matrix.Identity;
            // WPF matrix rotation takes degrees, so rotationAngle is in degrees; with 0 the three
            // transformed corners keep their built positions.
            matrix.RotateAtPrepend(rotationAngle, leftTopX, leftTopY);

            var rotatedLeftBottom = matrix.Transform(leftBottomPoint);
            var rotatedRightTop = matrix.Transform(rightTopPoint);
            var rotatedRightBottom = matrix.Transform(rightBottomPoint);

            var worstPoint = new Point(); //Выход одной из точек за пределы получившегося прямоугольника
            worstPoint = new Point(0, 0); //На случай, если ни одна не выйдет

            // A corner is a candidate only when its X is below 0 or beyond pageSize.Width; among
            // candidates the larger absolute X wins, so on a 100-wide page a corner at 130 beats
            // one at -5.
            if (leftTopPoint.X < 0 || leftTopPoint.X > pageSize.Width)
            {
                if(Math.Abs(worstPoint.X) < Math.Abs(leftTopPoint.X))
                {
                    worstPoint = leftTopPoint;
                }
            }

            if(rotatedLeftBottom.X < 0 || rotatedLeftBottom.X > pageSize.Width)
            {
                if (Math.Abs(worstPoint.X) < Math.Abs(rotatedLeftBottom.X))
                {
                    worstPoint = rotatedLeftBottom;
                }
            }

            if (rotatedRightTop.X < 0 || rotatedRightTop.X > pageSize.Width)
            {
                if (Math.Abs(worstPoint.X) < Math.Abs(rotatedRightTop.X))
                {
                    worstPoint = rotatedRightTop;
                }
            }

            if (rotatedRightBottom.X < 0 || rotatedRightBottom.X > pageSize.Width)
            {
                if (Math.Abs(worstPoint.X) < Math.Abs(rotatedRightBottom.X))
                {
                    worstPoint = rotatedRightBottom;
                }
            }

            if (worstPoint.X > pageSize.Width)
            {
                // Right overrun: the new X keeps the worst corner's horizontal offset from the
                // top-left point and puts that corner on the right edge. Example: width 100, angle
                // 0, leftTopX 90 and box width 30 give corners at 120, so leftTopX becomes 100 -
                // 30 = 70.
                leftTopX = pageSize.Width - Math.Abs(worstPoint.X - leftTopPoint.X);
            }

            if(worstPoint.X < 0)
            {
                // Left overrun: shifting right by the corner's negative X brings that corner to 0.
                // Example: leftTopX 10 with a rotated corner at -20 gives 10 - (-20) = 30.
                leftTopX = leftTopPoint.X - worstPoint.X;
            }

            // When every corner is on the page, worstPoint.X stays 0, neither branch runs and the
            // caller's leftTopX comes back unchanged.
            return leftTopX;
        }

        //Проверка вхождения распознанного объекта в пределы страницы (по Y)
        public static double CheckY(double leftTopX, double leftTopY, Size desiredSize, Size pageSize, double rotationAngle)
        {
            // Mirrors CheckX on the vertical axis, testing Y against 0 and pageSize.Height; it
            // works from the caller's leftTopX, not from a value already corrected by CheckX.
            var leftTopPoint = new Point(leftTopX, leftTopY);
            var leftBottomPoint = new Point(leftTopX, leftTopY + desiredSize.Height);
            var rightTopPoint = new Point(leftTopX + desiredSize.Width, leftTopY);
            var rightBottomPoint = new Point(leftTopX + desiredSize.Width, leftTopY + desiredSize.Height);

            Matrix matrix = Matrix.Identity;
            matrix.RotateAtPrepend(rotationAngle, leftTopX, leftTopY);

            var rotatedLeftBottom = matrix.Transform(leftBottomPoint);
            var rotatedRightTop = matrix.Transform(rightTopPoint);
            var rotatedRightBottom = matrix.Transform(rightBottomPoint);

            var worstPoint = new Point(); //Выход одной из точек за пределы получившегося прямоугольника
            worstPoint = new Point(0, 0); //На случай, если ни одна не выйдет

            if (leftTopPoint.Y < 0 || leftTopPoint.Y > pageSize.Height)
            {
                if (Math.Abs(worstPoint.Y) < Math.Abs(leftTopPoint.Y))
                {
                    worstPoint = leftTopPoint;
                }
            }

            if (rotatedLeftBottom.Y < 0 || rotatedLeftBottom.Y > pageSize.Height)
            {
                if (Math.Abs(worstPoint.Y) < Math.Abs(rotatedLeftBottom.Y))
                {
                    worstPoint = rotatedLeftBottom;
                }
            }

            if (rotatedRightTop.Y < 0 || rotatedRightTop.Y > pageSize.Height)
            {
                if (Math.Abs(worstPoint.Y) < Math.Abs(rotatedRightTop.Y))
                {
                    worstPoint = rotatedRightTop;
                }
            }

            if (rotatedRightBottom.Y < 0 || rotatedRightBottom.Y > pageSize.Height)
            {
                if (Math.Abs(worstPoint.Y) < Math.Abs(rotatedRightBottom.Y))
                {
                    worstPoint = rotatedRightBottom;
                }
            }

            if (worstPoint.Y > pageSize.Height)
            {
                leftTopY = pageSize.Height - Math.Abs(worstPoint.Y - leftTopPoint.Y);
            }

            if (worstPoint.Y < 0)
            {
                leftTopY = leftTopPoint.Y - worstPoint.Y;
            }

            return leftTopY;
        }
    }
}
