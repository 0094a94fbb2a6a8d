/*
 * Read-only link from one annotation id to its correspondence ids, tied through IProvideDto to
 * DAnnotationCorrespondenceHistory.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INAnnotationReadHistory : IProvideDto<DAnnotationCorrespondenceHistory>
    {
        Guid AnnotationId { get; }

        IEnumerable<Guid> CorrespondenceIds { get; }
    }
}
