/*
 * Anything identified as a processing group by a Guid.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.ProcessingQueue
{
    internal interface IProcessingGroup
    {
        Guid Id { get; }
    }
}
