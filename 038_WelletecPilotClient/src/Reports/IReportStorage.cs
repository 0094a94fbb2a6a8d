/*
 * Declares storage for report objects: per-object change tracking with commit and revert, raw
 * bytes keyed by object id and optional file version, and listeners for storage changes.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Reports
{
    public interface IReportStorage
    {
        bool HasChanges(IObject obj);
        DateTime GetLastModifiedTime(IObject obj);
        void CommitChanges(IObject obj);
        void RevertChanges(IObject obj);

        byte[] GetData(Guid objId, Guid? fileVersionId);
        void SetData(Guid objId, byte[] bytes);

        void SubscribeChanges(IListener<ReportStorageChangedEventArgs> listener);
    }
}
