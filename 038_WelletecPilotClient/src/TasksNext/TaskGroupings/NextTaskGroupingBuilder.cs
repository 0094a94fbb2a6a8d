/*
 * Turns a grouping definition into what a collection view needs: one group description per level
 * and one sort comparer per level. Both are chosen from each level's grouping field. Its attribute
 * type picks the header value converter and the comparer type. DateTime, OrgUnit and UserState
 * fields get their own converters, and all other types use the default converter. Group
 * descriptions bind by the field's attribute name, while comparers sort by its Lucene name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.Client.TasksNext.Utils;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Lucene.Net.Documents;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    internal static class NextTaskGroupingBuilder
    {
        /// <summary>
        /// Only UserState and OrgUnit attributes get a dedicated comparer type. Every other type,
        /// DateTime included, falls to Default.
        /// </summary>
        public static ComparerType GetComparerType(GroupingField groupingField)
        {
            switch (groupingField.AttributeType)
            {
                case MAttrType.UserState:
                    return ComparerType.UserStateTitle;
                case MAttrType.OrgUnit:
                    return ComparerType.OrgUnitTitle;
                default:
                    return ComparerType.Default;
            }
        }

        public static PropertyGroupDescription CreateGroupDescription(INextTaskGroupingLevelItem level, 
                IProjectionsRepository repository, Func<IReadOnlyDictionary<Guid, INUserState>> getUserStates)
        {
            var field = level.GroupingField;
            // The binding path indexes the task's attributes by field name. For a field named
            // Deadline it gives StorageItem.Attributes[Deadline].Value.
            string propertyName = $"StorageItem.Attributes[{field.Name}].Value";

            // The level name and field title go to every converter, whatever the attribute type.
            switch (field.AttributeType)
            {
                case MAttrType.DateTime:
                    return new PropertyGroupDescription(propertyName, new RelativeDateTaskValueConverter(level.Name, field.Title));
                    
                case MAttrType.OrgUnit:
                    return new PropertyGroupDescription(propertyName, new OrgUnitTaskValueConverter(repository, level.Name, field.Title));
                    
                case MAttrType.UserState:
                    return new PropertyGroupDescription(propertyName, new UserStateTaskValueConverter(getUserStates, level.Name, field.Title));
                    
                default:
                    return new PropertyGroupDescription(propertyName, new DefaultTaskValueConverter(level.Name, field.Title));
            }
        }

        /// <summary>
        /// Builds one comparer per level, in level order. The level's Ascending flag picks the sort
        /// direction, and dates are compared at millisecond resolution. User states and people by
        /// position are passed as functions, so the comparers can read current data when they
        /// compare rather than a snapshot taken here.
        /// </summary>
        public static List<NextTaskSortingComparer> CreateComparers(INextTaskGroupingItem grouping, 
                LucineFieldNameMapper fieldNameMapper, Func<IReadOnlyDictionary<int, INPerson>> getPeopleByPositions, 
                Func<IReadOnlyDictionary<Guid, INUserState>> getUserStates)
        {
            return grouping.Levels.Select(level =>
                new NextTaskSortingComparer(
                    fieldNameMapper, 
                    new SortStateS(level.GroupingField.LuceneName, level.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending),
                    getPeopleByPositions, getUserStates, GetComparerType(level.GroupingField), false, DateResolution.MILLISECOND)
                ).ToList();
        }
    }
}
