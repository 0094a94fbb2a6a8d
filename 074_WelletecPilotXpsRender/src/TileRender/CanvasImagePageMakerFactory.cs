/*
 * Supplies page makers for one fixed context and page number: CreateCanvasMaker returns a
 * CanvasImageOnlyPageMaker built from these two values, the fixed page and the canvas, and the
 * tiles manager argument is not passed on.
 */
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.TileRender
{
    class CanvasImagePageMakerFactory : ICanvasMakerFactory
    {
        private readonly DocumentContext _context;
        private readonly int _pageNumber;

        public CanvasImagePageMakerFactory(DocumentContext context, int pageNumber)
        {
            _context = context;
            _pageNumber = pageNumber;
        }

        public ICanvasMaker CreateCanvasMaker(ITilesManager tilesManager, FixedPage fixedPage, ICanvas canvas)
        {
            return new CanvasImageOnlyPageMaker(_context, _pageNumber, fixedPage, canvas);
        }
    }
}
