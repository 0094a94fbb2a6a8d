/*
 * Empty context for the task templates view, passed by reference through MarshalByRefObject.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class TasksTemplatesViewContext : MarshalByRefObject
    {
    }
}
