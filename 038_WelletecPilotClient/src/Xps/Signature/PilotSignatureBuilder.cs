/*
 * Builds the list of signature entries shown for one document object and re-verifies its
 * signatures in the background. CreateContextForSigning runs a single task that downloads
 * signatures and definitions, merges them into a new signature stream, reads embedded signatures,
 * adds entries for SDK-signed requests and placeholders for unsigned ones, then passes the list to
 * the loaded listener or the error to the exception listener. Load queues verification runs that
 * execute one after another; each run refreshes the object's files, downloads only signature files
 * it has not seen, merges them and verifies. Dispose cancels both paths through their own
 * cancellation sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using ISignatureBuilder = Welletec.Pilot.XpsRender.Signatures.ISignatureBuilder;

namespace Welletec.Pilot.Client.Xps.Signature
{
   public class PilotSignatureBuilder : ISignatureBuilder, IDisposable
   {
      private readonly IContext _context;
      private readonly IXpsSignatureManager _xpsSignatureManager;
      private readonly ISignaturesLoadedListener _signaturesLoadedListener;
      private readonly IPilotSignatureImporter _signatureImporter;
      private readonly IExceptionListener _exceptionInvoker;
      private readonly ISignatureProxy _proxy;
      private readonly IDocumentCryptoProvider _documentCryptoProvider;
      private readonly ICryptoProviderManager _cryptoProvidersManager;
      private readonly IDataObjectProvider _dataObjectProvider;
      private readonly IContextThreadDispatcher _dispatcher;

      /// <summary>
      /// Checked between the steps of the CreateContextForSigning task and given to the task and
      /// both continuations; only Dispose cancels it.
      /// </summary>
      private readonly CancellationTokenSource _createContextForSigningCanceltaionSource = new CancellationTokenSource();
      /// <summary>
      /// Token for queued Load tasks and for signature verification; only Dispose cancels it.
      /// </summary>
      private readonly CancellationTokenSource _loadNewSignaturesCanceltaionSource = new CancellationTokenSource();
      /// <summary>
      /// The head of the queue is the Load task that is running; ReadSignaturesAsync removes it in
      /// its finally block and starts the next one. Every access locks the queue itself.
      /// </summary>
      private readonly Queue<Task> _backgroundTasks = new Queue<Task>();
      /// <summary>
      /// Signature files already handed to the importer by earlier Load runs, compared with
      /// Contains in GetNewSignatures so a file seen before is not downloaded again.
      /// </summary>
      private readonly List<INFile> _loadedSignatureFiles = new List<INFile>();

      public int FullCount { get; private set; }
      public int LoadedCount { get; private set; }
      private readonly IDocumentObject _currentObject;

      public Guid DocumentId => _currentObject.Id;

      public PilotSignatureBuilder(IDocumentObject obj, IContext ctx,
         IXpsSignatureManager manager, ISignaturesLoadedListener loadedListener, IPilotSignatureImporter importer,
         IExceptionListener exceptionListener, ISignatureProxy proxy, IDocumentCryptoProvider documentCryptoProvider,
         ICryptoProviderManager cryptoProvidersManager, IDataObjectProvider dataObjectProvider, IContextThreadDispatcher dispatcher)
      {
         _currentObject = obj;
         _context = ctx;
         _xpsSignatureManager = manager;
         _signaturesLoadedListener = loadedListener;
         _signatureImporter = importer;
         _exceptionInvoker = exceptionListener;
         _proxy = proxy;
         _documentCryptoProvider = documentCryptoProvider;
         _cryptoProvidersManager = cryptoProvidersManager;
         _dataObjectProvider = dataObjectProvider;
         _dispatcher = dispatcher;
         InvalidateCounters(obj);
      }

      private void InvalidateCounters(IDocumentObject obj)
      {
         // Both counters get the same value: the number of signature requests across all files
         // that have at least one sign, e.g. requests signed, unsigned and signed give 2.
         LoadedCount = FullCount = obj.Files.SelectMany(x => x.SignatureRequests).Count(x => x.Signs.Any());
      }

      public void Dispose()
      {
         // Tasks already running stop at their next cancellation check, and continuations that
         // have not started are skipped.
         _createContextForSigningCanceltaionSource.Cancel();
         _loadNewSignaturesCanceltaionSource.Cancel();
      }

      public void CreateContextForSigning(DocumentContext context)
      {
         // A null result means the task was cancelled or the signatures stream already existed,
         // and then nothing is reported.
         var task = new TaskFactory<List<SignatureDisplayParams>>().StartNew(() =>
         {
            if (_createContextForSigningCanceltaionSource.IsCancellationRequested) return null;

            // The download runs even when the signatures stream already exists, in which case the
            // task stops right after it.
            _signatureImporter.DownloadSignaturesAndDefinitions(_currentObject.DObject, _context.GetFileLoadOperationFactory());

            if (context.StreamExists(DocumentUsageArea.Signatures)) return null;

            if (_createContextForSigningCanceltaionSource.IsCancellationRequested) return null;

            // Definitions go into the new stream first, then signatures are merged into it, and
            // the merge result is checked before the stream is registered.
            var stream = context.Strategy.CreateDefaultSignatureStream(context);
            XpsSignatureHelper.AddDefinitions(_signatureImporter.GetDefinitions(), stream);

            if (_createContextForSigningCanceltaionSource.IsCancellationRequested) return null;

            var result = XpsSignatureHelper.MergeDigitalSignatures(_signatureImporter.GetSignatures(), stream);
            if (_createContextForSigningCanceltaionSource.IsCancellationRequested) return null;

            // Throwing faults the task, so the error reaches the OnlyOnFaulted continuation
            // instead of the loaded listener.
            if (!SignatureUtils.IsResultOk(result))
               throw new SignatureException(Resources.IncorrectDefinitionDigitalSignaturesMessage + ". Error: " + result);

            stream.Register();

            if (_createContextForSigningCanceltaionSource.IsCancellationRequested) return null;

            var infos = new List<SignatureDisplayParams>();

            // Embedded signatures are read from the stream, opened as a read-only package, only
            // when the strategy supports them.
            if (context.Strategy.SupportsEmbeddedSignatures)
            {
               using (var package = Package.Open(stream, FileMode.Open, FileAccess.Read))
               {
                  infos.AddRange(_xpsSignatureManager.Read(package));
               }
            }

            // Only additional requests that already carry a sign can produce SDK entries.
            var requestList = _signatureImporter.GetAdditionalRequests().Where(d => d.Signs.Any()).ToList();

            var dataObject = _dataObjectProvider.GetDataObject();

            // With a document crypto provider, an entry is made only when the provider knows the
            // signature; otherwise a provider is chosen per request by its public key OID.
            if (_documentCryptoProvider != null)
            {
               foreach (var item in requestList)
               {
                  var (fileSnapsot, request) = FindSignature(dataObject, item.Id);
                  // The first sign of a request is a file id, used by IsSdkSignature to find the
                  // signature file.
                  if (request != null && IsSdkSignature(dataObject, request.Signs.First()) && _documentCryptoProvider.IsKnownSignature(dataObject, fileSnapsot, request))
                     CreateSdkSdp(dataObject, item, infos, _documentCryptoProvider);
               }
            }
            else
            {
               foreach (var item in requestList)
               {
                  var request = FindSignature(dataObject, item.Id).Item2;
                  if (request != null && IsSdkSignature(dataObject, request.Signs.First()))
                  {
                     var cryptoProvider = GetCryptoProvider(request.PublicKeyOid);
                     CreateSdkSdp(dataObject, item, infos, cryptoProvider);
                  }
               }
            }

            // Entries that match a signed additional request and have no role take the request's
            // role and are marked as additional.
            foreach (var signatureDisplayParam in infos)
            {
               var signature =
                  requestList.FirstOrDefault(d => d.Id == signatureDisplayParam.SignId);

               if (signature != null && string.IsNullOrEmpty(signatureDisplayParam.Role))
               {
                  signatureDisplayParam.Role = signature.Role;
                  signatureDisplayParam.IsAdditional = true;
               }
            }

            // sdp-заглушки для всех requests без подписей
            foreach (var item in _signatureImporter.GetAdditionalRequests().Where(d => !d.Signs.Any()))
            {
               // A placeholder is added only when no entry with the request's id exists yet.
               var sdp = infos.FirstOrDefault(s => s.SignId == item.Id);
               if (sdp == null)
               {
                  var def = Client.Signature.NSignatureExtensions.ToXpsSignatureDefinition(item);
                  // Placeholder for an unsigned request: status unknown, not checking, signer data
                  // from the proxy, and UserId -1 when PositionId is -1.
                  infos.Add(new SignatureDisplayParams(item.Id, CadesType.Unknown, false)
                  {
                     ObsoleteCertificate = null,
                     SignerName = _proxy.GetPersonTitleForDefinition(def),
                     RequestedSigner = item.RequestedSigner,
                     SignerId = _proxy.GetSignerId(def.SpotId.GetValueOrDefault()),
                     CanUserSign = _proxy.CanSign(def.SpotId),
                     IsSigned = false,
                     IsValid = SignatureCheckResult.UnknownSignatureStatus,
                     IsChecking = false,
                     Role = item.Role,
                     IsAdditional = true,
                     UserId = item.PositionId != -1 ? _proxy.GetPersonOnPosition(item.PositionId) : -1,
                     ObjectId = item.ObjectId,
                     SpotId = def.SpotId
                  });
               }
            }

            return infos;
         }, _createContextForSigningCanceltaionSource.Token);


         // Both continuations use the same token, so after Dispose neither runs; this one fires
         // only when the task completed with a non-null list.
         task.ContinueWith(p =>
         {
            if (p.Result != null)
            {
               _signaturesLoadedListener.OnSignaturesLoaded(p.Result);
            }
         }, _createContextForSigningCanceltaionSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current);

         task.ContinueWith(exception =>
         {
            if (exception.Exception != null)
            {
               // The task's exception wraps the thrown one, so its InnerException is what gets
               // reported.
               _exceptionInvoker.HandleError(exception.Exception.InnerException);
            }
         }, _createContextForSigningCanceltaionSource.Token, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Current);
      }

      /// <summary>
      /// Builds a signed SDK entry that starts in the checking state with unknown status and
      /// carries the given validator.
      /// </summary>
      private void CreateSdkSdp(IDataObject dataObject, DSignatureRequest signatureRequest, List<SignatureDisplayParams> res, ISignatureValidator documentCryptoProvider = null)
      {
         var sdp = new SignatureDisplayParams(signatureRequest.Id, signatureRequest.LastSignCadesType, signatureRequest.IsAdvancementRequired)
         {
            SignatureRequest = signatureRequest,
            ObsoleteCertificate = null,
            SignerName = _proxy.GetPersonTitleForDefinition(signatureRequest),
            RequestedSigner = signatureRequest.RequestedSigner,
            SignerId = null,
            CanUserSign = false,
            IsSigned = true,
            IsValid = SignatureCheckResult.UnknownSignatureStatus,
            IsChecking = true,
            Role = signatureRequest.Role,
            IsAdditional = true,
            UserId = signatureRequest.PositionId,
            IsSdk = true,
            CryptoProvider = documentCryptoProvider
         };

         // An existing entry with the same id, such as one read from the embedded package, is
         // overwritten through Assign instead of being duplicated.
         var item = res.FirstOrDefault(x => x.SignId == signatureRequest.Id);
         if (item != null)
         {
            item.Assign(sdp);
         }
         else
         {
            res.Add(sdp);
         }
      }

      /// <summary>
      /// Nothing is queued when there is no repository or no object.
      /// </summary>
      public void Load(DocumentContext documentContext, HashSet<Guid> skipChecking, ISignatureCheсkedListener signatureCheсkedListener)
      {
         if (_context?.GetRepository() == null || _currentObject == null)
            return;

         var task = new Task(() => { ReadSignaturesAsync(documentContext, _currentObject, skipChecking, signatureCheсkedListener); }, _loadNewSignaturesCanceltaionSource.Token);

         lock (_backgroundTasks)
         {
            _backgroundTasks.Enqueue(task);

            // The task starts at once only when the queue was empty before; otherwise the running
            // task's finally block starts it later.
            if (_backgroundTasks.Count == 1)
               task.Start();
         }
      }

      bool IsSdkSignature(IDataObject dataObject, string sign)
      {
         var file = FindSignatureFile(dataObject, sign);
         // A sign counts as SDK when its file exists and is not named "PilotDigitalSignature"; a
         // sign with no matching file gives false.
         return file != null && file.Name != "PilotDigitalSignature";
      }

      (IFilesSnapshot, ISignatureRequest) FindSignature(IDataObject dataObject, Guid signatureDefinitionId)
      {
         foreach (var filesSnapshot in dataObject.AllFileSnapshots())
         {
            // The first snapshot, in AllFileSnapshots order, that holds a request with this id
            // wins; (null, null) when none does.
            var sig = filesSnapshot.Files.SelectMany(x => x.SignatureRequests).FirstOrDefault(x => x.Id == signatureDefinitionId);
            if (sig != null)
               return (filesSnapshot, sig);
         }
         return (null, null);
      }

      IFile FindSignatureFile(IDataObject dataObject, string sign)
      {
         // Guid.Parse throws FormatException when the sign is not a GUID.
         var fileId = Guid.Parse(sign);
         return dataObject.AllFileSnapshots().SelectMany(x => x.Files).FirstOrDefault(x => x.Id == fileId);
      }

      private ISignatureValidator GetCryptoProvider(string oid)
      {
         // The result of GetCryptoProvider2 is preferred; GetCryptoProvider is asked only when it
         // returns null.
         var cryptoProvider2 = _cryptoProvidersManager.GetCryptoProvider2(oid);
         if (cryptoProvider2 != null) return cryptoProvider2;

         return _cryptoProvidersManager.GetCryptoProvider(oid);
      }

      private void ReadSignaturesAsync(DocumentContext documentContext, IDocumentObject storageObject, HashSet<Guid> skipChecking,
         ISignatureCheсkedListener signatureCheсkedListener)
      {
         try
         {
            if (_loadNewSignaturesCanceltaionSource.Token.IsCancellationRequested)
               return;

            // New signatures are merged into this memory stream built from the Original area
            // stream, not into documentContext's streams.
            using (var memoryStream = IoUtils.CreateMemoryStream(documentContext.GetStream(DocumentUsageArea.Original)))
            {
               // Files are refreshed before recounting so the counters reflect the repository's
               // actual snapshot.
               UpdateObject(storageObject);
               InvalidateCounters(storageObject);

               var signatures = storageObject.Files.Where(f => f.IsEmbeddedXpsDigitalSignatureFile());

               var newSignatures = GetNewSignatures(signatures);
               _signatureImporter.DownloadNewSignatures(newSignatures, _context.GetFileLoadOperationFactory());

               // A cancelled import ends the run early; the finally block still advances the
               // queue.
               if (_signatureImporter.IsCanceled)
                  return;

               XpsSignatureHelper.AddDefinitions(_signatureImporter.GetDefinitions(), memoryStream);

               var result = XpsSignatureHelper.MergeDigitalSignatures(_signatureImporter.GetNewSignatures(newSignatures), memoryStream);
               if (!SignatureUtils.IsResultOk(result))
                  throw new SignatureException(Resources.IncorrectDefinitionDigitalSignaturesMessage + ". Error: " + result);

               // A separate context over the merged stream, with the same strategy, gets its own
               // default signature stream registered before verification.
               using (var workingDocumentContext = new DocumentContext(memoryStream, documentContext.Strategy))
               {
                  workingDocumentContext.Strategy.CreateDefaultSignatureStream(workingDocumentContext).Register();
                  XpsSignatureHelper.VerifySignatures(workingDocumentContext, _loadNewSignaturesCanceltaionSource.Token, signatureCheсkedListener,
                     _signatureImporter.GetAdditionalRequests(), skipChecking);
               }
            }
         }
         catch (Exception ex)
         {
            // Errors are reported and not rethrown, so the finally block always moves the queue
            // on.
            _exceptionInvoker.HandleError(ex);
         }
         finally
         {
            lock (_backgroundTasks)
            {
               // The count check keeps Dequeue from throwing on an empty queue.
               if (_backgroundTasks.Count != 0)
               {
                  _backgroundTasks.Dequeue();

                  if (_backgroundTasks.Count > 0)
                     _backgroundTasks.Peek().Start();
               }
            }
         }
      }

      private List<INFile> GetNewSignatures(IEnumerable<INFile> signaturesOnServer)
      {
         // On the first run every server file counts as new and is remembered.
         if (!_loadedSignatureFiles.Any())
         {
            _loadedSignatureFiles.AddRange(signaturesOnServer);
            return signaturesOnServer.ToList();
         }

         // Later runs take only unseen files, e.g. remembered {A, B} and server {A, B, C} give
         // [C], which is then remembered too.
         var newSignatures = signaturesOnServer.Where(s => !_loadedSignatureFiles.Contains(s)).ToList();
         _loadedSignatureFiles.AddRange(newSignatures);

         return newSignatures;
      }

      private void UpdateObject(IDocumentObject documentObject)
      {
         // Through the dispatcher: nothing changes when no snapshot is selected or the selected
         // one equals a previous snapshot of the repository object; otherwise the object takes the
         // files of the repository's actual snapshot.
         _dispatcher.Invoke(() =>
         {
            var actualSnapshot = documentObject.SelectedSnapshot;
            if (actualSnapshot == null)
               return;

            var repositoryObject = _context.GetRepository().GetObject(documentObject.Id);
            var alreadyUpdated = repositoryObject.PreviousFileSnapshots.Any(previousSnapshot => actualSnapshot.Equals(previousSnapshot));
            if (alreadyUpdated)
               return;

            documentObject.Files = repositoryObject.ActualFileSnapshot.Files;
         });
      }

      /// <summary>
      /// False when no displayed file exists, the object is in the recycle bin, or its
      /// synchronization was aborted.
      /// </summary>
      public bool IsCorrectObject()
      {
         if (FileExtensionHelper.GetDisplayedFile(_currentObject.Files) == null)
            return false;

         // Starts as SynchronizationAborted, so the result stays false unless the dispatcher call
         // sets another state.
         var synchronizationState = SynchronizationState.SynchronizationAborted;
         var objCopy = _currentObject;
         _dispatcher.Invoke(() =>
         {
            synchronizationState = _context.GetRepository().GetSynchronizationState(objCopy.Id);
         });

         return !_currentObject.IsInRecycleBin && synchronizationState != SynchronizationState.SynchronizationAborted;
      }
   }
}
