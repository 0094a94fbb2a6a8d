/*
 * Chooses which repository types appear in list views, resolving each type through a repository
 * factory. Matches(int) checks one id, and GetAllVisibleTypes returns the ids of every type that
 * passes the same private rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public class ListViewTypeFilter : ITypeFilter
    {
        private readonly Func<IProjectionsRepository> _getRepository;

        public ListViewTypeFilter(Func<IProjectionsRepository> getRepository)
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
        /// Unlike the export filter, type id 1 is accepted here, and service types are excluded
        /// even when their kind is User.
        /// </summary>
        private bool Matches(INType type)
        {
            if (type.Id == 1)
                return true;
            if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return true;
            return !type.IsService && type.Kind == TypeKind.User;
        }
    }
}
