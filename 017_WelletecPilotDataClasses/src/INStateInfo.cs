/*
 * Object state with date, person and position, writable into a DStateInfo through AssignTo.
 */
using System;

namespace Welletec.Pilot.DataClasses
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
