/*
 * Operations the annotation cacher depends on: snapshotting id-to-modification-time maps, building
 * a simplified geometry per annotation, and detecting whether a snapshotted annotation is gone or
 * newer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationMergerHelper
    {
        Dictionary<Guid, DateTime> GetAnnotationPair(IEnumerable<Annotation> annotations);

        Geometry MakeSimpleGeometryFromAnnotation(Annotation annotation);

        bool WasChanged(Guid guid, DateTime lastModification, List<Annotation> annotations);
    }
}
