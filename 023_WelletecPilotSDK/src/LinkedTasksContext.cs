/*
 * Carries no data of its own. As a MarshalByRefObject it crosses application domains by reference,
 * and it works as a type marker.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class LinkedTasksContext : MarshalByRefObject
    {
    }
}
