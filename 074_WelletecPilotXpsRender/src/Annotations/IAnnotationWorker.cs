/*
 * Worker contract that is started, receives annotations to save one at a time, and can be cleared.
 */
using System.Collections.Concurrent;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationWorker
    {
        void Start();
        void Save(AnnotationContainerWithAttributes annotation);
        void Clear();
    }
}
