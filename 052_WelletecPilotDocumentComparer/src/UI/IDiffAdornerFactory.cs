/*
 * Contract for creating difference adorners for page views and a vertical scroll bar, and for
 * clearing them.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.DocumentComparer.UI
{
    public interface IDiffAdornerFactory
    {
        /// <summary>
        /// Takes the viewer the adorners belong to and returns a factory.
        /// </summary>
        IDiffAdornerFactory Init(IDocumentViewer viewer);
        int ComparedPageCount { get; }
        /// <summary>
        /// Reports whether a page number is one this factory covers.
        /// </summary>
        bool Contains(int pageNumber);
        AbstractDiffAdorner Create(DocumentPageView pageView, int pageNumber);
        AbstractDiffAdorner CreateScrollAdorner(ScrollBar scrollBarVertical, double size);
        void Clear();
    }
}
