/*
 * Read-only snapshot of one template: its id, name, deserialized workflow, and whether it is
 * personal or common. The private setters are set only by the constructor.
 */
using System;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class TaskTemplate
    {
        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public Workflow Workflow { get; private set; }

        public TaskTemplateKind Kind { get; private set; }

        public TaskTemplate(Guid id, string name, Workflow workflow, TaskTemplateKind kind)
        {
            Id = id;
            Name = name;
            Workflow = workflow;
            Kind = kind;
        }
    }
}
