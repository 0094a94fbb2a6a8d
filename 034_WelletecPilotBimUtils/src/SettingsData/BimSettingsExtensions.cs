/*
 * Resets each kind of settings object in place to fixed default values and returns the same
 * instance, so a call can be chained. The common, mesh processor and optimization overloads bind
 * the object to the global settings object id. Every overload except the service one sets author
 * id -1 and the minimum date.
 */
using Welletec.Pilot.BimConverters.Core;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    public static class BimSettingsExtensions
    {
        /// <summary>
        /// The argument is changed, not copied, and a null argument throws on the first assignment.
        /// </summary>
        public static CommonSettings ToDefault(this CommonSettings settings)
        {
            settings.SourceObjectId = BimGlobalSettings.SettingsObjectId;
            settings.AuthorId = -1;
            settings.ChangedDateUtc = System.DateTime.MinValue;
            settings.SourceFilesProcessingType = SourceFilesProcessingType.Automatic;

            return settings;
        }

        public static MeshProcessorSettings ToDefault(this MeshProcessorSettings settings)
        {
            settings.SourceObjectId = BimGlobalSettings.SettingsObjectId;
            settings.SurfaceType = SurfaceType.Analytical;
            // A new list replaces the old one, so classes added before the reset are dropped
            // instead of merged, and anything else still holding the old list does not see the
            // change.
            settings.IfcClasses = new System.Collections.Generic.List<IfcType>{IfcType.IfcBuildingElementProxy};
            settings.Tolerance = 0.005;
            settings.ToleranceType = ToleranceType.Relative;
            settings.UseMeshProcessor = false;
            settings.AuthorId = -1;
            settings.ChangedDateUtc = System.DateTime.MinValue;

            return settings;
        }

        public static OptimizationSettings ToDefault(this OptimizationSettings settings)
        {
            settings.SourceObjectId = BimGlobalSettings.SettingsObjectId;

            // This relies on the nested profile and tessellation objects already existing, as the
            // constructor creates them, and changes those objects instead of replacing them.
            settings.ProfileOptimizationSettings.Diameter = 40;
            settings.ProfileOptimizationSettings.SimplifyProfile = true;
            settings.ProfileOptimizationSettings.IfcClasses = new System.Collections.Generic.List<IfcType>{IfcType.IfcReinforcingBar};

            settings.TessellationOptimizationSettings.TessellationTolerance = 10;
            settings.TessellationOptimizationSettings.UseEdgesSimplifier = false;
            settings.TessellationOptimizationSettings.AcuteAngle = 75;

            settings.FillWindowMaterialByDefault = false;
            settings.IgnoreEmptyAttributes = true;
            settings.UniteCoplanarFacesInBrepModels = true;
            settings.UseOptimizedBrepModelBuildingAlgorithm = true;
            settings.AuthorId = -1;
            settings.ChangedDateUtc = System.DateTime.MinValue;
            
            return settings;
        }

        /// <summary>
        /// RabbitMqConnectionParams and the obsolete solid flags are left as they are, and no
        /// author or source fields are set because ServiceSettings has none.
        /// </summary>
        public static ServiceSettings ToDefault(this ServiceSettings settings)
        {
            settings.ThreadCountType = ThreadCountType.Auto;
            settings.ThreadsCount = 4;
            settings.CollisionDetectorThreadCountType = ThreadCountType.Auto;
            settings.CollisionDetectorThreadsCount = 1;
            settings.BimModelCheckerThreadsCount = 1;
            settings.DebugSaveCollisionDetectorToFiles = string.Empty;
            settings.UseCollisionsDetectionAlgorithmWithoutDefaultToleranceDelta = false;

            return settings;
        }

        public static ConverterSettingsValue ToDefault(this ConverterSettingsValue settings)
        {
            settings.AuthorId = -1;
            settings.ChangedDateUtc = System.DateTime.MinValue;
            settings.SettingsValue = string.Empty;

            return settings;
        }
    }
}
