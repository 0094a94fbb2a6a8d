/*
 * Orders file snapshots by Created time, and any comparison involving null returns equal.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class HistoryComparer : IComparer<DFilesSnapshot>
    {
        public int Compare(DFilesSnapshot x, DFilesSnapshot y)
        {
            if (x == null || y == null)
                return 0;
            return DateTime.Compare(x.Created, y.Created);
        }
    }
}
