/*
 * Orders file snapshots by creation time, earliest first; a null on either side counts as equal
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    class HistoryComparer : IComparer<DFilesSnapshot>
    {
        public int Compare(DFilesSnapshot x, DFilesSnapshot y)
        {
            if(x == null || y == null)
            {
                return 0;
            }
            return DateTime.Compare(x.Created, y.Created);
        }
    }
}
