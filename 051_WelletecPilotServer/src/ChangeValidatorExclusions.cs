/*
 * Decides whether a person may permanently delete an object: the constructor resolves a fixed list
 * of type names to type ids once, and the check then needs both that the person created the object
 * and that its type is in that set.
 */
using System.Linq;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    class ChangeValidatorExclusions
    {
        readonly string[] _typesNamesAllowedToPermanentDeleteByCreator = new string[] { "externalFile_"};
        readonly HashSet<int> _typesIdsAllowedToPermanentDeleteByCreator = new HashSet<int>();
        /// <summary>
        /// Type names that the metadata does not resolve are skipped, so the set may end up smaller
        /// than the name list, or empty, which refuses every request.
        /// </summary>
        public ChangeValidatorExclusions(INMetadata metadata)
        {
            foreach (var typeName in _typesNamesAllowedToPermanentDeleteByCreator)
            {
                var typesCache = TypesCache.GetTypeCache(metadata);
                var type = typesCache.ByName(typeName);
                if (type != null)
                {
                    _typesIdsAllowedToPermanentDeleteByCreator.Add(type.Id);
                }
            }
        }

        /// <summary>
        /// Reads only the post-change state of the object, so both the creator id and the type id
        /// come from change.New.
        /// </summary>
        public bool IsPermanentDeleteAllowed(INPerson person, INChange change)
        {
            return (change.New.CreatorId == person.Id && _typesIdsAllowedToPermanentDeleteByCreator.Contains(change.New.TypeId));
        }
    }
}
