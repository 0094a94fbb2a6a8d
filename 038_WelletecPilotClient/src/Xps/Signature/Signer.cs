/*
 * Signs an XPS document and adds signature requests for organisation-unit positions in the same
 * pass. Sign first records the dispatcher, then builds the signer settings, an exporter, a
 * graphic-layer importer and a repository modifier that runs on that dispatcher. The graphic-layer
 * elements and barcode labels are injected into the current file, and the injected result is
 * opened as a document context. PilotSignatureSigner.Build then writes the signature, the
 * requested positions and the leftover files through the modifier, which is applied before the
 * context is disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;


namespace Welletec.Pilot.Client.Xps.Signature
{
    class Signer : ISigner
    {
        private IEnumerable<PositionSigner> _orgUnitsToAdd;
        private PositionSigner _orgUnitToSign;
        private IContextThreadDispatcher _dispatcher;

        public Signer(IEnumerable<PositionSigner> orgUnitsToAdd, PositionSigner orgUnitToSign)
        {
            _orgUnitsToAdd = orgUnitsToAdd;
            _orgUnitToSign = orgUnitToSign;
        }

        public void Sign(Stream stream, IBarcodeLabelsMerger barcodeLabelsMerger, IContextWrapper context, IDocumentObject currentObject,
            X509Certificate2 certificate, IModifierBackend backend, INFile currentFile, IContextThreadDispatcher dispatcher, IDocumentSigner documentSigner)
        {
            // This must be set before CreateXpsSignaturesHelper runs on the next line, because
            // that helper reads _dispatcher from the field.
            _dispatcher = dispatcher;
            var xpsSignatureSigner = new PilotSignatureSigner(CreateXpsSignaturesHelper(currentObject, context, documentSigner), backend, context,  _dispatcher, context.GetSettingsProvider(), context.GetFileStorage());

            var exporter = new PilotSignatureExporter(context, currentObject, _dispatcher);
            var importer = new GraphicLayerFactory(currentObject, context, _dispatcher);

            // All repository changes in this call are collected in this one modifier and take
            // effect only at Apply.
            var modifier = context.GetRepository().AsDispatching(_dispatcher).NewModifier();
            var sourceGraphicLayerElements = importer.GetImporter().Load().GraphicLayerElements;

            IBarcodeLabelsFactory labelsFactory = new PilotBarcodeLabelsFactory(currentObject, context, _dispatcher, backend);
            var injector = new GraphicLayersInjector(currentObject, _dispatcher, barcodeLabelsMerger, modifier, context);
            List<INFile> uselessFiles;
            // InjectToCurrentFile also reports the files left over by the injection, and these are
            // passed on to Build.
            using (var documentContext = new DocumentContext(injector.InjectToCurrentFile(labelsFactory, stream, sourceGraphicLayerElements, out uselessFiles), new Welletec.Pilot.XpsRender.XpsDocumentStrategy()))
            {
                xpsSignatureSigner.Build(modifier, documentContext, currentObject, currentFile, _orgUnitsToAdd, _orgUnitToSign, exporter, certificate, uselessFiles);
                // Apply is called inside the using block, so the changes are committed while the
                // document context is still open.
                modifier.Apply();
            }
        }

        public IEnumerable<PositionSigner> OrgUnitsToAdd => _orgUnitsToAdd;

        /// <summary>
        /// The factory's proxy is wrapped in settings passed to the signer; null arguments are
        /// given for the file saver and the unit picker.
        /// </summary>
        private XpsSignatureSettings CreateXpsSignaturesHelper(IDocumentObject currentObj, IContextWrapper context, IDocumentSigner documentSigner)
        {
            PilotSignatureFactory factory = new PilotSignatureFactory(context, currentObj, documentSigner, null, null, _dispatcher);
            return new XpsSignatureSettings(factory.GetProxy());
        }
    }
}
