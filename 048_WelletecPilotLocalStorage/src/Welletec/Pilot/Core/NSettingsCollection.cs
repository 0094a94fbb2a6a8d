/*
 * Copies the source's values into a private dictionary once, at construction, so later changes to
 * the source never show here. Values exposes that copy read-only, and Dto builds a new
 * DSettingsCollection from it on every read.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only setting values by key; an absent source gives an empty collection.
    /// </summary>
    public class NSettingsCollection : INSettingsCollection
    {
        private readonly Dictionary<string, string> _values;

        public NSettingsCollection(DSettingsCollection source)
        {
            _values = source == null ? new Dictionary<string, string>() : new Dictionary<string, string>(source.Values);
        }

        public IReadOnlyDictionary<string, string> Values => _values;

        public DSettingsCollection Dto
        {
            get
            {
                // A new object is built on each read, so a caller that edits it does not change
                // this collection.
                var dto = new DSettingsCollection();
                foreach (var pair in _values)
                    dto.Values[pair.Key] = pair.Value;
                return dto;
            }
        }
    }
}
