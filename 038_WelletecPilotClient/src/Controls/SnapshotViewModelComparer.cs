/*
 * Orders file snapshots by Date, newest first, because y's date is compared against x's.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls
{
    class SnapshotViewModelComparer : IComparer<FileSnapshotViewModel>
    {
        public int Compare(FileSnapshotViewModel x, FileSnapshotViewModel y)
        {
            return DateTime.Compare(y.Date, x.Date);
        }
    }
}
