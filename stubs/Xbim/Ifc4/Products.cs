// Stand-in for Xbim.Ifc4.Interfaces (Xbim.Essentials): the IFC4 entity interfaces of objects,
// products, spatial structure, relationships, properties and quantities, materials, styles,
// representations and grids, with the members the project reads. [EntityAttribute(n)] gives an
// attribute's position in the IFC4 schema (its place in the STEP record), [InverseProperty] the
// attribute of the relation that points back; the stand-in's model reads them from an IFC file.
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;
using Xbim.Ifc4.MeasureResource;

namespace Xbim.Ifc4.Interfaces
{
    using T = EntityAttributeType;

    // selects
    public interface IIfcValue : IExpressValueType { }
    public interface IIfcMeasureValue : IIfcValue { }
    public interface IIfcDefinitionSelect : IPersistEntity { }
    public interface IIfcProductSelect { }
    public interface IIfcStructuralActivityAssignmentSelect { }
    public interface IIfcMaterialSelect : IPersistEntity { }
    public interface IIfcLayeredItem { }
    public interface IIfcPresentationStyleSelect { }
    public interface IIfcStyleAssignmentSelect : IPersistEntity
    {
        /// <summary>The surface styles of the assignment: the style itself, or those a style assignment lists.</summary>
        [Computed] IEnumerable<IIfcSurfaceStyle> SurfaceStyles { get; }
    }
    public interface IIfcSurfaceStyleElementSelect { }
    public interface IIfcColour { }
    public interface IIfcColourOrFactor { }
    public interface IIfcSpaceBoundarySelect { }
    public interface IIfcPropertySetDefinitionSelect : IPersistEntity
    {
        /// <summary>The property set definitions the select holds: the definition itself.</summary>
        [Computed] IEnumerable<IIfcPropertySetDefinition> PropertySetDefinitions { get; }
    }
    public interface IIfcObjectReferenceSelect { }

    public enum IfcElementCompositionEnum { COMPLEX, ELEMENT, PARTIAL }
    public enum IfcSurfaceSide { POSITIVE, NEGATIVE, BOTH }
    public enum IfcLayerSetDirectionEnum { AXIS1, AXIS2, AXIS3 }
    public enum IfcDirectionSenseEnum { POSITIVE, NEGATIVE }
    public enum IfcTaskDurationEnum { ELAPSEDTIME, WORKTIME, NOTDEFINED }
    public enum IfcObjectTypeEnum { PRODUCT, PROCESS, CONTROL, RESOURCE, ACTOR, GROUP, PROJECT, NOTDEFINED }
    public enum IfcReflectanceMethodEnum { BLINN, FLAT, GLASS, MATT, METAL, MIRROR, PHONG, PLASTIC, STRAUSS, NOTDEFINED }
    public enum IfcBooleanOperator { UNION, INTERSECTION, DIFFERENCE }

    // roots, objects, products
    public interface IIfcOwnerHistory : IPersistEntity { }

    public interface IIfcRoot : IPersistEntity
    {
        [EntityAttribute(1)] IfcGloballyUniqueId GlobalId { get; }
        [EntityAttribute(2, T.Class)] IIfcOwnerHistory OwnerHistory { get; }
        [EntityAttribute(3)] IfcLabel? Name { get; }
        [EntityAttribute(4)] IfcText? Description { get; }
    }

