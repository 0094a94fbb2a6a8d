/*
 * Callbacks for annotation loading: completion delivers separate collections of annotations to
 * draw and ids to erase. An annotation can also arrive as updated on its own, the id list can be
 * flagged as updated, and the sync state is reported per annotation.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.SDK;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IOnAnnotationLoadListener
    {
        void OnAnnotationLoadCompleted(ICollection<AnnotationContainerWithAttributes> annotationsToDraw, ICollection<Guid> annotationsToErase);
        void OnAnnotationUpdated(AnnotationContainerWithAttributes updated);
        void AnnotationIdListUpdated();
        void OnAnnotationSyncStateUpdated(Guid annotationId, SynchronizationState syncState);
    }
}
