/*
 * Hands each found document to the queue. On completion it calls FinalizeDocument with that same
 * document and its success flag, and subclasses decide what finalizing means.
 */
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.AutoImport
{
    public abstract class DocumentTrackerBase
    {
        private readonly IDocumentQueue _documentQueue;

        protected DocumentTrackerBase(IDocumentQueue documentQueue)
        {
            _documentQueue = documentQueue;
        }

        protected internal void OnDocumentFound(DocumentInfo document)
        {
            _documentQueue.EnqueueDocument(document, succeed => FinalizeDocument(document, succeed));
        }

        protected internal abstract void FinalizeDocument(DocumentInfo document, bool succeed);
    }
}
