/*
 * Serves graphic layer importers and a modifier for a single DocumentObject. Importers are created
 * anew on each call. The modifier is created once and cached, so repeated GetModifier calls share
 * one instance and one repository subscription. Unlike GraphicLayerFactory, it has no GetImporter
 * overload for a separate source object.
 */
using System.Diagnostics.CodeAnalysis;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Xps.GraphicLayer
{
    public class PilotEditGraphicLayerFactory : IGraphicLayerFactory
    {
        private readonly DocumentObject _documentObject;
        private readonly IContext _context;
        private readonly Welletec.Pilot.LocalStorage.IFileLoadOperationFactory _fileLoadoperationFactory;
        private readonly IContextThreadDispatcher _contextDispatcher;
        private IGraphicLayerModifier _modifier;

        public PilotEditGraphicLayerFactory(DocumentObject documentObject, IContext context, IContextThreadDispatcher contextDispatcher)
        {
            _documentObject = documentObject;
            _context = context;
            _contextDispatcher = contextDispatcher;
            _fileLoadoperationFactory = _context.GetFileLoadOperationFactory();
        }

        public IGraphicLayerImporter GetImporter()
        {
            return new PilotGraphicLayerImporter(_documentObject, _fileLoadoperationFactory, _contextDispatcher);
        }

        public IGraphicLayerModifier GetModifier()
        {
            // The modifier is created on first use. Because it is cached, handlers attached to
            // WasChangedGraphicLayersElement by one caller stay in force for all later callers and
            // decide how SaveGraphicLayerElement behaves.
            return _modifier ?? (_modifier = new GraphicLayerModifier(_documentObject, _context, _contextDispatcher));
        }
    }
}
