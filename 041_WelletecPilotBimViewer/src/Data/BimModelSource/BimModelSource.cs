/*
 * Counts node changes between two model versions and decides, for each model part or shortcut
 * Guid, whether it loads. VersionsComparisonInfo holds five counts that are combined with +
 * starting from Empty. Each filter answers ShouldLoad from a Guid set fixed at construction: one
 * acts as an allow list and the other as a deny list.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public struct VersionsComparisonInfo
    {
        /// <summary>
        /// Adds the counts field by field, so per-part results can be folded into one total. For
        /// example, (2,1,0,3,5) + (1,0,4,0,2) gives (3,1,4,3,7).
        /// </summary>
        public static VersionsComparisonInfo operator +(VersionsComparisonInfo versionsComparisonInfoFirst, VersionsComparisonInfo versionsComparisonInfoSecond)
        {
            return new VersionsComparisonInfo(
                versionsComparisonInfoFirst.AddedNodes + versionsComparisonInfoSecond.AddedNodes,
                versionsComparisonInfoFirst.ModifiedNodes + versionsComparisonInfoSecond.ModifiedNodes,
                versionsComparisonInfoFirst.AttributesModifiedNodes + versionsComparisonInfoSecond.AttributesModifiedNodes,
                versionsComparisonInfoFirst.DeletedNodes + versionsComparisonInfoSecond.DeletedNodes,
                versionsComparisonInfoFirst.UnchangedNodes + versionsComparisonInfoSecond.UnchangedNodes);
        }

        public readonly int AddedNodes;
        public readonly int ModifiedNodes;
        public readonly int AttributesModifiedNodes;
        public readonly int DeletedNodes;
        public readonly int UnchangedNodes;

        /// <summary>
        /// Every count is zero, so adding Empty to any value leaves it unchanged, which makes it
        /// the starting point for sums.
        /// </summary>
        public static VersionsComparisonInfo Empty { get; } = new VersionsComparisonInfo(0, 0, 0, 0, 0);

        public VersionsComparisonInfo(
            int addedNodes,
            int modifiedNodes,
            int attributesModified,
            int deletedNodes,
            int unchangedNodes)
        {
            AddedNodes = addedNodes;
            ModifiedNodes = modifiedNodes;
            AttributesModifiedNodes = attributesModified;
            DeletedNodes = deletedNodes;
            UnchangedNodes = unchangedNodes;
        }
    }

    public class LoadOnlySpecifiedFilter: IModelPartFilter
    {
        private HashSet<Guid> _specifiedIds;

        public LoadOnlySpecifiedFilter(IEnumerable<Guid> specifiedIds)
        {
            // The IDs are copied into a set, so duplicates collapse, later changes to the passed
            // sequence have no effect, and a null sequence throws.
            _specifiedIds = new HashSet<Guid>(specifiedIds);
        }

        public bool ShouldLoad(Guid modelPartOrShortcutId)
        {
            // With an empty set, nothing loads.
            return _specifiedIds.Contains(modelPartOrShortcutId);
        }   
    }

    public class LoadExcludingSpecifiedFilter : IModelPartFilter
    {
        private HashSet<Guid> _specifiedIds;

        public LoadExcludingSpecifiedFilter(IEnumerable<Guid> specifiedIds)
        {
            _specifiedIds = new HashSet<Guid>(specifiedIds);
        }

        public bool ShouldLoad(Guid modelPartOrShortcutId)
        {
            // This is the inverse of the allow list, so an empty set lets every part or shortcut
            // load.
            return !_specifiedIds.Contains(modelPartOrShortcutId);
        }
    }
}
