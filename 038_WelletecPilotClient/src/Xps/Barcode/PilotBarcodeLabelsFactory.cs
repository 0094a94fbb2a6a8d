/*
 * Creates the importer and the modifier for one document object. Both draw on the context's
 * repository and the shared thread dispatcher. Each Get call returns a new instance. Every
 * modifier from one factory shares the same ModifierBackend, which the constructor builds once
 * around the supplied backend.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.Client.Xps.Labels;
namespace Welletec.Pilot.Client.Xps.Barcode
{
    class PilotBarcodeLabelsFactory : IBarcodeLabelsFactory
    {
        protected IDocumentObject _obj;

        private readonly IContextThreadDispatcher _contextDispatcher;
        protected readonly IContext _ctx;
        private ModifierBackend _modifierBackend;
        public PilotBarcodeLabelsFactory(IDocumentObject obj, IContext ctx, IContextThreadDispatcher contextDispatcher, IModifierBackend backend)
        {
            _obj = obj;
            _ctx = ctx;
            _contextDispatcher = contextDispatcher;
            // Built once per factory, so every modifier from GetModifier shares this backend
            // wrapper.
            _modifierBackend = new ModifierBackend(backend);
        }

        public IBarcodeLabelImporter GetImporter()
        {
            // The importer also gets the context's file load operation factory so it can fetch the
            // object's files.
            return new PilotBarcodeLabelsImporter(_obj, _ctx.GetFileLoadOperationFactory(), _ctx.GetRepository(), _contextDispatcher);
        }

        public IBarcodeLabelsModifier GetModifier()
        {
            return new PilotBarcodeLabelsModifier(
                _ctx.GetRepository(),
                _ctx,
                new BarcodeLabelModifierHelper(),
                _contextDispatcher,
                _modifierBackend,
                _obj.Id);
        }
    }
}
