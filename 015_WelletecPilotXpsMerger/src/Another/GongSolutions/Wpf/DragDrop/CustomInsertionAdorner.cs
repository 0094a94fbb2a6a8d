/*
 * Draws the insertion line for a drag over an ItemsControl. It picks the item container at the
 * insert index and converts that container's bounds into the adorned element's coordinates. It
 * then draws a horizontal line for vertical lists or a vertical line for horizontal ones. Nothing
 * is drawn when the target is not an ItemsControl, no owning control is found, or the container
 * has not been generated.
 */
namespace Welletec.Pilot.XpsMerger.Another.GongSolutions.Wpf.DragDrop
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class CustomInsertionAdorner : global::GongSolutions.Wpf.DragDrop.DropTargetAdorner
    {
        public CustomInsertionAdorner(UIElement adornedElement) : base(adornedElement, null)
        {
        }

        public CustomInsertionAdorner(UIElement adornedElement, global::GongSolutions.Wpf.DragDrop.DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var dropInfo = this.DropInfo;
            var visualTarget = dropInfo.VisualTarget as ItemsControl;
            if (visualTarget == null)
                return;

            var itemContainer = dropInfo.VisualTargetItem;
            var itemsControl = itemContainer == null
                ? visualTarget
                : ItemsControl.ItemsControlFromItemContainer(itemContainer);
            if (itemsControl == null)
                return;

            var itemCount = itemsControl.Items.Count;

            // The index is capped at the last item so that an append still finds a container. With
            // 5 items and InsertIndex 5, the container at index 4 is used, and the line is later
            // moved below or beside it.
            var insertIndex = Math.Min(dropInfo.InsertIndex, itemCount - 1);

            // Ignore "after-relative" insert indexes on last items of groups.
            bool isBottomLevelLast = false;
            var group = dropInfo.TargetGroup;
            if (group != null && group.IsBottomLevel && dropInfo.InsertPosition.HasFlag(global::GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem))
            {
                isBottomLevelLast = group.Items.IndexOf(dropInfo.TargetItem) == group.ItemCount - 1;
                // Take a drop after the last item of a bottom-level group, at index 2 with
                // InsertIndex 3 among 6 items. Stepping back to index 2 keeps the line on that
                // group's item instead of on the next group's first item.
                if (isBottomLevelLast && dropInfo.InsertIndex != itemCount)
                    insertIndex--;
            }

            // item container exists already
            var elementAtInsertIndex = (UIElement) itemsControl.ItemContainerGenerator.ContainerFromIndex(insertIndex);
            // ContainerFromIndex yields null when the container has not been generated, for
            // example under virtualization, and then no line is drawn.
            if (elementAtInsertIndex == null)
                return;

            var translatePoint = elementAtInsertIndex.TranslatePoint(new Point(), AdornedElement);
            var rect = new Rect(translatePoint, elementAtInsertIndex.RenderSize);

            // Without a scroll viewer the width is unbounded, so the line is not clipped.
            double viewportWidth = dropInfo.TargetScrollViewer?.ViewportWidth ?? double.MaxValue;

            Point point1, point2;
            if (dropInfo.VisualTargetOrientation == Orientation.Vertical)
            {
                // Appends and drops after the last item of a group draw at the item's bottom edge
                // instead of its top edge.
                if ((dropInfo.InsertIndex == itemCount) || isBottomLevelLast)
                    rect.Y += elementAtInsertIndex.RenderSize.Height;

                var right = Math.Min(rect.Right, viewportWidth);
                // A negative X, from an item partly scrolled off to the left, is clamped to 0. The
                // right end is clamped to the viewport width.
                point1 = new Point(rect.X < 0 ? 0 : rect.X, rect.Y);
                point2 = new Point(right, rect.Y);
            }
            else
            {
                double x = rect.X;
                // In left-to-right flow only an append moves the line to the item's far edge. In
                // right-to-left flow every position except an append does.
                if ((dropInfo.VisualTargetFlowDirection == FlowDirection.LeftToRight) && (dropInfo.InsertIndex == itemCount))
                    x += elementAtInsertIndex.RenderSize.Width;
                else if ((dropInfo.VisualTargetFlowDirection == FlowDirection.RightToLeft) && (dropInfo.InsertIndex != itemCount))
                    x += elementAtInsertIndex.RenderSize.Width;

                point1 = new Point(x, rect.Y);
                point2 = new Point(x, rect.Bottom);
            }

            drawingContext.DrawLine(this.Pen, point1, point2);
        }
    }
}
