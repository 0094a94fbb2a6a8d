/*
 * Receives signing events for one document object and writes their results back to the repository
 * as modifier changes. When signing fulfils requests, each signature is serialized to a
 * "PilotDigitalSignature" file and bound to its request by SpotId. When signing has no request and
 * an updated stream is given, a new snapshot is built from the XPS with its signatures stripped.
 * Related label, barcode, graphic layer and annotation files are carried over, then the signature
 * files are added. Before signing, InjectContentBeforeSigning puts graphic layers into new files,
 * and AddDefinition registers a request for the current person. Completion and definition work run
 * through the dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.LocalStorage;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Xps.Signature
{
    public class PilotSignatureExporter : ISigningListener
    {
        private readonly IContextWrapper _context;
        /// <summary>
        /// Not readonly because CompletedWithoutrequest reloads it to see the current file list.
        /// </summary>
        private IDocumentObject _object;
        private readonly IContextThreadDispatcher _dispatcher;

        public PilotSignatureExporter(IContextWrapper context, IDocumentObject Object, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _object = Object;
            _dispatcher = dispatcher;
        }

        public void OnSigningCompleted(bool isCancelled, List<DigitalSignature> digitalSignatures, Stream updatedStream = null)
        {
            // A cancelled signing or an empty signature list writes nothing.
            if (isCancelled || digitalSignatures.Count <= 0)
                return;
            _dispatcher.Invoke(() => Completed(digitalSignatures));
        }

        public void OnSigningWithoutRequestCompleted(bool isCancelled, List<DigitalSignature> digitalSignatures,
            List<GraphicLayerElement> graphicLayers, IBarcodeLabelContent barcodeLabelContent, Stream updatedStream)
        {
            if (isCancelled || digitalSignatures.Count <= 0)
                return;

            _dispatcher.Invoke(() => CompletedWithoutrequest(digitalSignatures, graphicLayers, barcodeLabelContent, updatedStream));
        }

        public Stream InjectContentBeforeSigning(IContextThreadDispatcher dispatcher, Stream documentStream,
            IList<GraphicLayerElement> graphicLayers,
            BarcodeLabelContent labelsContent)
        {
            var modifier = _context.GetRepository().NewModifier();
            GraphicLayersInjector graphicLayersInjector = new GraphicLayersInjector(_object, dispatcher,
                                new BarcodeLabelsMerger(new XpsWriter(dispatcher), new BarcodeCreator()), modifier, _context);
            // The injector returns the stream to be signed and reports, through newFiles, any
            // files it created.
            var result = graphicLayersInjector.InjectToNewFile(_context, documentStream, graphicLayers, labelsContent, out var newFiles);

            // The modifier is applied only when injection produced files. Each new file is linked
            // to every file whose name is XPS-alike.
            if (newFiles.Any())
            {
                var oc = modifier.EditObject(_object.Id);
                foreach (var file in newFiles)
                {
                    oc.AddInjectedFile(f => f.Name.IsXpsAlike(), file.Id);
                }
                modifier.Apply();
            }
            return result;
        }

        public void AddDefinition(SignatureDisplayParams signDisplayParam, Stream xpsStreamForSigning)
        {
            _dispatcher.Invoke(() =>
            {
                IModifier modifier = _context.GetRepository().NewModifier();
                IObjectChangeBuilder builder = modifier.EditObject(_object.Id);
                // The request is attached to XPS-alike files, using SignId as its id, the current
                // person's main position and this database's id.
                builder.AddSignatureRequest(p => p.Name.IsXpsAlike(),
                    new DSignatureRequest()
                    {
                        Id = signDisplayParam.SignId,
                        PositionId = _context.GetRepository().CurrentPerson().MainPosition(),
                        Role = signDisplayParam.Role,
                        DatabaseId = _context.GetRepository().GetDatabaseId(),
                        RequestedSigner = signDisplayParam.SignerName
                    });

                modifier.Apply();
            });
        }

        private void CompletedWithoutrequest(List<DigitalSignature> digitalSignatures, List<GraphicLayerElement> graphicLayers,
            IBarcodeLabelContent barcodeLabelContent, Stream updatedStream)
        {
            var storage = _context.GetFileStorage();
            var modifier = _context.GetRepository().NewModifier();

            IObjectChangeBuilder builder = modifier.EditObject(_object.Id);
            // The builder is created first, then the object is reloaded so that the files carried
            // over below come from the latest state.
            _object = new DocumentObject(_context.GetRepository().GetObject(_object.Id), true);

            if (updatedStream != null)
            {
                var newDocumentInfo = GetUpdatedStreamWithoutSignatures(updatedStream);

                var snapshotCaption = $"<{Welletec.Pilot.XpsRender.Properties.Resources.WasInjectedTextLabelsOrBarcode}>";

                // The stripped XPS goes into a snapshot captioned with the injected-labels text;
                // existing related files are then re-added as clones.
                builder.CreateSnapshot(snapshotCaption).AddFile(newDocumentInfo, storage);

                if (barcodeLabelContent.HasFloatingTextLabels)
                {
                    // Only the first matching text label file is carried over, and only when the
                    // label content says floating labels exist.
                    var textLabelFile = _object.Files.FirstOrDefault(p => p.Name.IsTextLabelsFile());
                    if (textLabelFile != null)
                        builder.AddExistingFile(textLabelFile.Clone());
                }

                if (barcodeLabelContent.HasFloatingBarcode)
                {
                    var barcodeFile = _object.Files.FirstOrDefault(p => p.Name.IsBarcodeFile());
                    if (barcodeFile != null)
                        builder.AddExistingFile(barcodeFile.Clone());
                }

                // Graphic layer element and content files are kept unless their name contains the
                // ElementId or ContentId of a layer passed in. For example, a layer with ElementId
                // E drops any layer file whose name contains E.
                var files = _object.Files
                    .Where(file => !graphicLayers.Any(l => file.Name.Contains(l.ElementId.ToString())
                                                           || file.Name.Contains(l.ContentId.ToString())) &&
                                   (file.Name.IsGraphicLayerElementFile() || file.Name.IsGraphicLayerElementContentFile()))
                    .ToList();
                if (files.Any())
                    files.ForEach(g => builder.AddExistingFile(g.Clone()));

                // Annotation and annotation message files are all carried over unchanged.
                var annotationFiles  = _object.Files.Where(f => f.Name.IsAnnotationFile() || f.Name.IsAnnotationMessageFile()).ToList();
                if (annotationFiles.Any())
                    annotationFiles.ForEach(g => builder.AddExistingFile(g.Clone()));
            }

            // Unlike Completed, these signature files are not bound to any signature request.
            digitalSignatures.ForEach(digitalSignature =>
            {
                var digitalSignatureStream = DigitalSignatureSerializer.Serialize(digitalSignature);
                var dt = DateTime.UtcNow;
                // The factory returns the stream serialized above rather than a new one for each
                // call.
                var digitalSignatureInfo = new DocumentInfo("PilotDigitalSignature", () => digitalSignatureStream, dt, dt, dt);
                builder.AddFile(digitalSignatureInfo, storage);
            });

            modifier.Apply();
        }

        private void Completed(List<DigitalSignature> digitalSignatures)
        {
            var modifier = _context.GetRepository().NewModifier();

            IObjectChangeBuilder builder = modifier.EditObject(_object.Id);

            digitalSignatures.ForEach(digitalSignature =>
            {
                var digitalSignatureStream = DigitalSignatureSerializer.Serialize(digitalSignature);
                var dt = DateTime.UtcNow;
                var digitalSignatureInfo = new DocumentInfo("PilotDigitalSignature", () => digitalSignatureStream, dt, dt, dt);
                var signFile = builder.AddFile(digitalSignatureInfo, _context.GetFileStorage());
                // SpotId identifies the request that receives the new file's id as its sign.
                builder.SetSignToSignatureRequest(digitalSignature.SpotId, signFile.Id.ToString());
            });


            modifier.Apply();
        }

        private DocumentInfo GetUpdatedStreamWithoutSignatures(Stream updatedStream)
        {
            // The updated stream is changed in place, removing signatures and definitions before
            // it is wrapped.
            XpsSignatureHelper.RemoveSignaturesAndDefinitions(updatedStream);

            // The new document reuses the existing XPS-alike file name, so it replaces that file
            // under the same name.
            var xpsFileName = _object.Files.FirstOrDefault(f => f.Name.IsXpsAlike()).Name;
            var dt = DateTime.UtcNow;
            return new DocumentInfo(xpsFileName, () => updatedStream, dt, dt, dt);
        }
    }
}
