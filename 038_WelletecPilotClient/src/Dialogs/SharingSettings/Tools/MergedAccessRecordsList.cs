/*
 * Stores the result of merging access records: the merged list, a map from each record to its
 * twins, and whether the list was reduced to an intersection. All values are set once in the
 * constructor.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SharingSettings.Tools
{
    internal class MergedAccessRecordsList
    {
        public MergedAccessRecordsList(List<AccessRecord> accessRecords, Dictionary<AccessRecord, List<AccessRecord>> twins, bool isReducedToIntersection)
        {
            AccessRecords = accessRecords;
            Twins = twins;
            IsReducedToIntersection = isReducedToIntersection;
        }

        public List<AccessRecord> AccessRecords { get; }

        /// <summary>
        /// The dictionary and lists are stored by reference, so later changes by the caller show
        /// through here.
        /// </summary>
        public Dictionary<AccessRecord, List<AccessRecord>> Twins { get; }

        public bool IsReducedToIntersection { get; }

    }
}
