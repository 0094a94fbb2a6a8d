/*
 * Is itself an IServerApiFactory and accepts further factories through Register.
 */
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
  public interface IServerApiFactoryRegistry : IServerApiFactory
  {
    void Register(IServerApiFactory factory);
  }
}
