/*
 * An immutable pair of a name and the action it labels; both are stored as given, without checks.
 */
using System;

namespace Welletec.Pilot.Server
{
    class LongRunningAction
    {
        private readonly string _name;
        private readonly Action _action;

        public LongRunningAction(string name, Action action)
        {
            _name = name;
            _action = action;
        }

        public string Name => _name;

        public Action Action => _action;
    }
}
