/*
 * Internal contract exposing two indexed sequences of access record lists, below and above, each
 * with its own count.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal interface IAncestorRecords
    {
        int BelowCount { get; }
        IReadOnlyList<AccessRecord> Below(int index);
        int AboveCount { get; }
        IReadOnlyList<AccessRecord> Above(int index);
    }
}