    public interface IIfcObjectDefinition : IIfcRoot, IIfcDefinitionSelect
    {
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelAssigns> HasAssignments { get; }
        [InverseProperty("RelatingObject")] IEnumerable<IIfcRelNests> IsNestedBy { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelNests> Nests { get; }
        [InverseProperty("RelatingObject")] IEnumerable<IIfcRelAggregates> IsDecomposedBy { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelAggregates> Decomposes { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelAssociates> HasAssociations { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelDeclares> HasContext { get; }
    }

    public interface IIfcObject : IIfcObjectDefinition
    {
        [EntityAttribute(5)] IfcLabel? ObjectType { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelDefinesByType> IsTypedBy { get; }
    }

    public interface IIfcContext : IIfcObjectDefinition
    {
        [EntityAttribute(5)] IfcLabel? ObjectType { get; }
        [EntityAttribute(6)] IfcLabel? LongName { get; }
        [EntityAttribute(7)] IfcLabel? Phase { get; }
        [EntityAttribute(8, T.Set)] IEnumerable<IIfcRepresentationContext> RepresentationContexts { get; }
        [EntityAttribute(9, T.Class)] IIfcUnitAssignment UnitsInContext { get; }
        [InverseProperty("RelatingContext")] IEnumerable<IIfcRelDeclares> Declares { get; }
    }

    public interface IIfcProject : IIfcContext { }

    public interface IIfcProduct : IIfcObject, IIfcProductSelect, IIfcStructuralActivityAssignmentSelect
    {
        [EntityAttribute(6, T.Class)] IIfcObjectPlacement ObjectPlacement { get; }
        [EntityAttribute(7, T.Class)] IIfcProductRepresentation Representation { get; }
        [InverseProperty("RelatedObjects")] IEnumerable<IIfcRelAssignsToProduct> ReferencedBy { get; }
        /// <summary>The spatial element that contains the product, or the one it decomposes.</summary>
        [Computed] IIfcSpatialElement IsContainedIn { get; }
    }

    public interface IIfcElement : IIfcProduct
    {
        [EntityAttribute(8)] IfcIdentifier? Tag { get; }
        [InverseProperty("RelatingBuildingElement")] IEnumerable<IIfcRelFillsElement> FillsVoids { get; }
        [InverseProperty("RelatingElement")] IEnumerable<IIfcRelConnectsElements> ConnectedTo { get; }
        [InverseProperty("RelatedElement")] IEnumerable<IIfcRelConnectsElements> ConnectedFrom { get; }
        [InverseProperty("RelatedElements")] IEnumerable<IIfcRelContainedInSpatialStructure> ContainedInStructure { get; }
        [InverseProperty("RelatingBuildingElement")] IEnumerable<IIfcRelVoidsElement> HasOpenings { get; }
        [InverseProperty("RelatingBuildingElement")] IEnumerable<IIfcRelCoversBldgElements> HasCoverings { get; }
    }

    public interface IIfcBuildingElement : IIfcElement { }
    public interface IIfcWall : IIfcBuildingElement { [EntityAttribute(9, T.Enum)] IfcWallTypeEnum? PredefinedType { get; } }
    public enum IfcWallTypeEnum { MOVABLE, PARAPET, PARTITIONING, PLUMBINGWALL, SHEAR, SOLIDWALL, STANDARD, POLYGONAL, ELEMENTEDWALL, USERDEFINED, NOTDEFINED }
    public interface IIfcSlab : IIfcBuildingElement { [EntityAttribute(9, T.Enum)] IfcSlabTypeEnum? PredefinedType { get; } }
    public enum IfcSlabTypeEnum { FLOOR, ROOF, LANDING, BASESLAB, USERDEFINED, NOTDEFINED }
    public interface IIfcBeam : IIfcBuildingElement { }
    public interface IIfcColumn : IIfcBuildingElement { }
    public interface IIfcMember : IIfcBuildingElement { }
    public interface IIfcPlate : IIfcBuildingElement { }
    public interface IIfcRoof : IIfcBuildingElement { }
    public interface IIfcStair : IIfcBuildingElement { }
    public interface IIfcRailing : IIfcBuildingElement { }
    public interface IIfcCovering : IIfcBuildingElement { }
    public interface IIfcCurtainWall : IIfcBuildingElement { }
    public interface IIfcBuildingElementProxy : IIfcBuildingElement { }
    public interface IIfcDoor : IIfcBuildingElement { }
    public interface IIfcWindow : IIfcBuildingElement { }
    public interface IIfcFurnishingElement : IIfcElement { }
    public interface IIfcDistributionElement : IIfcElement { }
    public interface IIfcDistributionPort : IIfcPort { }
    public interface IIfcPort : IIfcProduct { }
    public interface IIfcFeatureElement : IIfcElement { }
    public interface IIfcFeatureElementSubtraction : IIfcFeatureElement
    {
        [InverseProperty("RelatedOpeningElement")] IIfcRelVoidsElement VoidsElements { get; }
    }
    public interface IIfcOpeningElement : IIfcFeatureElementSubtraction
    {
        [InverseProperty("RelatingOpeningElement")] IEnumerable<IIfcRelFillsElement> HasFillings { get; }
    }
    public interface IIfcFeatureElementAddition : IIfcFeatureElement { }
    public interface IIfcProjectionElement : IIfcFeatureElementAddition { }
    public interface IIfcVirtualElement : IIfcElement { }
    public interface IIfcElementAssembly : IIfcElement { }
    public interface IIfcAnnotation : IIfcProduct { }
    public interface IIfcStructuralMember : IIfcProduct { }

    public interface IIfcSpatialElement : IIfcProduct
    {
        [EntityAttribute(8)] IfcLabel? LongName { get; }
        [InverseProperty("RelatingStructure")] IEnumerable<IIfcRelContainedInSpatialStructure> ContainsElements { get; }
    }
    public interface IIfcSpatialStructureElement : IIfcSpatialElement
    {
        [EntityAttribute(9, T.Enum)] IfcElementCompositionEnum? CompositionType { get; }
    }
    public interface IIfcSite : IIfcSpatialStructureElement
    {
        [EntityAttribute(10)] IfcCompoundPlaneAngleMeasure? RefLatitude { get; }
        [EntityAttribute(11)] IfcCompoundPlaneAngleMeasure? RefLongitude { get; }
        [EntityAttribute(12)] IfcLengthMeasure? RefElevation { get; }
        [EntityAttribute(13)] IfcLabel? LandTitleNumber { get; }
    }
    public interface IIfcBuilding : IIfcSpatialStructureElement
    {
        [EntityAttribute(10)] IfcLengthMeasure? ElevationOfRefHeight { get; }
        [EntityAttribute(11)] IfcLengthMeasure? ElevationOfTerrain { get; }
    }
    public interface IIfcBuildingStorey : IIfcSpatialStructureElement
    {
        [EntityAttribute(10)] IfcLengthMeasure? Elevation { get; }
    }
    public interface IIfcSpace : IIfcSpatialStructureElement
    {
        [EntityAttribute(11)] IfcLengthMeasure? ElevationWithFlooring { get; }
    }

    // processes and controls
    public interface IIfcProcess : IIfcObject { [EntityAttribute(6)] IfcIdentifier? Identification { get; } }
    public interface IIfcTask : IIfcProcess
    {
        [EntityAttribute(8)] IfcLabel? Status { get; }
        [EntityAttribute(9)] IfcLabel? WorkMethod { get; }
        [EntityAttribute(10)] IfcBoolean IsMilestone { get; }
        [EntityAttribute(11)] IfcInteger? Priority { get; }
        [EntityAttribute(12, T.Class)] IIfcTaskTime TaskTime { get; }
    }
    public interface IIfcTaskTime : IPersistEntity
    {
        [EntityAttribute(4, T.Enum)] IfcTaskDurationEnum? DurationType { get; }
        [EntityAttribute(5)] IfcDuration? ScheduleDuration { get; }
        [EntityAttribute(6)] IfcDateTime? ScheduleStart { get; }
        [EntityAttribute(7)] IfcDateTime? ScheduleFinish { get; }
        [EntityAttribute(8)] IfcDateTime? EarlyStart { get; }
        [EntityAttribute(9)] IfcDateTime? EarlyFinish { get; }
        [EntityAttribute(10)] IfcDateTime? LateStart { get; }
        [EntityAttribute(11)] IfcDateTime? LateFinish { get; }
        [EntityAttribute(12)] IfcDuration? FreeFloat { get; }
        [EntityAttribute(13)] IfcDuration? TotalFloat { get; }
        [EntityAttribute(14)] IfcBoolean? IsCritical { get; }
        [EntityAttribute(15)] IfcDateTime? StatusTime { get; }
        [EntityAttribute(16)] IfcDuration? ActualDuration { get; }
        [EntityAttribute(17)] IfcDateTime? ActualStart { get; }
        [EntityAttribute(18)] IfcDateTime? ActualFinish { get; }
        [EntityAttribute(19)] IfcDuration? RemainingTime { get; }
        [EntityAttribute(20)] IfcPositiveRatioMeasure? Completion { get; }
    }
    public interface IIfcControl : IIfcObject
    {
        [EntityAttribute(6)] IfcIdentifier? Identification { get; }
        [InverseProperty("RelatingControl")] IEnumerable<IIfcRelAssignsToControl> Controls { get; }
    }
    public interface IIfcWorkControl : IIfcControl
    {
        [EntityAttribute(7)] IfcDateTime CreationDate { get; }
        [EntityAttribute(10)] IfcLabel? Purpose { get; }
        [EntityAttribute(11)] IfcDuration? Duration { get; }
        [EntityAttribute(12)] IfcDuration? TotalFloat { get; }
        [EntityAttribute(13)] IfcDateTime StartTime { get; }
        [EntityAttribute(14)] IfcDateTime? FinishTime { get; }
    }
    public interface IIfcWorkSchedule : IIfcWorkControl { }
    public interface IIfcWorkPlan : IIfcWorkControl { }

    // relationships
    public interface IIfcRelationship : IIfcRoot { }
    public interface IIfcRelDecomposes : IIfcRelationship { }
    public interface IIfcRelAggregates : IIfcRelDecomposes
    {
        [EntityAttribute(5, T.Class)] IIfcObjectDefinition RelatingObject { get; }
        /// <summary>
        /// This set, like most set and list attributes in this stub, is a plain IEnumerable, where
        /// Xbim's interfaces expose such attributes as IItemSet; only the enumeration and list
        /// values of properties below keep IItemSet.
        /// </summary>
        [EntityAttribute(6, T.Set)] IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
    }
    public interface IIfcRelNests : IIfcRelDecomposes
    {
        [EntityAttribute(5, T.Class)] IIfcObjectDefinition RelatingObject { get; }
        [EntityAttribute(6, T.List)] IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
    }
    public interface IIfcRelVoidsElement : IIfcRelDecomposes
    {
        [EntityAttribute(5, T.Class)] IIfcElement RelatingBuildingElement { get; }
        [EntityAttribute(6, T.Class)] IIfcFeatureElementSubtraction RelatedOpeningElement { get; }
    }
    public interface IIfcRelProjectsElement : IIfcRelDecomposes
    {
        [EntityAttribute(5, T.Class)] IIfcElement RelatingElement { get; }
        [EntityAttribute(6, T.Class)] IIfcFeatureElementAddition RelatedFeatureElement { get; }
    }
    public interface IIfcRelConnects : IIfcRelationship { }
    public interface IIfcRelContainedInSpatialStructure : IIfcRelConnects
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcProduct> RelatedElements { get; }
        [EntityAttribute(6, T.Class)] IIfcSpatialElement RelatingStructure { get; }
    }
    public interface IIfcRelReferencedInSpatialStructure : IIfcRelConnects
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcProduct> RelatedElements { get; }
        [EntityAttribute(6, T.Class)] IIfcSpatialElement RelatingStructure { get; }
    }
    public interface IIfcRelFillsElement : IIfcRelConnects
    {
        [EntityAttribute(5, T.Class)] IIfcOpeningElement RelatingOpeningElement { get; }
        [EntityAttribute(6, T.Class)] IIfcElement RelatedBuildingElement { get; }
    }
    public interface IIfcRelCoversBldgElements : IIfcRelConnects
    {
        [EntityAttribute(5, T.Class)] IIfcElement RelatingBuildingElement { get; }
        [EntityAttribute(6, T.Set)] IEnumerable<IIfcCovering> RelatedCoverings { get; }
    }
    public interface IIfcRelConnectsElements : IIfcRelConnects
    {
        /// <summary>
        /// ConnectionGeometry is typed here as any persisted entity, where Xbim's interface types
        /// it as IIfcConnectionGeometry.
        /// </summary>
        [EntityAttribute(5, T.Class)] IPersistEntity ConnectionGeometry { get; }
        [EntityAttribute(6, T.Class)] IIfcElement RelatingElement { get; }
        [EntityAttribute(7, T.Class)] IIfcElement RelatedElement { get; }
    }
    public interface IIfcRelConnectsWithRealizingElements : IIfcRelConnectsElements
    {
        [EntityAttribute(8, T.Set)] IEnumerable<IIfcElement> RealizingElements { get; }
        [EntityAttribute(9)] IfcLabel? ConnectionType { get; }
    }
    public interface IIfcRelConnectsPathElements : IIfcRelConnectsElements { }
    public interface IIfcRelConnectsPortToElement : IIfcRelConnects
    {
        [EntityAttribute(5, T.Class)] IIfcPort RelatingPort { get; }
        [EntityAttribute(6, T.Class)] IIfcElement RelatedElement { get; }
    }
    public interface IIfcRelConnectsStructuralMember : IIfcRelConnects
    {
        [EntityAttribute(5, T.Class)] IIfcStructuralMember RelatingStructuralMember { get; }
    }
    public interface IIfcRelAssigns : IIfcRelationship
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
        [EntityAttribute(6, T.Enum)] IfcObjectTypeEnum? RelatedObjectsType { get; }
    }
    public interface IIfcRelAssignsToControl : IIfcRelAssigns
    {
        [EntityAttribute(7, T.Class)] IIfcControl RelatingControl { get; }
    }
    public interface IIfcRelAssignsToProduct : IIfcRelAssigns
    {
        [EntityAttribute(7, T.Class)] IIfcProductSelect RelatingProduct { get; }
    }
    public interface IIfcRelDeclares : IIfcRelationship
    {
        [EntityAttribute(5, T.Class)] IIfcContext RelatingContext { get; }
        [EntityAttribute(6, T.Set)] IEnumerable<IIfcDefinitionSelect> RelatedDefinitions { get; }
    }
    public interface IIfcRelDefines : IIfcRelationship { }
    public interface IIfcRelDefinesByProperties : IIfcRelDefines
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcObjectDefinition> RelatedObjects { get; }
        [EntityAttribute(6, T.Class)] IIfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; }
    }
    public interface IIfcRelDefinesByType : IIfcRelDefines
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcObject> RelatedObjects { get; }
        [EntityAttribute(6, T.Class)] IIfcTypeObject RelatingType { get; }
    }
    public interface IIfcRelAssociates : IIfcRelationship
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcDefinitionSelect> RelatedObjects { get; }
    }
    public interface IIfcRelAssociatesMaterial : IIfcRelAssociates
    {
        [EntityAttribute(6, T.Class)] IIfcMaterialSelect RelatingMaterial { get; }
    }

    // types, property sets, properties, quantities
    public interface IIfcTypeObject : IIfcObjectDefinition
    {
        [EntityAttribute(5)] IfcIdentifier? ApplicableOccurrence { get; }
        [EntityAttribute(6, T.Set)] IEnumerable<IIfcPropertySetDefinition> HasPropertySets { get; }
    }
    public interface IIfcTypeProduct : IIfcTypeObject
    {
        [EntityAttribute(7, T.List)] IEnumerable<IIfcRepresentationMap> RepresentationMaps { get; }
        [EntityAttribute(8)] IfcLabel? Tag { get; }
    }
    public interface IIfcElementType : IIfcTypeProduct { }
    public interface IIfcPropertyDefinition : IIfcRoot, IIfcDefinitionSelect { }
    public interface IIfcPropertySetDefinition : IIfcPropertyDefinition, IIfcPropertySetDefinitionSelect
    {
        [InverseProperty("RelatingPropertyDefinition")] IEnumerable<IIfcRelDefinesByProperties> DefinesOccurrence { get; }
    }
    public interface IIfcPropertySet : IIfcPropertySetDefinition
    {
        [EntityAttribute(5, T.Set)] IEnumerable<IIfcProperty> HasProperties { get; }
    }
    public interface IIfcQuantitySet : IIfcPropertySetDefinition { }
    public interface IIfcElementQuantity : IIfcQuantitySet
    {
        [EntityAttribute(5)] IfcLabel? MethodOfMeasurement { get; }
        [EntityAttribute(6, T.Set)] IEnumerable<IIfcPhysicalQuantity> Quantities { get; }
    }
    public interface IIfcPropertyAbstraction : IPersistEntity { }
    public interface IIfcProperty : IIfcPropertyAbstraction
    {
        [EntityAttribute(1)] IfcIdentifier Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
    }
    public interface IIfcSimpleProperty : IIfcProperty { }
    public interface IIfcPropertySingleValue : IIfcSimpleProperty
    {
        [EntityAttribute(3, T.Class)] IIfcValue NominalValue { get; }
        [EntityAttribute(4, T.Class)] IIfcUnit Unit { get; }
    }
    public interface IIfcPropertyEnumeratedValue : IIfcSimpleProperty
    {
        [EntityAttribute(3, T.List)] IItemSet<IIfcValue> EnumerationValues { get; }
        [EntityAttribute(4, T.Class)] IIfcPropertyEnumeration EnumerationReference { get; }
    }
    public interface IIfcPropertyEnumeration : IIfcPropertyAbstraction
    {
        [EntityAttribute(1)] IfcLabel Name { get; }
        [EntityAttribute(2, T.List)] IItemSet<IIfcValue> EnumerationValues { get; }
        [EntityAttribute(3, T.Class)] IIfcUnit Unit { get; }
    }
    public interface IIfcPropertyBoundedValue : IIfcSimpleProperty
    {
        [EntityAttribute(3, T.Class)] IIfcValue UpperBoundValue { get; }
        [EntityAttribute(4, T.Class)] IIfcValue LowerBoundValue { get; }
        [EntityAttribute(5, T.Class)] IIfcUnit Unit { get; }
    }
    public interface IIfcPropertyListValue : IIfcSimpleProperty
    {
        [EntityAttribute(3, T.List)] IItemSet<IIfcValue> ListValues { get; }
        [EntityAttribute(4, T.Class)] IIfcUnit Unit { get; }
    }
    public interface IIfcPropertyTableValue : IIfcSimpleProperty { }
    public interface IIfcPropertyReferenceValue : IIfcSimpleProperty { }
    public interface IIfcComplexProperty : IIfcProperty
    {
        [EntityAttribute(3)] IfcIdentifier UsageName { get; }
        [EntityAttribute(4, T.Set)] IEnumerable<IIfcProperty> HasProperties { get; }
    }
    public interface IIfcPhysicalQuantity : IPersistEntity
    {
        [EntityAttribute(1)] IfcLabel Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
    }
    public interface IIfcPhysicalSimpleQuantity : IIfcPhysicalQuantity
    {
        [EntityAttribute(3, T.Class)] IIfcNamedUnit Unit { get; }
    }
    public interface IIfcQuantityLength : IIfcPhysicalSimpleQuantity { [EntityAttribute(4)] IfcLengthMeasure LengthValue { get; } }
    public interface IIfcQuantityArea : IIfcPhysicalSimpleQuantity { [EntityAttribute(4)] IfcAreaMeasure AreaValue { get; } }
    public interface IIfcQuantityVolume : IIfcPhysicalSimpleQuantity { [EntityAttribute(4)] IfcVolumeMeasure VolumeValue { get; } }
    public interface IIfcQuantityCount : IIfcPhysicalSimpleQuantity { [EntityAttribute(4)] IfcCountMeasure CountValue { get; } }
    public interface IIfcQuantityWeight : IIfcPhysicalSimpleQuantity { [EntityAttribute(4)] IfcMassMeasure WeightValue { get; } }
    public interface IIfcQuantityTime : IIfcPhysicalSimpleQuantity { [EntityAttribute(4)] IfcTimeMeasure TimeValue { get; } }
    public interface IIfcPhysicalComplexQuantity : IIfcPhysicalQuantity
    {
        [EntityAttribute(3, T.Set)] IEnumerable<IIfcPhysicalQuantity> HasQuantities { get; }
    }

    // materials
    public interface IIfcMaterialDefinition : IPersistEntity, IIfcMaterialSelect
    {
        [InverseProperty("RelatingMaterial")] IEnumerable<IIfcRelAssociatesMaterial> AssociatedTo { get; }
        [InverseProperty("Material")] IEnumerable<IIfcMaterialProperties> HasProperties { get; }
    }
    public interface IIfcMaterial : IIfcMaterialDefinition
    {
        [EntityAttribute(1)] IfcLabel Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3)] IfcLabel? Category { get; }
        [InverseProperty("RepresentedMaterial")] IEnumerable<IIfcMaterialDefinitionRepresentation> HasRepresentation { get; }
    }
    public interface IIfcMaterialLayer : IIfcMaterialDefinition
    {
        [InverseProperty("MaterialLayers")] IIfcMaterialLayerSet ToMaterialLayerSet { get; }
        [EntityAttribute(1, T.Class)] IIfcMaterial Material { get; }
        [EntityAttribute(2)] IfcNonNegativeLengthMeasure LayerThickness { get; }
        [EntityAttribute(3)] IfcLogical? IsVentilated { get; }
        [EntityAttribute(4)] IfcLabel? Name { get; }
        [EntityAttribute(5)] IfcText? Description { get; }
        [EntityAttribute(6)] IfcLabel? Category { get; }
        [EntityAttribute(7)] IfcInteger? Priority { get; }
    }
    public interface IIfcMaterialLayerSet : IIfcMaterialDefinition
    {
        [EntityAttribute(1, T.List)] IEnumerable<IIfcMaterialLayer> MaterialLayers { get; }
        [EntityAttribute(2)] IfcLabel? LayerSetName { get; }
    }
    public interface IIfcMaterialUsageDefinition : IPersistEntity, IIfcMaterialSelect { }
    public interface IIfcMaterialLayerSetUsage : IIfcMaterialUsageDefinition
    {
        [EntityAttribute(1, T.Class)] IIfcMaterialLayerSet ForLayerSet { get; }
    }
    public interface IIfcMaterialProfile : IIfcMaterialDefinition
    {
        [InverseProperty("MaterialProfiles")] IIfcMaterialProfileSet ToMaterialProfileSet { get; }
        [EntityAttribute(1)] IfcLabel? Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3, T.Class)] IIfcMaterial Material { get; }
        [EntityAttribute(4, T.Class)] IIfcProfileDef Profile { get; }
        [EntityAttribute(5)] IfcInteger? Priority { get; }
        [EntityAttribute(6)] IfcLabel? Category { get; }
    }
    public interface IIfcMaterialProfileSet : IIfcMaterialDefinition
    {
        [EntityAttribute(1)] IfcLabel? Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3, T.List)] IEnumerable<IIfcMaterialProfile> MaterialProfiles { get; }
    }
    public interface IIfcMaterialProfileSetUsage : IIfcMaterialUsageDefinition
    {
        [EntityAttribute(1, T.Class)] IIfcMaterialProfileSet ForProfileSet { get; }
    }
    public interface IIfcMaterialConstituent : IIfcMaterialDefinition
    {
        [InverseProperty("MaterialConstituents")] IIfcMaterialConstituentSet ToMaterialConstituentSet { get; }
        [EntityAttribute(1)] IfcLabel? Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3, T.Class)] IIfcMaterial Material { get; }
        [EntityAttribute(4)] IfcNormalisedRatioMeasure? Fraction { get; }
        [EntityAttribute(5)] IfcLabel? Category { get; }
    }
    public interface IIfcMaterialConstituentSet : IIfcMaterialDefinition
    {
        [EntityAttribute(1)] IfcLabel? Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3, T.Set)] IEnumerable<IIfcMaterialConstituent> MaterialConstituents { get; }
    }
    public interface IIfcMaterialList : IPersistEntity, IIfcMaterialSelect
    {
        [EntityAttribute(1, T.List)] IEnumerable<IIfcMaterial> Materials { get; }
    }
    public interface IIfcExtendedProperties : IIfcPropertyAbstraction
    {
        [EntityAttribute(1)] IfcIdentifier? Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3, T.Set)] IEnumerable<IIfcProperty> Properties { get; }
    }
    public interface IIfcMaterialProperties : IIfcExtendedProperties
    {
        [EntityAttribute(4, T.Class)] IIfcMaterialDefinition Material { get; }
    }
    public interface IIfcProductRepresentation : IPersistEntity
    {
        [EntityAttribute(1)] IfcLabel? Name { get; }
        [EntityAttribute(2)] IfcText? Description { get; }
        [EntityAttribute(3, T.List)] IEnumerable<IIfcRepresentation> Representations { get; }
    }
    public interface IIfcProductDefinitionShape : IIfcProductRepresentation
    {
        [InverseProperty("PartOfProductDefinitionShape")] IEnumerable<IIfcShapeAspect> HasShapeAspects { get; }
    }
    public interface IIfcMaterialDefinitionRepresentation : IIfcProductRepresentation
    {
        [EntityAttribute(4, T.Class)] IIfcMaterial RepresentedMaterial { get; }
    }
    public interface IIfcShapeAspect : IPersistEntity
    {
        [EntityAttribute(1, T.List)] IEnumerable<IIfcShapeModel> ShapeRepresentations { get; }
        [EntityAttribute(2)] IfcLabel? Name { get; }
        [EntityAttribute(5, T.Class)] IIfcProductRepresentation PartOfProductDefinitionShape { get; }
    }

    // representations
    public interface IIfcRepresentation : IPersistEntity, IIfcLayeredItem
    {
        [EntityAttribute(1, T.Class)] IIfcRepresentationContext ContextOfItems { get; }
        [EntityAttribute(2)] IfcLabel? RepresentationIdentifier { get; }
        [EntityAttribute(3)] IfcLabel? RepresentationType { get; }
        [EntityAttribute(4, T.Set)] IEnumerable<IIfcRepresentationItem> Items { get; }
        [InverseProperty("MappedRepresentation")] IEnumerable<IIfcRepresentationMap> RepresentationMap { get; }
        [InverseProperty("Representations")] IEnumerable<IIfcProductRepresentation> OfProductRepresentation { get; }
    }
    public interface IIfcShapeModel : IIfcRepresentation
    {
        [InverseProperty("ShapeRepresentations")] IEnumerable<IIfcShapeAspect> OfShapeAspect { get; }
    }
    public interface IIfcShapeRepresentation : IIfcShapeModel { }
    public interface IIfcStyledRepresentation : IIfcRepresentation { }
    public interface IIfcRepresentationMap : IPersistEntity
    {
        [EntityAttribute(1, T.Class)] IIfcAxis2Placement MappingOrigin { get; }
        [EntityAttribute(2, T.Class)] IIfcRepresentation MappedRepresentation { get; }
        [InverseProperty("MappingSource")] IEnumerable<IIfcMappedItem> MapUsage { get; }
    }
    public interface IIfcMappedItem : IIfcRepresentationItem
    {
        [EntityAttribute(1, T.Class)] IIfcRepresentationMap MappingSource { get; }
        [EntityAttribute(2, T.Class)] IIfcCartesianTransformationOperator MappingTarget { get; }
    }
    public interface IIfcGeometricRepresentationSubContext : IIfcGeometricRepresentationContext
    {
        [EntityAttribute(7, T.Class)] IIfcGeometricRepresentationContext ParentContext { get; }
        [EntityAttribute(8)] IfcPositiveRatioMeasure? TargetScale { get; }
    }
    public interface IIfcBooleanResult : IIfcGeometricRepresentationItem
    {
        [EntityAttribute(1, T.Enum)] IfcBooleanOperator Operator { get; }
        [EntityAttribute(2, T.Class)] IIfcRepresentationItem FirstOperand { get; }
        [EntityAttribute(3, T.Class)] IIfcRepresentationItem SecondOperand { get; }
    }

    public interface IIfcGeometricSet : IIfcGeometricRepresentationItem
    {
        /// <summary>
        /// Elements is typed here as any persisted entity, where Xbim's interface restricts its
        /// items to IIfcGeometricSetSelect.
        /// </summary>
        [EntityAttribute(1, T.Set)] IEnumerable<IPersistEntity> Elements { get; }
    }
    public interface IIfcGeometricCurveSet : IIfcGeometricSet { }

    // placements
    public interface IIfcObjectPlacement : IPersistEntity
    {
        [InverseProperty("ObjectPlacement")] IEnumerable<IIfcProduct> PlacesObject { get; }
    }
    public interface IIfcLocalPlacement : IIfcObjectPlacement
    {
        [EntityAttribute(1, T.Class)] IIfcObjectPlacement PlacementRelTo { get; }
        [EntityAttribute(2, T.Class)] IIfcAxis2Placement RelativePlacement { get; }
    }
    public interface IIfcGridPlacement : IIfcObjectPlacement { }

    // grids
    public interface IIfcGrid : IIfcProduct
    {
        [EntityAttribute(8, T.List)] IEnumerable<IIfcGridAxis> UAxes { get; }
        [EntityAttribute(9, T.List)] IEnumerable<IIfcGridAxis> VAxes { get; }
        [EntityAttribute(10, T.List)] IEnumerable<IIfcGridAxis> WAxes { get; }
        [InverseProperty("RelatedElements")] IEnumerable<IIfcRelContainedInSpatialStructure> ContainedInStructure { get; }
    }
    public interface IIfcGridAxis : IPersistEntity
    {
        [EntityAttribute(1)] IfcLabel? AxisTag { get; }
        [EntityAttribute(2, T.Class)] IIfcCurve AxisCurve { get; }
        [EntityAttribute(3)] IfcBoolean SameSense { get; }
    }

    // styles
    public interface IIfcStyledItem : IIfcRepresentationItem
    {
        [EntityAttribute(1, T.Class)] IIfcRepresentationItem Item { get; }
        [EntityAttribute(2, T.Set)] IEnumerable<IIfcStyleAssignmentSelect> Styles { get; }
        [EntityAttribute(3)] IfcLabel? Name { get; }
    }
    public interface IIfcPresentationStyle : IPersistEntity, IIfcStyleAssignmentSelect, IIfcPresentationStyleSelect
    {
        [EntityAttribute(1)] IfcLabel? Name { get; }
    }
    public interface IIfcPresentationStyleAssignment : IPersistEntity, IIfcStyleAssignmentSelect
    {
        [EntityAttribute(1, T.Set)] IEnumerable<IIfcPresentationStyleSelect> Styles { get; }
    }
    public interface IIfcSurfaceStyle : IIfcPresentationStyle
    {
        [EntityAttribute(2, T.Enum)] IfcSurfaceSide Side { get; }
        [EntityAttribute(3, T.Set)] IEnumerable<IIfcSurfaceStyleElementSelect> Styles { get; }
    }
    public interface IIfcPresentationItem : IPersistEntity { }
    public interface IIfcSurfaceStyleShading : IIfcPresentationItem, IIfcSurfaceStyleElementSelect
    {
        [EntityAttribute(1, T.Class)] IIfcColourRgb SurfaceColour { get; }
        [EntityAttribute(2)] IfcNormalisedRatioMeasure? Transparency { get; }
    }
    public interface IIfcSurfaceStyleRendering : IIfcSurfaceStyleShading
    {
        [EntityAttribute(3, T.Class)] IIfcColourOrFactor DiffuseColour { get; }
        [EntityAttribute(9, T.Enum)] IfcReflectanceMethodEnum ReflectanceMethod { get; }
    }
    public interface IIfcColourSpecification : IIfcPresentationItem, IIfcColour
    {
        [EntityAttribute(1)] IfcLabel? Name { get; }
    }
    public interface IIfcColourRgb : IIfcColourSpecification, IIfcColourOrFactor
    {
        [EntityAttribute(2)] IfcNormalisedRatioMeasure Red { get; }
        [EntityAttribute(3)] IfcNormalisedRatioMeasure Green { get; }
        [EntityAttribute(4)] IfcNormalisedRatioMeasure Blue { get; }
    }
    public interface IIfcColourRgbList : IIfcPresentationItem
    {
        [EntityAttribute(1, T.List)] IEnumerable<IEnumerable<IfcNormalisedRatioMeasure>> ColourList { get; }
    }
    public interface IIfcIndexedColourMap : IIfcPresentationItem
    {
        [EntityAttribute(1, T.Class)] IIfcTessellatedFaceSet MappedTo { get; }
        [EntityAttribute(2)] IfcNormalisedRatioMeasure? Opacity { get; }
        [EntityAttribute(3, T.Class)] IIfcColourRgbList Colours { get; }
        [EntityAttribute(4, T.List)] IEnumerable<IfcPositiveInteger> ColourIndex { get; }
    }
}

namespace Xbim.Ifc.Extensions
{
    using System;
    using Xbim.Ifc4.Interfaces;

    /// <summary>Stand-in for Xbim.Ifc's representation extensions: which representations carry a body, which are 2D.</summary>
    public static class RepresentationExtensions
    {
        /// <summary>Identifier Body or Facetation.</summary>
        public static bool IsBodyRepresentation(this IIfcRepresentation representation)
        {
            var id = representation.RepresentationIdentifier?.ToString();
            return string.Equals(id, "Body", StringComparison.OrdinalIgnoreCase) || string.Equals(id, "Facetation", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A 2D representation type, or a two-dimensional context.</summary>
        public static bool Is2DRepresentation(this IIfcRepresentation representation)
        {
            var type = representation.RepresentationType?.ToString();
            if (type is "Curve2D" or "Annotation2D")
                return true;
            return representation.ContextOfItems is IIfcGeometricRepresentationContext context && (long)context.CoordinateSpaceDimension == 2;
        }
    }
}
