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
    }
}
