using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ThreeDStorageLinux.Stubs
{
    /// <summary>
    /// The Linux client has no signature provider, so automation scripts get no document signer.
    /// </summary>
    internal class DummyDocumentSignerFactory : IDocumentSignerFactory
    {
        public IDocumentSigner CreateDocumentSigner(IModifierBackend backend, bool withShowProgress = false, int documentsCount = 0)
        {
            return null;
        }
    }
}
