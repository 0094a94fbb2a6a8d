/*
 * Holds an immutable copy of a DStateInfo's state, date, person and position. It converts back
 * either as a new DStateInfo or by overwriting an existing one. It compares by value over those
 * four fields and maps the state to a lock state.
 */
using System;
using System.Diagnostics;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    [DebuggerDisplay("State: {State} PersonId: {PersonId} Date: {Date}")]
    public class NStateInfo : INStateInfo
    {
        public NStateInfo(DStateInfo source)
        {
            State = source.State;
            Date = source.Date;
            PersonId = source.PersonId;
            PositionId = source.PositionId;
        }

        public ObjectState State { get; private set; }
        public DateTime Date { get; private set; }
        public int PersonId { get; private set; }
        public int PositionId { get; private set; }

        public DStateInfo DStateInfo()
        {
            return new DStateInfo
            {
                State = State,
                Date = Date,
                PersonId = PersonId,
                PositionId = PositionId
            };
        }

        public void AssignTo(DStateInfo stateInfo)
        {
            stateInfo.State = State;
            stateInfo.Date = Date;
            stateInfo.PersonId = PersonId;
            stateInfo.PositionId = PositionId;
        }

        protected bool Equals(NStateInfo other)
        {
            return State == other.State && Date.Equals(other.Date) && PersonId == other.PersonId && PositionId == other.PositionId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring an exact type match means an instance of a subclass never equals a plain
            // NStateInfo, which keeps Equals symmetric.
            if (obj.GetType() != GetType()) return false;
            return Equals((NStateInfo)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same four fields that Equals compares, so equal instances hash alike.
            // Multiplying by 397 and XOR-ing may overflow, and unchecked lets the value wrap
            // instead of throwing.
            unchecked
            {
                var hashCode = (int)State;
                hashCode = (hashCode * 397) ^ Date.GetHashCode();
                hashCode = (hashCode * 397) ^ PersonId;
                hashCode = (hashCode * 397) ^ PositionId;
                return hashCode;
            }
        }

        /// <summary>
        /// Only LockRequested and LockAccepted carry lock meaning. Every other state maps to
        /// LockState.None.
        /// </summary>
        public LockState GetLockState()
        {
            switch (State)
            {
                case ObjectState.LockRequested:
                    return LockState.Requested;
                case ObjectState.LockAccepted:
                    return LockState.Accepted;
                default:
                    return LockState.None;
            }
        }
    }
}
