/*
 * Passes each DChangesetData through one asynchronous update call, and is disposable.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  public interface ISearchesHostUpdater : IDisposable
  {
    Task UpdateAsync(DChangesetData changesetData); 
  }
}
