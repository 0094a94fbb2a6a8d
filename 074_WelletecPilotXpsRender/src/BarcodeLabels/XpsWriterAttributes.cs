using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public partial class XpsWriter
    {
        /// <summary>
        /// The values a text label's {name} placeholders take, by attribute name: numbers and dates
        /// as they are (a placeholder's format applies to them), an org unit as its title, a user
        /// state as its title, a list joined with ", ". An attribute without a value gives an empty
        /// text when the label hides on empty values (so the label comes out empty and is left
        /// out); otherwise it is not given and its placeholder stays as written.
        /// </summary>
        public static Dictionary<string, object> GetAttributesValues(IEnumerable<INAttribute> attributes, Dictionary<string, object> values, bool hideIfEmptyValue, IProjectionsRepository repository)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (attributes == null)
                return result;

            foreach (var attribute in attributes)
            {
                object value = null;
                values?.TryGetValue(attribute.Name, out value);
                var shown = GetShownValue(attribute, value, repository);
                if (shown == null || shown is string text && string.IsNullOrEmpty(text))
                {
                    if (hideIfEmptyValue)
                        result[attribute.Name] = string.Empty;
                    continue;
                }
                result[attribute.Name] = shown;
            }
            return result;
        }

        private static object GetShownValue(INAttribute attribute, object value, IProjectionsRepository repository)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case int id when attribute.Type == MAttrType.OrgUnit:
                    return repository?.GetOrganisationUnit(id)?.Title ?? id.ToString();
                case Guid id when attribute.Type == MAttrType.UserState:
                    return repository != null && repository.GetUserStatesById().TryGetValue(id, out var state) ? state.Title : null;
                case IEnumerable list:
                    var items = list.Cast<object>().Select(v => GetShownValue(attribute, v, repository)?.ToString()).Where(s => !string.IsNullOrEmpty(s)).ToList();
                    return items.Count == 0 ? null : string.Join(", ", items);
                default:
                    return value;
            }
        }
    }
}
