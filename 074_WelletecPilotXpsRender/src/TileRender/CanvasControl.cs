using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// The tile layer of one fixed page: a canvas whose content (tiles or page images) is made by
    /// the canvas maker the factory gives for the page. Changes of the page view (scroll, zoom,
    /// size) are passed on to the maker; Start and Stop start and end its work.
    /// </summary>
    public class CanvasControl : Canvas, ICanvas
    {
        private readonly ICanvasMaker _canvasMaker;

        public CanvasControl(ITilesManager tilesManager, FixedPage fixedPage, ICanvasMakerFactory canvasMakerFactory)
        {
            _canvasMaker = canvasMakerFactory.CreateCanvasMaker(tilesManager, fixedPage, this);
        }

        /// <summary>
        /// True until the maker has put its first tile or image on the canvas.
        /// </summary>
        public bool IsBlank => Children.Count == 0;

        public Task ChangePageView(int pageNum, int topOffset, int leftOffset, Size fittableSize, double scale,
            int pageScaledWidth, int pageScaledHeight, bool needDelete)
        {
            return _canvasMaker.UpdateCanvasAsync(pageNum, topOffset, leftOffset, fittableSize, scale, pageScaledWidth,
                pageScaledHeight, needDelete);
        }

        public void Start()
        {
            _canvasMaker.Start();
        }

        public void Stop()
        {
            _canvasMaker.Stop();
        }

        public UIElementCollection GetChilds()
        {
            return Children;
        }

        public void AddChild(Canvas canvasImage, double leftPosition, double topPosition)
        {
            SetLeft(canvasImage, leftPosition);
            SetTop(canvasImage, topPosition);
            Children.Add(canvasImage);
        }

        public Dispatcher GetDispatcher()
        {
            return Dispatcher;
        }
    }
}
