// Stand-in for Xbim.InformationSpecifications: the facets of an IDS specification (entity,
// attribute, property, material, classification, part-of) and the groups that hold them.
using System.Collections.ObjectModel;

namespace Xbim.InformationSpecifications
{
    public interface IFacet
    {
    }

    public class IfcTypeFacet : IFacet
    {
        public ValueConstraint IfcType { get; set; }
        public ValueConstraint PredefinedType { get; set; }
    }

    public class AttributeFacet : IFacet
    {
        public ValueConstraint AttributeName { get; set; }
        public ValueConstraint AttributeValue { get; set; }
    }

    public class IfcPropertyFacet : IFacet
    {
        public ValueConstraint PropertySetName { get; set; }
        public ValueConstraint PropertyName { get; set; }
        public string DataType { get; set; }
        public ValueConstraint PropertyValue { get; set; }
    }

    public class MaterialFacet : IFacet
    {
        public ValueConstraint Value { get; set; }
    }

    public class IfcClassificationFacet : IFacet
    {
        public ValueConstraint ClassificationSystem { get; set; }
        public ValueConstraint Identification { get; set; }
    }

    public class PartOfFacet : IFacet
    {
        public string EntityRelation { get; set; }
        public IfcTypeFacet EntityType { get; set; }
    }

    public enum Cardinality
    {
        Expected,
        Prohibited,
        Optional
    }

    public class RequirementCardinalityOptions
    {
        public RequirementCardinalityOptions(IFacet relatedFacet, Cardinality cardinality)
        {
            RelatedFacet = relatedFacet;
            RelatedFacetCardinality = cardinality;
        }

        public IFacet RelatedFacet { get; set; }
        public Cardinality RelatedFacetCardinality { get; set; }
    }

    public class FacetGroup
    {
        public ObservableCollection<IFacet> Facets { get; } = new ObservableCollection<IFacet>();
        public ObservableCollection<RequirementCardinalityOptions> RequirementOptions { get; } = new ObservableCollection<RequirementCardinalityOptions>();
    }
}
