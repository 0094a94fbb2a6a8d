/*
 * Read side of the annotation manager: three events report collection changes, additions or
 * modifications, and deletions. The properties expose the annotation info list and the selected
 * annotation id and markup id, both of them nullable.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationManagerListener
    {
        event EventHandler<AnnotationUpdatedEventArgs> AnnotationCollectionChanged;
        event EventHandler<AnnotationEventArgs> AnnotationAddedOrModified;
        event EventHandler<AnnotationEventArgs> AnnotationDeleted;
        List<AnnotationInfo> AnnotationInfoList { get; }
        Guid? SelectedAnnotationId { get; }
        int? SelectedAnnotationMarkupId { get; }
    }
}
