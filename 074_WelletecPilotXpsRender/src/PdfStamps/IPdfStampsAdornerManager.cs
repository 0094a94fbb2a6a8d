using System;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.PdfStamps
{
    /// <summary>
    /// Disposable because it holds adorners attached to live page views.
    /// </summary>
    public interface IPdfStampsAdornerManager : IPdfStampPositionListener, IDisposable
    {
        /// <summary>
        /// Loading stamps on the page
        /// </summary>
        /// <param name="pageView">Page where stamps need to be located</param>
        Task AddStampsAsync(DocumentPageView pageView, System.Threading.CancellationToken cancellationToken);
    }
}
