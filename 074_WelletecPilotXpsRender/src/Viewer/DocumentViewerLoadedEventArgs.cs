/*
 * Event data that hands a DocumentViewerEx to handlers; the constructor sets it, and outside code
 * can only read it.
 */
using System;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class DocumentViewerLoadedEventArgs : EventArgs
    {
        public DocumentViewerEx DocumentViewer { get; private set; }

        public DocumentViewerLoadedEventArgs(DocumentViewerEx documentViewerEx)
        {
            DocumentViewer = documentViewerEx;
        }

    }
}
