/*
 * Protobuf record of a named counter, holding its current value, its reset period and the time of
 * its next reset, and serving as its own DTO.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DCounter : IProvideDto<DCounter>
    {
        public DCounter() { }
        public DCounter(string name) => Name = name;

        [ProtoMember(1)]
        public long Value { get; set; }

        [ProtoMember(2)]
        public CounterResetPeriod ResetPeriod { get; set; }

        [ProtoMember(3)]
        public DateTime NextResetTime { get; set; }
        
        [ProtoMember(4)]
        public string Name { get; set; }

        public DCounter Dto => this;
    }
}
