/*
 * Keeps checksums and IDs from the previous snapshot of a displayed document's files, so that
 * GetUpdateMask can report which parts of the rendered view need refreshing. The constructor
 * records the starting state from the initial display file and file list. Each private check
 * compares new input with its stored value and, when they differ, stores the new value, so the
 * next call compares against it. The results are OR-ed into a single EUpdateFlag mask.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client
{
    public class XpsUpdateLogics
    {
        /// <summary>
        /// Last-seen checksums; each is replaced only when its check reports a change.
        /// </summary>
        private Md5 _displayFileMd5;
        private Md5 _textLabelsFileMd5;
        private Md5 _barcodeFileMd5;
        /// <summary>
        /// IDs of the digital signature files in the previous snapshot, kept in list order.
        /// </summary>
        private List<Guid> _signatures = new List<Guid>();
        private List<Md5> _annotationMd5List = new List<Md5>();
        private List<Md5> _chatsMd5List = new List<Md5>();
        /// <summary>
        /// Order matters here, because these lists are compared with SequenceEqual.
        /// </summary>
        private List<Md5> _graphicLayerElementsMd5List = new List<Md5>();
        private List<Md5> _graphicLayerElementsContentMd5List = new List<Md5>();
        /// <summary>
        /// While this is null, the signature check reports a change.
        /// </summary>
        private IEnumerable<INSignatureRequest> _requests;
        /// <summary>
        /// Null until the first AreAttributesUpdated call, which only records a baseline and
        /// reports no change.
        /// </summary>
        private List<string> _oldAttributes;

        /// <summary>
        /// displayFile may be null, which leaves the display checksum and requests unset. files is
        /// enumerated directly, so it must not be null.
        /// </summary>
        public XpsUpdateLogics(INFile displayFile, IReadOnlyCollection<INFile> files)
        {
            if (displayFile != null)
                _displayFileMd5 = displayFile.Md5;
            _requests = displayFile?.SignatureRequests;
            files.Where(f => FileExtensionHelper.IsGraphicLayerElementFile(f.Name))
                .ForEach(g => { _graphicLayerElementsMd5List.Add(g.Md5); });
            files.Where(f => FileExtensionHelper.IsGraphicLayerElementContentFile(f.Name))
                .ForEach(g => { _graphicLayerElementsContentMd5List.Add(g.Md5); });
            foreach (var sig in files.Where(file =>
                FileExtensionHelper.IsAnyDigitalSignatureFile(file, files)))
            {
                _signatures.Add(sig.Id);
            }
        }

        public EUpdateFlag GetUpdateMask(IReadOnlyCollection<INFile> files, INFile newDisplayedFile, IEnumerable<DValue> attributes)
        {
            // Returns before any check runs, so no stored state changes and other changes are
            // reported on a later call that has a file.
            if (newDisplayedFile == null)
                return EUpdateFlag.UpdateDisplay;

            // Every check runs without short-circuiting, so each one refreshes its own stored
            // state on every call.
            var mask = EUpdateFlag.UpdateNone;
            if (WasDisplayFileUpdated(newDisplayedFile))
                mask |= EUpdateFlag.UpdateDisplay;

            if (WasSignaturesUpdated(newDisplayedFile, files))
                mask |= EUpdateFlag.UpdateSignatures;

            if (WasChatUpdated(files))
                mask |= EUpdateFlag.UpdateAnnotaionChat;

            if (WasBarcodeUpdated(files))
                mask |= EUpdateFlag.UpdateBarcode;

            if (WasTextLabelsUpdated(files))
                mask |= EUpdateFlag.UpdateTextLabels;

            // Attribute changes share the text-label flag with the labels file.
            if (AreAttributesUpdated(attributes))
                mask |= EUpdateFlag.UpdateTextLabels;

            if (GraphicLayerElementsAdded(files))
                mask |= EUpdateFlag.UpdateGraphicLayer;

            return mask;
        }

        private bool GraphicLayerElementsAdded(IReadOnlyCollection<INFile> files)
        {
            // Any difference in content or order counts as a change, e.g. [a,b] followed by [b,a]
            // returns true. Both lists are replaced together.
            var newMd5List = new List<Md5>();
            var newContentMd5List = new List<Md5>();
            files.Where(f => FileExtensionHelper.IsGraphicLayerElementFile(f.Name)).ToList().ForEach((g) =>
            {
                newMd5List.Add(g.Md5);
            });
            files.Where(f => FileExtensionHelper.IsGraphicLayerElementContentFile(f.Name)).ToList().ForEach((g) =>
            {
                newContentMd5List.Add(g.Md5);
            });

            if (newMd5List.SequenceEqual(_graphicLayerElementsMd5List)
                && newContentMd5List.SequenceEqual(_graphicLayerElementsContentMd5List))
                return false;

            _graphicLayerElementsMd5List = newMd5List;
            _graphicLayerElementsContentMd5List = newContentMd5List;
            return true;
        }

        private bool WasDisplayFileUpdated(INFile newDisplayedFile)
        {
            var md5 = newDisplayedFile.Md5;
            if (md5.Equals(_displayFileMd5))
                return false;

            _displayFileMd5 = md5;
            return true;
        }

        private bool WasChatUpdated(IEnumerable<INFile>files)
        {
            var chats = new List<Md5>();

            if (Enumerable.SequenceEqual(chats, _chatsMd5List))
                return false;

            _chatsMd5List = chats;
            return true;
        }

        private bool WasSignaturesUpdated(INFile file, IReadOnlyCollection<INFile> files)
        {
            // Starts from the old list, so if the query throws, the finally block writes the
            // unchanged list back.
            var signatures = _signatures;
            try 
            {
                signatures = files.Where(f => FileExtensionHelper.IsAnyDigitalSignatureFile(f, files))
                .Select(g => g.Id).ToList();

                // Reports a change when no earlier requests were recorded, or when either the
                // request sequence or the signature ID sequence differs.
                return _requests == null 
                    || !Enumerable.SequenceEqual(file.SignatureRequests, _requests) 
                    || !Enumerable.SequenceEqual(signatures, _signatures);
            }
            finally
            {
                // Runs after the return expression is evaluated, so the comparison uses the old
                // values before they are overwritten.
                _signatures = signatures;
                _requests = file.SignatureRequests;
            }
        }

        private bool AreAttributesUpdated(IEnumerable<DValue> attributes)
        {
            var hasAttributes = false;

            // Null entries become empty strings, so a null entry matches a value whose ToString is
            // empty.
            var currentAttributes = attributes
                .Select(obj => obj != null ? obj.ToString() : string.Empty)
                .ToList();

            if (_oldAttributes != null)
                hasAttributes = !Enumerable.SequenceEqual(_oldAttributes, currentAttributes);
            _oldAttributes = currentAttributes;

            return hasAttributes;
        }

        private bool WasTextLabelsUpdated(IEnumerable<INFile> files)
        {
            // Only the first matching file counts. When none is present, the old checksum is kept,
            // so the same file reappearing is not reported.
            var textLabelsFile = files.FirstOrDefault(p => FileExtensionHelper.IsTextLabelsFile(p.Name));
            if (textLabelsFile == null)
                return false;

            var md5 = textLabelsFile.Md5;
            if (md5.Equals(_textLabelsFileMd5))
                return false;

            _textLabelsFileMd5 = md5;
            return true;
        }

        private bool WasBarcodeUpdated(IEnumerable<INFile> files)
        {
            // Follows the same rules as the text-label check: first match only, and absence is not
            // a change.
            var barcodeFile = files.FirstOrDefault(p => FileExtensionHelper.IsBarcodeFile(p.Name));
            if (barcodeFile == null)
                return false;

            var md5 = barcodeFile.Md5;
            if (md5.Equals(_barcodeFileMd5))
                return false;

            _barcodeFileMd5 = md5;
            return true;
        }
    }
}
