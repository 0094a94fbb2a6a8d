/*
 * Message search request: search text, chat ids to restrict it to, and a cap on results.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMessageSearchRequest
    {
        public DMessageSearchRequest()
        {
            // ChatIds has a private setter, so this list is the one callers fill.
            ChatIds = new List<Guid>();
            // Defaults to the largest int rather than 0.
            MaxResults = int.MaxValue;
        }

        [ProtoMember(1)]
        public string SearchString { get; set; }

        [ProtoMember(2)]
        public List<Guid> ChatIds { get; private set; }

        [ProtoMember(3)]
        public int MaxResults { get; set; }
    }
}
