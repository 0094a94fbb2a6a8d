using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A database of the server as MyAdmin lists it: its id, name and state.
    /// </summary>
    public class DatabaseInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DatabaseState State { get; set; }
    }
}
