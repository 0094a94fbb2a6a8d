/*
 * Holds one annotation's id together with a fixed array of correspondence ids. Dto rebuilds a
 * transfer object on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable record of the correspondence items read for one annotation.
    /// </summary>
    public class NAnnotationReadHistory : INAnnotationReadHistory
    {
        private readonly Guid[] _correspondenceIds;

        public NAnnotationReadHistory(DAnnotationCorrespondenceHistory source)
        {
            AnnotationId = source.AnnotationId;
            // The ids are copied into a private array, so later changes to the source list are not
            // seen. A null list becomes an empty array.
            _correspondenceIds = source.CorrespondenceIds?.ToArray() ?? new Guid[0];
        }

        public Guid AnnotationId { get; }

        public IEnumerable<Guid> CorrespondenceIds => _correspondenceIds;

        /// <summary>
        /// Each access builds a new DTO with a new list, so callers can edit it without touching
        /// this instance.
        /// </summary>
        public DAnnotationCorrespondenceHistory Dto => new DAnnotationCorrespondenceHistory
        {
            AnnotationId = AnnotationId,
            CorrespondenceIds = _correspondenceIds.ToList()
        };
    }
}
