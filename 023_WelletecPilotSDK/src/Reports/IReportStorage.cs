/*
 * Tracks unsaved report edits by id. It reports whether changes exist and when they were made,
 * commits them (optionally under a file name) or reverts them, reads and writes data, and raises
 * Changed.
 */
using System;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportStorage
    {
        bool HasChanges(Guid reportId);
        DateTime GetLastModifiedTime(Guid reportId);
        void CommitChanges(Guid reportId);
        void CommitChanges(Guid reportId, string fileName);
        void RevertChanges(Guid reportId);
        byte[] GetData(Guid objId, Guid? fileVersionId);
        void SetData(Guid objId, Func<IDataObject, byte[]> getData);
        event EventHandler<ReportStorageChangedEventArgs> Changed;
    }
}
