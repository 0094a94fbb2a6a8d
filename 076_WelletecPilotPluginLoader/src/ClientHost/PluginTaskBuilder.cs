/*
 * Gives the plugin host a task, workflow and stage builder whose members all refuse to work. Every
 * setter and every property getter throws NotSupportedException, so a plugin fails at its first
 * builder call. Dispose is the one member that returns normally. The class holds no fields, so
 * instances share no state and calls need no order.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using ITaskBuilder = Welletec.Pilot.SDK.ITaskBuilder;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// One class stands in for three builder interfaces, so the same instance can be handed out as
    /// ITaskBuilder, IWorkflowChangeBuilder or IStageChangeBuilder, and it behaves the same way
    /// under each.
    /// </summary>
    internal class PluginTaskBuilder : ITaskBuilder, IWorkflowChangeBuilder, IStageChangeBuilder, IDisposable
    {
        /// <summary>
        /// All six SetAttribute overloads throw before looking at name or value, so a null or empty
        /// name gives the same NotSupportedException as a valid one.
        /// </summary>
        [Obsolete]
        public ITaskBuilder SetAttribute(string name, string value)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetAttribute(string name, int value)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetAttribute(string name, double value)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetAttribute(string name, DateTime value)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetAttribute(string name, decimal value)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetAttribute(string name, long value)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder RemoveAttribute(string name)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetTitle(string title)
        {
            throw new NotSupportedException("Use next task instead");
        }

        /// <summary>
        /// This is an explicit interface implementation because the public SetDescription below has
        /// the same parameters but returns ITaskBuilder. It runs only through an
        /// IWorkflowChangeBuilder reference, and it throws the same way.
        /// </summary>
        [Obsolete]
        IWorkflowChangeBuilder IWorkflowChangeBuilder.SetDescription(string description)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        IWorkflowChangeBuilder IWorkflowChangeBuilder.SetInitiatorAttachments(IEnumerable<Guid> attachments)
        {
            throw new NotSupportedException("Use next task instead");
        }


        /// <summary>
        /// The getter itself throws, so even reading WorkflowObject, for example in a debugger
        /// watch or a null check, raises NotSupportedException.
        /// </summary>
        [Obsolete]
        public IWorkflowObject WorkflowObject => throw new NotSupportedException("Use next task instead");

        /// <summary>
        /// This is explicit for the same reason as SetDescription: the public SetTitle returns
        /// ITaskBuilder, and this one serves only IWorkflowChangeBuilder callers.
        /// </summary>
        [Obsolete]
        IWorkflowChangeBuilder IWorkflowChangeBuilder.SetTitle(string title)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetDescription(string description)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetState(State state)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetExecutor(int positionId)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetDeadline(DateTime deadlineDate)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetRelativeDeadline(DateTime relativeDeadline)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetInitiatorAttachments(IEnumerable<Guid> attachments)
        {
            throw new NotSupportedException("Use next task instead");
        }

        /// <summary>
        /// This member's message says executor attachments are not supported, unlike the others,
        /// which all say "Use next task instead". Code that matches on the message text must allow
        /// for both strings.
        /// </summary>
        [Obsolete]
        public ITaskBuilder SetExecutorAttachments(IEnumerable<Guid> attachments)
        {        
            throw new NotSupportedException("executor attachments not supported");
        }

        [Obsolete]
        public ITaskBuilder SetExecutorRole(string role)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetValidationPhase(bool withValidation)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetAuditors(IEnumerable<int> auditorPositions)
        {
            throw new NotSupportedException("Use next task instead");
        }


        [Obsolete]
        public ITaskBuilder SetTags(IEnumerable<string> tags)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder SetKind(TaskKind kind)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskObject TaskObject => throw new NotSupportedException("Use next task instead");

        /// <summary>
        /// Apart from StageObject, this is the only IStageChangeBuilder member here, and it throws
        /// too, so no stage ordering can be set.
        /// </summary>
        [Obsolete]
        public IStageChangeBuilder SetStageOrder(int order)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public IStageObject StageObject => throw new NotSupportedException("Use next task instead");

        /// <summary>
        /// With no fields or resources, Dispose has nothing to release, and repeated calls have no
        /// effect.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
