/*
 * Adds a null-tolerant Close to MemoryStream that disposes the stream only when it is not null.
 */
using System.IO;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public static class Extensions
    {
        public static void Close(this MemoryStream stream)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
