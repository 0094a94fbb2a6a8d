using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier.Numerators
{
    /// <summary>
    /// Turns stored attribute values into the text shown to people: user states give their
    /// title, org units the name of the person on the position (else the unit title), element
    /// books the titles of the referenced objects. Other values are returned as given.
    /// </summary>
    public static class AsyncAttributeValueConverter
    {
        /// <summary>
        /// Matches "{keyword}" or "{keyword:format}" in an element book title format.
        /// </summary>
        private static readonly Regex KeywordRegex = new Regex(@"\{([a-zA-Z_$][a-zA-Z_$0-9]*)(?::([^{}]*))?\}", RegexOptions.Compiled);

        public static async Task<object> GetReadableAttributeValueAsync(INAttribute attribute, object attributeValue, IModifierBackend backend, IObjectLoader loader, IObjectVisitor visitor, int depth)
        {
            if (attribute == null || attributeValue == null)
                return attributeValue;

            switch (attribute.Type)
            {
                case MAttrType.UserState:
                    return GetUserStateTitle(attributeValue, backend);
                case MAttrType.OrgUnit:
                    return GetOrgUnitTitles(attributeValue, backend);
                case MAttrType.ElementBook:
                    return await GetElementBookTitlesAsync(attribute, attributeValue, backend, loader, visitor, depth);
                default:
                    return attributeValue;
            }
        }

        /// <summary>
        /// A value that is not a Guid, or an unknown state, gives null.
        /// </summary>
        private static string GetUserStateTitle(object attributeValue, IModifierBackend backend)
        {
            if (!(attributeValue is Guid id))
                return null;
            return backend.GetUserStates().TryGetValue(id, out var state) ? state.Title : null;
        }

        /// <summary>
        /// Unit ids [3, 7] give e.g. "Ivanov, Sales", in stored order; unknown ids are skipped.
        /// </summary>
        private static string GetOrgUnitTitles(object attributeValue, IModifierBackend backend)
        {
            if (!(attributeValue is int[] ids))
                return null;

            var units = backend.GetOrganisationUnits();
            var people = backend.GetPeople();
            var titles = new List<string>();
            foreach (var id in ids)
            {
                if (!units.TryGetValue(id, out var unit))
                    continue;

                if (unit.Kind == OrgUnitKind.Position && people.TryGetValue(unit.Person, out var person) && !string.IsNullOrEmpty(person.DisplayName))
                {
                    titles.Add(person.DisplayName);
                    continue;
                }
                titles.Add(unit.Title);
            }
            return string.Join(", ", titles);
        }

        /// <summary>
        /// Each referenced object is reported to the visitor, loaded and formatted with the title
        /// format of the book; objects that cannot be loaded are left out. Titles are joined with
        /// "; ". The depth is carried on, so books that refer to each other end at the keyword
        /// provider's depth limit.
        /// </summary>
        private static async Task<string> GetElementBookTitlesAsync(INAttribute attribute, object attributeValue, IModifierBackend backend, IObjectLoader loader, IObjectVisitor visitor, int depth)
        {
            if (!(attributeValue is string[] ids))
                return null;

            var description = attribute.ParsedConfiguration().ElementBookConfiguration?.Description;
            if (description == null)
                return null;

            var keywordProvider = new AsyncAttributeKeywordProvider(backend, loader, visitor);
            var titles = new List<string>();
            foreach (var id in ids)
            {
                if (!Guid.TryParse(id, out var objId))
                    continue;

                visitor.Visit(objId);
                var obj = await loader.LoadObjectAsync(objId);
                if (obj == null)
                    continue;

                titles.Add(await FormatAsync(obj, description.StringFormat, keywordProvider, depth));
            }
            return string.Join("; ", titles);
        }

        /// <summary>
        /// Replaces each keyword with the value the provider gives for the object; a missing value
        /// becomes empty text. A format without keywords is returned as it is.
        /// </summary>
        private static async Task<string> FormatAsync(INObject obj, string format, AsyncAttributeKeywordProvider keywordProvider, int depth)
        {
            if (string.IsNullOrEmpty(format))
                return string.Empty;

            var result = new StringBuilder();
            var position = 0;
            foreach (Match match in KeywordRegex.Matches(format))
            {
                result.Append(format, position, match.Index - position);
                var itemFormat = match.Groups[2].Success ? match.Groups[2].Value : null;
                var value = await keywordProvider.GetValueAsync(obj, match.Groups[1].Value, itemFormat, depth);
                result.Append(value);
                position = match.Index + match.Length;
            }
            result.Append(format, position, format.Length - position);
            return result.ToString();
        }
    }
}
