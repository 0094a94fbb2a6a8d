/*
 * Downloads signatures and their definitions for a storage object through a file-load operation
 * factory. Results are exposed as lists and a count, alongside cancellation state and the error,
 * if any.
 */
using System.Collections.Generic;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.Signatures;
using System;

namespace Welletec.Pilot.Client.Signature
{
    public interface IPilotSignatureImporter
    {
        void DownloadSignaturesAndDefinitions(INObject storageObject, IFileLoadOperationFactory factory);
        void Cancel();
        bool IsCanceled { get; }
        bool HasError { get; }
        Exception Error { get; }
        IList<XpsSignatureDefinition> GetDefinitions();
        IList<DSignatureRequest> GetAdditionalRequests();
        IList<DigitalSignature> GetSignatures();
        IList<DigitalSignature> GetNewSignatures(List<INFile> newSigantures);
        int GetSignaturesCount();

        /// <summary>
        /// Returns newly downloaded signatures as a Dictionary keyed by Guid, whereas
        /// GetNewSignatures returns them from the same kind of INFile list as a plain list.
        /// </summary>
        Dictionary<Guid, DigitalSignature> DownloadNewSignatures(List<INFile> newSignaturesNFiles,
            IFileLoadOperationFactory factory);
    }
}
