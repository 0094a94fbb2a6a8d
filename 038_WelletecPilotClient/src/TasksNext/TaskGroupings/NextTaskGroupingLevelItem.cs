/*
 * Immutable grouping level holding a display name, the field to group on and the sort direction.
 * FromGroupingLevel copies these three values from a stored grouping level. When comparers are
 * built, Ascending false becomes descending order.
 */
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    public class NextTaskGroupingLevelItem : INextTaskGroupingLevelItem
    {
        private readonly string _name;
        private readonly GroupingField _groupingField;
        private readonly bool _ascending;

        public NextTaskGroupingLevelItem(string name, GroupingField groupingField, bool ascending)
        {
            _name = name;
            _groupingField = groupingField;
            _ascending = ascending;
        }

        public string Name => _name;
        public GroupingField GroupingField => _groupingField;
        public bool Ascending => _ascending;

        public static NextTaskGroupingLevelItem FromGroupingLevel(TaskGroupingLevel level)
        {
            return new NextTaskGroupingLevelItem(level.Name, level.GroupingField, level.Ascending);
        }
    }
}
