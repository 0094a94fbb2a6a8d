/*
 * Exposes an object state with its date, person and position, and has AssignTo take a DStateInfo
 * as its target.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INStateInfo
    {
        ObjectState State { get; }
        DateTime Date { get; }
        int PersonId { get; }
        int PositionId { get; }

        void AssignTo(DStateInfo stateInfo);
    }
}
