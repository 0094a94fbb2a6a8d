/*
 * Protobuf-net contract for a paged geometry search request: an id, a search pattern, an integer
 * angular tolerance, whether rotation is allowed, and the page index and page size.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DGeometrySearchDefinition
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string SearchPattern { get; set; }

        [ProtoMember(3)]
        public int AngularTolerance { get; set; }

        [ProtoMember(4)]
        public bool AllowRotate { get; set; }

        [ProtoMember(5)]
        public int PageIndex { get; set; }

        [ProtoMember(6)]
        public int PageSize { get; set; }
    }
}
