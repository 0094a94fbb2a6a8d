/*
 * Holds mesh processing options (whether to run it, the tolerance and its kind, the surface type
 * and the IFC classes) and serializes them through one static XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils.SettingsData
{
    [Serializable]
    public class MeshProcessorSettings : BimSettingsBase
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(MeshProcessorSettings));

        public MeshProcessorSettings()
        {
            // Starting with an empty list lets callers add classes without a null check, and
            // XmlSerializer also builds objects through this constructor.
            IfcClasses = new List<IfcType>();
        }

        public bool UseMeshProcessor { get; set; }
        public ToleranceType ToleranceType { get; set; }
        public double Tolerance { get; set; }
        public SurfaceType SurfaceType { get; set; }
        public List<IfcType> IfcClasses { get; set; }

        // более не используется
        public bool SaveMeshes { get; set; }
    }
}
