/*
 * Sets a workflow's title, description and initiator attachments through chainable setters. It
 * exposes the resulting IWorkflowObject, which NewStage and NewTask then take.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IWorkflowChangeBuilder
    {
        IWorkflowChangeBuilder SetTitle(string title);
        IWorkflowChangeBuilder SetDescription(string description);
        IWorkflowChangeBuilder SetInitiatorAttachments(IEnumerable<Guid> attachments);
        IWorkflowObject WorkflowObject { get; }
    }
}
