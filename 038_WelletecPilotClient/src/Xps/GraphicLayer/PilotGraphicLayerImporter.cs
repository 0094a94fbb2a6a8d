/*
 * Loads the graphic-layer elements of one document object through an XPS/PDF part downloader and
 * returns them either through events or as a return value. LoadGraphicLayer and Load both download
 * every element synchronously and wrap the downloader's element collection: the first raises
 * OnGraphicLayersLoaded, and the second returns the result. LoadElement subscribes a handler to
 * the downloader before starting a single-element download, and that handler forwards the result
 * through OnSingleGraphicElementLoaded.
 */
using System;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Xps.GraphicLayer
{
    public class PilotGraphicLayerImporter : IGraphicLayerImporter
    {
        private readonly XpsOrPdfPartDownloader _loader;

        public EventHandler<GraphicLayerLoadedEventArgs> OnGraphicLayersLoaded { get; set; }

        public EventHandler<GraphicLayerLoadedEventArgs> OnSingleGraphicElementLoaded { get; set; }

        public PilotGraphicLayerImporter(IDocumentObject obj, IFileLoadOperationFactory factory, IContextThreadDispatcher dispatcher)
        {
            _loader = new XpsOrPdfPartDownloader(obj.DObject, factory, new GraphicElementContentFactory(dispatcher));
        }

        /// <summary>
        /// The context argument is not used; the elements come from the object given at
        /// construction.
        /// </summary>
        public void LoadGraphicLayer(DocumentContext context)
        {
            _loader.DownloadGraphicLayerElements();
            OnGraphicLayersLoaded?.Invoke(this, new GraphicLayerLoadedEventArgs((_loader.GraphicLayerElements)));
        }

        public void LoadElement(Guid graphicElementId)
        {
            // The subscription must happen before the download starts so that a result raised
            // during the call is not missed; the handler then removes itself after forwarding one
            // event.
            _loader.OnGraphicLayerElementLoaded += OnGraphicLayerElementLoaded;
            _loader.DownloadGraphicLayerElement(graphicElementId);
        }

        private void OnGraphicLayerElementLoaded(object sender, GraphicLayerLoadedEventArgs graphicLayerElementLoadedEventArgs)
        {
            _loader.OnGraphicLayerElementLoaded -= OnGraphicLayerElementLoaded;
            OnSingleGraphicElementLoaded?.Invoke(this, graphicLayerElementLoadedEventArgs);
        }

        public GraphicLayerLoadedEventArgs Load()
        {
            _loader.DownloadGraphicLayerElements();
            return new GraphicLayerLoadedEventArgs(_loader.GraphicLayerElements);
        }
    }
}
