/*
 * Builds a canvas maker that renders one fixed page through a tiles manager onto a canvas.
 */
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public interface ICanvasMakerFactory
    {
        ICanvasMaker CreateCanvasMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas);
    }
}
