/*
 * Chooses which repository types appear in the navigation tree, looking each type up through a
 * repository factory. Matches(int) tests one id, and GetAllVisibleTypes returns every type id
 * passing the same private rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public class NavigationTreeViewTypeFilter : ITypeFilter
    {
        private readonly Func<IProjectionsRepository> _getRepository;

        public NavigationTreeViewTypeFilter(Func<IProjectionsRepository> getRepository)
        {
            _getRepository = getRepository;
        }

        public bool Matches(int typeId)
        {
            var type = _getRepository().GetType(typeId);
            return Matches(type);
        }

        public IEnumerable<int> GetAllVisibleTypes()
        {
            return _getRepository().GetTypes().Values.Where(Matches).Select(x => x.Id);
        }
        /// <summary>
        /// Type id 1 always passes. The Shortcut-named type and any type with files are rejected.
        /// All other types must be non-service User types with a non-empty Children collection.
        /// </summary>
        private bool Matches(INType type)
        {
            if (type.Id == 1)
                return true;
            if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return false;
            if (type.HasFiles)
                return false;
            return !type.IsService && type.Kind == TypeKind.User && type.Children.Any();
        }
    }
}
