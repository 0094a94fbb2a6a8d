/*
 * Factory that hands each call a new CanvasTileMaker built from the given tiles manager, fixed
 * page and canvas.
 */
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.TileRender
{
    class CanvasTileMakerFactory : ICanvasMakerFactory
    {
        public ICanvasMaker CreateCanvasMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas)
        {
            return new CanvasTileMaker(tilesManager, fixedPage, canvas);
        }
    }
}
