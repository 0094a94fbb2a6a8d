/*
 * Does nothing: the update method ignores the selector, updater and root id it is given and
 * returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.Server.Core.UpdateScripts;

public static class S20230317_TestPg_Update
{
    public static Task UpdateAsync(Func<Guid, Task<DObject>> selector, Func<DObject, Task> updater, Guid rootId)
    {
        return Task.CompletedTask;
    }
}
