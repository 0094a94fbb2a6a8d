/*
 * Event data naming which viewer changed and which WPF dependency property changed on it; both are
 * set once in the constructor and are read-only afterwards.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class DocumentViewerStatesChangedEventArgs : EventArgs
    {
        public DependencyProperty Property { get; }
        public IDocumentViewer DocumentViewer { get; }

        public DocumentViewerStatesChangedEventArgs(IDocumentViewer documentViewer, DependencyProperty property)
        {
            Property = property;
            DocumentViewer = documentViewer;
        }
    }
}
