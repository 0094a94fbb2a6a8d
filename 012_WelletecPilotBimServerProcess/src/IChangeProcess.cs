/*
 * Processes one change under a new operation id and returns a bool asynchronously.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    internal interface IChangeProcess
    {
        Task<bool> Process(Guid newOperationId, ProcessType processType, DChange change);
    }
}
