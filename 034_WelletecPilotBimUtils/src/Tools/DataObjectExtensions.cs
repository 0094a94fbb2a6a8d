/*
 * Reads typed values out of attribute maps in two forms, a plain object map and a DValue map. A
 * missing map, a missing key or a value of the wrong kind falls back to the none-state id, and the
 * DValue outdated check converts its map to a plain one and reuses the other overload. Also checks
 * the placement size of each mesh on an IFC node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils.Tools
{
    public static class DataObjectExtensions
    {
        public static Guid GetStateValue(this IDictionary<string, object> attributes, string attributeName)
        {
            if (attributes == null)
                return SystemStates.NONE_STATE_ID;
            if (!attributes.TryGetValue(attributeName, out var value))
                return SystemStates.NONE_STATE_ID;

            if (value is Guid guid)
                return guid;

            return SystemStates.NONE_STATE_ID;
        }

        public static Guid GetStateValue(this IReadOnlyDictionary<string, DValue> attributes, string attributeName)
        {
            if (attributes == null)
                return SystemStates.NONE_STATE_ID;
            if (!attributes.TryGetValue(attributeName, out var value))
                return SystemStates.NONE_STATE_ID;

            return value.GuidValue ?? SystemStates.NONE_STATE_ID;
        }

        public static bool IsModelOutdated(this IDictionary<string, object> attributes)
        {
            const int metadataVersion = 18;

            // A missing metadata_version counts as outdated, and so does any value below 18, so 17
            // is outdated and 18 is not. Convert.ToInt32 turns a null value into 0, which is
            // outdated, and throws on a value it cannot convert.
            return !attributes.TryGetValue("metadata_version", out var value)
                   || Convert.ToInt32(value) < metadataVersion;
        }

        public static bool IsModelOutdated(this IReadOnlyDictionary<string, DValue> attributes)
        {
            return attributes.ToDictionary(a => a.Key, a => a.Value.Value).IsModelOutdated();
        }

        public static void ThrowIfIfcNodeDataInvalid(this IfcNode node)
        {
            if (node is null)
            {
                return;
            }

            // Every placement must hold exactly 16 values, and a null node or a null property map
            // passes without any check.
            if (node.MeshesProperties != null && node.MeshesProperties.Values.SelectMany(m => m).Any(m => m.MeshPlacement.Length != 16))
            {
                throw new InvalidDataException("Wrong number of elements in MeshPlacement");
            }
        }
    }
}
