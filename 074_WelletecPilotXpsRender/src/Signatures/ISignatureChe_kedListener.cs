/*
 * Receives each signature check result together with its XPS signature and the matching request.
 */
using Welletec.Pilot.DataClasses;
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ISignatureCheсkedListener
    {
        void OnCheckedSignature(SignatureCheckResult result, XpsDigitalSignature signature, DSignatureRequest request);
    }
}
