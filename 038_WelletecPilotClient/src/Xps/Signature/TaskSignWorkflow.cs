/*
 * Advances tasks of the by-attachment kind once the current person has signed their XPS
 * attachments. It starts from a signed document and loads the tasks linked to it through
 * TaskAttachments relations. It skips non-tasks, other task kinds and tasks whose executor
 * position is not one of the person's org units. It then loads the initiator attachments and keeps
 * those matching the version recorded on the task. The public four-argument overload moves the
 * task from Assignment to AwaitingConsideration, then on to Control, based on the person's
 * signatures for the executor role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.Signature
{
    class TaskSignWorkflow
    {
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;

        public TaskSignWorkflow(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
        }

        public void MoveTaskByAttachment(IXpsDocumentObject signedObject)
        {
            var repository = _context.GetRepository();
            // The signed document's TaskAttachments relation targets are loaded as objects, and
            // each one goes through the per-task checks below.
            var loader = new SimultaneousLoader(new ObjectsLoader(repository, _context.GetConnectionListener(_dispatcher), _dispatcher));
            loader.Load(
                signedObject.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId),
                tasks =>
                {
                    foreach (var task in tasks)
                    {
                        MoveTaskByAttachment(task, repository, _dispatcher);
                    }
                },
                null);
        }

        private void MoveTaskByAttachment(IObject obj, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            // Relation targets whose type is not named Task are ignored.
            if (obj.Type.Name != "Task")
                return;

            var task = obj.ToTask();
            if (task.Kind != TaskKind.By_attachment)
                return;

            var person = repository.CurrentPerson();
            // Stops unless the task's executor position is one of the current person's org units.
            if (person.AllOrgUnits.All(x => x != task.GetExecutorPosition()))
                return;

            var loader = new SimultaneousLoader(new ObjectsLoader(repository, _context.GetConnectionListener(dispatcher), dispatcher));
            
            IList<IObject> actualVersionAttachemnts = new List<IObject>();
            
            loader.Load(task.InitiatorAttachments,
                attachments =>
                {
                    foreach (var attachment in attachments)
                    {
                        // An attachment is kept only when its current snapshot's Created value
                        // equals the VersionId on the task's relation to it. Attachments whose
                        // current snapshot does not match are therefore left out.
                        var version = obj.Relations.FirstOrDefault(x => x.Type == RelationType.TaskAttachments && x.TargetId == attachment.Id).VersionId;
                        if (attachment.ActualFileSnapshot.Created.Equals(version))
                        {
                            actualVersionAttachemnts.Add(attachment);
                        }
                    }
                    
                    MoveTaskByAttachment(obj, repository, actualVersionAttachemnts, person);
                },
               null);
        }

        public void MoveTaskByAttachment(IObject obj, IProjectionsRepository repository, IEnumerable<IObject> attachments, INPerson person)
        {
            var task = obj.ToTask();
            
            string executorRole = task.ExecutorRole;
            var state = task.State;
            
            // The list is materialised once because both Any and All enumerate it.
            IList<IObject> actualVersionAttachemnts = attachments as IList<IObject> ?? attachments.ToList();
                
            //Если есть подпись и задача ждет моей подписи, перемещаем ее на согласование
            if (actualVersionAttachemnts.Any(a => HasSign(a, person, executorRole)) && task.State == State.Assignment)
            {
                var tm = repository.NewTaskModifier();
                tm.Edit(task.Id).SetState(State.AwaitingConsideration);
                tm.Apply();

                // Records the state just applied so the second check sees it.
                state = State.AwaitingConsideration;
            }

            //Если есть подпись и задача на согласовании,перемещаем ее на контроль
            if (actualVersionAttachemnts.All(a => HasSign(a, person, executorRole)) && state == State.AwaitingConsideration)
            {
                // The executor change and the state change are queued on one modifier and applied
                // together.
                var tm = repository.NewTaskModifier();
                    
                //меняем исполнителя
                if (task.GetExecutorPosition() != person.MainPosition())
                {
                    tm.Edit(task.Id).SetExecutor(person.MainPosition());
                }
                        
                tm.Edit(task.Id).SetState(State.Control);

                tm.Apply();
            }
        }



        /// <summary>
        /// Проверяет наличие подписи для заданной роли у приложенного документа
        /// </summary>
        /// <param name="obj">приложенный документ</param>
        /// <param name="person">персона</param>
        /// <param name="role">роль</param>
        /// <returns>true - наличие подписи, false - отсутствие подиси</returns>
        private bool HasSign(IObject obj, INPerson person, string role)
        {
            // Only the first XPS-like file of the current snapshot is checked; a document with
            // none counts as unsigned.
            var file = obj.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name.IsXpsAlike());
            if (file == null)
                return false;

            var signature = file.Signatures.FirstOrDefault(x =>
                person.AllOrgUnits.Contains(x.PositionId) &&
                x.Role == role);

            // A matching signature entry whose Sign is null also counts as unsigned.
            return signature?.Sign != null;
        }
    }
}
