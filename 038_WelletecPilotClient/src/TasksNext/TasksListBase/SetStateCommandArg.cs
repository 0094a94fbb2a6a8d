/*
 * Argument for a set-state command: a target state id and an attribute name.
 */
using System;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    class SetStateCommandArg
    {
        public Guid StateTo { get; set; }
        public string AttrName { get; set; }
    }
}
