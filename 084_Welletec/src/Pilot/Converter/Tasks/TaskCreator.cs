/*
 * Builds the object tree for one task: a workflow under a month folder, a stage under the
 * workflow, the task under the stage, and a chat under the task. It also builds chat messages and
 * task folders. Every object is made through CreateNewObject, which stamps the creator and UTC
 * creation time, records the object in this instance's set, registers it in the parent's Children,
 * and copies the parent's access. Callers then read GetCreatedObjects to persist everything this
 * instance made, so one instance should cover the objects that belong together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tasks
{
    internal class TaskCreator
    {
        private readonly IEnumerable<MType> _types;
        /// <summary>
        /// Every object this instance created, including folders and chat messages, in the order
        /// the caller will persist them.
        /// </summary>
        private readonly HashSet<DObject> _createdObjects = new HashSet<DObject>();

        public TaskCreator(IEnumerable<MType> types)
        {
            _types = types;
        }

        public TaskObjectBuilder NewTask(DObject monthFolder, DPerson initiator, string title, string description, out DObject chatObject)
        {
            var taskId = Guid.NewGuid();
            var workflow = NewWorkflow(monthFolder, title, description, Enumerable.Empty<Guid>(), initiator);
            var type = GetType("Task");
            // The stage is always order 1 because each task gets exactly one stage here.
            var stage = NewStage(workflow, 1, initiator);
            // The title and initiator are read back from the workflow object, so the task mirrors
            // what NewWorkflow stored; the assignment date is set to now and can be overwritten
            // later by the caller.
            TaskObjectBuilder taskObject = CreateNewObject(taskId, stage, type.Id, initiator.Id).SetTitle(workflow.GetTaskTitle())
                        .SetDescription(description)
                        .SetInitiator(workflow.GetInitiatorPosition())
                        .SetState(State.Planned)
                        .SetDateOfAssignment(DateTime.UtcNow)
                        .SetIsVersion(false);
            var chatType = GetType("Chat_type");
            // The chat is parented to the task object itself and returned through the out
            // parameter, for later messages.
            chatObject = CreateNewObject(Guid.NewGuid(), taskObject.GetCreatedObject(), chatType.Id, initiator.Id).GetCreatedObject();
            return taskObject;
        }

        public TaskObjectBuilder CreateTaskMessage(DObject chat, DPerson author)
        {
            var type = GetType("Chat_message_type");
            return CreateNewObject(Guid.NewGuid(), chat, type.Id, author.Id);
        }

        public IEnumerable<DObject> GetCreatedObjects()
        {
            return _createdObjects;
        }

        private DObject NewWorkflow(DObject monthFolder, string title, string description, IEnumerable<Guid> attachments,
            DPerson initiator)
        {
            // A null title becomes empty rather than being stored as null.
            var taskTitle = title ?? string.Empty;
            var type = GetType("Task_Workflow");
            Guid wfId = Guid.NewGuid();
            
            // Uses the first position of the initiator; a person with no positions yields the
            // default value.
            var iniatorPosition = initiator.Positions.FirstOrDefault();
            return CreateNewObject(wfId, monthFolder, type.Id, initiator.Id).SetTitle(taskTitle)
                                                               .SetDescription(description)
                                                               .SetInitiator(iniatorPosition)
                                                               .GetCreatedObject();
        }

        private DObject NewStage(DObject parentWorkflow, long order, DPerson initiator)
        {
            var stage = GetType("Task_Stage");
            return CreateNewObject(Guid.NewGuid(), parentWorkflow, stage.Id, initiator.Id).SetStageOrder(order).GetCreatedObject();
        }

        private MType GetType(string name)
        {
            // An unknown name yields a fresh MType instead of null, so callers can read .Id
            // without a check.
            return _types.FirstOrDefault(x => x.Name == name) ?? new MType();
        }

        private TaskObjectBuilder CreateNewObject(Guid id, DObject parent, int typeId, int creatorId)
        {
            var newObject = new DObject { Id = id, ParentId = parent.Id, TypeId = typeId, CreatorId = creatorId, Created = DateTime.UtcNow };
            _createdObjects.Add(newObject);
            // The new object is listed under its parent, which is why parents must also be
            // persisted after their children are created.
            parent.Children.Add(id, typeId);

            // The new object inherits the parent's access records through the builder.
            return new TaskObjectBuilder(_types, newObject).SetAccess(parent.Access);
        }

        public DObject CreateTaskFolder(DObject parent, string name, DPerson creator)
        {
            var typeFolder = GetType("Task_Folder");

            // The folder name is stored as the "Name" attribute.
            return CreateNewObject(Guid.NewGuid(), parent, typeFolder.Id, creator.Id)
                    .SetAttribute("Name", name)
                    .SetAccess(parent.Access).GetCreatedObject();
        }
    }
}
