/*
 * Signs a document's XPS file and records the results. Both public methods use the same Sign step:
 * load the XPS file, put the stored signature definitions and signatures back into it, sign every
 * unsigned request the given positions allow, and return only the new signatures. The synchronous
 * path hands them to the signature exporter; the async path writes each one into the caller's
 * modifier as a new file linked to its request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Client.Automation;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Signs a document's XPS file with a certificate for its unsigned signature requests of the
    /// given positions, and stores each new signature as the client does: a "PilotDigitalSignature"
    /// file set as the sign of its request.
    /// </summary>
    public class XpsDigitalSigner : IXpsDigitalSigner
    {
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;

        public XpsDigitalSigner(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
        }

        public void SignDocumentWithCertificate(Guid documentId, IEnumerable<int> positionIds, X509Certificate2 certificate)
        {
            // Sign blocks, so this call holds the caller's thread until signing ends.
            var document = _context.GetRepository().AsBackend().GetDocumentObject(documentId);
            var signatures = Sign(document, positionIds, certificate);
            new PilotSignatureExporter(_context, document, _dispatcher).OnSigningCompleted(false, signatures);
        }

        /// <summary>
        /// The signature files and signs go into the given modifier; the caller applies it.
        /// </summary>
        public async Task SignDocumentWithCertificateAsync(IDataObject document, IEnumerable<int> positionIds, X509Certificate2 certificate, IObjectModifier modifier)
        {
            var documentObject = _context.GetRepository().AsBackend().GetDocumentObject(document.Id);
            // Sign runs on the thread pool because it blocks on the file load.
            var signatures = await Task.Run(() => Sign(documentObject, positionIds, certificate));
            var builder = modifier.Edit(document);
            foreach (var signature in signatures)
            {
                // One UtcNow value is passed for all three times of the new file.
                var dt = DateTime.UtcNow;
                builder.AddFile("PilotDigitalSignature", DigitalSignatureSerializer.Serialize(signature), dt, dt, dt, out var fileId);
                // On the XPS files' signatures, the new file's id becomes the sign of the request
                // whose spot this signature fills.
                builder.SetSignatures(f => f.Name.IsXpsAlike()).SetSign(signature.SpotId, fileId.ToString());
            }
        }

        /// <summary>
        /// Blocks while the files load. The stored definitions and signatures are put into the
        /// document first, as the client's signing does, so the new signatures join them.
        /// </summary>
        private List<DigitalSignature> Sign(IDocumentObject document, IEnumerable<int> positionIds, X509Certificate2 certificate)
        {
            var repository = _context.GetRepository();
            var backend = repository.AsBackend();
            // The load is awaited synchronously, which makes the whole Sign call blocking.
            var loaded = new FileLoadOperationTask(_context.GetFileLoadOperationFactory(), _context)
                .LoadAsync(document.GetXpsFile(), new Progress<FileOperationProgressEventArgs>()).GetAwaiter().GetResult();

            using (var context = new DocumentContext(loaded.GetStream(), new XpsDocumentStrategy()))
            {
                var importer = new PilotSignatureImporter();
                importer.DownloadSignaturesAndDefinitions(document.DObject, _context.GetFileLoadOperationFactory());

                var stream = context.Strategy.CreateDefaultSignatureStream(context);
                // Definitions go in before the stored signatures are merged, and the stream is
                // registered even when the merge fails, before the check below throws.
                XpsSignatureHelper.AddDefinitions(importer.GetDefinitions(), stream);
                var merged = XpsSignatureHelper.MergeDigitalSignatures(importer.GetSignatures(), stream);
                stream.Register();
                if (!SignatureUtils.IsResultOk(merged))
                    throw new SignatureException($"{Client.Properties.Resources.IncorrectDefinitionDigitalSignaturesMessage}. Error: {merged}");

                var proxy = new PilotSignatureProxy(document, backend, _context.GetSettingsProvider(), repository, _context.GetFileStorage());
                // A request qualifies only when it has no sign yet and the proxy allows one of the
                // given positions to sign it.
                var requests = document.Files.SelectMany(f => f.SignatureRequests)
                    .Where(r => !r.Signs.Any() && proxy.CanSign(r.Id, positionIds))
                    .Select(r => new SignatureDisplayParams(r.Id, CadesType.Unknown, false))
                    .ToList();

                // Only the sign ids produced in this run are kept for the filter below.
                var signed = new XpsSignatureSettings(proxy).SignAs(requests, context, certificate, false).Select(s => s.SignId).ToList();
                // The export reads every signature in the document, including the merged older
                // ones, so the filter keeps just the new ones; ToList runs before the using block
                // disposes the context.
                return new DigitalSignatureExporter().ExportFromXps(context.GetStream(DocumentUsageArea.Signatures))
                    .Where(s => signed.Contains(s.SpotId)).ToList();
            }
        }
    }
}
