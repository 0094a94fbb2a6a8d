/*
 * Combines the search and general type caches, raises OnChange and can be Reset.
 */
using System;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  public interface IServerTypesCache : ISearchTypesCache, ITypesCache
  {
    event EventHandler<EventArgs> OnChange;

    void Reset();
  }
}
