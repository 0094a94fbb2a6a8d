/*
 * Queues a DocumentInfo together with a callback that receives the processing outcome.
 */
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.AutoImport
{
    public interface IDocumentQueue
    {
        void EnqueueDocument(DocumentInfo document, ProcessDocumentCompletedCallback completedCallback);
    }
}
