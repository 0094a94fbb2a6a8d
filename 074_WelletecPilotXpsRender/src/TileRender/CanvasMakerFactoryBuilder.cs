/*
 * Chooses how a page is drawn. If XpsImageUtils reports the page as an image page, it uses a
 * single-bitmap factory reading the stream; otherwise it uses the tiled factory.
 */
using System.IO;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class CanvasMakerFactoryBuilder
    {
        public ICanvasMakerFactory CreateFactory(MemoryStream xpsStream, int pageNumber)
        {
            var imageXps = XpsImageUtils.IsPageImageXps(xpsStream, pageNumber);
            if (imageXps)
            {
                return new NewCanvasImagePageMakerFactory(xpsStream);
            }
            return new CanvasTileMakerFactory();
        }
    }
}
