/*
 * Carries no data. Deriving from MarshalByRefObject makes it pass across application domains by
 * reference.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class CalendarObjectsViewContext : MarshalByRefObject
    {
    }
}
