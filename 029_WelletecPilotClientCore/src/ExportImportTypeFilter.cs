/*
 * Decides which repository types take part in export and import by looking each type up through a
 * repository factory and applying a fixed order of rules. Matches(int) checks one id, and
 * GetAllVisibleTypes runs the same rules over every type and yields the ids that pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public class ExportImportTypeFilter : ITypeFilter
    {
        private readonly Func<IProjectionsRepository> _getRepository;

        public ExportImportTypeFilter(Func<IProjectionsRepository> getRepository)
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
        /// Rules run in order, so type id 1 is rejected before anything else, and the
        /// Shortcut-named type passes even when its kind is System.
        /// </summary>
        private bool Matches(INType type)
        {
            if (type.Id == 1) 
                return false;
            if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8") 
                return true;
            if (type.Kind == TypeKind.System)
                return false;
            return type.Kind == TypeKind.User;
        }
    }
}
