/*
 * Defines how an XPS stream is signed for a document object, with every collaborator passed in per
 * call. It also exposes the position signers a signer will add.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;

namespace Welletec.Pilot.Client.Xps.Signature
{
    public interface ISigner
    {
        void Sign(Stream stream, IBarcodeLabelsMerger barcodeLabelsMerger, IContextWrapper context,
            IDocumentObject currentObject, X509Certificate2 certificate, IModifierBackend backend,
            INFile currentFile, IContextThreadDispatcher dispatcher, IDocumentSigner documentSigner);

        /// <summary>
        /// Returns the position signers supplied at construction; an implementation may return an
        /// empty collection.
        /// </summary>
        IEnumerable<PositionSigner> OrgUnitsToAdd { get; }
    }
}
