/*
 * Keeps one signature handler at a time: AddSigningDocument and Sign each replace the stored
 * handler, Sign also calls its Sign, and Dispose disposes whichever handler was stored last.
 */
using System;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public class DefaultSignatureManager : ISignatureManager
    {
        private SignatureHandler _signatureHandler;

        public void Dispose()
        {
            if (_signatureHandler != null)
                _signatureHandler.Dispose();
        }

        public bool AddSigningDocument(SignatureHandler handler)
        {
              _signatureHandler = handler;

            return true;
        }

        public void RemoveSigningDocument(SignatureHandler handler)
        {
        }

        public void Sign(SignatureHandler handler)
        {
            _signatureHandler = handler;
            _signatureHandler.Sign();
        }

        public bool IsDocumentInSigningProccess(Guid documentId)
        {
            // Reports every document id as not being in signing.
            return false;
        }

        public void OnSigningCompleted(Guid id)
        {
        }
    }
}
