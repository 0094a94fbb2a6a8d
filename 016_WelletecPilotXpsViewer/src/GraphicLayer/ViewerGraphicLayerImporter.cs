/*
 * Reads graphic layer elements stored inside a document's original XPS package. An XML part at a
 * fixed URI lists the elements; it is deserialized and duplicates are dropped. Each element's
 * content is then loaded from its own package stream through a content factory bound to the
 * dispatcher. LoadGraphicLayer performs this synchronously and passes the result to
 * OnGraphicLayersLoaded.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.GraphicLayer;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer.GraphicLayer
{
    class ViewerGraphicLayerImporter : IGraphicLayerImporter
    {
        private readonly IContextThreadDispatcher _dispatcher;

        public EventHandler<GraphicLayerLoadedEventArgs> OnGraphicLayersLoaded { get; set; }
        public EventHandler<GraphicLayerLoadedEventArgs> OnSingleGraphicElementLoaded { get; set; }

        public ViewerGraphicLayerImporter(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void LoadGraphicLayer(Welletec.Pilot.XpsRender.Tools.DocumentContext context)
        {
            // If no handler is attached, Load still runs and its result is discarded.
            OnGraphicLayersLoaded?.Invoke(this, Load(context));
        }

        // The render model's synchronous form: this importer is given no document there.
        public GraphicLayerLoadedEventArgs Load() => new GraphicLayerLoadedEventArgs(new List<GraphicLayerElement>(0));

        public GraphicLayerLoadedEventArgs Load(Welletec.Pilot.XpsRender.Tools.DocumentContext context)
        {
            // All package access happens inside the UseOriginalPackage callback, and the
            // callback's return value becomes this method's result.
            return context.UseOriginalPackage(package =>
            {
                // The part's existence is checked before any stream is opened, so a package
                // without it yields an empty list.
                bool isExistGraphicLayerPackage = XpsTools.IsDataFileExist(package, "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890", "/graphicLayerElement.xml", "application/x-welletec.graphicLayerElement+xml");

                // Starts as an empty, non-null list, so callers get an empty result both when the
                // part is absent and when deserialization does not give a
                // GraphicLayerElementSaveObj.
                IList<GraphicLayerElement> list = new List<GraphicLayerElement>(0);

                if (isExistGraphicLayerPackage)
                {
                    using (var stream = XpsTools.GetStreamInPackage(package, "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890", "/graphicLayerElement.xml", "application/x-welletec.graphicLayerElement+xml", false))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(GraphicLayerElementSaveObj));
                        var res = ser.Deserialize(stream) as GraphicLayerElementSaveObj;
                        if (res != null)
                        {
                            // Distinct keeps the first element of each group the comparer treats
                            // as equal, in the original order.
                            list = res.GraphicLayerElements.Distinct(new XpsTools.GraphicLayerElementComparer()).ToList();
                        }
                        var ictory = new GraphicElementContentFactory(_dispatcher);
                        var packStrategy = new GraphicLayerXpsPackagingStrategy(package);
                        foreach (var l in list)
                        {
                            // Each element's stream is found by its own content type and id. The
                            // factory receives the result of IoUtils.CreateMemoryStream rather
                            // than the package stream itself.
                            Stream streamEl = packStrategy.GetPackageStream(l.ContentType, l.ContentId, false);
                            l.GraphicLayerElementContent = ictory.MakeContent(l.ContentType, IoUtils.CreateMemoryStream(streamEl));
                        }
                    }
                }
                return new GraphicLayerLoadedEventArgs(list);
            });
        }

        public void LoadElement(Guid graphicElementId)
        {
        }
    }
}
