/*
 * Reads typed values from a data object's Attributes dictionary under fixed keys. Each reader
 * returns a fallback when its key is missing: a default value, an empty string or array, or null.
 * Placement and transformation are stored as text and deserialized through each type's static
 * Serializer. For these two, a key that is present with a null value yields a freshly constructed
 * instance, while a missing key yields null.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    internal static class RemarkObjectExtensions
    {
        public static DateTime GetIfcNodeVersionFromAttributes(this IDataObject remarkObject)
        {
            // Only a stored DateTime counts. It is converted to UTC, and a Kind of Unspecified is
            // treated as local time. Any other type or a missing key gives default(DateTime).
            if (remarkObject.Attributes.TryGetValue("bimObjectVersion", out var value) && value is DateTime ifcModelVersion)
            {
                return ifcModelVersion.ToUniversalTime();
            }

            return default(DateTime);
        }

        public static Guid GetIfcNodeIdFromAttributes(this IDataObject remarkObject)
        {
            // The value is parsed from its string form, so a Guid or its text both work. A null,
            // unparsable or missing value gives default(Guid).
            if (remarkObject.Attributes.TryGetValue("bimObjectId", out var value) && value != null && Guid.TryParse(value.ToString(), out var guid))
            {
                return guid;
            }

            return default(Guid);
        }

        public static string GetTitleFromAttributes(this IDataObject remarkObject)
        {
            // A present value is returned through ToString, and a missing key gives an empty
            // string.
            if (remarkObject.Attributes.TryGetValue("title", out var value))
            {
                return value.ToString();
            }

            return string.Empty;
        }

        public static IUserState GetStateFromAttributes(this IDataObject remarkObject, IReadOnlyCollection<IUserState> userStates)
        {
            if (remarkObject.Attributes.TryGetValue("state", out var value) && value is Guid id)
            {
                // SingleOrDefault throws if two user states share the id. No match, or a value
                // that is not a Guid, returns null.
                var state = userStates.SingleOrDefault(s => s.Id == id);
                if (state != null)
                {
                    return state;
                }
            }
            return null;
        }

        public static ModelPartPlacement GetTransformationFromAttributes(this IDataObject modelPartSource)
        {
            if (modelPartSource.Attributes.TryGetValue("bim_transformation", out var value))
            {
                if (value == null)
                {
                    return new ModelPartPlacement();
                }

                using (TextReader textReader = new StringReader(value.ToString()))
                {
                    // The stored text is handed to the type's Serializer through a StringReader,
                    // and the result is cast back to ModelPartPlacement.
                    return (ModelPartPlacement)ModelPartPlacement.Serializer.Deserialize(textReader);
                }
            }

            return null;
        }

        public static double? GetScalingFromAttributes(this IDataObject modelPartSource)
        {
            if (modelPartSource.Attributes.TryGetValue("bim_scaling", out var value))
            {
                // The unboxing cast needs a boxed double. A null value or another numeric type
                // such as a boxed int throws.
                return (double)value;
            }

            return null;
        }

        public static Point3dfm GetPlacementFromAttributes(this IDataObject remarkObject)
        {
            if (remarkObject.Attributes.TryGetValue("placement", out var value))
            {
                if (value == null)
                {
                    return new Point3dfm();
                }

                using (TextReader textReader = new StringReader(value.ToString()))
                {
                    return (Point3dfm)Point3dfm.Serializer.Deserialize(textReader);
                }
            }

            return null;
        }

        public static IEnumerable<int> GetRemarkResponsiblePositionsFromAttributes(this IDataObject remarkObject)
        {
            if (remarkObject.Attributes.TryGetValue("remark_responsible", out var value))
            {
                if (value == null)
                {
                    return Array.Empty<int>();
                }

                // An int array is returned as it is. An array of another element type makes the
                // as-cast return null. A value that is not an array falls through to the empty
                // result.
                if (value is Array)
                {
                    return value as int[];
                }
            }

            return Array.Empty<int>();
        }
    }
}
