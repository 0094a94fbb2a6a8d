/*
 * Collects change builders keyed by object id for new or edited tasks, workflows, stages and plain
 * objects, and exposes those with pending edits through Changes. Create methods build a fresh
 * DObject through CreateObject. With no parent, CreateObject grants full access to the current
 * person's first position; otherwise it registers the new child on the parent's builder via
 * EditObject. Edit methods load the stored object from the backend and seed a DChange with a copy
 * of its ids, state, file snapshot and relations. Because Builders is shared, a later builder for
 * an id replaces an earlier one. Calling Apply through INextTaskModifier always throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.DataModifier.NextTasks
{
    public class TaskModifierBase : INextTaskModifier, IProvideChanges, IWorkflowModifier, ICommonModifier
    {
        private readonly IModifierBackend _modifierBackend;
        protected readonly Dictionary<Guid, ICommonChangeBuilder> Builders = new Dictionary<Guid, ICommonChangeBuilder>();

        public TaskModifierBase(IModifierBackend modifierBackend)
        {
            _modifierBackend = modifierBackend;
        }

        /// <summary>
        /// Rebuilt on every read, and builders whose AnyChanges is false are left out, so an
        /// untouched EditObject parent adds nothing.
        /// </summary>
        public IReadOnlyDictionary<Guid, INChange> Changes => Builders.Where(x => x.Value.AnyChanges()).ToDictionary(x => x.Key, y => y.Value.Change);
        public INextTaskChangeBuilder CreateTask(Guid taskId, INType type, Guid parentId)
        {
            var obj = CreateObject(taskId, parentId, type.Id);
            var builder = NextTaskChangeBuilder.CreateNewTask(obj, _modifierBackend, this);
            // A newly created task starts in the NONE_STATE_ID state.
            builder.SetAttribute("state", SystemStates.NONE_STATE_ID);
            Builders[obj.Id] = builder;
            return builder;
        }

        public INextTaskChangeBuilder EditTask(Guid taskId)
        {
            var obj = _modifierBackend.GetObject(taskId);
            var @new = new DObject { Id = obj.Id, TypeId = obj.TypeId, ParentId = obj.ParentId, SecretInfo = obj.SecretInfo, Created = obj.Created };
            obj.StateInfo.AssignTo(@new.StateInfo);
            obj.ActualFileSnapshot.AssignTo(@new.ActualFileSnapshot);
            @new.Relations.AddRange(obj.Relations);
            // Both sides of the change start from the same copied data. Unlike EditWorkflow, a
            // fresh Guid is passed here.
            var changes = new DChange(@new, @new.Clone(), Guid.NewGuid());
            var builder = new NextTaskChangeBuilder(obj, changes, _modifierBackend, this);
            // Overwrites any builder already held for this id, including one that EditObject
            // created while a child was being added.
            Builders[taskId] = builder;
            return builder;
        }

        public IWorkflowChangeBuilder CreateWorkflow(Guid workflowId, INType type, Guid parentId)
        {
            // Rejects both a null type and one whose Id is -1.
            if (type == null || type.Id == -1)
                throw new PilotException("Workflow type not found in the configuration.");
            
            var obj = CreateObject(workflowId, parentId, type.Id);
            var builder = WorkflowChangeBuilder.CreateNewWorkflow(obj, this);
            Builders[obj.Id] = builder;
            return builder;
        }

        public IWorkflowChangeBuilder EditWorkflow(Guid id)
        {
            var obj = _modifierBackend.GetObject(id);
            var @new = new DObject { Id = obj.Id, TypeId = obj.TypeId, ParentId = obj.ParentId, SecretInfo = obj.SecretInfo, Created = obj.Created };
            obj.StateInfo.AssignTo(@new.StateInfo);
            obj.ActualFileSnapshot.AssignTo(@new.ActualFileSnapshot);
            @new.Relations.AddRange(obj.Relations);
            var changes = new DChange(@new, @new.Clone());
            var builder = WorkflowChangeBuilder.EditExistingWorkflow(obj.Dto, changes,
                this);
            Builders[id] = builder;
            return builder;
        }

        public IStageChangeBuilder CreateStage(int order, Guid parentId, INType stageType)
        {
            if (stageType == null || stageType.Id == -1)
                throw new PilotException("Workflow stage type not found in the configuration.");
            // The stage id is generated here, so the returned builder and Builders are the only
            // way to reach it.
            var obj = CreateObject(Guid.NewGuid(), parentId, stageType.Id);
            var builder = StageChangeBuilder.CreateNewStage(order, obj, this, _modifierBackend);
            Builders[obj.Id] = builder;
            return builder;
        }

        public DObject CreateObject(Guid id, Guid parentId, int typeId)
        {
            // Creator and creation time come from the backend's current person and the UTC clock
            // at call time.
            var obj = new DObject { Id = id, ParentId = parentId, TypeId = typeId, CreatorId = _modifierBackend.CurrentPerson().Id, Created = DateTime.UtcNow };
            if (parentId == Guid.Empty)
            {
                // если parentId == 0 - то добавляем АС, то есть устанавливаем права на СЕБЯ
                obj.Access.Add(new AccessRecord(0, _modifierBackend.CurrentPerson().Positions.First(), obj.Id,
                    new Access(AccessLevel.Full, DateTime.MaxValue, AccessInheritance.None)));
            }
            else
            {
                // EditObject reuses a parent builder that already exists. Creating two stages
                // under workflow W therefore adds both children to W's single builder instead of
                // creating two competing builders.
                var parent = EditObject(parentId);
                parent.AddChild(obj.Id, typeId);
            }
            return obj;
        }

        public ICommonChangeBuilder EditObject(Guid id)
        {
            // Returning the held builder keeps earlier edits to this object in one place.
            if (Builders.TryGetValue(id, out var existingBuilder))
                return existingBuilder;
            
            var parent = _modifierBackend.GetObject(id);
            // The builder is stored under the backend object's Id, so later calls to EditObject
            // find it.
            existingBuilder = EditChangeBuilder(parent.Id, parent.Dto);
            return existingBuilder;
        }

        private ICommonChangeBuilder EditChangeBuilder(Guid builderId, DObject @new)
        {
            var builder = CommonChangeBuilder.EditExisting(@new, this);
            Builders[builderId] = builder;
            return builder;
        }

        /// <summary>
        /// An explicit implementation, so it is reachable only through the interface and always
        /// throws.
        /// </summary>
        Guid INextTaskModifier.Apply() => throw new NotSupportedException("Use GrpcBackend.ApplyAsync with Changes");
    }
}
