/*
 * Reads and writes a journal's collision results and its detection status attributes. GetResults
 * merges the journal's .crbm files into a temporary database, reads it back and reports whether
 * the stored format is old. UpdateResults writes new results to a fresh file and attaches it to
 * the journal. The Set and Update methods compare against the current attribute, edit only when
 * the value differs, and return whether they did. All edits go through the modifier, and
 * ApplyAsync applies them and waits for the change set, so callers batch edits and then call it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.BimServer.Process.Data;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    class CollisionModifier : ICollisionModifier
    {
        private readonly IModifier _modifier;
        private readonly IDataSource _source;
        private readonly IFileStorage _fileStorageProvider;

        public CollisionModifier(IModifier modifier, IDataSource source, IFileStorage fileStorageProvider)
        {
            _modifier = modifier;
            _source = source;
            _fileStorageProvider = fileStorageProvider;
        }

        public void UpdateResults(Guid journalId, ICollisionResults result, bool createSnapshot)
        {
            // A fresh id keeps this file apart from the journal-id file that GetResults creates
            // and deletes.
            var id = Guid.NewGuid();
            var fileName = string.Empty;
            using (var resultFile = new CollisionResultFile(_fileStorageProvider.CreateFile(id, ".crbm")))
            {
                resultFile.AddResults(result);
                // The writer is disposed before the file is attached, and the name comes from
                // CollisionResultFile, which always reports "file.crbm".
                fileName = resultFile.GetDocumentInfo().Name;
            }
            var t = _modifier.EditObject(journalId);
            // The snapshot is requested on the same edit before the file is added.
            if (createSnapshot)
                t.CreateSnapshot("Collision jornal version were changed");
            t.AddLocalFile(id, fileName, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow, _fileStorageProvider);
        }

        public ICollisionResults GetResults(Guid journalId, out bool needToCreateSnapshot)
        {
            needToCreateSnapshot = false;
            var oldFiles = _source.GetObject(journalId).ActualFileSnapshot.Files
                .Where(f => f.Name.ToLowerInvariant().EndsWith(".crbm"));
            // Clears any leftover file under the journal id so the merge starts from an empty
            // database.
            _fileStorageProvider.DeleteFile(journalId);
            var filename = _fileStorageProvider.CreateFile(journalId, ".crbm");
            // Merge returns each source file's format version, and the minimum is kept. Starting
            // from 3 means a journal with no .crbm files counts as current.
            var version = 3L;
            ICollisionResults result;
            using (var writer = new BimCollisionsDatabaseMerger(filename))
            {
                foreach (var oldFile in oldFiles)
                {
                    IFileInfo info = _fileStorageProvider.OpenFile(oldFile);
                    version = Math.Min(writer.Merge(info.PhysicalPath), version);
                    _fileStorageProvider.DeleteFile(oldFile.Id);
                }
            }
            using (var reader = new CollisionDetectorReader(filename))
            {
                result = reader.GetResults();
            }
            // Example: sources of version 3 and 1 give 1, so a snapshot is needed and results are
            // flagged as lacking model part ids. Version 2 needs a snapshot but leaves that flag
            // false.
            needToCreateSnapshot = version < 3L;
            result.WithIsOldVersionWithoutModelPartId(version <= 1L);
            // The merged database is only temporary and is deleted once the results are in memory.
            _fileStorageProvider.DeleteFile(journalId);
            return result;
        }

        public bool SetTotalIssuesCount(Guid journalId, int issuesCount)
        {
            var file = _source.GetObject(journalId);
            var actualValue = file.Attributes.TryGetValue("issuesCount", out var attribute) ? attribute.IntValue : null;
            // Example: a stored count of 5 with issuesCount 5 returns false and makes no edit; a
            // missing attribute always leads to an edit.
            if (actualValue != null && actualValue == issuesCount)
                return false;
            _modifier.EditObject(journalId).SetAttribute("issuesCount", new DValue { IntValue = issuesCount });
            return true;
        }

        public bool SetUpdated(Guid journalId, DateTime updated)
        {
            var file = _source.GetObject(journalId);
            var actualValue = file.Attributes.TryGetValue("updated", out var attribute) ? attribute.DateValue: null;
            if (actualValue != null && actualValue == updated)
                return false;
            _modifier.EditObject(journalId).SetAttribute("updated", new DValue { DateValue = updated });
            return true;
        }

        public bool SetOperationId(Guid journalId, Guid operationId)
        {
            var file = _source.GetObject(journalId);
            Guid? actualValue = null;
            // A stored value that does not parse as a Guid is treated as absent and gets
            // overwritten.
            if (file.Attributes.TryGetValue("issuesDetectionOperationId", out var attribute) &&
                Guid.TryParse(attribute.ToString(), out var parsedValue))
            {
                actualValue = parsedValue;
            }
            if (actualValue != null && actualValue == operationId)
                return false;
            _modifier.EditObject(journalId).SetAttribute("issuesDetectionOperationId", operationId);
            return true;
        }

        public void SetError(Guid journalId, string errorText)
        {
            // Any non-null text, even an empty string, first moves the state to Error. Null or
            // empty text then removes the error attribute.
            if (errorText != null)
                UpdateState(journalId, ServerOperationStatus.Error);
            var file = _modifier.EditObject(journalId);
            if (string.IsNullOrEmpty(errorText))
            {
                file.RemoveAttribute("issuesDetectionProcessLastError");
            }
            else
            {
                file.SetAttribute("issuesDetectionProcessLastError", errorText);
            }
        }

        public bool UpdateState(Guid journalId, ServerOperationStatus state)
        {
            var file = _source.GetObject(journalId);
            var actualValue = file.Attributes.TryGetValue("issuesDetectionProcessState", out var attribute) ? (ServerOperationStatus?)attribute.IntValue : null;
            if (actualValue != null && actualValue == state)
                return false;
            // Completing clears the last error, and SetError(null) does not call back into
            // UpdateState, so the two cannot loop. The state is stored as a long.
            if (state is ServerOperationStatus.Complete) SetError(journalId, null);
            _modifier.EditObject(journalId).SetAttribute("issuesDetectionProcessState", (long)(int)state);
            return true;
        }

        public bool UpdateProgress(Guid journalId, int total, int processed, int issuesFound)
        {
            var file = _source.GetObject(journalId);

            var actualValue = file.Attributes.TryGetValue("issuesDetectionProcessProgress", out var attribute) ? attribute.ArrayIntValue : null;
            // Progress is stored as [total, processed, issuesFound], and a stored array of any
            // other length is always overwritten.
            if (actualValue != null && actualValue.Length == 3)
            {
                if (actualValue[0] == total && actualValue[1] == processed && actualValue[2] == issuesFound)
                {
                    return false;
                }
            }
            _modifier.EditObject(journalId).SetAttribute("issuesDetectionProcessProgress", new[] { total, processed, issuesFound });
            return true;
        }

        public async Task ApplyAsync()
        {
            // Apply returns the change set id, and the task completes only once the data source
            // has waited on that change set.
            var applyingChangeSetId = _modifier.Apply();
            await _source.WaitChangeSetAsync(applyingChangeSetId);
        }
    }
}
