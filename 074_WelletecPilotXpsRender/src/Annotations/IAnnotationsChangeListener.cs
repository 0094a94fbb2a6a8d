/*
 * Callbacks for annotation changes: one call carries a batch of changed ids, the other gives the
 * local-storage synchronization state of a single annotation.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationsChangeListener
    {
        void OnUpdateAnnotations(IEnumerable<Guid> annotationIds);
        void OnAnnotationSyncStateUpdated(Guid annotationId, SynchronizationState syncState);
    }
}
