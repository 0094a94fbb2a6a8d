/*
 * Logs a changeset with its exception, database, person and duration; being IDisposable, each
 * logger must be disposed by its owner.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ExtendedLog
{
    public interface IObjectChangeLogger : IDisposable
    {
        Task LogAsync(DChangesetData changesetData, Exception exception, IDatabase database, INPerson person, TimeSpan duration);
    }
}
