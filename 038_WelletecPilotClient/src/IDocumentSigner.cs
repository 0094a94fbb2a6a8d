/*
 * Asynchronously adds signature requests for the given signer positions to a document, controlled
 * by a CreateVersion value, and returns signature requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Client.Signature;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public interface IDocumentSigner
    {
        Task<IEnumerable<INSignatureRequest>> AddSignatureRequestsAsync(IDocumentObject obj, IReadOnlyList<PositionSigner> addedOrgUnits, CreateVersion createVersion);
    }
}
