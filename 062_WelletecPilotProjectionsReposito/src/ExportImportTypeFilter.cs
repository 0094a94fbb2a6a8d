/*
 * Decides for each type id whether the type is included, looking the type up again in the
 * repository on every call with nothing cached. Id 1 is excluded and the listed shortcut type name
 * is included. Otherwise only user-kind types pass.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ExportImportTypeFilter : ITypeFilter
    {
        private readonly Func<IProjectionsRepository> _getRepository;
        /// <summary>
        /// Always empty, and Matches does not read it.
        /// </summary>
        public IEnumerable<string> TypeNames { get; } = new HashSet<string>();

        public ExportImportTypeFilter(Func<IProjectionsRepository> getRepository)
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
                return false;

            if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return true;

            if (type.Kind != TypeKind.User)
                return false;

            return type.Kind == TypeKind.User;
        }
    }
}
