/*
 * Brings a document into an object's pending change. Files that are not XPS-like, or are marked to
 * keep their content, are attached as they are, with their signatures. XPS-like files go to the
 * importer first, which strips embedded annotations, graphic-layer elements and signature request
 * definitions from a copy. The cleaned copy is attached and the stripped items are re-added to the
 * object separately. When barcode label content is supplied, its barcode and text-label
 * descriptions become extra attached files. One Process overload works on a caller's change
 * builder; the other edits an object by id and returns the new main file's id.
 */
using System;
using System.Collections.Generic;

using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Xps.Labels;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Themes;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.DocumentImport
{
    /// <summary>
    /// Implements IXpsImportManager by combining an IXpsImporter, which does the package work, with
    /// a helper that turns label descriptions into streams.
    /// </summary>
    class XpsImportManager : IXpsImportManager
    {
        private readonly IXpsImporter _xpsImporter;
        private readonly IBarcodeLabelsModifierHelper _barcodeLabelsModifierHelper;
        private IConnectionListener _connectionListener;

        /// <summary>
        /// Builds the default importer and helper from the dispatcher and context through the other
        /// constructor, then keeps the context's connection listener for that dispatcher.
        /// </summary>
        public XpsImportManager(IContextThreadDispatcher dispatcher, IContextWrapper context)
            : this(new XpsImporter(dispatcher, context), new BarcodeLabelModifierHelper())
        {
            _connectionListener = context.GetConnectionListener(dispatcher);
        }

        /// <summary>
        /// Lets a caller supply the importer and helper directly; the public constructor chains
        /// here.
        /// </summary>
        internal XpsImportManager(IXpsImporter xpsImporter, IBarcodeLabelsModifierHelper barcodeLabelsModifierHelper)
        {
            _xpsImporter = xpsImporter;
            _barcodeLabelsModifierHelper = barcodeLabelsModifierHelper;
        }

        /// <summary>
        /// Works on the caller's builder, so everything is added to the same change and nothing is
        /// returned. builder.Change.New must be available, because annotations and label timestamps
        /// are read from it.
        /// </summary>
        public void Process(IDocumentInfo documentInfo, IObjectChangeBuilder builder, IFileStorage fileStorage, bool isSigned, BarcodeLabelContent barcodeLabelContent,
            IProjectionsRepository repository, IModifier modifier)
        {
            // Pass-through path: nothing is extracted, and any signatures carried by the info are
            // attached to the added file.
            if (!documentInfo.Name.IsXpsAlike() || documentInfo.KeepContentUnchanged)
            {
                // With an empty name nothing is attached at all, and the method returns without
                // touching the builder.
                if (!string.IsNullOrEmpty(documentInfo.Name))
                {
                    var file = builder.AddFile(documentInfo, fileStorage);
                    builder.AddSignatures(file, documentInfo.Signatures, fileStorage);
                }
                return;
            }

            IList<DAnnotation> deletedFromFileAnnotations = null;
            IList<GraphicLayerElement> deletedGraphiclayersElements = null;
            IList<DSignatureRequest> deletedDefinitions = null;
            // documentInfo is replaced by the cleaned copy, so the file attached next, and the
            // timestamps later copied into the label files, come from it.
            documentInfo = _xpsImporter.ExtractDocument(documentInfo, out deletedFromFileAnnotations, out deletedGraphiclayersElements, out deletedDefinitions);
            builder.AddFile(documentInfo, fileStorage);
          
            // Annotations are saved against the new state of the object being built rather than
            // through the builder.
            _xpsImporter.AddAnnotationsToObject(deletedFromFileAnnotations, modifier, repository, builder.Change.New);

            _xpsImporter.AddGraphicElementsToObject(deletedGraphiclayersElements, builder, fileStorage);
            //add definitions
            _xpsImporter.AddRequestsToObject(deletedDefinitions, builder);
            

            if (barcodeLabelContent != null)
            {
                var textLabelDescription = string.Empty;

                if (barcodeLabelContent != null)
                {
                    // For a signed document both descriptions are passed through the XpsWriter
                    // floating variants; otherwise they are used as produced.
                    textLabelDescription = isSigned ? XpsWriter.GetFloatingTextLabel(BarcodeLabelsDrawer.TextLabelListToString(barcodeLabelContent.TextLabelsDescription))
                                            : BarcodeLabelsDrawer.TextLabelListToString(barcodeLabelContent.TextLabelsDescription);
                    var barcodeDescription = isSigned ? XpsWriter.GetFloatingBarcode(barcodeLabelContent.BarcodeDescription)
                                            : barcodeLabelContent.BarcodeDescription;

                    if (!string.IsNullOrEmpty(barcodeDescription))
                    {
                        // The document link encoded into the barcode is built from the builder's
                        // Id and the ticks of the new state's actual file snapshot creation time,
                        // converted to local time. It replaces the link already in the
                        // description.
                        var changedTime = builder.Change.New.ActualFileSnapshot.Created.ToLocalTime();
                        var encodedDocumentLink = Barcode.Base64.EncodeDocumentLink(builder.Id, changedTime.Ticks);
                        barcodeDescription = XpsWriter.GetBarcodeWithChangedDocumentLink(barcodeDescription, encodedDocumentLink);
                        var stream = _barcodeLabelsModifierHelper.GetStreamFromDescription(barcodeDescription);

                        // The stream is created once and captured, so every call of the getter
                        // returns the same stream instance.
                        builder.AddFile(new DocumentInfo("PilotBarcode", () => stream, documentInfo.CreationTimeUtc, documentInfo.LastAccessTimeUtc, documentInfo.LastWriteTimeUtc), fileStorage);
                    }
                }

                // Empty when the label list converts to an empty string; then no text-label file
                // is added.
                if (!string.IsNullOrEmpty(textLabelDescription))
                {
                    var changedTime = builder.Change.New.ActualFileSnapshot.Created.ToLocalTime();
                    var properties = new Dictionary<string, object> { { "creation_time", changedTime } };
                    // Substitutes the same local snapshot creation time for the creation_time
                    // placeholder before the description becomes a file.
                    textLabelDescription = Welletec.Pilot.XpsRender.BarcodeLabels.DictionaryStringFormatterEx.Format(textLabelDescription, properties);
                    var stream = _barcodeLabelsModifierHelper.GetStreamFromDescription(textLabelDescription);
                    builder.AddFile(new DocumentInfo("PilotTextLabels", () => stream, documentInfo.CreationTimeUtc, documentInfo.LastAccessTimeUtc, documentInfo.LastWriteTimeUtc), fileStorage);
                }
            }
        }

        /// <summary>
        /// Same flow as the builder overload, but storage and repository come from the context, and
        /// every addition goes through modifier.EditObject(objectId). Returns the id of the main
        /// attached file, not of any label file.
        /// </summary>
        public Guid Process(IDocumentInfo documentInfo, IModifier modifier, Guid objectId, IContext context, bool isSigned, BarcodeLabelContent barcodeLabelContent,
            ILoadedObjectsManager loadedObjectsManager)
        {
            var storage = context.GetFileStorage();
            var repository = context.GetRepository();

            // Unlike the builder overload, there is no empty-name check here, so a file is always
            // attached on this path.
            if (!documentInfo.Name.IsXpsAlike() || documentInfo.KeepContentUnchanged)
            {
                var builder = modifier.EditObject(objectId);
                var file = builder.AddFile(documentInfo, storage);
                builder.AddSignatures(file, documentInfo.Signatures, storage);
                return file.Id;
            }

            IList<DAnnotation> deletedFromFileAnnotations = null;
            IList<GraphicLayerElement> deletedGraphiclayersElements = null;
            IList<DSignatureRequest> deletedDefinitions = null;
            documentInfo = _xpsImporter.ExtractDocument(documentInfo, out deletedFromFileAnnotations, out deletedGraphiclayersElements, out deletedDefinitions);

            var attachedFile = modifier.EditObject(objectId)
                .AddFile(documentInfo, storage);


            _xpsImporter.AddGraphicElementsToObject(deletedGraphiclayersElements, modifier.EditObject(objectId), storage);
            //add definitions
            _xpsImporter.AddRequestsToObject(deletedDefinitions, modifier.EditObject(objectId));


            if (barcodeLabelContent != null)
            {
                var textLabelDescription = string.Empty;

                if (barcodeLabelContent != null)
                {
                    textLabelDescription = isSigned ? XpsWriter.GetFloatingTextLabel(BarcodeLabelsDrawer.TextLabelListToString(barcodeLabelContent.TextLabelsDescription))
                                            : BarcodeLabelsDrawer.TextLabelListToString(barcodeLabelContent.TextLabelsDescription);
                    var barcodeDescription = isSigned ? XpsWriter.GetFloatingBarcode(barcodeLabelContent.BarcodeDescription)
                                            : barcodeLabelContent.BarcodeDescription;

                    if (!string.IsNullOrEmpty(barcodeDescription))
                    {
                        // In this overload the descriptions are stored as given: no document link
                        // is encoded into the barcode, and no creation_time substitution is made
                        // in the text labels.
                        var stream = _barcodeLabelsModifierHelper.GetStreamFromDescription(barcodeDescription);

                        modifier.EditObject(objectId)
                            .AddFile(new DocumentInfo("PilotBarcode", () => stream, documentInfo.CreationTimeUtc, documentInfo.LastAccessTimeUtc, documentInfo.LastWriteTimeUtc), storage);
                    }
                }

                if (!string.IsNullOrEmpty(textLabelDescription))
                {
                    var stream = _barcodeLabelsModifierHelper.GetStreamFromDescription(textLabelDescription);

                    modifier.EditObject(objectId)
                        .AddFile(new DocumentInfo("PilotTextLabels", () => stream, documentInfo.CreationTimeUtc, documentInfo.LastAccessTimeUtc, documentInfo.LastWriteTimeUtc), storage);
                }
            }

            return attachedFile.Id;
        }
    }
}
