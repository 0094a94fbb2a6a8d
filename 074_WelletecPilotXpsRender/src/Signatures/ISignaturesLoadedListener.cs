/*
 * Callbacks for signature loading: the full list, one added signature, a load error, and a request
 * to read and check again.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ISignaturesLoadedListener
    {
        void OnSignaturesLoaded(IReadOnlyList<SignatureDisplayParams> signatures);
        void OnSignatureAdded(SignatureDisplayParams signatureDisplayParams);
        void ErrorSignatureLoad();
        void ReadAndCheckSignatures();
    }
}
