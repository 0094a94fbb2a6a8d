/*
 * Converts the settings data classes into the parameter objects used by the geometry and model
 * processing code, copying most fields across one-to-one. Only two values are recast: the surface
 * type becomes a mode string, and the tolerance type becomes a relative-or-absolute flag.
 * ToSurfaceType goes the other way, from a mode string back to the enum.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.SettingsData;
using ToleranceType = Welletec.Pilot.BimUtils.SettingsData.ToleranceType;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    internal static class ParserSettingsExtensions
    {
        public static MeshSimplificationParams ToMeshSimplificationParams(this MeshProcessorSettings settings)
        {
            // Relative tolerance is set only when ToleranceType is exactly Relative, and any other
            // value means absolute. An unknown SurfaceType throws inside ToMode, so the whole
            // conversion fails rather than returning a partial object.
            return new MeshSimplificationParams
            {
                MeshProcessorEnabled = settings.UseMeshProcessor,
                Mode = ToMode(settings.SurfaceType),
                Tolerance = settings.Tolerance,
                UseRelativeTolerance = settings.ToleranceType == ToleranceType.Relative,
                IfcClasses = settings.IfcClasses,
                SaveMeshes = settings.SaveMeshes
            };
        }

        public static BarSimplificationParams ToBarSimplificationParams(this ProfileOptimizationSettings settings)
        {
            // SimplifyProfile becomes Enabled, and the diameter and class list pass through
            // unchanged.
            return new BarSimplificationParams
            {
                Enabled = settings.SimplifyProfile,
                Diameter = settings.Diameter,
                IfcClasses = settings.IfcClasses
            };
        }

        public static OptimizationParams ToOptimizationParams(this OptimizationSettings settings)
        {
            // The four switches are copied straight across with no defaulting, so the target gets
            // whatever the settings object holds.
            return new OptimizationParams()
            {
                IgnoreEmptyAttributes = settings.IgnoreEmptyAttributes,
                FillWindowMaterialByDefault = settings.FillWindowMaterialByDefault,
                UniteCoplanarFacesInBrepModels = settings.UniteCoplanarFacesInBrepModels,
                UseOptimizedBrepModelBuildingAlgorithm = settings.UseOptimizedBrepModelBuildingAlgorithm,
            };
        }

        public static TessellationOptimizationParams ToTessellationOptimizationParams(this TessellationOptimizationSettings settings)
        {
            // UseEdgesSimplifier is renamed to EdgesSimplifierEnabled, and the tolerance and acute
            // angle pass through with no range checks.
            return new TessellationOptimizationParams()
            {
                TessellationTolerance = settings.TessellationTolerance,
                EdgesSimplifierEnabled = settings.UseEdgesSimplifier,
                AcuteAngle = settings.AcuteAngle,
                PreventCreateSolidForTessellation = settings.PreventCreateSolidForTessellation,
                DetectDuplicateGeometries = settings.DetectDuplicateGeometries
            };
        }

        /// <summary>
        /// All maps to "all" and Analytical to "canonic"; any other SurfaceType throws, so a new enum
        /// value needs a case here.
        /// </summary>
        private static string ToMode(this SurfaceType surfaceType)
        {
            switch (surfaceType)
            {
                case SurfaceType.All:
                    return "all";
                case SurfaceType.Analytical:
                    return "canonic";
                default:
                    throw new ArgumentOutOfRangeException(nameof(surfaceType), surfaceType, null);
            }
        }

        /// <summary>
        /// Inverse of ToMode, case-insensitive, so "ALL" gives All; unknown text throws
        /// NotSupportedException, and a null mode throws on the Equals call.
        /// </summary>
        public static SurfaceType ToSurfaceType(this string mode)
        {
            // InvariantCultureIgnoreCase keeps the match independent of the machine's culture
            // settings.
            if (mode.Equals("all", StringComparison.InvariantCultureIgnoreCase))
                return SurfaceType.All;
            if (mode.Equals("canonic", StringComparison.InvariantCultureIgnoreCase))
                return SurfaceType.Analytical;
            throw new NotSupportedException();
        }
    }
}
