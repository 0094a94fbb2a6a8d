/*
 * Indexes a set of types by Id for lookup and, while building that index, records the Ids of three
 * types picked out by exact name. Everything is computed once in the constructor, so the lookups
 * and the three Id properties are fixed for the life of the instance.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Core.Notifications
{
    public class CachedMetadata
    {
        private readonly IDictionary<int, INType> _types;

        public CachedMetadata(IEnumerable<INType> types)
        {
            // The input is materialized once so its count can size the dictionary before the loop
            // enumerates it.
            var typeList = types as IList<INType> ?? types.ToList();
            _types = new Dictionary<int, INType>(typeList.Count);
            foreach (var type in typeList)
            {
                // If several types share one of these names, the last one seen sets the property;
                // if none matches, the property stays 0.
                if (type.Name == "File") ProjectFileTypeId = type.Id;
                if (type.Name == "Project_folder") ProjectFolderTypeId = type.Id;
                if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8") ShortcutTypeId = type.Id;
                // If two types share an Id, the first one kept wins and later ones are skipped
                // instead of throwing.
                if (!_types.ContainsKey(type.Id)) _types.Add(type.Id, type);
            }
        }

        public INType this[int key]
        {
            // An unknown Id throws KeyNotFoundException from the dictionary.
            get { return _types[key]; }
        }

        public int ProjectFileTypeId { get; private set; }

        public int ProjectFolderTypeId { get; private set; }

        public int ShortcutTypeId { get; private set; }
    }
}
