/*
 * Surface that tiles are added to at given positions. It exposes its children, and its dispatcher
 * for UI-thread work.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public interface ICanvas
    {
        UIElementCollection GetChilds();
        void AddChild(Canvas canvasImage, double leftPosition, double topPosition);
        Dispatcher GetDispatcher();
    }
}
