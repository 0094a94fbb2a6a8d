/*
 * Receives signature load results. Its members match ISignaturesLoadedListener, but the two are
 * distinct types, so a class must implement each one it serves.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface IOnSignatureDisplayParamsListener
    {
        void OnSignaturesLoaded(IReadOnlyList<SignatureDisplayParams> signatures);
        void OnSignatureAdded(SignatureDisplayParams signatureDisplayParams);
        void ErrorSignatureLoad();
        void ReadAndCheckSignatures();
    }
}
