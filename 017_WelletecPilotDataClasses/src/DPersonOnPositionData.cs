/*
 * Describes who fills a position: the person's id, the vice holders, the permanent vice holders
 * and the group members, each kept as int ids. DPersonOnPositionData links these holders.
 * DVicePeopleData and DGroupPeopleData each wrap a single id list, and DPermanentVicePeopleData
 * adds nothing to its base.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPersonOnPositionData : INPersonOnPositionData
    {
        [ProtoMember(1)]
        public Guid Id { get; }

        [ProtoMember(2)]
        public int PositionId { get; set; }

        [ProtoMember(4)]
        public int? Person { get; set; }

        [ProtoMember(5)]
        public DVicePeopleData VicePeople { get; set; }

        [ProtoMember(6)]
        public DGroupPeopleData GroupPeople { get; set; }

        [ProtoMember(7)]
        public bool IsRemoving { get; set; }

        [ProtoMember(8)]
        public DVicePeopleData PermanentVicePeople { get; set; }

        /// <summary>
        /// Gives each instance a new Guid. The person and all three holders start null, so readers
        /// must check them before use.
        /// </summary>
        public DPersonOnPositionData()
        {
            Id = Guid.NewGuid();
            Person = null;
            VicePeople = null;
            PermanentVicePeople = null;
            GroupPeople = null;
        }
    }

    [ProtoContract]
    public class DVicePeopleData
    {
        public DVicePeopleData()
        {
            Ids = new List<int>();
        }

        [ProtoMember(1)]
        public List<int> Ids { get; }
    }

    [ProtoContract]
    public class DPermanentVicePeopleData : DVicePeopleData
    {
        
    }

    [ProtoContract]
    public class DGroupPeopleData
    {
        public DGroupPeopleData()
        {
            Ids = new List<int>();
        }

        [ProtoMember(1)]
        public List<int> Ids { get; }
    }
}
