using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    /// <summary>Типы IFC, которые детектор по умолчанию не проверяет (пространства, проёмы).</summary>
    public static class BimTypes
    {
        public const IfcType IfcSpace = IfcType.IfcSpace;
        public const IfcType IfcOpeningElement = IfcType.IfcOpeningElement;
        public const IfcType IfcOpeningStandardCase = IfcType.IfcOpeningStandardCase;
    }
}
