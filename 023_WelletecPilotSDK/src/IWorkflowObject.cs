/*
 * Gives a workflow's Guid, title, description and initiator attachment ids as get-only values.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IWorkflowObject
    {
        Guid Id { get; }
        string Title { get; }
        string Description { get; }
        IEnumerable<Guid> InitiatorAttachments { get; }
    }
}
