/*
 * Builds signature requests for a document and writes them, together with a rebuilt document file,
 * through an object change builder. Both request paths start from a signature stream made by the
 * document context's strategy. The real path strips existing signatures and definitions from that
 * stream and always stores it as a new snapshot. The virtual path may create a snapshot, replace
 * the displayed file in place, or leave files untouched, and then adds each request marked as
 * additional. Snapshot creation also copies the remaining library files and comments into the new
 * version, and RemoveUnsignedSignatureRequests takes back additional requests nobody has signed
 * yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.XpsRender.Properties;
using OrganisationUtils = Welletec.Pilot.Core.OrganisationUtils;

namespace Welletec.Pilot.Client.Signature
{
    /// <summary>
    /// Keeps no state besides the four dependencies set in the constructor; each public method gets
    /// its change builders from the modifier it is given.
    /// </summary>
    internal class PilotSignatureRequest : ISignatureRequestBuilder
    {
        protected readonly IModifierBackend _backend;
        protected readonly IFileContext _context;
        protected readonly IContextThreadDispatcher _dispatcher;
        protected readonly IProjectionsRepository _repository;

        /// <summary>
        /// Every dependency is required; a null one makes the constructor throw
        /// ArgumentNullException.
        /// </summary>
        public PilotSignatureRequest(IModifierBackend backend, IFileContext context, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _backend = backend ?? throw new ArgumentNullException("backend");
            _context = context ?? throw new ArgumentNullException("context");
            _repository = repository ?? throw new ArgumentNullException("repository");
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public IEnumerable<INSignatureRequest> BuildRealRequests(IModifierBase modifier,
            XpsRender.Tools.DocumentContext context,
            IDocumentObject currentObject,
            INFile currentFile,
            IEnumerable<PositionSigner> addedOrgUnits,
            List<INFile> injectedFiles)
        {
            var organisationUnits = _backend.GetOrganisationUnits();
            // Each added org unit yields one request with a fresh spot id; ToList runs the
            // projection once, so the ids written to the database are the same ones returned
            // below.
            var requests = addedOrgUnits.Select(o =>
            {
                return new DSignatureRequest
                {
                    Id = SignatureUtils.NewSpotId(),
                    DatabaseId = _backend.GetDatabaseId(),
                    PositionId = o.PositionId,
                    Role = o.Role,
                    RequestedSigner = OrganisationUtils.GetTitle(_backend.GetOrganisationUnit(o.PositionId), _backend.GetPersonOnPosition(o.PositionId)),
                    ObjectId = o.RelatedTaskId
                };
            }).ToList();

            // Order matters here: the stream is cleaned first, then stored as a new version
            // carrying the requests, and only after that registered.
            var stream = ClearDocumentStream(context, currentObject.DObject);
            AddSignatureRequestToDataBase(stream, currentObject, currentFile, requests, modifier, injectedFiles);
            stream.Register();

            return requests.ToList();
        }

        /// <summary>
        /// Removes all digital signatures and signature definitions from current document
        /// and gets a new document with the only removing for any future operations.
        /// </summary>
        /// <returns>The new document without definitions and digital signatures.</returns>
        private RegistrableStream ClearDocumentStream(XpsRender.Tools.DocumentContext context, INObject currentObject)
        {
            // Existing signatures and definitions are loaded into the default stream first, so the
            // merge can be checked before they are stripped out again.
            var stream = context.Strategy.CreateDefaultSignatureStream(context);
            var signatureImporter = new PilotSignatureImporter();
            signatureImporter.DownloadSignaturesAndDefinitions(currentObject, _context.GetFileLoadOperationFactory());
            XpsSignatureHelper.AddDefinitions(signatureImporter.GetDefinitions(), stream);
            var result = XpsSignatureHelper.MergeDigitalSignatures(signatureImporter.GetSignatures(), stream);
            // A failed merge aborts the whole request build, with the merge result appended to the
            // message, before anything is removed from the stream.
            if (!SignatureUtils.IsResultOk(result))
            {
                throw new SignatureException(Client.Properties.Resources.IncorrectDefinitionDigitalSignaturesMessage + ". Error: " + result);
            }
            XpsSignatureHelper.RemoveSignaturesAndDefinitions(stream);
            XpsSignatureHelper.PrepareForSignatureDefinitions(stream);
            return stream;
        }

        public IEnumerable<INSignatureRequest> BuildVirtualRequests(IModifierBase modifier,
            Guid documentId,
            IModifierBackend backend,
            IReadOnlyList<PositionSigner> signers,
            XpsRender.Tools.DocumentContext documentContext,
            IReadOnlyList<INFile> injectedFiles,
            CreateVersion createVersion,
            string fileName)
        {
            var currentObject = backend.GetDocumentObject(documentId);
            var requests = new List<INSignatureRequest>();
            // With no signers nothing is built or registered, and an empty list comes back.
            if (!signers.Any())
                return requests;
            var stream = documentContext.Strategy.CreateDefaultSignatureStream(documentContext);
            stream.Register();

            var backendDbId = _backend.GetDatabaseId();

            var currentFile = currentObject.Files.GetDisplayedFile();
            // A document without a displayed file also yields an empty list, although the stream
            // has already been registered by this point.
            if (currentFile == null)
                return requests;

            var builder = modifier.EditObject(currentObject.Id);

            // Always makes a new snapshot. Otherwise files change only when some are injected:
            // OnInjection makes a snapshot with the injection reason, and any other setting
            // overwrites the displayed file in place. With no injected files and no Always, the
            // document file stays as is and only requests are added.
            if (createVersion == CreateVersion.Always)
            {
                string reason = "<" + Welletec.Pilot.XpsRender.Properties.Resources.WasCreatedNewSignatureRequests + ">";
                CreateDocumentVersion(stream, currentFile, builder, injectedFiles.ToList(), currentObject.DObject, reason);
            }
            else if (injectedFiles.Any())
            {
                if (createVersion == CreateVersion.OnInjection)
                {
                    string reason = "<" + Resources.WasInjectedTextLabelsOrBarcode + ">";
                    CreateDocumentVersion(stream, currentFile, builder, injectedFiles.ToList(), currentObject.DObject, reason);
                }
                else
                {
                    ReplaceDocumentVersion(stream, currentFile, builder, injectedFiles.ToList());
                }
            }

            foreach (var signer in signers)
            {
                // Organisation units are reloaded for every signer.
                var organisationUnits = _backend.GetOrganisationUnits();
                var organisationUnit = _backend.GetOrganisationUnit(signer.PositionId);
                var person = _backend.GetMainPersonOnPosition(signer.PositionId);
                var title = OrganisationUtils.GetTitle(organisationUnit, person);

                // Unlike the real path, the id comes from the signer rather than a new spot id,
                // and the title uses the main person on the position. IsAdditional marks the
                // request so RemoveUnsignedSignatureRequests can find it later.
                var requestObj = new DSignatureRequest
                {
                    Id = signer.SignatureRequestId,
                    DatabaseId = backendDbId,
                    PositionId = signer.PositionId,
                    Role = signer.Role,
                    RequestedSigner = title,
                    IsAdditional = true,
                    ObjectId = signer.RelatedTaskId,
                };

                requests.Add(requestObj);

                // The request is attached to files whose name equals fileName.
                builder.AddSignatureRequest(p => p.Name == fileName, requestObj);
            }

            return requests;
        }

        public void RemoveUnsignedSignatureRequests(IModifierBase modifier, IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documents)
        {
            foreach (var item in documents)
            {
                var builder = modifier.EditObject(item.Key.Id);

                foreach (var signer in item.Value)
                {
                    int count;

                    // Searches all files (p => true) and removes only requests with no signs that
                    // are marked additional, sit on the signer's position, and are either tied to
                    // no task or to the signer's task. For example, with position 7 and task T, an
                    // unsigned additional request on position 7 with an empty ObjectId or ObjectId
                    // T is removed. One tied to another task, or already signed, stays. The
                    // removed count is not used.
                    builder.RemoveSignatureRequest(p => true,
                        s => !s.Signs.Any() && s.IsAdditional && s.PositionId == signer.PositionId && (s.ObjectId == Guid.Empty || s.ObjectId == signer.RelatedTaskId),
                        out count);
                }
            }
        }

        private void AddSignatureRequestToDataBase(Stream stream, IDocumentObject selectedObject, INFile file, 
            IEnumerable<DSignatureRequest> signatureRequests, IModifierBase modifier, List<INFile> injectedFiles)
        {
            var builder = modifier.EditObject(selectedObject.Id);

            string reason = "<" + Welletec.Pilot.XpsRender.Properties.Resources.WasCreatedNewSignatureRequests + ">";
            // The real path always stores the cleaned stream as a new snapshot, then sets the
            // requests on the file named like the displayed file.
            CreateDocumentVersion(stream, file, builder, injectedFiles, selectedObject.DObject, reason);

            builder.SetSignatureRequests(f => f.Name == file.Name, signatureRequests);
        }

        public void CreateCleanedDocumentVersion(IDocumentObject documentObject, IModifierBase modifier, List<INFile> currentFiles, DateTime versionDate)
        {
            var builder = modifier.EditObject(documentObject.Id);
            string reason = "<" + Welletec.Pilot.XpsRender.Properties.Resources.WasCreatedNewSignatureRequests + ">";
            // Makes a snapshot of the given files' DTOs actual at versionDate, using the same
            // reason text as a new signature request version.
            builder.MakeSnapshotActual(reason, currentFiles.Select(x => x.Dto), versionDate);
        }

        private INFile CreateDocumentVersion(Stream stream, INFile file, IObjectChangeBuilder builder, List<INFile> injectedFiles, INObject document, string reason)
        {
            // The stream is handed over through a delegate, and all three timestamps are set to
            // the current UTC time, so the rewritten file is dated as new.
            var documentInfo = new DocumentInfo(file.Name, () => stream, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
            var newFile = builder.CreateSnapshot(reason)
                .AddFile(documentInfo, _context.GetFileStorage());

            foreach (var injectedFile in injectedFiles)
            {
                // Each injected file is linked to the XPS-like files of the change.
                builder.AddInjectedFile(f => f.Name.IsXpsAlike(), injectedFile.Id);
            }
            
            // Injected files are left out of the copy below because they were linked above. The
            // exception is one named PilotTextLabels, which is copied along with the rest.
            var ignoreIds = injectedFiles.Where(x => x.Name != "PilotTextLabels").Select(x => x.Id).ToList();
            //Копировать все файлы кроме тех, что инжектим, тех кто уже подписан и самого документа
            foreach (var libFileToCopy in document.ActualFileSnapshot.Files
                    .Where(x => !ignoreIds.Contains(x.Id) && x.Id != file.Id && !x.IsAnyDigitalSignatureFile(document.ActualFileSnapshot.Files)))
            {
                builder.AddExistingFile(libFileToCopy.Dto.Clone());
            }
            //копируем комментарии
            var commentCopyHandler = new AnnotationCopyHandler(document.ActualFileSnapshot.Created, _repository, document, new AccessChecker(_repository, _dispatcher, _repository.GetObject(document.Id)), _dispatcher);
            commentCopyHandler.Copy(builder.Change.New.ActualFileSnapshot.Created);
            return newFile;
        }

        private void ReplaceDocumentVersion(Stream stream, INFile file, IObjectChangeBuilder builder, List<INFile> injectedFiles)
        {
            // Keeps the displayed file's original timestamps and replaces it by id without a new
            // snapshot, so library files and comments are neither copied nor moved.
            var documentInfo = new DocumentInfo(file.Name, () => stream, file.Created, file.Accessed, file.Modified);
            builder.AddOrReplaceFile(documentInfo, file.Id, _context.GetFileStorage());

            foreach (var injectedFile in injectedFiles)
            {
                builder.AddInjectedFile(f => f.Name.IsXpsAlike(), injectedFile.Id);
            }
        }
    }
}
