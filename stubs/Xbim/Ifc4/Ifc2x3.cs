// Stand-in for Xbim.Ifc2x3 (Xbim.Essentials): the two IFC2x3 entity classes the project tests for
// (extended material properties, structural element connections). IFC2x3 entities have no IFC4
// interface, so an IFC4 model never holds them; they carry the members the project reads.
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Common.Metadata;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Ifc2x3.MaterialPropertyResource
{
    public abstract class IfcExtendedMaterialProperties : IPersistEntity
    {
        public abstract int EntityLabel { get; }
        public abstract IModel Model { get; }
        public abstract ExpressType ExpressType { get; }
        public abstract IEnumerable<IIfcProperty> ExtendedProperties { get; }
    }
}

namespace Xbim.Ifc2x3.StructuralAnalysisDomain
{
    public abstract class IfcRelConnectsStructuralElement : IPersistEntity
    {
        public abstract int EntityLabel { get; }
        public abstract IModel Model { get; }
        public abstract ExpressType ExpressType { get; }
        public abstract IIfcElement RelatingElement { get; }
        public abstract IIfcStructuralMember RelatedStructuralMember { get; }
    }
}
