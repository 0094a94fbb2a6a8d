/*
 * Stands in for the object change log when extended logging is off: each LogAsync call completes
 * at once with nothing recorded, and Dispose releases nothing.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExtendedLog
{
    public class DummyObjectChangeLogger : IObjectChangeLogger
    {
        public Task LogAsync(DChangesetData changesetData, Exception exception, IDatabase database, INPerson person, TimeSpan duration)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
