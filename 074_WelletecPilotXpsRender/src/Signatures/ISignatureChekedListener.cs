/*
 * Callback contract for receiving the result of checking one XPS digital signature, along with its
 * related signature definition.
 */
using Welletec.Pilot.DataClasses;
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface ISignatureChekedListener
    {
        void OnCheckedSignature(SignatureCheckResult result, XpsDigitalSignature signature, DSignature definition);
    }
}
