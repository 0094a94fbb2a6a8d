/*
 * Turns a container holding a document with attached signatures into a standalone document file
 * plus its signature list. The stream overload loads the container, rejects it with an error
 * dialog if it cannot be loaded or holds no supported document, then saves the content and
 * converts each signature. The DocumentInfo overload opens the container's stream, delegates to
 * the stream overload, and carries the container's metadata over to a new DocumentInfo for the
 * saved file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.DocumentImport
{
    static class AttachedSignatureDocument
    {
        public static bool TryUnpack(Stream container, string containerName, IDialogService dialogService,
            out string documentPath, out List<DocumentSignature> signatures)
        {
            documentPath = null;
            signatures = null;
            // Both failures, load failing or unsupported content, show the same error and leave
            // both out values null.
            if (!AttachedSignature.TryLoad(container, out var attachedSignature) || !attachedSignature.IsSupportedDocument)
            {
                dialogService.ShowError(Resources.AttachedSignatureHasNoPdfDocument);
                return false;
            }

            documentPath = attachedSignature.SaveContent(containerName);
            // Signatures are converted after the content is saved, so a save failure yields no
            // signature list.
            signatures = attachedSignature.Signatures.Select(DocumentSignature.FromDetached).ToList();
            return true;
        }

        public static DocumentInfo TryUnpack(DocumentInfo container, IDialogService dialogService)
        {
            string path;
            List<DocumentSignature> signatures;
            // The stream is disposed before the result is built; only the saved path and
            // signatures are used afterwards.
            using (var stream = container.GetStream())
            {
                if (!TryUnpack(stream, container.Name, dialogService, out path, out signatures))
                {
                    // Failure returns null rather than throwing, so callers must check the result.
                    return null;
                }
            }

            return new DocumentInfo(path, fullSourcePath: container.FullSourcePath, additionalFiles: container.AdditionalFiles)
            {
                AttachedSourceFiles = container.AttachedSourceFiles,
                Attributes = container.Attributes,
                TargetParentId = container.TargetParentId,
                Signatures = signatures,
                KeepContentUnchanged = true
            };
        }
    }
}
