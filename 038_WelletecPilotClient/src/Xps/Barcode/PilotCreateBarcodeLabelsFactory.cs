/*
 * Supplies barcode label importers and modifiers for two cases: an object being created, described
 * by its type and attribute values, and an existing document object. The create factory formats
 * the values and rewrites numerator attributes into formatted numbers. It then builds a fresh
 * importer on each call and returns a stub modifier. The edit factory takes the file load factory,
 * repository and file storage from the context once, builds a new importer per call, and keeps one
 * lazily created modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.Numerator;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.Client.Xps.Barcode
{
    public  class PilotCreateBarcodeLabelsFactory : IBarcodeLabelsFactory
    {
        private readonly INType _objectType;
        private readonly IReadOnlyDictionary<string, DValue> _values;
        private readonly string _documentLink;
        private readonly BarcodeLabelContent _barcodeLabelContent;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;

        public PilotCreateBarcodeLabelsFactory(INType objectType, IReadOnlyDictionary<string, DValue> values, string documentLink, 
            BarcodeLabelContent barcodeLabelContent, IContextThreadDispatcher dispatcher, IContextWrapper context)
        {
            _objectType = objectType;
            // The values are formatted against the object type first. The numerator pass below
            // works on this formatted dictionary, not on the one passed in.
            _values = AttributeFormatter.Format(_objectType, values);
            _documentLink = documentLink;
            _barcodeLabelContent = barcodeLabelContent;
            _dispatcher = dispatcher;
            _repository = context.GetRepository();
            // This call must stay last, because it reads _values, _objectType and _repository, all
            // of which are assigned above.
            NumeratorFormat();
        }

        public IBarcodeLabelImporter GetImporter()
        {
            // When there is no label content, the importer overload without a content argument is
            // used.
            return _barcodeLabelContent != null
                ? new CreateModelBarcodeLabelsImporter(_objectType, _values, _documentLink, _barcodeLabelContent, _dispatcher)
                : new CreateModelBarcodeLabelsImporter(_objectType, _values, _documentLink, _dispatcher);
        }

        public IBarcodeLabelsModifier GetModifier()
        {
            // A new stub modifier is returned on every call.
            return new BarcodeLabelsModifierStub();
        }

        // альтернативный ввод номера - без разбора удаленных значений нумератора
        private void NumeratorFormat()
        {
            // Only the StrValue of the DValue objects held in _values is overwritten; the
            // dictionary itself is not changed, so iterating it while converting is allowed.
            foreach (var value in _values)
            {
                // Attributes are matched by exact, case-sensitive name. A value with no matching
                // attribute yields null and is skipped by the type check.
                var attribute = _objectType.Attributes.FirstOrDefault(a => a.Name.Equals(value.Key));
                if (attribute?.Type == MAttrType.Numerator)
                {
                    // Besides the raw string, the converter receives the attribute's
                    // configuration, the whole value dictionary, the object type and the
                    // repository.
                    value.Value.StrValue = NumeratorFormatConverter.Convert(value.Value.StrValue, attribute.Configuration, _values, _objectType, _repository);
                }
            }
        }
    }

    class PilotEditBarcodeLabelsFactory : IBarcodeLabelsFactory
    {
        protected readonly IDocumentObject _obj;
        private readonly IContextThreadDispatcher _contextDispatcher;
        protected readonly Welletec.Pilot.LocalStorage.IFileLoadOperationFactory _factory;
        protected IProjectionsRepository _repo;
        protected Welletec.Pilot.LocalStorage.IFileStorage _storage;

        private IBarcodeLabelsModifier _modifier;

        public PilotEditBarcodeLabelsFactory(IDocumentObject obj, IContext ctx, IContextThreadDispatcher contextDispatcher)
        {
            _obj = obj;
            _contextDispatcher = contextDispatcher;
            // The file load factory, repository and file storage are taken from the context once,
            // at construction, and are shared by every importer and modifier this factory creates.
            _factory = ctx.GetFileLoadOperationFactory();
            _repo = ctx.GetRepository();
            _storage = ctx.GetFileStorage();
        }

        public IBarcodeLabelImporter GetImporter()
        {
            return new PilotBarcodeLabelsImporter(_obj, _factory, _repo, _contextDispatcher);
        }

        public IBarcodeLabelsModifier GetModifier()
        {
            // The modifier is created on the first call and the same instance is returned
            // afterwards, unlike GetImporter, which builds a new importer each time.
            return _modifier ?? (_modifier = new PilotBarcodeLabelsEditModifier(_storage, _obj, new Labels.BarcodeLabelModifierHelper()));
        }
    }
}
