using System.Collections.Generic;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A named group of element properties (an IFC property set or quantity set).
    /// </summary>
    [ProtoContract]
    public class ElementPropertySet
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public ElementProperty[] Properties { get; set; }

        [ProtoMember(3)]
        public IfcType? Type { get; set; }

        /// <summary>
        /// True for the sets made of an element's materials (material, layer, profile,
        /// constituent), in either spelling the parsers write.
        /// </summary>
        public bool IsMaterial()
        {
            return Type is IfcType.IFCMATERIAL or IfcType.IFCMATERIALLAYER or IfcType.IFCMATERIALPROFILE or IfcType.IFCMATERIALCONSTITUENT
                or IfcType.IfcMaterial or IfcType.IfcMaterialLayer or IfcType.IfcMaterialProfile or IfcType.IfcMaterialConstituent;
        }
    }

    [ProtoContract]
    public class ElementProperty
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public DValue Value { get; set; }

        /// <summary>
        /// Unit code, turned into text by IIfcAttributeFormatter.GetUnitString.
        /// </summary>
        [ProtoMember(3)]
        public short Unit { get; set; }

        /// <summary>
        /// Compares properties by name (ordinal).
        /// </summary>
        public static IEqualityComparer<ElementProperty> NameComparer { get; } = new NameEqualityComparer();

        private sealed class NameEqualityComparer : IEqualityComparer<ElementProperty>
        {
            public bool Equals(ElementProperty x, ElementProperty y)
            {
                return string.Equals(x?.Name, y?.Name);
            }

            public int GetHashCode(ElementProperty obj)
            {
                return obj.Name?.GetHashCode() ?? 0;
            }
        }
    }
}
