/*
 * Keeps edited text labels and barcode description in memory and writes them to a document object
 * when Apply is called. SaveLabels and SaveBarcode replace a pending value and raise
 * BarcodeLabelsChanged. MoveBarcodeLabel updates only the non-null values and raises
 * BarcodeLabelsMoved. Apply then writes each pending value as a file named "PilotTextLabels" or
 * "PilotBarcode" through an IObjectChangeBuilder. A file with that name is replaced; otherwise a
 * new one is added. A value that was never set leaves its file untouched.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.Client.Xps.Labels;
namespace Welletec.Pilot.Client.Xps.Barcode
{
    class PilotBarcodeLabelsEditModifier : IBarcodeLabelsModifier
    {
        private readonly IFileStorage _fileStorage;
        private readonly IDocumentObject _actualObject;
        private readonly IBarcodeLabelsModifierHelper _modifierHelper;

        public event EventHandler BarcodeLabelsChanged;
        public event EventHandler BarcodeLabelsMoved;
        /// <summary>
        /// Null means nothing is pending, and Apply skips the "PilotTextLabels" file.
        /// </summary>
        private TextLabelList _textLabelsDescription;
        private string _barcodeTextDescription;

        public PilotBarcodeLabelsEditModifier(
            IFileStorage fileStorage,
            IDocumentObject actualObject, IBarcodeLabelsModifierHelper modifierHelper)
        {
            _fileStorage = fileStorage;
            _actualObject = actualObject;
            _modifierHelper = modifierHelper;
        }

        /// <summary>
        /// This constructor leaves the storage, the object and the helper null, but Apply needs all
        /// three once a value is pending.
        /// </summary>
        public PilotBarcodeLabelsEditModifier()
        {
        }

        public void Update(string textLabelsDescription, string barcodeTextDescription)
        {
        }

        /// <summary>
        /// Passing null clears the pending labels, so Apply would then skip them.
        /// </summary>
        public void SaveLabels(TextLabelList textLabelList)
        {
            _textLabelsDescription = textLabelList;
            BarcodeLabelsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SaveBarcode(string barcodeTextDescription)
        {
            _barcodeTextDescription = barcodeTextDescription;
            BarcodeLabelsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike SaveLabels and SaveBarcode, null arguments keep the previous values, and
        /// BarcodeLabelsMoved is raised instead of BarcodeLabelsChanged.
        /// </summary>
        public void MoveBarcodeLabel(TextLabelList textLabelsDescription, string barcodeTextDescription)
        {
            if (textLabelsDescription != null)
                _textLabelsDescription = textLabelsDescription;
            if (barcodeTextDescription != null)
                _barcodeTextDescription = barcodeTextDescription;

            BarcodeLabelsMoved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises BarcodeLabelsMoved without changing any pending value.
        /// </summary>
        public void EditBarcodeLabels()
        {
            BarcodeLabelsMoved?.Invoke(this, EventArgs.Empty);
        }

        public void Apply(object builder)
        {
            // Any builder that is not an IObjectChangeBuilder, including null, makes Apply do
            // nothing.
            var changeBuilder = builder as IObjectChangeBuilder;
            if (changeBuilder == null)
                return;

            if (_textLabelsDescription != null)
            {
                SaveTextLabels(changeBuilder, "PilotTextLabels", _textLabelsDescription);
            }

            if (_barcodeTextDescription != null)
                SaveBarcodeLabels(changeBuilder, "PilotBarcode", _barcodeTextDescription);
        }

        private void SaveBarcodeLabels(IObjectChangeBuilder builder, string attributeDefinition, string description)
        {
            // The existing file is found by exact, case-sensitive name; if several share the name,
            // only the first one is replaced.
            var attribute = _actualObject.Files.FirstOrDefault(f => f.Name.Equals(attributeDefinition));

            var stream = _modifierHelper.GetStreamFromDescription(description);

            // A new file is added when none has this name; otherwise the existing file's Id is
            // passed so its content is replaced.
            if (attribute == null)
            {
                builder.AddFile(_modifierHelper.CreateDocumentInfoForNewFile(attributeDefinition, stream), _fileStorage);
            }
            else
            {
                var docInfo = _modifierHelper.CreateDocumentInfo(attributeDefinition, stream, attribute);
                builder.AddOrReplaceFile(docInfo, attribute.Id, _fileStorage);
            }
        }

        private void SaveTextLabels(IObjectChangeBuilder builder, string attributeDefinition, TextLabelList description)
        {
            // The label list is serialized to the same string form that the importers read, then
            // stored like the barcode description.
            SaveBarcodeLabels(builder, attributeDefinition, BarcodeLabelsDrawer.TextLabelListToString(description));
        }
    }
}
