/*
 * Renders an XPS stream at a scale factor into a sequence of bitmap streams.
 */
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.SDK
{
    public interface IXpsRender
    {
        IEnumerable<Stream> RenderXpsToBitmap(Stream stream, double scale);
    }
}
