/*
 * Records an object state with its DateTime and the int ids of the person and position.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface IStateInfo
    {
        ObjectState State { get; }
        DateTime Date { get; }
        int PersonId { get; }
        int PositionId { get; }
    }
}
