/*
 * Converts between plain attribute names and prefixed Lucene field names. The prefix is either
 * "DObject" or a short tag chosen from the attribute type. The type-to-tag lookup drives both
 * building a name and rejecting unsupported types.
 */
using System;
using Welletec.Pilot.DataClasses;
using J2N.Collections.Generic.Extensions;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Core.Search.Sorting
{
    public class LucineFieldNameMapper
    {
        /// <summary>
        /// Removes the prefix. For example, "DObject.Name" gives "Name", and "t.Title" splits into
        /// ["t","Title"] and gives the last part, "Title". A name with no dot is returned
        /// unchanged.
        /// </summary>
        public string FromLuceneFieldName(string fieldNameWithPrefix)
        {
            if (string.IsNullOrEmpty(fieldNameWithPrefix))
                throw new ArgumentNullException(nameof(fieldNameWithPrefix));

            if (fieldNameWithPrefix.StartsWith("DObject"))
                return fieldNameWithPrefix.Replace("DObject.", string.Empty);

            var parts = fieldNameWithPrefix.Split('.').ToArray();
            return parts.FastLast();
        }

        public string ToLuceneFieldName(string fieldName, MAttrType? type = null)
        {
            // With no type, the name gets the "DObject." prefix. For a String type, "Title"
            // becomes "t.Title".
            if (type == null)
                return "DObject." + fieldName;

            var prefix = GetLucenePrefixFromType(type.Value);
            // Types with no tag are rejected here instead of producing a field name without a
            // prefix.
            if (prefix == null)
                throw new ArgumentOutOfRangeException(nameof(type));
            
            return prefix + "." + fieldName;
        }

        /// <summary>
        /// Returns the part before the first dot, so "i64.Count" gives "i64". Names starting with
        /// "DObject" or containing no dot give an empty string.
        /// </summary>
        public string GetLuceneAttributeTypePrefix(string fieldNameWithPrefix)
        {
            if (string.IsNullOrEmpty(fieldNameWithPrefix))
                throw new ArgumentNullException(nameof(fieldNameWithPrefix));

            if (fieldNameWithPrefix.StartsWith("DObject"))
                return string.Empty;

            var parts = fieldNameWithPrefix.Split('.').ToArray();
            if (parts.Length == 1)
                return string.Empty;

            return parts[0];
        }
        
        public string GetLucenePrefixFromType(MAttrType attributeType)
        {
            switch (attributeType)
            {
                case MAttrType.DateTime:
                case MAttrType.UserState:
                    return "s";
                case MAttrType.String:
                    return "t";
                case MAttrType.OrgUnit:
                    return "i32";
                case MAttrType.Integer:
                case MAttrType.Int64:
                    return "i64";
                case MAttrType.Double:
                case MAttrType.Decimal:
                    return "d";
                // Any type not listed gets null, which ToLuceneFieldName turns into an exception.
                default:
                    return null;
            }
        }

    }
}
