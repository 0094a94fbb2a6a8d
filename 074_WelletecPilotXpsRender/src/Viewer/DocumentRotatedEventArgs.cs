/*
 * Event data holding the stream passed in by the raiser, exposed read-only as
 * RotatedDocumentStream.
 */
using System;
using System.IO;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class DocumentRotatedEventArgs : EventArgs
    {
        private readonly Stream _rotatedDocumentStream;
        public Stream RotatedDocumentStream => _rotatedDocumentStream;

        public DocumentRotatedEventArgs(Stream docStream)
        {
            _rotatedDocumentStream = docStream;
        }
    }
}
