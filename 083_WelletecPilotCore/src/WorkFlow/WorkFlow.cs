/*
 * Plain data classes for a workflow, its ordered stages and their tasks; they hold values only and
 * carry no behaviour.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core.WorkFlow
{
    public class WorkFlow
    {
        public Guid Id { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public State State { get; set; }
        public bool WithValidationPhase { get; set; }
        public DateTime CreationDate { get; set; }
        public List<WorkFlowStage> Stages { get; set; }
        public List<Attachment> Attachements { get; set; }
        public List<Tag> Tags { get; set; }
    }


    public class WorkFlowStage
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public int OrdinalNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<Attachment> Attachments { get; set; }
        /// <summary>
        /// Back reference to the owning workflow.
        /// </summary>
        public WorkFlow WorkFlow { get; set; }
        public List<WorkFlowTask> Tasks { get; set; }
    }

    public class WorkFlowTask
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        /// <summary>
        /// State and WithValidationPhase, together with Kind, decide which transition table the
        /// verifier factory uses for this task.
        /// </summary>
        public State State { get; set; }
        public bool WithValidationPhase { get; set; }
        /// <summary>
        /// StateValidator matches this id against a person's org units to recognise the executor.
        /// </summary>
        public long TaskExecutorPositionId { get; set; }
        /// <summary>
        /// Matched against a person's positions to recognise the initiator; a new version may not
        /// change it.
        /// </summary>
        public long TaskInitiatorPositionId { get; set; }

        public DateTime Created { get; set; }
        public DateTime DeadLine { get; set; }
        /// <summary>
        /// Not carried through the stored-object conversion.
        /// </summary>
        public List<Attachment> Results { get; set; }
        public TaskKind Kind { get; set; }
    }
    
    public class Tag
    {
        public string Name { get; set; }
    }

    public class Attachment
    {

    }
}
