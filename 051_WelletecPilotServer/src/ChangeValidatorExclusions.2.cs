using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Класс, который позволяет сделать исключения к проверкам при изменениях объектов
    /// </summary>
    internal class ChangeValidatorExclusions
    {
        /// <summary>
        /// Only types whose name is in this list and present in the metadata at construction get an
        /// id below; a name the metadata lacks is skipped without error, so the set may end up
        /// empty and every request is then refused.
        /// </summary>
        private readonly string[] _typesNamesAllowedToPermanentDeleteByCreator = { "externalFile_" };
        private readonly HashSet<int> _typesIdsAllowedToPermanentDeleteByCreator = new HashSet<int>();

        public ChangeValidatorExclusions(INMetadata metadata)
        {
            foreach (var typeName in _typesNamesAllowedToPermanentDeleteByCreator)
            {
                var type = TypesCache.GetTypeCache(metadata).ByName(typeName);
                if (type != null)
                {
                    _typesIdsAllowedToPermanentDeleteByCreator.Add(type.Id);
                }
            }
        }

        /// <summary>
        /// Разрешено ли принудительное удаление изменения типа [new object] по автору [new object]
        /// </summary>
        /// <param name="person">Кто удаляет</param>
        /// <param name="change">Изменения</param>
        public bool IsPermanentDeleteAllowed(INPerson person, INChange change)
        {
            // Both checks read change.New, so the person must be the creator of the new state and
            // the type must be in the allowed set; anyone else, or any other type, gets false.
            return change.New.CreatorId == person.Id && _typesIdsAllowedToPermanentDeleteByCreator.Contains(change.New.TypeId);
        }
    }
}
