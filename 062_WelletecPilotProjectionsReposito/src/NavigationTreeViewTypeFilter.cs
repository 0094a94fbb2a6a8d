/*
 * Accepts type ids for a tree view, looking the type up through the repository delegate on each
 * call. After id 1 and the shortcut name are accepted, types with files are rejected. The rest
 * must be non-service user types with at least one child type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class NavigationTreeViewTypeFilter : ITypeFilter
    {
        private readonly Func<IProjectionsRepository> _getRepository;
        public IEnumerable<string> TypeNames { get; } = new HashSet<string>();

        public NavigationTreeViewTypeFilter(Func<IProjectionsRepository> getRepository)
        {
            _getRepository = getRepository;
        }

        public bool Matches(int typeId)
        {
            var type = _getRepository().GetType(typeId);
            return Matches(type);
        }

        private bool Matches(INType type)
        {
            if (type.Id == 1)
                return true; // folder types
            
            if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return true;
            
            if (type.HasFiles)
                return false;
            
            return !type.IsService && type.Kind == TypeKind.User && type.Children.Any();
        }

        /// <summary>
        /// Holds the same rule as the tail of Matches but without the id 1 and shortcut checks, so
        /// the two copies must be changed together to stay in step.
        /// </summary>
        public static bool IsVisibleAsShortcutInNavigationTree(INType type)
        {
            if (type.HasFiles)
                return false;

            return !type.IsService && type.Kind == TypeKind.User && type.Children.Any();
        }
    }
}
