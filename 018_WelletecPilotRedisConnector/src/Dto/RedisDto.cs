/*
 * Generic protobuf envelope wrapping an item with either a Guid or an int identifier; each
 * constructor sets only one of them and leaves the other at its default.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisDto<T>
    {
        [ProtoMember(1)]
        public System.Guid Identity { get; set; }
        [ProtoMember(2)]
        public int Id { get; set; }
        [ProtoMember(3)]
        public T Item { get; set; }

        public RedisDto()
        {
        }

        public RedisDto(int id, T item)
        {
            Id = id;
            Item = item;
        }
        
        public RedisDto(Guid identity, T item)
        {
            Identity = identity;
            Item = item;
        }
    }
}
