using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Life-cycle state of an object (alive, locked, frozen, deleted ...) with who set it and
    /// when. Two infos are equal when all four members match.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("{State} by {PersonId}/{PositionId} at {Date}")]
    public class DStateInfo : INStateInfo, IClonableTo<DStateInfo>
    {
        [ProtoMember(1)]
        public ObjectState State { get; set; }

        [ProtoMember(2)]
        public DateTime Date { get; set; }

        [ProtoMember(3)]
        public int PersonId { get; set; }

        [ProtoMember(4)]
        public int PositionId { get; set; }

        /// <summary>
        /// Sets the state as changed now (UTC) by the given person and position.
        /// </summary>
        public void SetState(ObjectState state, int personId, int positionId)
        {
            SetState(state, personId, positionId, DateTime.UtcNow);
        }

        public void SetState(ObjectState state, int personId, int positionId, DateTime date)
        {
            State = state;
            PersonId = personId;
            PositionId = positionId;
            Date = date;
        }

        /// <summary>
        /// Copies all four members of another state info.
        /// </summary>
        public void SetState(INStateInfo stateInfo)
        {
            SetState(stateInfo.State, stateInfo.PersonId, stateInfo.PositionId, stateInfo.Date);
        }

        public void AssignTo(DStateInfo stateInfo)
        {
            stateInfo.SetState(this);
        }

        public DStateInfo Clone()
        {
            var clone = new DStateInfo();
            AssignTo(clone);
            return clone;
        }

        protected bool Equals(DStateInfo other)
        {
            return State == other.State && Date.Equals(other.Date) && PersonId == other.PersonId &&
                   PositionId == other.PositionId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DStateInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = (int)State;
                hash = (hash * 397) ^ Date.GetHashCode();
                hash = (hash * 397) ^ PersonId;
                hash = (hash * 397) ^ PositionId;
                return hash;
            }
        }
    }
}
