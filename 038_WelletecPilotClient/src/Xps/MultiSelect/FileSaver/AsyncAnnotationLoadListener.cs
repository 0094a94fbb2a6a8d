/*
 * Turns the callback-based annotation loader into a task: the load-completed callback fulfils the
 * task from LoadAsync with the annotations to draw and the ids in the actual version.
 */
using Welletec.Pilot.XpsRender.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    class AsyncAnnotationLoadListener : IOnAnnotationLoadListener
    {
        /// <summary>
        /// RunContinuationsAsynchronously stops awaiters from running inline on the thread that
        /// reports completion.
        /// </summary>
        readonly TaskCompletionSource<(ICollection<AnnotationContainerWithAttributes>, IEnumerable<Guid>)> _tcs =
            new TaskCompletionSource<(ICollection<AnnotationContainerWithAttributes>, IEnumerable<Guid>)>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<(ICollection<AnnotationContainerWithAttributes>, IEnumerable<Guid>)> LoadAsync() => _tcs.Task;

        void IOnAnnotationLoadListener.OnAnnotationLoadCompleted(
            ICollection<AnnotationContainerWithAttributes> annotationToDraw,
            ICollection<Guid> annotationToErase,
            IEnumerable<Guid> inActualVersion)
        {
            // The erase list is dropped, and SetResult throws if completion is reported twice.
            _tcs.SetResult((annotationToDraw, inActualVersion));
        }

        void IOnAnnotationLoadListener.OnAnnotationUpdated(AnnotationContainerWithAttributes updated) { }
        void IOnAnnotationLoadListener.AnnotationIdListUpdated() { }
    }
}
