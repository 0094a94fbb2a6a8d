/*
 * Declares the page and adorner surface of a displayed document. Page views and sizes are looked
 * up by page number, and adorners are added to, read from and removed from layers chosen by
 * AdornerLayerType.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.Adorners;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IDocumentLayer
    {
        AdornerLayer GetAdornerLayer(AdornerLayerType type);
        void AddAdornerToLayer(AdornerLayerType type, Adorner adorner);
        DocumentPageView GetFirstPageView();
        DocumentPageView GetPageView(int pageNumber);
        IEnumerable<DocumentPageView> GetVisiblePages();

        int PageCount { get; }

        double GetPageWidth(int pageNumber);
        double GetPageHeight(int pageNumber);
        /// <summary>
        /// Takes the adorner first and the layer type second, the reverse of AddAdornerToLayer.
        /// </summary>
        void RemoveAdornerFromLayer(Adorner adorner, AdornerLayerType type);
    }
}
