/*
 * Groups the conversion optimization options into one settings object with nested tessellation and
 * profile sections, each a plain class that XML can serialize. The constructors create the nested
 * sections and the profile class list, so values can be set on a new object without null checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    [Serializable]
    public class OptimizationSettings : BimSettingsBase
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(OptimizationSettings));

        public OptimizationSettings()
        {
            TessellationOptimizationSettings = new TessellationOptimizationSettings();
            ProfileOptimizationSettings = new ProfileOptimizationSettings();

            // These constructor values match the ones ToDefault sets, so a new object and a reset
            // one agree on these four flags.
            IgnoreEmptyAttributes = true;
            FillWindowMaterialByDefault = false;
            UniteCoplanarFacesInBrepModels = true;
            UseOptimizedBrepModelBuildingAlgorithm = true;
        }

        public TessellationOptimizationSettings TessellationOptimizationSettings { get; set; }

        public ProfileOptimizationSettings ProfileOptimizationSettings { get; set; }

        public bool FillWindowMaterialByDefault { get; set; }

        public bool IgnoreEmptyAttributes {get; set; }

        public bool UniteCoplanarFacesInBrepModels { get; set; }

        public bool UseOptimizedBrepModelBuildingAlgorithm { get; set; }
    }

    [Serializable]
    public class TessellationOptimizationSettings
    {
        public double TessellationTolerance { get; set; }

        public bool UseEdgesSimplifier { get; set; }

        public double AcuteAngle { get; set; }

        /// <summary>
        /// This flag and the one below have no constructor default and are not set by ToDefault, so
        /// they stay false unless set explicitly.
        /// </summary>
        public bool PreventCreateSolidForTessellation { get; set; }

        public bool DetectDuplicateGeometries { get; set; }
    }

    [Serializable]
    public class ProfileOptimizationSettings
    {
        public ProfileOptimizationSettings()
        {
            IfcClasses = new List<IfcType>();
        }

        public bool SimplifyProfile { get; set; }

        public double Diameter { get; set; }

        public List<IfcType> IfcClasses { get; set; }
    }
}
