/*
 * Protobuf message pairing an annotation id with the ids of its correspondence, and returning
 * itself as its own DTO.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.Diagnostics;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DAnnotationCorrespondenceHistory : INAnnotationReadHistory, IProvideDto<DAnnotationCorrespondenceHistory>
    {
        [ProtoMember(1)]
        public Guid AnnotationId { get; set; }
        [ProtoMember(2)]
        public IEnumerable<Guid> CorrespondenceIds { get; set; }

        /// <summary>
        /// Hidden from the debugger because it only returns the same instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DAnnotationCorrespondenceHistory IProvideDto<DAnnotationCorrespondenceHistory>.Dto => this;
    }
}
