/*
 * Decides whether two IFC entities, or two products from separate parsing contexts, are equal by
 * comparing their express properties deeply rather than by identity. AreEqual drives a stack-based
 * walk. The entity-level ArePropertiesEqual matches the two property-name sets and pushes one pair
 * per shared name. The tuple overload then reads both values, settles scalars and collections, and
 * sends nested entities back to the entity-level step. AreStylesEqual, AreGeometryEqual and
 * AreAttributesEqual look a product up by EntityLabel in maps held by each BimParsingContext,
 * resolve the stored labels through that context's Model.Instances, and feed the entities to
 * AreEqual, reporting the first kind of difference as an IfcDifferenceType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using Xbim.Common;
using Xbim.Common.Metadata;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcDiffer;

/// <summary>
///     Comparer for IPersistEntity.ifc elements
/// </summary>
public class IfcDeepObjectDiffer : IfcDiffer
{
	/// <summary>
	/// Property names skipped on every entity during the deep walk. Differences in spatial
	/// containment, shape representation, placement or owner history therefore never make two
	/// entities unequal here. Matching is by name alone, whatever the entity type.
	/// </summary>
	private static readonly HashSet<string> PropertiesToIgnore = new()
	{
		"ContainedInStructure",
		"ReferencedInStructures",
		"Representation",
		"ObjectPlacement",
		"OwnerHistory"
	};

    /// <summary>
    /// Entity-level step: it compares no values itself. It checks that both entities expose the
    /// same set of non-ignored property names and pushes one pair per name onto toCompare for
    /// AreEqual to pop later. It returns true when both are null, when either has EntityLabel -1,
    /// or when either is null or lacks an ExpressType, so all such pairs count as equal.
    /// </summary>
    private bool ArePropertiesEqual(IPersistEntity first, IPersistEntity second, Stack<BimPairOfProperties> toCompare)
    {
        // Any exception thrown while building the name maps is only written to the console;
        // ToDictionary throws on a duplicate name, for example. The method then falls through to
        // return true, keeping whatever pairs were already pushed.
        try
        {
            if ((first == null) && (second == null)) return true;
            if ((first != null && first.EntityLabel == -1) || (second != null && second.EntityLabel == -1)) return true;
            if ((first == null || first.ExpressType == null) || (second == null || second.ExpressType == null)) return true;

            var firstProperies = first.ExpressType.Properties
                .Where(x => !PropertiesToIgnore.Contains(x.Value.Name))
                .Select(x => x.Value).ToDictionary(y => y.Name,z=>z);

            var secondProperties = second.ExpressType.Properties
                .Where(x => !PropertiesToIgnore.Contains(x.Value.Name))
                .Select(x => x.Value).ToDictionary(y => y.Name,z=>z);

            // Equal counts plus an intersection as large as the first set means the two name sets
            // are identical. For example, {Name, Tag} against {Name, Description} has a count of 2
            // on each side but an intersection of 1, so the result is false.
            if (firstProperies.Count != secondProperties.Count) return false;

            var firstKeys = new HashSet<string>(firstProperies.Keys);
            var secondKeys = new HashSet<string>(secondProperties.Keys);
            var intersection = firstKeys.Intersect(secondKeys).ToList();
            if (intersection.Count != firstProperies.Count) return false;
            foreach (var key in intersection)
            {  
                var firstProperty = firstProperies[key];
                var secondProperty = secondProperties[key];
                // Each pushed pair keeps the owning entity together with its meta property, so the
                // tuple overload can later read the value through reflection.
                toCompare.Push(new BimPairOfProperties(new Tuple<IPersistEntity, ExpressMetaProperty>(first,firstProperty),new Tuple<IPersistEntity, ExpressMetaProperty>(second,secondProperty)));
            }

        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

        return true;
    }

    /// <summary>
    /// Iterative deep comparison: the root's property pairs are seeded on a stack and popped one at
    /// a time. Comparing a pair may push more pairs for nested entities, and the first unequal pair
    /// stops the walk. Only the case of exactly one null is rejected up front; two nulls reach
    /// ArePropertiesEqual and are equal.
    /// </summary>
    public bool AreEqual(IPersistEntity first, IPersistEntity second)
    {
        if (first is null && second is not null || first is not null && second is null) return false;

        var toCompare = new Stack<BimPairOfProperties>();
        if (!ArePropertiesEqual(first, second, toCompare)) return false;

        // Deep entity graphs are walked through this explicit stack rather than by recursion. The
        // order in which pairs are checked does not change the result, since any false ends the
        // loop.
        while (toCompare.Any())
        {
            var pairOfProperties = toCompare.Pop();
            if (!ArePropertiesEqual(pairOfProperties.First, pairOfProperties.Second, toCompare)) return false;
        }

        return true;
    }

    /// <summary>
    /// Material labels for each product are looked up by EntityLabel. Absence in both contexts
    /// means no difference; absence in only one, or differing counts, means a style difference.
    /// </summary>
    public IfcDifferenceType AreStylesEqual(IIfcProduct first, IIfcProduct second,BimParsingContext firtsContext,BimParsingContext secondContext)
	{
		firtsContext.ProductMaterials.TryGetValue(first.EntityLabel,out var firtsProductStyles);
		secondContext.ProductMaterials.TryGetValue(second.EntityLabel, out var secondProductStyles);
        
		if (firtsProductStyles is null && secondProductStyles is null)
			return IfcDifferenceType.None;
			
		if (firtsProductStyles is not null && secondProductStyles is null || firtsProductStyles is null && secondProductStyles is not null) 
			return IfcDifferenceType.StyleDifference;
			
		if (firtsProductStyles.Count!=secondProductStyles.Count)
			return IfcDifferenceType.StyleDifference;

		// Each label is resolved in its own context's model. An instance that is not an
		// IIfcMaterialDefinition becomes null, and AreEqual treats a null paired with a non-null
		// as unequal.
		var firstMaterials = firtsProductStyles.Select(x => firtsContext.Model.Instances[x] as IIfcMaterialDefinition);
		var secondMaterials = secondProductStyles.Select(x => secondContext.Model.Instances[x] as IIfcMaterialDefinition).ToList();

		var materialsEquals = true;
		// Every first material needs at least one equal material somewhere in the second list.
		// Matching is not one-to-one, so a single second material may satisfy several first ones.
		foreach (var firstInstance in firstMaterials)
		{
			var allNotEqual = secondMaterials.All(secondInstance => !AreEqual(firstInstance, secondInstance));
			if (allNotEqual)
			{
				materialsEquals = false;
				break;
			}
		}

		return materialsEquals ? IfcDifferenceType.None : IfcDifferenceType.StyleDifference;
	}

    /// <summary>
    /// Follows the same scheme as AreStylesEqual, applied to the representation map. Its entries
    /// are tuples, and only Item1 is used as the instance label, cast to IIfcRepresentationItem.
    /// </summary>
    public IfcDifferenceType AreGeometryEqual(IIfcProduct first, IIfcProduct second, BimParsingContext firtsContext,
        BimParsingContext secondContext)
    {
        firtsContext.ProductShapeIdsToRepresentationsMap.TryGetValue(first.EntityLabel, out var firtsProductsGeometry);
        secondContext.ProductShapeIdsToRepresentationsMap.TryGetValue(second.EntityLabel, out var secondProductSGeometry);

        if (firtsProductsGeometry is null && secondProductSGeometry is null)
            return IfcDifferenceType.None;

        if (firtsProductsGeometry is not null && secondProductSGeometry is null || firtsProductsGeometry is null && secondProductSGeometry is not null)
            return IfcDifferenceType.GeometryDifference;

        if (firtsProductsGeometry.Count != secondProductSGeometry.Count)
            return IfcDifferenceType.GeometryDifference;

        var firstGeometries = firtsProductsGeometry.Select(x => firtsContext.Model.Instances[x.Item1] as IIfcRepresentationItem).ToList();
        var secondGeometries = secondProductSGeometry.Select(x => secondContext.Model.Instances[x.Item1] as IIfcRepresentationItem).ToList();

        var geometriesEquals = true;
        foreach (var firstInstance in firstGeometries)
        {
            var allNotEqual = secondGeometries.All(secondInstance => !AreEqual(firstInstance, secondInstance));
            if (allNotEqual)
            {
                geometriesEquals = false;
                break;
            }
        }

        return geometriesEquals ? IfcDifferenceType.None : IfcDifferenceType.GeometryDifference;
    }

    /// <summary>
    /// Checks run in a fixed order and the method returns at the first mismatch. A null product
    /// gives ElementIsNotExists. Then come Name, then property items, then eight relation maps,
    /// each passed through CompareStructureAttribute. A later check runs only when every earlier
    /// one found None.
    /// </summary>
    public IfcDifferenceType AreAttributesEqual(IIfcProduct first,IIfcProduct second,BimParsingContext firstContext,BimParsingContext secondContext)
    {
        if (first is null || second is null) return IfcDifferenceType.ElementIsNotExists;
        if (first.Name != second.Name) return IfcDifferenceType.AttributesDifference;

		// A product missing from the property map is given an empty set, so a missing entry equals
		// an entry with no properties.
		var firstContextProperties = firstContext.PropertiesContext.PropertiesMap.TryGetValue(first.EntityLabel, out var firstProperties) 
            ? firstProperties :new HashSet<PropertyItem>();

		var secondContextProperties = secondContext.PropertiesContext.PropertiesMap.TryGetValue(second.EntityLabel, out var secondProperties)
            ? secondProperties : new HashSet<PropertyItem>();

		// Both sides are sorted by property set name, then property name, so SequenceEqual
		// compares them position by position regardless of their original order. Item equality
		// comes from PropertyItem's own Equals.
		var firstOrdered=firstContextProperties.OrderBy(x=>x.PropertySetName).ThenBy(x=>x.Name);
		var secondOrdered=secondContextProperties.OrderBy(x=>x.PropertySetName).ThenBy(x=>x.Name);
        
		if (!firstOrdered.SequenceEqual(secondOrdered))	return IfcDifferenceType.AttributesDifference;

        // Each relation map yields a set of related instance labels, or null when the product has
        // no entry.
        firstContext.OpeningsAndProjections.TryGetValue(first.EntityLabel, out var firstOpeningsAndProjections);
        secondContext.OpeningsAndProjections.TryGetValue(second.EntityLabel, out var secondOpeningsAndProjections);

        var ifcDifferenceType = CompareStructureAttribute(firstOpeningsAndProjections,secondOpeningsAndProjections,firstContext,secondContext);
		if (ifcDifferenceType != IfcDifferenceType.None) return ifcDifferenceType;

		firstContext.Coverings.TryGetValue(first.EntityLabel, out var firstCoverings);
		secondContext.Coverings.TryGetValue(second.EntityLabel, out var secondCoverings);

		ifcDifferenceType=CompareStructureAttribute(firstCoverings,secondCoverings,firstContext,secondContext);
        if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;

        firstContext.Connections.TryGetValue(first.EntityLabel, out var firstConnections);
		secondContext.Connections.TryGetValue(second.EntityLabel, out var secondConnections);

		ifcDifferenceType=CompareStructureAttribute(firstConnections,secondConnections,firstContext,secondContext);
		if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;

		firstContext.Decomposes.TryGetValue(first.EntityLabel, out var firstDecomposes);
		secondContext.Decomposes.TryGetValue(second.EntityLabel, out var secondDecomposes);

		ifcDifferenceType=CompareStructureAttribute(firstDecomposes,secondDecomposes,firstContext,secondContext);
		if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;
		
		firstContext.Ports.TryGetValue(first.EntityLabel, out var firstPorts);
		secondContext.Ports.TryGetValue(second.EntityLabel, out var secondPorts);

		ifcDifferenceType=CompareStructureAttribute(firstPorts,secondPorts,firstContext,secondContext);
		if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;
		
		firstContext.ConnectionsWithRealization.TryGetValue(first.EntityLabel, out var firstConnectsWithRealization);
		secondContext.ConnectionsWithRealization.TryGetValue(second.EntityLabel, out var secondConnectsWithRealization);

		ifcDifferenceType=CompareStructureAttribute(firstConnectsWithRealization,secondConnectsWithRealization,firstContext,secondContext);
		if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;

		firstContext.StructuralConnections.TryGetValue(first.EntityLabel, out var firstStructConnections);
		secondContext.StructuralConnections.TryGetValue(second.EntityLabel, out var secondStructConnections);

		ifcDifferenceType=CompareStructureAttribute(firstStructConnections,secondStructConnections,firstContext,secondContext);
		if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;

		firstContext.ElementsFillRelations.TryGetValue(first.EntityLabel, out var firstFillings);
		secondContext.ElementsFillRelations.TryGetValue(second.EntityLabel, out var secondFillings);

		ifcDifferenceType=CompareStructureAttribute(firstFillings,secondFillings,firstContext,secondContext);
		if (ifcDifferenceType!=IfcDifferenceType.None) return ifcDifferenceType;
		return IfcDifferenceType.None;
    }

    /// <summary>
    /// Null on both sides gives None; one null, or different counts, gives StructureDifference.
    /// Otherwise labels are resolved in each model, and only IIfcElement instances are kept, keyed
    /// by GlobalId. Every first element must then have a second element with the same GlobalId that
    /// is also deeply equal.
    /// </summary>
    private IfcDifferenceType CompareStructureAttribute(HashSet<int> firstFeatures, HashSet<int> secondFeatures, BimParsingContext firstContext,BimParsingContext secondContext)
    {
        if (firstFeatures is null)
        {
            if (secondFeatures is null) return IfcDifferenceType.None;
            return IfcDifferenceType.StructureDifference;
        }

        if (secondFeatures is null || firstFeatures.Count != secondFeatures.Count)
            return IfcDifferenceType.StructureDifference;

        // Non-element instances are dropped here, so they take part only in the count check above.
        // ToDictionary throws if two elements share a GlobalId.
        var firstElements = firstFeatures.Select(x => firstContext.Model.Instances[x]).OfType<IIfcElement>().ToDictionary(x => x.GlobalId,y=>y);
        var secondElements = secondFeatures.Select(x => secondContext.Model.Instances[x]).OfType<IIfcElement>().ToDictionary(x => x.GlobalId,y=>y);

        // Only the first side is iterated. When every label resolves to an element, matching
        // counts plus this lookup mean both sides hold the same GlobalIds.
        foreach (var currentElement in firstElements)
        {
            if (!secondElements.TryGetValue(currentElement.Key,out var val)) return IfcDifferenceType.StructureDifference;
            if (!AreEqual(currentElement.Value, val)) return IfcDifferenceType.StructureDifference;
        }

        return IfcDifferenceType.None;
    }

    /// <summary>
    /// Value-level step for one pushed pair. Both meta properties must agree on name, entity
    /// attribute type and enumerability. Only then are the values read by reflection from their
    /// owning entities.
    /// </summary>
    private bool ArePropertiesEqual(Tuple<IPersistEntity, ExpressMetaProperty> first,
        Tuple<IPersistEntity, ExpressMetaProperty> second, Stack<BimPairOfProperties> toCompare)
    {
        if (first.Item2.Name != second.Item2.Name ||
            first.Item2.EntityAttribute.EntityType != second.Item2.EntityAttribute.EntityType ||
            first.Item2.EntityAttribute.IsEnumerable != second.Item2.EntityAttribute.IsEnumerable)
            // не проверяем {MaxCardinality} и {MinCardinality} т.к. например в гипотетических документах по госту 20 для IfcPropertySingleValue = 1,1 а в MVD1 1,2
            return false;

        var firstValue = first.Item2.PropertyInfo.GetValue(first.Item1);
        var secondValue = second.Item2.PropertyInfo.GetValue(second.Item1);
        // Two null values are equal; a null against a value is not.
        if ((firstValue is null) && (secondValue is null)) return true;
        if (firstValue is null) return false;
        if (secondValue is null) return false;

		
        // List attributes and any other enumerable attribute both go to the positional collection
        // comparison; everything else is compared as a single value.
        if (first.Item2.EntityAttribute.EntityType == EntityAttributeType.List)
            return AreCollectionEqual(firstValue as System.Collections.IEnumerable, secondValue as System.Collections.IEnumerable, toCompare);
		

        if (first.Item2.EntityAttribute.IsEnumerable)
        {
            var firstValues = firstValue as System.Collections.IEnumerable;
            var secondValues = secondValue as System.Collections.IEnumerable;
            return AreCollectionEqual(firstValues, secondValues, toCompare);
        }

        return AreObjectsEqual(firstValue, secondValue, toCompare, first.Item2.EntityAttribute.EntityType);
    }

    /// <summary>
    /// Compares one value by its runtime kind. Products are not descended into: any IIfcProduct
    /// value counts as equal, whatever the second value is. Other entities are handed back to the
    /// entity-level step, which pushes their properties onto toCompare instead of comparing them
    /// now. A true here for an entity therefore only means that its property-name sets matched.
    /// </summary>
    private bool AreObjectsEqual(object first, object second, Stack<BimPairOfProperties> toCompare,
        EntityAttributeType type)
    {
        switch (first)
        {
            case IIfcProduct:
                return true;
            case IPersistEntity firstPersist:
                {
                    if (second is not IPersistEntity secondPersist) return false;
                    return ArePropertiesEqual(firstPersist, secondPersist, toCompare);
                }
            // Express value types match only when both sides are the same kind. A kind mismatch
            // falls through to the checks below the switch.
            case IExpressBinaryType firstBinaryType when second is IExpressBinaryType secondBinaryType:
                return secondBinaryType.Value == firstBinaryType.Value;
            case IExpressBooleanType firstBooleanType when second is IExpressBooleanType secondBooleanType:
                return secondBooleanType.Value == firstBooleanType.Value;
            case IExpressIntegerType firstIntegerType when second is IExpressIntegerType secondIntegerType:
                return secondIntegerType.Value == firstIntegerType.Value;
            case IExpressLogicalType firstLogicalType when second is IExpressLogicalType secondLogicalType:
                return secondLogicalType.Value == firstLogicalType.Value;
            case IExpressNumberType firstNumberType when second is IExpressNumberType secondNumberType:
                // Numbers and reals pass only when their difference is below double.Epsilon, the
                // smallest positive double. For example, 1.0 against 1.0000001 is unequal.
                return Math.Abs(secondNumberType.Value - firstNumberType.Value) < double.Epsilon;
            case IExpressRealType firstRealType when second is IExpressRealType secondRealType:
                return Math.Abs(secondRealType.Value - firstRealType.Value) < double.Epsilon;
            case IExpressStringType firstStringType when second is IExpressStringType secondStringType:
                return secondStringType.Value == firstStringType.Value;
            case IExpressComplexType firstComplexType when second is IExpressComplexType secondComplexType:
                // Complex values compare their Properties positionally as a collection.
                return AreCollectionEqual(firstComplexType.Properties, secondComplexType.Properties, toCompare);
        }

        // With attribute type None, values are compared through ToString, and interning does not
        // change the outcome of that string comparison. Otherwise object.Equals decides.
        if (type == EntityAttributeType.None)
            return string.Intern(first.ToString()!) == string.Intern(second.ToString()!);

        return Equals(first, second);
    }

    /// <summary>
    /// Positional comparison: counts must match and item i is compared only with item i, so order
    /// matters. Nested enumerables recurse, and an enumerable against a non-enumerable is unequal.
    /// All other items go to AreObjectsEqual with the default attribute type.
    /// </summary>
    private bool AreCollectionEqual(System.Collections.IEnumerable firstCollection,
        System.Collections.IEnumerable secondCollection, Stack<BimPairOfProperties> toCompare)
    {
        if (firstCollection == null && secondCollection == null) return true;
        if ((firstCollection == null && secondCollection != null) || (firstCollection != null && secondCollection == null))
            return false;
        var firstList = firstCollection.Cast<object>().ToList();
        var secondList = secondCollection.Cast<object>().ToList();
        if (firstList.Count != secondList.Count) return false;

        for (var i = 0; i < firstList.Count; i++)
        {
            if (firstList[i] is System.Collections.IEnumerable firstListEnum &&
                secondList[i] is System.Collections.IEnumerable secondListEnum)
            {
                if (!AreCollectionEqual(firstListEnum, secondListEnum, toCompare)) return false;
            }
            else if (firstList[i] is System.Collections.IEnumerable || secondList[i] is System.Collections.IEnumerable)
            {
                return false;
            }
            else if (!AreObjectsEqual(firstList[i], secondList[i], toCompare, default))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Holds one entity and meta-property pair per side, pushed by the entity-level step and
    /// consumed by AreEqual.
    /// </summary>
    private class BimPairOfProperties(Tuple<IPersistEntity, ExpressMetaProperty> first,Tuple<IPersistEntity, ExpressMetaProperty> second)
    {
        public Tuple<IPersistEntity, ExpressMetaProperty> First { get; } = first;
        public Tuple<IPersistEntity, ExpressMetaProperty> Second { get; } = second;
    }
}
