/*
 * Keeps a renameable folder with a snapshot of its last saved name. Save creates or edits the
 * folder through the journals modifier and then refreshes the snapshot, and Cancel puts the saved
 * name back.
 */
using System;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// Folder of analytic schemas in a model checker journal; the journal's tree starts with one
    /// (its root).
    /// </summary>
    public class BimModelCheckerAnalyticSchemaFolder : BimModelCheckerTreeItemBase
    {
        private BimModelCheckerAnalyticSchemaFolderState _state;

        public BimModelCheckerAnalyticSchemaFolder(Guid id, Guid parentId, string name, bool isNew)
            : base(id, parentId, name, isNew)
        {
            // A new folder has no snapshot, so Cancel before its first Save leaves the name
            // unchanged.
            if (!isNew)
                _state = new BimModelCheckerAnalyticSchemaFolderState { Id = id, Name = name };
        }

        protected override void SaveItem(IBimJournalsModifier modifier)
        {
            if (IsNew)
                modifier.CreateAnalyticSchemaFolder(Id, ParentId, Name);
            else
                modifier.EditAnalyticSchemaFolder(Id, Name, _state);
            _state = new BimModelCheckerAnalyticSchemaFolderState { Id = Id, Name = Name };
        }

        protected override void CancelItem()
        {
            if (_state != null)
                Name = _state.Name;
        }
    }
}
