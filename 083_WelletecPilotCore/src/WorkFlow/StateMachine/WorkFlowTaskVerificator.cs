/*
 * Checks that a changed task object is a legal successor of its previous version. The span between
 * old and new is split into consecutive version pairs, each converted to WorkFlowTask values;
 * every pair must follow an allowed transition the current person may perform and keep the
 * validation flag and initiator. Intermediate versions from the new object's version list are
 * loaded so none is skipped. Failures throw ChangeObjectException.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.WorkFlow.Converters;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.WorkFlow.StateMachine
{
    public class WorkFlowTaskVerificator 
    {
        private readonly IStateManagerFactory _stateFactory;
        private readonly IObjectLoader _loader;
        private readonly IDatabaseEntityConverter<INObject, WorkFlowTask> _converter;
        private readonly Func<INObject, bool> _isTaskType;
        private readonly INPerson _person;

        public WorkFlowTaskVerificator(IStateManagerFactory stateFactory,
            IObjectLoader loader,
            IDatabaseEntityConverter<INObject, WorkFlowTask> converter,
            Func<INObject, bool> isTaskType,
            INPerson person)
        {
            if (stateFactory == null)
                throw new ArgumentNullException(nameof(stateFactory));

            if (loader == null)
                throw new ArgumentNullException(nameof(loader));

            if (converter == null)
                throw new ArgumentNullException(nameof(converter));

            if (isTaskType == null)
                throw new ArgumentNullException(nameof(isTaskType));

            _stateFactory = stateFactory;
            _loader = loader;
            _converter = converter;
            _isTaskType = isTaskType;
            _person = person;
        }

        private void VerifyTask(DChange change, DObject parentObject,
            Guid changesetIdentity)
        {
            // Objects that the task-type predicate rejects pass without any check.
            if (_isTaskType == null || !_isTaskType(change.New))
                return;

            var taskVersions = GetVerificationChanges(change, parentObject, changesetIdentity);

            foreach (var taskVersion in taskVersions)
            {
                // Each pair is checked on its own, so every intermediate version must be a legal
                // step from the one before.
                var oldTask = _converter.Convert(taskVersion.Old);
                var newTask = _converter.Convert(taskVersion.New);

                VerifyTaskChange(oldTask, newTask, changesetIdentity);
            }
        }

        public void VerifyTask(INObject oldTask, INObject newTask, Guid changesetIdentity)
        {
            if (oldTask == null)
                throw new ArgumentNullException(nameof(oldTask));

            if (newTask == null)
                throw new ArgumentNullException(nameof(newTask));

            // The parent argument is only read when the change has no old version; here null is
            // passed.
            VerifyTask(new DChange{New = newTask.Dto, Old = oldTask.Dto}, null, changesetIdentity);
        }

        public void VerifyTaskChange(WorkFlowTask fromStateTask, WorkFlowTask toStateTask, Guid changesetIdentity)
        {
            // The verifier starts at the old task's state, and every lookup also runs the
            // permission check for the old task and this person.
            var stateManager = _stateFactory.Create(fromStateTask, fromStateTask.State,
                tran => StateValidator.PermissionValidator(fromStateTask, tran, _person));

            // Keeping the same state skips the transition check; only the field check below
            // applies.
            if (fromStateTask.State != toStateTask.State && !stateManager.CanMoveNext(toStateTask.State))
                throw new ChangeObjectException("Can't add new version of task with improper state.",
                    toStateTask.Id, changesetIdentity, ChangeObjectErrorKind.ObjectVerificationFailed);

            VerifyTaskFields(fromStateTask, toStateTask, changesetIdentity);
        }

        private void VerifyTaskFields(WorkFlowTask oldTask, WorkFlowTask newTask,
            Guid changesetIdentity)
        {
            // Only the validation flag and the initiator position are compared; a change to either
            // is a structural collision.
            var isValidated = oldTask.WithValidationPhase == newTask.WithValidationPhase &&
                              oldTask.TaskInitiatorPositionId == newTask.TaskInitiatorPositionId;

            if (!isValidated)
            {
                throw new ChangeObjectException(
                    "Can't add new version of task with changed: assigned person,initiator and/or validation phase",
                    newTask.Id, changesetIdentity, ChangeObjectErrorKind.StructuralCollision);
            }
        }

        private List<VerificationTuple> GetVerificationChanges(INChange change, INObject parentObject, Guid changesetIdentity)
        {
            var verificationTuple = new List<VerificationTuple>();

            //изменение существующей задачи
            if (change.Old != null)
            {
                var versions = change.New.TaskVersions().ToList();

                // If the old object has a different id, the start is its position in the new
                // version list; if the ids match, the start is the old object's version count.
                var oldVersionIndex = change.Old.Id != change.New.Id
                    ? versions.FindIndex(x => x == change.Old.Id)
                    : change.Old.TaskVersionsCount();
                // Example: five listed versions and the old object at index 2 give a difference of
                // 3.
                var newVersionIndex = versions.Count;

                //изменение только самой задачи
                var diff = newVersionIndex - oldVersionIndex;
                // Zero or less means no version was added between old and new, which is rejected.
                if (diff <= 0)
                    throw new ChangeObjectException("Change without creation of the task version is not allowed",
                        change.New.Id, changesetIdentity, ChangeObjectErrorKind.StructuralCollision);

                if (diff == 1)
                {
                    verificationTuple.Add(new VerificationTuple {New = change.New, Old = change.Old});
                    return verificationTuple;
                }

                // With the start at 2 and 5 listed versions, this pairs versions 2 and 3, then 3
                // and 4, each loaded through the loader.
                while (oldVersionIndex + 1 < newVersionIndex)
                {
                    verificationTuple.Add(new VerificationTuple
                    {
                        Old = _loader.LoadObject(versions[oldVersionIndex]),
                        New = _loader.LoadObject(versions[oldVersionIndex + 1])
                    });

                    oldVersionIndex++;
                }

                // The last listed version is then paired with the incoming object, giving three
                // pairs for a difference of 3.
                verificationTuple.Add(new VerificationTuple
                {
                    New = change.New, Old = _loader.LoadObject(versions.Last())
                });
            }
            else
            {
                // A task with no old version is new: it only has to appear in its parent's version
                // list, and no state check runs for it.
                var versions = parentObject.TaskVersions().ToList();

                var index = versions.FindIndex(x => x == change.New.Id);
                if (index < 0)
                    throw new ChangeObjectException("Parent should contain all versions of its children",
                        parentObject.Id, changesetIdentity, ChangeObjectErrorKind.StructuralCollision);
            }

            return verificationTuple;
        }
    }

    /// <summary>
    /// One old and new object pair verified as a single step.
    /// </summary>
    internal class VerificationTuple
    {
        public INObject Old { get; set; }
        public INObject New { get; set; }
    }
}
