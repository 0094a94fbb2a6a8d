/*
 * Builds graphic layer importers and modifiers for a single document object. Each one gets the
 * context's file-load operation factory and the context thread dispatcher. Every GetImporter and
 * GetModifier call returns a new instance, so two modifiers for the same document each subscribe
 * to the repository on their own.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.Xps.GraphicLayer
{
    public class GraphicLayerFactory : IGraphicLayerFactory
    {
        private  IDocumentObject _obj;
        private readonly IContext _ctx;
        private readonly IContextThreadDispatcher _contextDispatcher;
        private readonly IFileLoadOperationFactory _factory;

        public GraphicLayerFactory(IDocumentObject obj, IContext ctx, IContextThreadDispatcher contextDispatcher)
        {
            _obj = obj;
            _ctx = ctx;
            _contextDispatcher = contextDispatcher;
            // The file-load factory is fetched once here and then shared by every importer this
            // factory creates.
            _factory = ctx.GetFileLoadOperationFactory();
        }

        public IGraphicLayerImporter GetImporter()
        {
            return new PilotGraphicLayerImporter(_obj, _factory, _contextDispatcher);
        }

        public IGraphicLayerImporter GetImporter(IObject source)
        {
            // Uses the source object for this importer only; the factory's own document is kept
            // for GetImporter() and GetModifier().
            var sourceObj = new DocumentObject(source, true);
            return new PilotGraphicLayerImporter(sourceObj, _factory, _contextDispatcher);
        }

        public IGraphicLayerModifier GetModifier()
        {
            return new GraphicLayerModifier(_obj, _ctx, _contextDispatcher);
        }
    }
}
