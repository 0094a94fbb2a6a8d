/*
 * Accepts one document observer through a setter method.
 */
using Welletec.Pilot.Client.DocumentPreview;

namespace Welletec.Pilot.Client
{
    public interface IDocumentObservable
    {
        void SetDocumentObserver(IDocumentObserver documentObserver);
    }
}
