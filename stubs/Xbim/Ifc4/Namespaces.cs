// Stand-in for Xbim.Essentials' namespaces that the project imports but whose types it does not
// use (Xbim.Ifc4's entity classes live in them; the project works through the interfaces).
namespace Xbim.Ifc4.GeometricModelResource { internal static class GeometricModelResourceNamespace { } }
namespace Xbim.Ifc4.RepresentationResource { internal static class RepresentationResourceNamespace { } }
namespace Xbim.IO.MemoryModel { internal static class MemoryModelNamespace { } }
namespace Xbim.Ifc { internal static class IfcNamespace { } }
namespace Xbim.Ifc4.ProfileResource { internal static class ProfileResourceNamespace { } }
namespace Xbim.Ifc4.GeometricConstraintResource { internal static class GeometricConstraintResourceNamespace { } }
namespace Xbim.Ifc4.TopologyResource { internal static class TopologyResourceNamespace { } }
namespace Xbim.Ifc4.ProductExtension { internal static class ProductExtensionNamespace { } }
namespace Xbim.Common.Step21 { internal static class Step21Namespace { } }
namespace Xbim.Ifc2x3.GeometricConstraintResource { internal static class GeometricConstraintResourceNamespace { } }
namespace Xbim.Ifc2x3.PropertyResource { internal static class PropertyResourceNamespace { } }
namespace Xbim.Ifc2x3.DateTimeResource { internal static class DateTimeResourceNamespace { } }
namespace Xbim.Ifc4.MaterialResource { internal static class MaterialResourceNamespace { } }
namespace Xbim.Ifc4.PresentationAppearanceResource { internal static class PresentationAppearanceResourceNamespace { } }
namespace Xbim.Ifc4.PresentationOrganizationResource { internal static class PresentationOrganizationResourceNamespace { } }
namespace Xbim.Ifc4.PropertyResource { internal static class PropertyResourceNamespace { } }
namespace Xbim.Ifc4.SharedBldgElements { internal static class SharedBldgElementsNamespace { } }
namespace Xbim.Ifc4.UtilityResource { internal static class UtilityResourceNamespace { } }
namespace Xbim.Ifc4.DateTimeResource { internal static class DateTimeResourceNamespace { } }
namespace Xbim.Common.Exceptions { internal static class ExceptionsNamespace { } }
