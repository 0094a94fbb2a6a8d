/*
 * Stages changes to a model-check journal object on a shared IModifier, and ApplyAsync commits
 * them and waits for the data source to receive the change set. SetUpdated, SetOperationId,
 * UpdateState and UpdateProgress first read the stored attribute and return false, staging
 * nothing, when the value is already there, so callers can skip empty commits. SetError and
 * UpdateState call each other. A non-null error moves the state to Error, and moving to Processing
 * clears the last error. Nothing reaches the data source until ApplyAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    class BimModelCheckerModifier : IBimModelCheckerModifier
    {
        private readonly IModifier _modifier;
        private readonly IDataSource _source;
        private readonly IFileStorage _fileStorageProvider;

        public BimModelCheckerModifier(IModifier modifier, IDataSource source, IFileStorage fileStorageProvider)
        {
            _modifier = modifier;
            _source = source;
            _fileStorageProvider = fileStorageProvider;
        }

        /// <summary>
        /// Replaces the results attachment with a new file. Contains matches anywhere in a file
        /// name, so every file named with ".imcbm2" or ".imcbm" is deleted first.
        /// </summary>
        public void SetResults(INObject journal, BimModelCheckResults clientBimModelCheckResults)
        {
            var guid = Guid.NewGuid();
            // The same new guid names the storage file and identifies the attachment added below.
            var resultFileName = _fileStorageProvider.CreateFile(guid, ".imcbm2");
            var builder = _modifier.EditObject(journal.Id);

            foreach (var attachedFile in journal.ActualFileSnapshot.Files.Where(x => x.Name.Contains(".imcbm2") || x.Name.Contains(".imcbm")))
            {
                builder.DeleteFile(attachedFile.Id);
            }

            BimModelCheckerSerialize.Serialize(clientBimModelCheckResults, resultFileName);

            builder.AddLocalFile(guid, resultFileName, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow, _fileStorageProvider);
        }

        public bool SetUpdated(Guid journalId, DateTime updated)
        {
            var obj = _source.GetObject(journalId);

            // A missing attribute or one with no date counts as null, so the new time is always
            // written in that case.
            var detectionUpdated = obj.Attributes.TryGetValue("updated", out var v) 
                ? v.DateValue
                : null;

            if (detectionUpdated.HasValue && detectionUpdated.Value == updated)
            {
                return false;
            }

            _modifier.EditObject(journalId).SetAttribute("updated", new DValue { DateValue = updated });

            return true;
        }

        public bool SetOperationId(Guid journalId, Guid operationId)
        {
            var obj = _source.GetObject(journalId);

            Guid? currentOperationId = null;
            // The stored id is read back through its string form; a value that does not parse
            // counts as absent and is overwritten.
            if (obj.Attributes.TryGetValue("issuesDetectionOperationId", out var ov) &&
                Guid.TryParse(ov.ToString(), out var o))
            {
                currentOperationId = o;
            }

            if (currentOperationId.HasValue && currentOperationId.Value == operationId)
            {
                return false;
            }

            _modifier.EditObject(journalId).SetAttribute("issuesDetectionOperationId", operationId);

            return true;
        }

        /// <summary>
        /// When errorText is null, only the stored error is removed and the state is left alone,
        /// which stops UpdateState(Processing) and SetError from calling each other in a loop. An
        /// empty string still sets the state to Error but removes the error text.
        /// </summary>
        public void SetError(Guid journalId, string errorText)
        {
            if (errorText != null)
            {
                UpdateState(journalId, ServerOperationStatus.Error);
            }

            var builder = _modifier.EditObject(journalId);
            if (string.IsNullOrEmpty(errorText))
            {
                builder.RemoveAttribute("issuesDetectionProcessLastError");
            }
            else
            {
                builder.SetAttribute("issuesDetectionProcessLastError", errorText);
            }
        }

        public bool UpdateState(Guid journalId, ServerOperationStatus state)
        {
            var obj = _source.GetObject(journalId);

            ServerOperationStatus? currentState = null;
            if (obj.Attributes.TryGetValue("issuesDetectionProcessState", out var v))
            {
                var s = v.IntValue;
                if (s.HasValue)
                {
                    currentState = (ServerOperationStatus)s;
                }
            }

            if (currentState.HasValue && currentState.Value == state)
            {
                return false;
            }

            // The last error is cleared when a new run enters Processing, before the new state is
            // staged.
            if (state == ServerOperationStatus.Processing)
            {
                SetError(journalId, null);
            }

            _modifier.EditObject(journalId).SetAttribute("issuesDetectionProcessState", (int)state);

            return true;
        }

        public bool UpdateProgress(Guid journalId, int total, int processed, int successes, int failed)
        {
            var obj = _source.GetObject(journalId);

            // Progress is stored as four ints: total, processed, successes, failed. A null array,
            // a different length or any differing value is overwritten.
            if (obj.Attributes.TryGetValue("issuesDetectionProcessProgress", out var v))
            {
                var progress = v.ArrayIntValue;
                if (progress != null && progress.Length == 4 && progress[0] == total && progress[1] == processed && progress[2] == successes && progress[3] == failed)
                {
                    return false;
                }
            }            

            _modifier.EditObject(journalId).SetAttribute("issuesDetectionProcessProgress", new[] { total, processed, successes, failed });

            return true;
        }

        /// <summary>
        /// Applies everything staged on this modifier so far, including changes from earlier calls
        /// that were not yet applied.
        /// </summary>
        public async Task ApplyAsync()
        {
            var changeSetId = _modifier.Apply();
            await _source.WaitChangeSetAsync(changeSetId);
        }
    }
}
