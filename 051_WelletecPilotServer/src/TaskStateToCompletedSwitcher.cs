/*
 * Decides whether an agreement task in the OnCompletion state can move to Completed, and builds
 * the resulting changes. Do checks each file related to the task and returns the history changes
 * only when all of them pass. Any failed check yields an empty array, so callers get either no
 * changes or the full set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class TaskStateToCompletedSwitcher
    {
        private readonly DObject _task;
        private readonly DObject _oldTask;
        private readonly IObjectLoader _objectLoader;

        public TaskStateToCompletedSwitcher(DChange change, IObjectLoader objectLoader)
        {
            _task = change.New;
            _oldTask = change.Old;
            _objectLoader = objectLoader;
        }

        public IEnumerable<DChange> Do()
        {
            if (!_task.IsAgreement()) return new DChange[0];
            if (_task.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"].IntValue != (int)TaskState.OnCompletion) return new DChange[0];
            var fileIds = _task.Relations.Where(x => x.Type == RelationType.File).Select(x => x.TargetId).ToList();
            if (fileIds.Count == 0) return new DChange[0];
            // One file failing ends the whole check: with two files where only one is signed,
            // nothing is returned.
            foreach (Guid fileId in fileIds)
            {
                var fileObject = _objectLoader.LoadObject(fileId);
                var file = fileObject.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name.IsXpsAlike());
                if (file == null) return new DChange[0];
                long? executorPositionId = _task.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].IntValue;
                // A file counts as signed only if some signature both matches the executor's
                // position and has a non-null Sign.
                bool fileIsNotSigned = file.Signatures.All(signature => signature.PositionId != executorPositionId || signature.Sign == null);
                if (fileIsNotSigned) return new DChange[0];
            }
            
            var taskChange = new DChange { Old = _oldTask, New = _task.Clone() };
            var taskHistoryChanges = TaskHistoryChangeHelper.PrepareHistoryChanges(taskChange);

            taskChange.New.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = (int)TaskState.Completed;
            taskChange.New.Attributes["DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082"] = taskHistoryChanges[1].New.Created;

            // The second history change gets the state value read from the task this switcher was
            // built with.
            taskHistoryChanges[1].New.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"] = _task.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"];

            return taskHistoryChanges;
        }
    }
}
