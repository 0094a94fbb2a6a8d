/*
 * Rewrites the Created and Reason values of an object's file snapshots so that only the earliest
 * entry may keep the object's own creation time. The collected times are sorted. Every later entry
 * equal to obj.Created is moved past the latest time in one-second steps and given an empty
 * reason. The list is sorted again and written back in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20160513
    {
        public static void UpdateObj(DObject obj)
        {
            var timesList = new List<Tuple<DateTime,string>>();
            timesList.Add(new Tuple<DateTime,string>(obj.ActualFileSnapshot.Created, obj.ActualFileSnapshot.Reason));
            timesList.AddRange(obj.PreviousFileSnapshots.Select(s => new Tuple<DateTime, string>(s.Created, s.Reason)));

            // OrderBy on a Tuple compares the time first and the reason second, so equal times end
            // up ordered by reason.
            var times = timesList
                .OrderBy(x => x)
                .ToArray();

            var date = times.Max(x => x.Item1);
            // Starting at 1 leaves the earliest entry unchanged even when it equals obj.Created;
            // e.g. [C, C, T] with T the latest becomes [C, T+1s, T] and, after re-sorting, [C, T,
            // T+1s].
            for (var i = 1; i < times.Length; i++)
            {
                if (times[i].Item1 == obj.Created)
                {
                    date = date.AddSeconds(1);
                    times[i] = new Tuple<DateTime, string>(date, string.Empty);
                }
            }
            
            times = times
                .OrderBy(x => x)
                .ToArray();

            var snapshots = new List<DFilesSnapshot>();
            snapshots.AddRange(obj.PreviousFileSnapshots);
            snapshots.Add(obj.ActualFileSnapshot);

            // Times go to the previous snapshots first and to the actual snapshot last, so the
            // actual snapshot receives the latest time.
            for (var i = 0; i < snapshots.Count; i++)
            {
                snapshots[i].Created = times[i].Item1;
                snapshots[i].Reason = times[i].Item2;
            }
        }
    }
}
