/*
 * Creates a new importer bound to the dispatcher and a new modifier bound to the file saver on
 * each call, so every importer and modifier it produces shares the two dependencies passed to its
 * constructor.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsViewer.GraphicLayer
{
    class ViewerGraphicLayerFactory : IGraphicLayerFactory
    {
        private readonly IFileSaver _fileSaver;
        private readonly IContextThreadDispatcher _dispatcher;

        public ViewerGraphicLayerFactory(IFileSaver fileSaver, IContextThreadDispatcher dispatcher)
        {
            _fileSaver = fileSaver;
            _dispatcher = dispatcher;
        }
        public IGraphicLayerImporter GetImporter()
        {
            return new ViewerGraphicLayerImporter(_dispatcher);
        }

        public IGraphicLayerModifier GetModifier()
        {
            return new GraphicLayerModifier(_fileSaver);
        }
    }
}
