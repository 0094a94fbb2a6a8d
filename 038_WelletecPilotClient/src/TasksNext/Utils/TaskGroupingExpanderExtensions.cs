/*
 * Builds a text key for a grouping expander from the names of the groups that enclose it, so that
 * expanded states can be stored and looked up per group path.
 */
using Welletec.Pilot.Client.TasksNext.Controls;
using Welletec.Pilot.Theme.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    public static class TaskGroupingExpanderExtensions
    {
        public static string CalculateGroupPath(this Expander expander)
        {
            DependencyObject item = expander;
            List<GroupItem> groupsHierarchy = new List<GroupItem>();

            // The walk stops at the enclosing NextTasksListView, or at the visual root if there is
            // none.
            while (item != null && !(item is NextTasksListView))
            {
                if (item is GroupItem groupItem)
                {
                    groupsHierarchy.Add(groupItem);
                }

                item = VisualTreeHelper.GetParent(item);
            }

            // Reversing puts the outermost group first. Example: outer group A holding inner group
            // B gives "AB", with no separator.
            groupsHierarchy.Reverse();

            StringBuilder sb = new StringBuilder();

            foreach (var groupItem in groupsHierarchy)
            {
                if (groupItem?.Content is System.Windows.Data.CollectionViewGroup group)
                {
                    sb.Append(group.Name);
                }
            }

            return sb.ToString();
        }
    }
}
