/*
 * Loads signature data for a document object and caches it for later queries.
 * DownloadSignaturesAndDefinitions splits signature requests into standard definitions and
 * additional requests, then downloads and deserializes each embedded signature file of the actual
 * snapshot. DownloadNewSignatures does the same for a given list of files and merges the results
 * into the cache. Each download blocks until its load operation completes or Cancel is called. A
 * download or parse failure is kept in Error, and from then on the list-returning Get methods
 * rethrow it instead of returning data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Signature
{
    internal class PilotSignatureImporter : IPilotSignatureImporter
    {
        /// <summary>
        /// A single token source serves the importer's whole lifetime; after Cancel, any later
        /// WaitOne returns at once, because registering on an already-cancelled token runs the
        /// callback immediately.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private readonly List<XpsSignatureDefinition> _storedSignatureDefifnitions;
        private readonly List<DSignatureRequest> _storedAdditionalSignatureRequests;
        private readonly Dictionary<Guid, DigitalSignature> _storedDigitalSignatures;

        public bool IsCanceled
        {
            get { return _cancellationTokenSource.IsCancellationRequested; }
        }

        public bool HasError
        {
            get { return Error != null; }
        }

        /// <summary>
        /// Only the download methods set Error and nothing clears it, so one failure leaves the
        /// importer in the error state for good.
        /// </summary>
        public Exception Error { get; private set; }

        public PilotSignatureImporter()
        {
            Error = null;
            _storedSignatureDefifnitions = new List<XpsSignatureDefinition>();
            _storedAdditionalSignatureRequests = new List<DSignatureRequest>();
            _storedDigitalSignatures = new Dictionary<Guid, DigitalSignature>();
        }

        public void Cancel()
        {
            _cancellationTokenSource.Cancel();
        }

        public IList<XpsSignatureDefinition> GetDefinitions()
        {
            if (HasError)
            {
                throw Error;
            }

            return _storedSignatureDefifnitions;
        }

        public IList<DSignatureRequest> GetAdditionalRequests()
        {
            if (HasError)
            {
                throw Error;
            }

            return _storedAdditionalSignatureRequests;
        }

        public IList<DigitalSignature> GetSignatures()
        {
            if (HasError)
            {
                throw Error;
            }

            return _storedDigitalSignatures.Values.ToList();
        }

        public IList<DigitalSignature> GetNewSignatures(List<INFile> newSigantures)
        {
            if (HasError)
            {
                throw Error;
            }

            // Every file id must already be cached; an id that was never downloaded makes the
            // dictionary indexer throw KeyNotFoundException.
            return newSigantures.Select(newSiganture => _storedDigitalSignatures[newSiganture.Id]).ToList();
        }

        public int GetSignaturesCount()
        {
            // Unlike the list getters, the count does not check Error, so it still works after a
            // failed download.
            return _storedDigitalSignatures.Count();
        }

        public void DownloadSignaturesAndDefinitions(INObject storageObject, IFileLoadOperationFactory factory)
        {
            // A null object does nothing and leaves all caches unchanged.
            if (storageObject == null)
            {
                return;
            }

            var displayedFile = storageObject.ActualFileSnapshot.Files.GetDisplayedFile();
            // When a displayed file exists, only its requests are used; otherwise the requests of
            // every file in the actual snapshot are combined.
            var signatureRequests = displayedFile == null ? 
                storageObject.ActualFileSnapshot.Files.SelectMany(f => f.SignatureRequests).ToList() 
                : storageObject.ActualFileSnapshot.Files.Where(f => f.Id == displayedFile.Id).SelectMany(f => f.SignatureRequests).ToList();

            var standardDefinitions = signatureRequests
                    .Where(s => !s.IsAdditional)
                    .Select(d => d.ToXpsSignatureDefinition());

            // AddRange appends, so a second call on the same object duplicates definitions and
            // additional requests.
            _storedSignatureDefifnitions.AddRange(standardDefinitions);

            _storedAdditionalSignatureRequests.AddRange(signatureRequests
                    .Where(s => s.IsAdditional)
                    .Cast<DSignatureRequest>());

            // Signature files are taken from the whole actual snapshot, whether or not a displayed
            // file narrowed the requests above.
            foreach (var file in storageObject.ActualFileSnapshot.Files.Where(f => f.IsEmbeddedXpsDigitalSignatureFile()))
            {
                var waiter = new FileLoadOperationWaiter(factory.Create(file), file.Id);
                // Blocks the calling thread, so files load one after another.
                waiter.WaitOne(_cancellationTokenSource.Token);

                if (waiter.DigitalSignature != null)
                {
                    // Add throws ArgumentException on an id that is already cached, for example
                    // when this method runs twice for the same snapshot.
                    _storedDigitalSignatures.Add(waiter.Id, waiter.DigitalSignature);
                }

                if (waiter.Error != null)
                {
                    // The loop keeps loading the remaining files after a failure, and a later
                    // error replaces an earlier one; the throw comes only after all files are
                    // done.
                    Error = waiter.Error;
                }
            }

            if (HasError)
            {
                throw Error;
            }
        }

        public Dictionary<Guid, DigitalSignature> DownloadNewSignatures(List<INFile> newSignaturesNFiles, IFileLoadOperationFactory factory)
        {
            // Results go into a local dictionary first, so a failed batch adds nothing to the
            // cache, although Error is still set.
            var newDigitalSignatures = new Dictionary<Guid, DigitalSignature>();
            foreach (var file in newSignaturesNFiles)
            {
                var waiter = new FileLoadOperationWaiter(factory.Create(file), file.Id);
                waiter.WaitOne(_cancellationTokenSource.Token);

                if (waiter.DigitalSignature != null)
                {
                    newDigitalSignatures.Add(waiter.Id, waiter.DigitalSignature);
                }

                if (waiter.Error != null)
                {
                    Error = waiter.Error;
                }
            }

            if (HasError)
            {
                throw Error;
            }

            foreach (var newDigitalSignature in newDigitalSignatures)
            {
                // Assigning through the indexer replaces an entry with the same id instead of
                // throwing, unlike Add in the full download.
                _storedDigitalSignatures[newDigitalSignature.Key] = newDigitalSignature.Value;
            }

            return newDigitalSignatures;
        }

        private class FileLoadOperationWaiter
        {
            private readonly ManualResetEvent _wait = new ManualResetEvent(false);
 
            public Exception Error { get; private set; }

            public DigitalSignature DigitalSignature { get; private set; }

            public Guid Id { get; private set; }

            public FileLoadOperationWaiter(IFileLoadOperation operation, Guid id)
            {
                Id = id;
                // The handler is attached before Start, so a completion raised during Start is
                // still caught.
                operation.Completed += OnCompleted;
                operation.Start();
            }

            public void WaitOne(CancellationToken token)
            {
                // Cancellation sets the same event, so WaitOne can return while Error and
                // DigitalSignature are both still null, and the caller then skips that file.
                token.Register(() => _wait.Set());
                _wait.WaitOne();
            }

            private void OnCompleted(object sender, FileLoadOperationCompletedEventArgs e)
            {
                var op = (IFileLoadOperation) sender;
                try
                {
                    if (e.Error != null)
                    {
                        // A transport error is wrapped as SignatureDownloadException, and no
                        // parsing is attempted.
                        Error = new SignatureDownloadException(Resources.CannotDownloadSignaturesMessage, e.Error);
                        return;
                    }

                    // If the operation neither reports an error nor completed successfully, both
                    // properties stay null and the file is skipped.
                    if (op.IsCompletedSuccessfully())
                    {
                        using (var stream = e.GetStream())
                        {
                            DigitalSignature = DigitalSignatureSerializer.Deserialize(stream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from opening or deserializing the stream is wrapped as
                    // SignatureParseException.
                    Error = new SignatureParseException(Resources.CannotParseSignaturesMessage, ex);
                }
                finally
                {
                    // Runs on every path, including the early return after a download error, so
                    // the handler is always detached and the waiting thread is always released.
                    op.Completed -= OnCompleted;
                    _wait.Set();
                }
            }
        }
    }

    static class NSignatureExtensions
    {
        /// <summary>
        /// Maps the request id to the definition's SpotId and the request role to its Intent.
        /// </summary>
        public static XpsSignatureDefinition ToXpsSignatureDefinition(this INSignatureRequest signatureRequest)
        {
            return new XpsSignatureDefinition
            {
                RequestedSigner = signatureRequest.RequestedSigner,
                SpotId = signatureRequest.Id,
                Intent = signatureRequest.Role
            };
        }
    }
}
