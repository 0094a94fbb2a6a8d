/*
 * Manages signature requests on documents. It adds requests for each document's position signers,
 * with flags for virtual requests, a request-type dialog and creating a version on merging. It can
 * also remove unsigned requests for the same kind of map, and clean a single document through a
 * modifier.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IDocumentSigner
    {
        Task AddSignatureRequestsAsync(
            IModifierBase modifier,
            IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documentsToSign,
            bool isVirtual,
            bool withShowSelectRequestTypeDialog = true,
            bool createVersionOnMerging = true);

        void RemoveUnsignedSignatureRequests(
            IModifierBase modifier,
            IReadOnlyDictionary<INObject, IReadOnlyList<PositionSigner>> documentsToSign);

        void CleanDocument(
            INObject document,
            IModifierBase modifier);
    }
}
