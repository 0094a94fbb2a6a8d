/*
 * Drop target that can preview incoming data before accepting it in Drop.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.DragAndDrop
{
    public interface IDropTarget
    {
        PreviewDragDropResult PreviewDrop(IDataObject data);
        void Drop(IDataObject data);
    }
}
