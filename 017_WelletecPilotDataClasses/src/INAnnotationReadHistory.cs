/*
 * Read-only annotation correspondence history: the annotation id, related correspondence ids and a
 * DAnnotationCorrespondenceHistory Dto.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INAnnotationReadHistory : IProvideDto<DAnnotationCorrespondenceHistory>
    {
        Guid AnnotationId { get; }

        IEnumerable<Guid> CorrespondenceIds { get; }
    }
}
