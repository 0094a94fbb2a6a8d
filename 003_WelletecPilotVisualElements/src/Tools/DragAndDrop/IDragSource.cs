/*
 * Supplies the data a drag operation carries.
 */
namespace Welletec.Pilot.VisualElements.Tools.DragAndDrop
{
    public interface IDragSource
    {
        DragData GetData();
    }
}
