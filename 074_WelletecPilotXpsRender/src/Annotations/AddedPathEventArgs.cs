using System;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// A red-pencil stroke the user drew on a page: the page view, the stroke's path and the kind of
    /// geometry it was drawn as. The empty form starts a markup with no stroke yet.
    /// </summary>
    public class AddedPathEventArgs : EventArgs
    {
        public AddedPathEventArgs()
        {
        }

        public AddedPathEventArgs(DocumentPageView documentPageView, Path path, GeometryKind geometryKind)
        {
            DocumentPageView = documentPageView;
            Path = path;
            GeometryKind = geometryKind;
        }

        public DocumentPageView DocumentPageView { get; }

        public Path Path { get; }

        public GeometryKind GeometryKind { get; }
    }
}
