/*
 * Gathers signature requests for a fixed set of document objects and records them, either through
 * the document signer or by editing the repository directly. ShowDialogAndAddSignatureRequests
 * first reloads every object. It gives up without showing the picker if any object that has files
 * is in the recycle bin or still awaiting synchronization. Otherwise it adds one request per
 * picked position and role to each object. AddSignatureRequestsForCurrentPersonAsync works on the
 * first object only. AttachSignatureToFile stores an imported signature as a file and binds it to
 * a request, all in one applied modification.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Signature
{
    public class PilotSignatureRequestManager : ISignatureRequestManager
    {
        /// <summary>
        /// Not readonly because UpdateCacheObjects replaces the list with freshly loaded wrappers.
        /// </summary>
        private IReadOnlyList<IDocumentObject> _objs;
        private readonly IContextWrapper _context;
        private readonly IOrganisationUnitDialogPicker _unitPicker;
        private readonly IDocumentSigner _documentSigner;
        private readonly IContextThreadDispatcher _dispatcher;
        
        public PilotSignatureRequestManager(IReadOnlyList<IDocumentObject> objs, IContextWrapper context, IOrganisationUnitDialogPicker unitPicker, IDocumentSigner documentSigner, IContextThreadDispatcher dispatcher)
        {
            _objs = objs;
            _context = context;
            _unitPicker = unitPicker;
            _documentSigner = documentSigner;
            _dispatcher = dispatcher;
        }

        public async Task ShowDialogAndAddSignatureRequests()
        {
            // Reloading first makes IsInRecycleBin and Files reflect the current repository state
            // rather than the state when the manager was built.
            UpdateCacheObjects();
            foreach (var obj in _objs)
            {
                // The pessimistic default means that, unless the lambda below assigns a value, the
                // object is treated as unsynchronized and the method stops.
                var syncState = SynchronizationState.AwaitingForSynchronization;
                var objCopy = obj;
                // The lambda assigns syncState, and the check below reads it after Invoke returns.
                _dispatcher.Invoke(() => 
                    syncState = _context.GetRepository().GetSynchronizationState(objCopy.Id));

                // Objects whose Files is null never block. One blocking object ends the whole
                // call, so no object gets a request.
                if ((obj.IsInRecycleBin || syncState == SynchronizationState.AwaitingForSynchronization) && obj.Files != null)
                    return;
            }

            // Only an explicit true result continues; false or null closes the flow silently.
            if (_unitPicker.ShowSignatureRequestViewPickerDialog(_context.GetRepository(),
                    out var result) == true)
            {
                // An empty selection adds nothing and creates no versions.
                if (!result.Any())
                    return;
                await AddSignatureRequestsAsync(result);
            }
        }

        public async Task<INSignatureRequest> AddSignatureRequestsForCurrentPersonAsync(string role,
            Guid signatureRequestId)
        {
            // First on an empty object list throws, so the caller must supply at least one object.
            var pos = _context.GetRepository().CurrentPerson().MainPosition();
            var signaturesRequests = await _documentSigner.AddSignatureRequestsAsync(_objs.First(),
                new[]
                {
                    new PositionSigner(pos, role, Guid.Empty, signatureRequestId)
                }
                , CreateVersion.OnInjection);
            // Only the first of the requests returned by the signer is handed back.
            return signaturesRequests.First();
        }

        public void AttachSignatureToFile(Guid objId, Guid fileId, ImportedSignature importedSignature)
        {
            var repo = _context.GetRepository();
            var modifier = new Modifier(repo.AsBackend());
            var fileStorage = new FileStorageProvider(_context.GetFileStorage());
            var objModifier = modifier.EditObject(objId);
            // First throws if fileId is not among the files of the object's actual snapshot.
            var file = _context.GetRepository().GetObject(objId).ActualFileSnapshot.Files
                .First(x => x.Id == fileId);
            using (var ms = new System.IO.MemoryStream(importedSignature.Signature))
            {
                // The signature file name is the target file name followed by the request id, e.g.
                // "plan.xps" with request R becomes "plan.xpsR.sig".
                var signFile = objModifier.AddFile(new DocumentInfo($"{file.Name}{importedSignature.RequestId}.sig", () => ms, DateTime.UtcNow,
                    DateTime.UtcNow, DateTime.UtcNow), fileStorage);
                var importedRequest = importedSignature.GetDSignatureRequest();
                // The imported request is stored with an empty role, position -1 and this
                // database's id instead of the values it carried.
                importedRequest.Role = string.Empty;
                importedRequest.PositionId = -1;
                importedRequest.DatabaseId = repo.GetDatabaseId();

                // Signs refers to the newly added signature file by its id as a string.
                importedRequest.Signs.Add(signFile.Id.ToString());

                objModifier.AddSignatureRequest(f => f.Id == fileId, importedRequest);
            }
            // The file and the request are applied together in one modification.
            modifier.Apply();
        }

        private async Task AddSignatureRequestsAsync(IReadOnlyList<(int, string)> requests)
        {
            // Each tuple is (position, role). The same signer list is reused for every object,
            // each awaited in turn, and each call uses CreateVersion.Always.
            var positionSigners = new List<PositionSigner>(requests.Select(x => new PositionSigner(x.Item1, x.Item2)));
            foreach (var obj in _objs)
                await _documentSigner.AddSignatureRequestsAsync(obj, positionSigners, CreateVersion.Always);
        }

        private void UpdateCacheObjects()
        {
            // Each object is re-read from the repository by id and wrapped again.
            _objs = _objs.Select(x => new DocumentObject(_context.GetRepository().GetObject(x.Id), true)).ToList();
        }
    }
}
