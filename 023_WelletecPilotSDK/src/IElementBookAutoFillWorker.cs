/*
 * Asynchronously computes element book values as strings from a configuration and a trigger object
 * Guid.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK
{
    public interface IElementBookAutoFillWorker
    {
        Task<string[]> ComputeElementBookValueAsync(string configuration, Guid triggerObjectId);
    }
}
