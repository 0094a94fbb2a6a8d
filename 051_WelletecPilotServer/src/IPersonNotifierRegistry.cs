/*
 * Adds callback bookkeeping to IPersonNotifier. IServerCallback instances are registered and
 * unregistered per database name and person id, and a whole person can also be unregistered.
 */
using Welletec.Pilot.Server.Api.Contracts;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
  public interface IPersonNotifierRegistry : IPersonNotifier
  {
    Task RegisterCallbackAsync(string databaseName, int personId, IServerCallback callback);

    Task UnregisterCallbackAsync(string databaseName, int personId, IServerCallback callback);

    Task UnregisterPersonAsync(string databaseName, int personId);
  }
}
