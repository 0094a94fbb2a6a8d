/*
 * Pairs a search request with an id.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSearchDefinition
    {
        /// <summary>
        /// Request is get-only, so it gets a fresh empty DSearchRequest here.
        /// </summary>
        public DSearchDefinition()
        {
            Request = new DSearchRequest();
        }

        /// <summary>
        /// Stores request as passed, null included.
        /// </summary>
        public DSearchDefinition(Guid id, DSearchRequest request)
        {
            Id = id;
            Request = request;
        }

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public DSearchRequest Request { get; }
    }
}
