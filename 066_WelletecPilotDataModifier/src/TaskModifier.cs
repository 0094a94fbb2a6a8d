/*
 * Implements ITaskModifier on top of NextTasks.TaskModifier. Each method opens a NextTasks builder
 * (CreateWorkflow, CreateTask or EditObject), wraps it in the private TaskChangeBuilder and writes
 * the older API's values as named attributes on it. Types are found by name among the backend's
 * types, so the named types must exist there. None of these methods calls Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// The older task modifier written over the NextTasks modifier: its objects are made and edited by
    /// the NextTasks builders and go to the backend in the NextTasks Apply.
    /// </summary>
    public class TaskModifier : NextTasks.TaskModifier, ITaskModifier
    {
        private readonly IBackend _backend;

        public TaskModifier(IBackend backend) : base(backend)
        {
            _backend = backend;
        }

        public INObject NewWorkflow(Guid parentId, string title, string description, IEnumerable<Guid> attachments)
        {
            // A fresh id is made on each call, so two calls with the same arguments make two
            // workflows; the returned object is the builder's new object with title, description
            // and attachments already set.
            var builder = CreateWorkflow(Guid.NewGuid(), GetType("Task_Workflow"), parentId);
            new TaskChangeBuilder(builder, _backend).SetTitle(title).SetDescription(description).SetInitiatorAttachments(attachments);
            return builder.GetNewObject();
        }

        public INObject NewStage(Guid stageId, Guid workflowId, long order)
        {
            // The stage id comes from the caller, and the stage is made through CreateWorkflow
            // with the Task_Stage type under the given workflow, its order stored as a long
            // attribute.
            var builder = CreateWorkflow(stageId, GetType("Task_Stage"), workflowId);
            new TaskChangeBuilder(builder, _backend).SetStageOrder(order);
            return builder.GetNewObject();
        }

        public ITaskChangeBuilder NewTask(Guid stageId, Guid workflowId, int executorPosition, DateTime deadline, bool withValidationPhase, State state)
        {
            // The task gets a new id and the Task type under stageId; the attributes below are set
            // before the chained deadline, validation phase and state.
            var builder = new TaskChangeBuilder(CreateTask(Guid.NewGuid(), GetType("Task"), stageId), _backend);
            // The initiator is the current person's first position; Enumerable.First throws
            // InvalidOperationException when that person has no positions.
            builder.SetAttribute("Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", _backend.CurrentPerson().Positions.First());
            builder.SetAttribute("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", executorPosition);
            builder.SetAttribute("DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD", DateTime.UtcNow);
            // Every new task starts as TaskKind.Regular, stored as a long like the other enums
            // here.
            builder.SetAttribute("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", (long)TaskKind.Regular);
            return builder.SetDeadline(deadline, false).SetValidationPhase(withValidationPhase).SetState(state);
        }

        /// <summary>
        /// The older commands' form (038 Tasks/Commands): deadline and state follow in the chain.
        /// </summary>
        public ITaskChangeBuilder NewTask(Guid stageId, Guid workflowId, int executorPosition, bool validationPhase)
        {
            // DateTime.MaxValue is the same value SetDeadline writes for a null deadline, and
            // State.None stays until a later SetState in the chain replaces it.
            return NewTask(stageId, workflowId, executorPosition, DateTime.MaxValue, validationPhase, State.None);
        }

        public ITaskChangeBuilder EditWorkFlow(Guid workflowId) => Edit(workflowId);

        public ITaskChangeBuilder EditStage(Guid stageId) => Edit(stageId);

        public ITaskChangeBuilder UpdateTask(Guid taskId, int executorPosition)
        {
            // The cast holds because Edit always returns a TaskChangeBuilder, whose SetAttribute
            // sets the executor by name.
            var builder = (TaskChangeBuilder)Edit(taskId);
            builder.SetAttribute("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", executorPosition);
            return builder;
        }

        public ITaskChangeBuilder Edit(Guid id) => new TaskChangeBuilder(EditObject(id), _backend);

        public void DeleteStage(Guid workflowId, Guid stageId)
        {
            // The stage is removed from the workflow's children by its id and by the type id the
            // backend reports for the stage object.
            EditObject(workflowId).RemoveChild(stageId, _backend.GetObject(stageId).TypeId);
        }

        private INType GetType(string name)
        {
            // Returns the first type whose name matches exactly, or null when the backend has
            // none.
            return _backend.GetTypes().Values.FirstOrDefault(t => t.Name == name);
        }

        /// <summary>
        /// Adapts a NextTasks ICommonChangeBuilder to ITaskChangeBuilder: each setter writes one
        /// named attribute and returns the same instance, so calls chain.
        /// </summary>
        private class TaskChangeBuilder : ITaskChangeBuilder
        {
            private readonly ICommonChangeBuilder _builder;
            private readonly IBackend _backend;

            public TaskChangeBuilder(ICommonChangeBuilder builder, IBackend backend)
            {
                _builder = builder;
                _backend = backend;
            }

            public TaskChangeBuilder SetAttribute(string name, DValue value)
            {
                _builder.SetAttribute(name, value);
                return this;
            }

            public ITaskChangeBuilder SetTitle(string title) => SetAttribute("Title 578C65E3-A95E-44A5-942A-D3FA04956B82", title ?? string.Empty);

            public ITaskChangeBuilder SetDescription(string description) => SetAttribute("Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", description ?? string.Empty);

            /// <summary>
            /// A null deadline is stored as DateTime.MaxValue.
            /// </summary>
            public ITaskChangeBuilder SetDeadline(DateTime? deadline, bool isRelative) => SetAttribute("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", deadline ?? DateTime.MaxValue);

            /// <summary>
            /// Booleans are stored as their ToString text, "True" or "False", here and in
            /// SetIsCheckedSignMeAs.
            /// </summary>
            public ITaskChangeBuilder SetValidationPhase(bool withValidation) => SetAttribute("TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264", withValidation.ToString());

            public ITaskChangeBuilder SetState(State state) => SetAttribute("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", (long)state);

            public ITaskChangeBuilder SetDateOfCompletion(DateTime? dateOfCompletion)
            {
                // No date removes it: a task returned to work is not completed.
                if (dateOfCompletion == null)
                    _builder.RemoveAttribute("DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082");
                else
                    _builder.SetAttribute("DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082", dateOfCompletion.Value);
                return this;
            }

            public ITaskChangeBuilder SetKind(TaskKind kind) => SetAttribute("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", (long)kind);

            /// <summary>
            /// Positions are stored as a string array; for example, auditors 12 and 7 become ["12",
            /// "7"].
            /// </summary>
            public ITaskChangeBuilder SetAuditors(IEnumerable<int> auditors) => SetAttribute("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", auditors.Select(a => a.ToString()).ToArray());

            public ITaskChangeBuilder SetTags(IEnumerable<string> tags) => SetAttribute("Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243", tags.ToArray());

            // Read back as PTask.ExecutorRole and by the agreement update (038 Tasks/).
            public ITaskChangeBuilder SetExecutorRole(string role) => SetAttribute("ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", role ?? string.Empty);

            public ITaskChangeBuilder SetIsCheckedSignMeAs(bool isChecked) => SetAttribute("IsCheckedSignMeAs B5DC6759-C0F2-485C-9707-C261FE2977E3", isChecked.ToString());

            public ITaskChangeBuilder SetSelectedRole(string role) => SetAttribute("SelectedRole 8F3A3A68-1C0E-4BA1-9BF2-79F8830ECAC7", role ?? string.Empty);

            public ITaskChangeBuilder SetStageOrder(long order) => SetAttribute("Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", order);

            public ITaskChangeBuilder SetInitiatorAttachments(IEnumerable<Guid> attachments)
            {
                // All attachment ids are fetched from the backend in one GetObjects call and
                // passed as a whole to SetAttachments.
                _builder.SetAttachments(_backend.GetObjects(attachments.ToArray()));
                return this;
            }

            public ITaskChangeBuilder RemoveInitiatorAttachments(Guid[] attachments)
            {
                // Reads the TaskAttachments relations from the builder's new object and sets back
                // all but the given ids; for example, current A, B, C minus B sets A and C. Except
                // also drops repeated ids.
                var current = _builder.GetNewObject().Relations.Where(r => r.Type == RelationType.TaskAttachments).Select(r => r.TargetId);
                return SetInitiatorAttachments(current.Except(attachments));
            }
        }
    }
}
