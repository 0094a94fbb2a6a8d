/*
 * Signs an XPS document directly for one signature spot and creates no signature requests. It
 * first downloads the object's existing signatures and definitions, copies the input stream into
 * memory and adds those definitions to the copy. Graphic layers and barcode labels are injected
 * into the current file, and any leftover files are attached to the object through a repository
 * modifier. The in-memory copy is then signed for the stored spot id, and the signatures read back
 * from it are reported to the exporter.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.XpsRender.Signatures;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;


namespace Welletec.Pilot.Client.Xps.Signature
{
    class SignerWithoutRequest : ISigner
    {
        /// <summary>
        /// Identifies the signature spot that SignAsWithoutRequest signs.
        /// </summary>
        private readonly Guid _spotId;

        public SignerWithoutRequest(Guid spotId)
        {
            _spotId = spotId;
        }

        public void Sign(Stream stream, IBarcodeLabelsMerger barcodeLabelsMerger, IContextWrapper context, IDocumentObject currentObject,
            X509Certificate2 certificate, IModifierBackend backend, INFile currentFile, IContextThreadDispatcher dispatcher, IDocumentSigner documentSigner)
        {
            var exporter = new PilotSignatureExporter(context, currentObject, dispatcher);
            var importer = new GraphicLayerFactory(currentObject, context, dispatcher);
            var xpsSignatureImporter = new PilotSignatureImporter();
            xpsSignatureImporter.DownloadSignaturesAndDefinitions(currentObject.DObject, context.GetFileLoadOperationFactory());

            // Signing works on this in-memory copy, and the signatures are later exported from the
            // copy, not from the input stream.
            var ms = new MemoryStream();
            IoUtils.CopyStream(stream, ms);
            ms.Position = 0;

            // The downloaded definitions are written into the copy before signing, so the spot to
            // be signed can be found in it.
            XpsSignatureHelper.AddDefinitions(xpsSignatureImporter.GetDefinitions(), ms);

            // Changes go through a modifier on the dispatching repository and take effect only at
            // Apply.
            var modifier = context.GetRepository().AsDispatching(dispatcher).NewModifier();

            var sourceGraphicLayerElements = importer.GetImporter().Load().GraphicLayerElements;
            IBarcodeLabelsFactory labelsFactory = new PilotBarcodeLabelsFactory(currentObject, context, dispatcher, backend);
            var injector = new GraphicLayersInjector(currentObject, dispatcher, barcodeLabelsMerger, modifier, context);
            List<INFile> uselessFiles;
            injector.InjectToCurrentFile(labelsFactory, stream, sourceGraphicLayerElements, out uselessFiles);

            bool sighned;
            XpsSignatureHelper.SignAsWithoutRequest(ms, certificate, out sighned, _spotId);

            // Files left over after injection are attached to the object as injected files
            // matching XPS-like names, and the modifier is then applied.
            if (uselessFiles.Any())
            {
                var objectModifier = modifier.EditObject(currentObject.Id);
                foreach (var file in uselessFiles)
                {
                    objectModifier.AddInjectedFile(f => f.Name.IsXpsAlike(), file.Id);
                }
                modifier.Apply();
            }

            // These signatures are read from the signed memory copy and passed to
            // OnSigningCompleted with false and null.
            var signatures = new DigitalSignatureExporter().ExportFromXps(ms);
            exporter.OnSigningCompleted(false, signatures, null);
        }

        /// <summary>
        /// A new empty list is returned on every call, so this signer never contributes signature
        /// requests.
        /// </summary>
        public IEnumerable<PositionSigner> OrgUnitsToAdd => new List<PositionSigner>();
    }
}
