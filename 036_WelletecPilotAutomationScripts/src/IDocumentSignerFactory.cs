/*
 * Builds a document signer for a backend, optionally showing progress over a given document count.
 */
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IDocumentSignerFactory
    {
        IDocumentSigner CreateDocumentSigner(IModifierBackend backend, bool withShowProgress = false, int documentsCount = 0);
    }
}
