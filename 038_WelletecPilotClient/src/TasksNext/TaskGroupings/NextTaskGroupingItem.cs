/*
 * Immutable titled list of grouping levels, built directly or from a stored grouping definition by
 * converting each of its levels. The constructor copies the given sequence into its own list, so
 * later changes to the source are not seen.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    public class NextTaskGroupingItem : INextTaskGroupingItem
    {
        private readonly string _title;
        private readonly List<NextTaskGroupingLevelItem> _levels = new List<NextTaskGroupingLevelItem>();

        public NextTaskGroupingItem(string title, IEnumerable<NextTaskGroupingLevelItem> levels)
        {
            _title = title;
            _levels.AddRange(levels);
        }

        public string Title => _title;
        public IEnumerable<INextTaskGroupingLevelItem> Levels => _levels;

        /// <summary>
        /// Select is lazy here, but the constructor's AddRange enumerates it at once.
        /// </summary>
        public static NextTaskGroupingItem FromGrouping(TaskGrouping grouping)
        {
            return new NextTaskGroupingItem(
                grouping.Title,
                grouping.Levels.Select(x => NextTaskGroupingLevelItem.FromGroupingLevel(x)));
        }
    }
}
