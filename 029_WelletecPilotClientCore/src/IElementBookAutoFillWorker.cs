/*
 * Declares one asynchronous contract that computes string values from an element book
 * configuration and a trigger object identifier.
 */
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.ClientCore
{
    public interface IElementBookAutoFillWorker
    {
        Task<string[]> ComputeElementBookValueAsync(ElementBookConfiguration configuration, Guid triggerObjectId);
    }
}
