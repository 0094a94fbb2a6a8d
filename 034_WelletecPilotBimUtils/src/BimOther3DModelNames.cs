/*
 * Maps a file extension to the name of an Other3DModelTypes value, and checks whether a string is
 * such a name; both work only through the enum's names.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Node type names of models in other 3D formats (the names of Other3DModelTypes), found by
    /// file extension.
    /// </summary>
    public static class BimOther3DModelNames
    {
        /// <summary>
        /// Keys include the leading dot and match regardless of case, so ".STP" and ".stp" both
        /// give STEP.
        /// </summary>
        private static readonly Dictionary<string, Other3DModelTypes> TypesByExtension =
            new Dictionary<string, Other3DModelTypes>(StringComparer.OrdinalIgnoreCase)
            {
                { ".sat", Other3DModelTypes.ACIS },
                { ".sab", Other3DModelTypes.ACIS },
                { ".igs", Other3DModelTypes.IGES },
                { ".iges", Other3DModelTypes.IGES },
                { ".jt", Other3DModelTypes.JT },
                { ".x_t", Other3DModelTypes.Parasolid },
                { ".x_b", Other3DModelTypes.Parasolid },
                { ".stp", Other3DModelTypes.STEP },
                { ".step", Other3DModelTypes.STEP },
                { ".wrl", Other3DModelTypes.VRML },
                { ".grdecl", Other3DModelTypes.GRDECL },
                { ".c3d", Other3DModelTypes.C3D },
                { ".stl", Other3DModelTypes.STL }
            };

        /// <summary>
        /// Null or unknown extensions give the name Other3DModel, and an extension without its dot,
        /// such as "stp", counts as unknown.
        /// </summary>
        public static string GetNameByExt(string extension)
        {
            var type = extension != null && TypesByExtension.TryGetValue(extension, out var found)
                ? found
                : Other3DModelTypes.Other3DModel;
            return type.ToString();
        }

        public static bool IsTypeNameExists(string typeName)
        {
            // Name matching is case-sensitive. Enum.TryParse also accepts numeric strings, which
            // int.TryParse rules out, so "3" is rejected even if 3 is a defined value.
            return !string.IsNullOrEmpty(typeName) && Enum.TryParse(typeName, false, out Other3DModelTypes _) && !int.TryParse(typeName, out _);
        }
    }
}
