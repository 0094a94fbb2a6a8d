using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Mesh processor parameters handed to a parser (from MeshProcessorSettings).
    /// </summary>
    public class MeshSimplificationParams
    {
        public MeshSimplificationParams()
        {
            IfcClasses = new List<IfcType>();
            Mode = "all";
        }

        public bool MeshProcessorEnabled { get; set; }

        /// <summary>
        /// "all" (every surface) or "canonic" (Brep surfaces only).
        /// </summary>
        public string Mode { get; set; }

        public double Tolerance { get; set; }

        /// <summary>
        /// True when Tolerance is a percentage of the object size, false when it is a length.
        /// </summary>
        public bool UseRelativeTolerance { get; set; }

        public List<IfcType> IfcClasses { get; set; }

        public bool SaveMeshes { get; set; }
    }

    /// <summary>
    /// Reinforcing bar profile simplification parameters (from ProfileOptimizationSettings).
    /// </summary>
    public class BarSimplificationParams
    {
        public BarSimplificationParams()
        {
            IfcClasses = new List<IfcType>();
        }

        public bool Enabled { get; set; }

        public double Diameter { get; set; }

        public List<IfcType> IfcClasses { get; set; }
    }

    /// <summary>
    /// Model optimization parameters (from OptimizationSettings), with the same defaults.
    /// </summary>
    public class OptimizationParams
    {
        public bool IgnoreEmptyAttributes { get; set; } = true;

        public bool FillWindowMaterialByDefault { get; set; }

        public bool UniteCoplanarFacesInBrepModels { get; set; } = true;

        public bool UseOptimizedBrepModelBuildingAlgorithm { get; set; } = true;
    }

    /// <summary>
    /// Tessellation parameters (from TessellationOptimizationSettings): the sag of the triangulation
    /// and the crease angle, in degrees, under which edges between faces are not drawn.
    /// </summary>
    public class TessellationOptimizationParams
    {
        public double TessellationTolerance { get; set; }

        public bool EdgesSimplifierEnabled { get; set; }

        public double AcuteAngle { get; set; }

        public bool PreventCreateSolidForTessellation { get; set; }

        public bool DetectDuplicateGeometries { get; set; }
    }
}
