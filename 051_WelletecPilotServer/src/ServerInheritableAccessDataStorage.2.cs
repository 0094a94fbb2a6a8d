namespace Welletec.Pilot.Server;

using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Loads inherited access through the caching layer, which fills its own cache, so SetValue and
/// Remove intentionally do nothing here.
/// </summary>
public class ServerInheritableAccessDataStorage : IInheritableAccessDataStorage
{
    private readonly ICachingLayer _cachingLayer;

    public ServerInheritableAccessDataStorage(ICachingLayer cachingLayer)
    {
        _cachingLayer = cachingLayer;
    }

    public Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId)
    {
       return _cachingLayer.GetInheritableAccessAsync(objId);
    }

    public void SetValue(Guid objId, List<AccessRecord> value)
    {
        // В сервере не нужно вручную заполнять кеш — всё идёт через _cachingLayer.GetInheritableAccessAsync(...)
    }

    public void Remove(Guid obj)
    {
        // В сервере не нужно вручную удалять кеш
    }
}
