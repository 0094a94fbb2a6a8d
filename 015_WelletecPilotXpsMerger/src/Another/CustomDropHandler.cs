/*
 * Drag-and-drop handler that, while dragging, marks the target as handled with a scroll effect,
 * and on drop moves no items and flags the drop as not handled.
 */
namespace Welletec.Pilot.XpsMerger.Another
{
    using System.Windows;
    using global::GongSolutions.Wpf.DragDrop;

    public class CustomDropHandler : DefaultDropHandler
    {
        public override void DragOver(IDropInfo dropInfo)
        {
            dropInfo.NotHandled = false;
            dropInfo.Effects = DragDropEffects.Scroll;
        }

        public override void Drop(IDropInfo dropInfo)
        {
            dropInfo.NotHandled = true;
        }
    }
}
