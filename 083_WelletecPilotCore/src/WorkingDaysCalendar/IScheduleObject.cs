/*
 * Common identity of schedule objects: object id, creation time and type id.
 */
using System;

namespace Welletec.Pilot.Core.WorkingDaysCalendar
{
    public interface IScheduleObject
    {
        Guid ObjectId { get; }
        DateTime Created { get; }
        int TypeId { get; }
    }
}
