// Stand-in for Xbim.InformationSpecifications: an IDS document (Xids) read from a buildingSMART
// IDS XML file into specification groups, specifications and their facets. The JSON form of the
// library is not read here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace Xbim.InformationSpecifications
{
    public class Project
    {
        public string Name { get; set; }
    }

    public class Specification
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public FacetGroup Applicability { get; set; } = new FacetGroup();
        public FacetGroup Requirement { get; set; } = new FacetGroup();
    }

    public class SpecificationsGroup
    {
        public string Name { get; set; }
        public List<Specification> Specifications { get; } = new List<Specification>();
    }

    public class Xids
    {
        private static readonly XNamespace XsNamespace = "http://www.w3.org/2001/XMLSchema";

        public Project Project { get; set; } = new Project();

        public List<SpecificationsGroup> SpecificationsGroups { get; } = new List<SpecificationsGroup>();

        public IEnumerable<Specification> AllSpecifications()
        {
            return SpecificationsGroups.SelectMany(g => g.Specifications);
        }

        public static Xids Load(FileInfo file, ILogger logger = null)
        {
            // Unlike Xids.Load in the library, which also reads the JSON form, this stub throws
            // for a .json extension and parses a file with any other extension as IDS XML.
            if (string.Equals(file.Extension, ".json", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The Xbim.InformationSpecifications stand-in reads IDS XML files only.");
            using (var stream = file.OpenRead())
            {
                return LoadBuildingSmartIDS(XDocument.Load(stream).Root, logger);
            }
        }

        public static Xids LoadBuildingSmartIDS(XElement root, ILogger logger = null)
        {
            var ids = new Xids();
            var group = new SpecificationsGroup { Name = Child(Child(root, "info"), "title")?.Value };
            ids.SpecificationsGroups.Add(group);
            foreach (var element in Children(Child(root, "specifications"), "specification"))
            {
                var specification = new Specification
                {
                    Name = (string)element.Attribute("name"),
                    Description = (string)element.Attribute("description")
                };
                foreach (var facetElement in Child(element, "applicability")?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    var facet = ReadFacet(facetElement, logger);
                    if (facet != null)
                        specification.Applicability.Facets.Add(facet);
                }
                foreach (var facetElement in Child(element, "requirements")?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    var facet = ReadFacet(facetElement, logger);
                    if (facet == null)
                        continue;
                    specification.Requirement.Facets.Add(facet);
                    specification.Requirement.RequirementOptions.Add(new RequirementCardinalityOptions(facet, ReadCardinality((string)facetElement.Attribute("cardinality"))));
                }
                group.Specifications.Add(specification);
            }
            return ids;
        }

        private static IFacet ReadFacet(XElement element, ILogger logger)
        {
            switch (element.Name.LocalName)
            {
                case "entity":
                    return ReadEntity(element);
                case "attribute":
                    return new AttributeFacet { AttributeName = ReadValue(Child(element, "name")), AttributeValue = ReadValue(Child(element, "value")) };
                case "property":
                    return new IfcPropertyFacet
                    {
                        PropertySetName = ReadValue(Child(element, "propertySet")),
                        PropertyName = ReadValue(Child(element, "baseName")),
                        DataType = (string)element.Attribute("dataType"),
                        PropertyValue = ReadValue(Child(element, "value"))
                    };
                case "material":
                    return new MaterialFacet { Value = ReadValue(Child(element, "value")) };
                case "classification":
                    return new IfcClassificationFacet { ClassificationSystem = ReadValue(Child(element, "system")), Identification = ReadValue(Child(element, "value")) };
                case "partOf":
                    var entity = Child(element, "entity");
                    return new PartOfFacet { EntityRelation = (string)element.Attribute("relation"), EntityType = entity != null ? ReadEntity(entity) : null };
                default:
                    logger?.LogWarning("Unknown IDS facet {0}", element.Name.LocalName);
                    return null;
            }
        }

        private static IfcTypeFacet ReadEntity(XElement element)
        {
            return new IfcTypeFacet { IfcType = ReadValue(Child(element, "name")), PredefinedType = ReadValue(Child(element, "predefinedType")) };
        }

        private static Cardinality ReadCardinality(string value)
        {
            switch (value)
            {
                case "prohibited":
                    return Cardinality.Prohibited;
                case "optional":
                    return Cardinality.Optional;
                default:
                    return Cardinality.Expected;
            }
        }

        private static ValueConstraint ReadValue(XElement element)
        {
            if (element == null)
                return null;
            var constraint = new ValueConstraint { AcceptedValues = new List<IValueConstraintComponent>() };
            var simple = Child(element, "simpleValue");
            if (simple != null)
            {
                constraint.AcceptedValues.Add(new ExactConstraint(simple.Value));
                return constraint;
            }
            var restriction = element.Element(XsNamespace + "restriction");
            if (restriction == null)
                return constraint;
            constraint.BaseType = ReadBaseType((string)restriction.Attribute("base"));
            RangeConstraint range = null;
            StructureConstraint structure = null;
            foreach (var item in restriction.Elements())
            {
                var value = (string)item.Attribute("value");
                switch (item.Name.LocalName)
                {
                    case "enumeration":
                        constraint.AcceptedValues.Add(new ExactConstraint(value));
                        break;
                    case "pattern":
                        constraint.AcceptedValues.Add(new PatternConstraint { Pattern = value });
                        break;
                    case "minInclusive":
                    case "minExclusive":
                        range = range ?? AddComponent(constraint, new RangeConstraint());
                        range.MinValue = value;
                        range.MinInclusive = item.Name.LocalName == "minInclusive";
                        break;
                    case "maxInclusive":
                    case "maxExclusive":
                        range = range ?? AddComponent(constraint, new RangeConstraint());
                        range.MaxValue = value;
                        range.MaxInclusive = item.Name.LocalName == "maxInclusive";
                        break;
                    case "length":
                        (structure = structure ?? AddComponent(constraint, new StructureConstraint())).Length = int.Parse(value);
                        break;
                    case "minLength":
                        (structure = structure ?? AddComponent(constraint, new StructureConstraint())).MinLength = int.Parse(value);
                        break;
                    case "maxLength":
                        (structure = structure ?? AddComponent(constraint, new StructureConstraint())).MaxLength = int.Parse(value);
                        break;
                    case "totalDigits":
                        (structure = structure ?? AddComponent(constraint, new StructureConstraint())).TotalDigits = int.Parse(value);
                        break;
                    case "fractionDigits":
                        (structure = structure ?? AddComponent(constraint, new StructureConstraint())).FractionDigits = int.Parse(value);
                        break;
                }
            }
            return constraint;
        }

        private static T AddComponent<T>(ValueConstraint constraint, T component) where T : IValueConstraintComponent
        {
            constraint.AcceptedValues.Add(component);
            return component;
        }

        private static NetTypeName ReadBaseType(string name)
        {
            var local = name == null ? null : name.Substring(name.IndexOf(':') + 1);
            switch (local)
            {
                case "string": return NetTypeName.String;
                case "boolean": return NetTypeName.Boolean;
                case "integer": return NetTypeName.Integer;
                case "float": return NetTypeName.Floating;
                case "double": return NetTypeName.Double;
                case "decimal": return NetTypeName.Decimal;
                case "date": return NetTypeName.Date;
                case "dateTime": return NetTypeName.DateTime;
                case "time": return NetTypeName.Time;
                case "duration": return NetTypeName.Duration;
                case "anyURI": return NetTypeName.Uri;
                default: return NetTypeName.Undefined;
            }
        }

        private static XElement Child(XElement element, string localName)
        {
            return Children(element, localName).FirstOrDefault();
        }

        private static IEnumerable<XElement> Children(XElement element, string localName)
        {
            return element?.Elements().Where(e => e.Name.LocalName == localName) ?? Enumerable.Empty<XElement>();
        }
    }
}
