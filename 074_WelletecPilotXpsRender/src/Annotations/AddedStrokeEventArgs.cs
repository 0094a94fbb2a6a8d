/*
 * Event payload pairing an ink Stroke with the DocumentPageView it was added on; both values are
 * set once in the constructor and are read-only afterwards.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AddedStrokeEventArgs : EventArgs
    {
        public AddedStrokeEventArgs(DocumentPageView documentPageView, Stroke stroke)
        {
            DocumentPageView = documentPageView;
            Stroke = stroke;
        }

        public DocumentPageView DocumentPageView { get; private set; }
        public Stroke Stroke { get; private set; }
    }
}
