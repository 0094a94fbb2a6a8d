/*
 * Copies an object's state record: the state value, when it was set, and the person and position
 * ids.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgStateInfo : IStateInfo
    {
        public PlgStateInfo(IStateInfo stateInfo)
        {
            // Null input leaves State at its zero value and Date at DateTime.MinValue.
            if (stateInfo == null)
                return;

            State = stateInfo.State;
            Date = stateInfo.Date;
            PersonId = stateInfo.PersonId;
            PositionId = stateInfo.PositionId;
        }

        public ObjectState State { get; }
        public DateTime Date { get; }
        public int PersonId { get; }
        public int PositionId { get; }
    }
}
