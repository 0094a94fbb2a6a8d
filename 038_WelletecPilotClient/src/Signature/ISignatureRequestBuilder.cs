/*
 * Internal builder that produces virtual signature requests for a document from positioned
 * signers, removes unsigned requests per document, and creates a cleaned document version.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Signature
{
    interface ISignatureRequestBuilder
    {
        /// <summary>
        /// createVersion is a CreateVersion value, choosing among Never, OnInjection and Always.
        /// </summary>
        IEnumerable<INSignatureRequest> BuildVirtualRequests(
            IModifierBase modifier,
            Guid documentId,
            IModifierBackend backend,
            IReadOnlyList<PositionSigner> signers,
            DocumentContext documentContext,
            IReadOnlyList<INFile> injectedFiles,
            CreateVersion createVersion,
            string fileName);
        void RemoveUnsignedSignatureRequests(IModifierBase modifier, IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documents);

        /// <summary>
        /// currentFiles is passed as a mutable List, and the version date is supplied by the
        /// caller.
        /// </summary>
        void CreateCleanedDocumentVersion(IDocumentObject documentObject, IModifierBase modifier, List<INFile> currentFiles, DateTime versionDate);
    }
}
