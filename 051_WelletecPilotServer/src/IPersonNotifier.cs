/*
 * Delivers a DNotificationChangeset to one person id within a named database, and is disposed
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  public interface IPersonNotifier : IAsyncDisposable
  {
    Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset);
  }
}
