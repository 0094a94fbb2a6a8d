/*
 * Classifies a type id by fetching its type from the repository on every call, with no caching. Id
 * 1 and the listed shortcut type name are accepted outright. Any other type must be a user-kind
 * type that is not a service type.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ListViewTypeFilter : ITypeFilter
    {
        private readonly Func<IProjectionsRepository> _getRepository;
        public IEnumerable<string> TypeNames { get; } = new HashSet<string>();

        public ListViewTypeFilter(Func<IProjectionsRepository> getRepository)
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
            return !type.IsService && type.Kind == TypeKind.User;
        }
    }
}
