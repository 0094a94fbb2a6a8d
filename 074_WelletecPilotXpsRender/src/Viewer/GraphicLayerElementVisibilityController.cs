/*
 * Shows or hides graphic layer elements by asking the importer to load each requested id and then
 * drawing or removing whatever arrives. SetGraphicLayerElementsVisibility records the pending ids,
 * subscribes a show or hide handler to OnSingleGraphicElementLoaded and calls LoadElement once per
 * id. Each handler strikes the delivered element ids from the pending list, unsubscribes once none
 * remain, and passes each delivered element to the drawer. The pending list is a single field, so
 * a second call replaces the ids of a first call that is still in progress.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.GraphicLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Viewer
{
    internal class GraphicLayerElementVisibilityController
    {
        private List<Guid> _elements;
        private readonly IGraphicLayerImporter _graphicLayerImporter;
        private readonly IGraphicLayerDrawer _graphicLayerDrawer;

        public GraphicLayerElementVisibilityController(IGraphicLayerImporter graphicLayerImporter, IGraphicLayerDrawer graphicLayerDrawer)
        {
            _graphicLayerImporter = graphicLayerImporter;
            _graphicLayerDrawer = graphicLayerDrawer;
        }

        public void SetGraphicLayerElementsVisibility(IList<Guid> elementIds, bool hide)
        {
            // A copy, so the handlers' removals never touch the caller's list.
            _elements = elementIds.ToList();

            foreach (var id in elementIds)
            {
                // The handler is added once per id, so for three ids the event holds three
                // subscriptions of the same method.
                _graphicLayerImporter.OnSingleGraphicElementLoaded += hide
                    ? new EventHandler<GraphicLayerLoadedEventArgs>(OnElementsForHideLoaded)
                    : new EventHandler<GraphicLayerLoadedEventArgs>(OnElementsForShowLoaded);

                _graphicLayerImporter.LoadElement(id);
            }
        }

        private void OnElementsForShowLoaded(object sender, GraphicLayerLoadedEventArgs e)
        {
            if (e == null)
                return;

            e.GraphicLayerElements.ForEach(x => _elements.Remove(x.ElementId));

            // The detach targets OnSingleGraphicElementLoaded, the event the handlers were
            // attached to.
            if (_graphicLayerImporter != null && !_elements.Any())
                _graphicLayerImporter.OnSingleGraphicElementLoaded -= OnElementsForShowLoaded;

            foreach (var element in e.GraphicLayerElements)
            {
                _graphicLayerDrawer.DrawGraphicLayerElement(element);
            }
        }

        private void OnElementsForHideLoaded(object sender, GraphicLayerLoadedEventArgs e)
        {
            if (e == null)
                return;

            e.GraphicLayerElements.ForEach(x => _elements.Remove(x.ElementId));

            if (_graphicLayerImporter != null && !_elements.Any())
                _graphicLayerImporter.OnSingleGraphicElementLoaded -= OnElementsForHideLoaded;

            foreach (var element in e.GraphicLayerElements)
            {
                _graphicLayerDrawer.RemoveGraphicLayerElement(element);
            }
        }
    }
}
