/*
 * Keeps the barcode and text-label files of one document object in step with the label
 * configuration of its type. Update registers the given modifier with the backend, derives both
 * descriptions from the type configuration and the snapshot's creation time, and writes each one
 * as a named file (PilotBarcode, PilotTextLabels) through the object's change builder. When the
 * type defines no description, the file is deleted instead. The save methods use a fresh modifier
 * from the helper and apply it only if the content changed. Apply and MoveBarcodeLabel only raise
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Extensions;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Xps.Labels
{
    class PilotBarcodeLabelsModifier : IBarcodeLabelsModifier
    {
        public event EventHandler BarcodeLabelsChanged;
        public event EventHandler BarcodeLabelsMoved;
        private readonly IProjectionsRepository _projectionRepository;
        private readonly IFileContext _fileContext;
        private readonly IBarcodeLabelsModifierHelper _modifierHelper;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IChangesProvidingBackend _backend;
        private readonly Guid _objectId;

        public PilotBarcodeLabelsModifier(IProjectionsRepository projectionRepository, IFileContext fileContext, IBarcodeLabelsModifierHelper modifierHelper, IContextThreadDispatcher dispatcher,IChangesProvidingBackend backend, Guid objectId)
        {
            _projectionRepository = projectionRepository;
            _fileContext = fileContext;
            _modifierHelper = modifierHelper;
            _dispatcher = dispatcher;
            _backend = backend;
            _objectId = objectId;
        }

        public void Apply(object builder)
        {
            BarcodeLabelsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Update(IModifier modifier, CancellationTokenSource cancellationTokenSource = null)
        {
            _backend.Register(modifier);

            var obj = _backend.GetObject(_objectId);
            var loader = new UpdatableXpsOrPdfPartDownloader(obj, _fileContext.GetFileLoadOperationFactory(), _projectionRepository, new GraphicElementContentFactory(_dispatcher), _dispatcher);

            var inStream = loader.DownloadXpsBody(obj.ActualFileSnapshot.Files);
            // If no XPS body could be obtained, nothing is touched and the method returns false.
            if (inStream == null)
            {
                return false;
            }

            // The builder is opened before the signature check, so the object may be opened for
            // editing even on the paths that then return false without changes.
            var builder = modifier.EditObject(_objectId);
            var labelsDescription = GetLabelsDescription(obj);
            var barcodedDescription = GetBarcodeDescription(obj);
            // The signatures must be loaded first, because loader.Signatures is inspected inside
            // the package block below.
            loader.DownloadSignatures();
            using (var stream = inStream())
            using (var package = Package.Open(stream))
            {
                var hasInjectedSignatures = XpsSignatureHelper.HasInjectedSignatures(package);
                // Once the document is signed (downloaded signatures, signatures injected into the
                // package, or pending virtual signature requests), the update continues only if
                // the barcode or the text-label description yields floating content; if neither
                // does, the method returns false and leaves both files alone.
                if (loader.Signatures.Any() || hasInjectedSignatures || obj.HasVirtualSignatureRequests())
                {
                    var hasLabels = !string.IsNullOrEmpty(XpsWriter.GetFloatingTextLabel(labelsDescription));
                    if (string.IsNullOrEmpty(XpsWriter.GetFloatingBarcode(barcodedDescription)) && !hasLabels)
                    {
                        return false;
                    }
                }
            }

            // Both calls always run, so each file is brought up to date; the combined result is
            // true if either file was added, replaced or deleted.
            var barcodeResult = UpdateBarcode(obj, builder, barcodedDescription);
            var textLabelsResult = UpdateTextLabels(obj, builder, labelsDescription);

            // Cancellation is checked only after the builder has been changed, so a cancelled run
            // throws OperationCanceledException with its edits already recorded in the modifier.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
            }

            return barcodeResult || textLabelsResult;
        }

        /// <summary>
        /// Serializes the label list and writes it into the PilotTextLabels file, applying the
        /// change only when it differs from the stored content.
        /// </summary>
        public void SaveLabels(TextLabelList textLabelList)
        {
            SaveAttributeWithDescription("PilotTextLabels", BarcodeLabelsDrawer.TextLabelListToString(textLabelList), _backend.GetObject(_objectId));
        }

        public void SaveBarcode(string barcodeTextDescription)
        {
            SaveAttributeWithDescription("PilotBarcode", barcodeTextDescription, _backend.GetObject(_objectId));
        }

        /// <summary>
        /// Both arguments are ignored; this method only raises BarcodeLabelsMoved.
        /// </summary>
        public void MoveBarcodeLabel(TextLabelList textLabelsDescription, string barcodeTextDescription)
        {
            BarcodeLabelsMoved?.Invoke(this, EventArgs.Empty);
        }

        internal bool UpdateTextLabels(INObject actualObject, IObjectChangeBuilder builder, string newDescription)
        {
            return UpdateFile(actualObject, builder, "PilotTextLabels", newDescription);
        }

        /// <summary>
        /// Returns null when the type has no text labels, which UpdateFile treats as a request to
        /// delete the file; otherwise the configured template is formatted with creation_time bound
        /// to the snapshot's local creation time.
        /// </summary>
        public string GetLabelsDescription(INObject actualObject)
        {
            string textLabelsDescription = null;
            var type = _backend.GetType(actualObject.TypeId);
            if (XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(type).HasTextLabels)
            {
                var creationTime = GetCreationTime(actualObject);
                var argumentsDictionary = new Dictionary<string, object> { ["creation_time"] = creationTime };
                textLabelsDescription = DictionaryStringFormatterEx.Format(XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(type).TextLabelsConfiguration, argumentsDictionary);
            }

            return textLabelsDescription;
        }

        internal bool UpdateBarcode(INObject actualObject, IObjectChangeBuilder builder, string newDescription)
        {
            return UpdateFile(actualObject, builder, "PilotBarcode", newDescription);
        }

        /// <summary>
        /// Returns null when the type has no barcode; otherwise the configured barcode is built
        /// around a document link made from the object id and the creation time in ticks.
        /// </summary>
        private string GetBarcodeDescription(INObject actualObject)
        {
            string barcodedDescription = null;
            var type = _backend.GetType(actualObject.TypeId);
            if (XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(type).HasBarcode)
            {
                var creationTime = GetCreationTime(actualObject);
                var link = _modifierHelper.GetDocumentLink(actualObject.Id, creationTime.Ticks);
                barcodedDescription = XpsWriter.GetBarcode(XpsLabelsConfigurationManager.GetXpsLabelsConfiguration(type).Barcode, link);
            }

            return barcodedDescription;
        }

        private DateTime GetCreationTime(INObject actualObject)
        {
            // ToLocalTime makes both the text labels and the barcode link depend on the time zone
            // of the running machine.
            return actualObject.ActualFileSnapshot.Created.ToLocalTime();
        }

        /// <summary>
        /// A null description means the file should not exist: the file is deleted if present
        /// (true) or left absent (false). Any other string, including an empty one, goes to
        /// AddOrChangeFile.
        /// </summary>
        private bool UpdateFile(INObject actualObject, IObjectChangeBuilder builder, string fileName, string newDescription)
        {
            if (newDescription == null)
            {
                // Matching is by exact, case-sensitive name, and the first match wins if several
                // files share the name.
                var pdfFile = actualObject.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.Equals(fileName));
                if (pdfFile == null)
                {
                    return false;
                }

                builder.DeleteFile(pdfFile.Id);
                return true;
            }

            return AddOrChangeFile(actualObject, builder, newDescription, fileName);
        }

        /// <summary>
        /// Returns false only when a file with this name exists and its MD5 matches the new
        /// content; a missing file is always added, and the method then returns true.
        /// </summary>
        private bool AddOrChangeFile(INObject actualObject, IObjectChangeBuilder builder, string description, string fileName)
        {
            var file = actualObject.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.Equals(fileName));
            var oldContentStream = _modifierHelper.GetStreamFromDescription(description);
            if (file == null)
            {
                var tempDocumentInfoFile = _modifierHelper.CreateDocumentInfoForNewFile(fileName, oldContentStream);
                builder.AddFile(tempDocumentInfoFile, _fileContext.GetFileStorage());
            }
            else
            {
                // For example, if the stored PilotBarcode file has the same MD5 as the new
                // description's stream, nothing is recorded in the builder and the caller sees no
                // change.
                if (file.Md5.Equals(FileHelper.ComputeMd5(oldContentStream)))
                {
                    return false;
                }

                var documentInfoFile = _modifierHelper.CreateDocumentInfo(fileName, oldContentStream, file);
                builder.AddOrReplaceFile(documentInfoFile, file.Id, _fileContext.GetFileStorage());
            }

            return true;
        }

        /// <summary>
        /// The attribute definition serves as the file name; Apply is skipped when AddOrChangeFile
        /// reports no change, so unchanged content produces no modification.
        /// </summary>
        private void SaveAttributeWithDescription(string attributeDefinition, string description, INObject actualObject)
        {
            var modifier = _modifierHelper.GetNewModifier(_projectionRepository);
            var builder = modifier.EditObject(actualObject.Id);
            var succeeded = AddOrChangeFile(actualObject, builder, description, attributeDefinition);
            if (succeeded)
            {
                modifier.Apply();
            }
        }
    }
}
