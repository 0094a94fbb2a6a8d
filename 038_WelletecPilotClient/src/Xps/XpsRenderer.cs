/*
 * Renders an XPS stream to a sequence of image streams at the given scale by delegating to the
 * tiled image renderer.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.RenderToImage;

namespace Welletec.Pilot.Client.Xps
{
    public class XpsRenderer : SDK.IXpsRender
    {
        public IEnumerable<Stream> RenderXpsToBitmap(Stream xpsStream, double scale)
        {
            return new ImageRenderer(DocumentKind.Xps).SaveWithTileManagerSilent(xpsStream, scale);
        }
    }
}
