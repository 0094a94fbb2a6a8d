// Stand-in for GongSolutions.Wpf.DragDrop's drop side: IDropTarget (what a view model does when
// something is dragged over or dropped on its items control), IDropInfo/DropInfo (where the drop
// falls: the items control, the item under the pointer, the insert index and side),
// RelativeInsertPosition, DefaultDropHandler and the DropTargetAdorner base (an adorner drawn with
// a pen over the target). The library's attached DragDrop behaviour that raises these from WPF drag
// events is not stood in: nothing in the program sets it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }

    public interface IDropInfo
    {
        object Data { get; }

        DragDropEffects Effects { get; set; }

        bool NotHandled { get; set; }

        int InsertIndex { get; }

        RelativeInsertPosition InsertPosition { get; }

        object TargetItem { get; }

        CollectionViewGroup TargetGroup { get; }

        ScrollViewer TargetScrollViewer { get; }

        UIElement VisualTarget { get; }

        UIElement VisualTargetItem { get; }

        Orientation VisualTargetOrientation { get; }

        FlowDirection VisualTargetFlowDirection { get; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(object data, UIElement visualTarget, UIElement visualTargetItem, object targetItem, int insertIndex, RelativeInsertPosition insertPosition)
        {
            Data = data;
            VisualTarget = visualTarget;
            VisualTargetItem = visualTargetItem;
            TargetItem = targetItem;
            InsertIndex = insertIndex;
            InsertPosition = insertPosition;
            VisualTargetOrientation = Orientation.Vertical;
            VisualTargetFlowDirection = (visualTarget as FrameworkElement)?.FlowDirection ?? FlowDirection.LeftToRight;
        }

        public object Data { get; }

        public DragDropEffects Effects { get; set; }

        public bool NotHandled { get; set; }

        public int InsertIndex { get; }

        public RelativeInsertPosition InsertPosition { get; }

        public object TargetItem { get; }

        public CollectionViewGroup TargetGroup { get; set; }

        public ScrollViewer TargetScrollViewer { get; set; }

        public UIElement VisualTarget { get; }

        public UIElement VisualTargetItem { get; }

        public Orientation VisualTargetOrientation { get; set; }

        public FlowDirection VisualTargetFlowDirection { get; set; }
    }

    /// <summary>
    /// The handler used when a drop target gives none: it allows a drop of data onto an items
    /// control (move effect); the moving of items is the library's and is not stood in.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.Data != null && dropInfo.VisualTarget is ItemsControl ? DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
        }
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        public DropInfo DropInfo { get; set; }

        public Pen Pen { get; set; } = new Pen(Brushes.Gray, 2);
    }
}
