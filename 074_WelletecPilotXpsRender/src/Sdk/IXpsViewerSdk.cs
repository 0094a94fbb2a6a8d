using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.XpsRender.Sdk
{
    public interface IXpsViewerSdk
    {
        int CurrentPageNumber { get; }

        /// <summary>
        /// Attempts to display a graphic layer block on the screen
        /// </summary>
        /// <param name="id">Graphic layer block id</param>
        void ZoomToElement(Guid id, double scale = 1);

        /// <summary>
        /// Subscribe to left mouse button clicks
        /// </summary>
        void SubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener);
        /// <summary>
        /// Unsubscribe from left mouse button clicks
        /// </summary>
        void UnsubscribeLeftMouseClick(IMouseLeftClickListener leftMouseClickListener);

        /// <summary>
        /// hidden is true to hide the listed elements and false to show them.
        /// </summary>
        void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hidden);

        /// <summary>
        /// The callback receives the load task, so callers can see failure or completion.
        /// </summary>
        void Show(DocumentContext documentContext, Action<Task> loadingCallback = null);

        /// <summary>
        /// Filters the annotation list by caption and search text.
        /// </summary>
        void SetAnnotationsFilter(string caption, string searchString);

        void ZoomToFit(int pageNumber);
        void ZoomIn();
        void ZoomOut();
    }
}
