/*
 * Turns the property data of an xBIM IFC model into PropertyItem sets keyed by entity label, and
 * writes site geolocation and a virtual origin into the shared parsing context. Property and
 * quantity sets reach FillObjectProperties as entity labels and are deduplicated. Each raw value
 * is converted by GetIfcValueWithTypeName into a DValue, and its unit is resolved through the
 * context's units data. Product and project attributes are read by reflection over the Express
 * metadata of their type. Every item is stored through AddPropertyItemToMap and, when it holds a
 * value, its runtime type is recorded in PropertiesTypesCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.ParserIfc.IfcAttributes;
using Welletec.Pilot.Bim.ParserIfc.IfcParsingContext;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.DataClasses;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext
{
    /// <summary>
    /// Коннектор к контексту парсера
    /// </summary>
    internal class BimPropertiesContext
    {
        /// <summary>
        /// Group name used when a property or quantity set has a null or empty Name.
        /// </summary>
        private const string NO_CATEGORY = "No_Category";

        /// <summary>
        /// Shared parser state: units, geo data, virtual origin, representation contexts and the
        /// product-to-set label map are all read or written through it.
        /// </summary>
        internal BimParsingContext _context;
        /// <summary>
        /// Entity label to the items collected for that entity; every Add helper appends here, and
        /// FillProjectProperties replaces the entry for the project label outright.
        /// </summary>
        internal Dictionary<int, HashSet<PropertyItem>> PropertiesMap = new Dictionary<int, HashSet<PropertyItem>>();
        /// <summary>
        /// Collects, per group and property name, the runtime types of the non-null values seen
        /// during parsing.
        /// </summary>
        internal IfcPropertiesTypesCache PropertiesTypesCache = new IfcPropertiesTypesCache();

        public BimPropertiesContext(BimParsingContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Заполняет атрибуты, анализируя IfcDefinitionSelect (список Property sets)
        /// </summary>
        /// <param name="objectDefinition"> Элемент/слой из IFCRelDefinesByProperties.RelatingPropertyDefinition</param>
        public void FillObjectProperties(IIfcObjectDefinition objectDefinition, IReadOnlyCollection<int> relatedSets)
        {
            // A null object adds nothing; relatedSets is not touched in that case.
            if (objectDefinition == null)
            {
                return;
            }

            FillObjectPropertiesAndQuantities(objectDefinition, relatedSets);
        }

        private void FillObjectPropertiesAndQuantities(IIfcObjectDefinition objectDefinition, IReadOnlyCollection<int> relatedSets)
        {
            var model = objectDefinition.Model;
            // Labels already handled in this call, so a set listed twice for one object is filled
            // once, e.g. relatedSets {12, 12} gives a single pass over set 12.
            var uniqueItems = new HashSet<int>();

            foreach (var id in relatedSets)
            {
                // Looks the entity up by its label; anything other than a property set or element
                // quantity falls through the switch and adds nothing.
                var entity = model.Instances[id];

                switch (entity)
                {
                    case IIfcPropertySet pSet:
                        if (!uniqueItems.Add(pSet.EntityLabel))
                        {
                            continue;
                        }
                        FillPropertyData(objectDefinition, pSet);
                        break;

                    case IIfcElementQuantity pQSet:
                        if (uniqueItems.Add(pQSet.EntityLabel))
                        {
                            FillQuantityData(objectDefinition, pQSet);
                        }
                        break;
                }
            }
        }

        // заполнение информации о кол-вах (элемент IFCElementQuantity)
        private void FillQuantityData(IIfcObjectDefinition objectDefinition, IIfcElementQuantity pQSet)
        {
            var setName = string.IsNullOrEmpty(pQSet.Name) ? NO_CATEGORY : pQSet.Name.ToString();
            // The queue flattens complex quantities: their children are enqueued behind the set's
            // own quantities and are stored under the same outer set name, so the nesting is not
            // kept.
            var quantitiesQueue = new Queue<IIfcPhysicalQuantity>(pQSet.Quantities);

            while (quantitiesQueue.Any())
            {
                var quantity = quantitiesQueue.Dequeue();

                switch (quantity)
                {
                    case IIfcQuantityArea areaQ:
                        // The quantity's own Unit, when present, is resolved by instance;
                        // otherwise the unit comes from the value's type name, see the first
                        // AddPropertyValue overload.
                        AddPropertyValue(objectDefinition.EntityLabel, setName, areaQ.Name, areaQ.AreaValue, areaQ.Unit)
                            .WithIfcType(IfcType.IfcQuantityArea);
                        break;

                    case IIfcQuantityCount countQ:
                        AddPropertyValue(objectDefinition.EntityLabel, setName, countQ.Name, countQ.CountValue, countQ.Unit)
                            .WithIfcType(IfcType.IfcQuantityArea);
                        break;

                    case IIfcQuantityLength lengthQ:
                        AddPropertyValue(objectDefinition.EntityLabel, setName, lengthQ.Name, lengthQ.LengthValue, lengthQ.Unit)
                            .WithIfcType(IfcType.IfcQuantityArea);
                        break;

                    case IIfcQuantityTime timeQ:
                        AddPropertyValue(objectDefinition.EntityLabel, setName, timeQ.Name, timeQ.TimeValue, timeQ.Unit)
                            .WithIfcType(IfcType.IfcQuantityArea);
                        break;

                    case IIfcQuantityVolume volumeQ:
                        AddPropertyValue(objectDefinition.EntityLabel, setName, volumeQ.Name, volumeQ.VolumeValue, volumeQ.Unit)
                            .WithIfcType(IfcType.IfcQuantityArea);
                        break;

                    case IIfcQuantityWeight weightQ:
                        AddPropertyValue(objectDefinition.EntityLabel, setName, weightQ.Name, weightQ.WeightValue, weightQ.Unit)
                            .WithIfcType(IfcType.IfcQuantityArea);
                        break;

                    case IIfcPhysicalComplexQuantity complexQ:
                        // Nested complex quantities are expanded the same way when they come off
                        // the queue, to any depth.
                        foreach (var quant in complexQ.HasQuantities)
                        {
                            quantitiesQueue.Enqueue(quant);
                        }
                        break;
                }
            }
        }

        // заполнение информации о свойствах (элемент IFCPropertySet)
        private void FillPropertyData(IIfcObjectDefinition objectDefinition, IIfcPropertySet pSet)
        {
            var setName = string.IsNullOrEmpty(pSet.Name) ? NO_CATEGORY : pSet.Name.ToString();
            // As with quantities, children of complex properties are queued after the set's direct
            // properties and stored under the outer set name.
            var propertiesQueue = new Queue<IIfcProperty>(pSet.HasProperties);

            while (propertiesQueue.Any())
            {
                var currentProperty = propertiesQueue.Dequeue();

                switch (currentProperty)
                {
                    case IIfcPropertySingleValue singleValue:
                        AddPropertyValue(objectDefinition.EntityLabel, setName, singleValue.Name, singleValue.NominalValue, singleValue.Unit);
                        break;

                    case IIfcPropertyEnumeratedValue enumValue:
                        // The unit comes from the enumeration reference when there is one; without
                        // it the null is passed on and AddPropertyEnumeratedValue uses 0.
                        AddPropertyEnumeratedValue(objectDefinition.EntityLabel, setName, enumValue.Name, enumValue.EnumerationValues, enumValue.EnumerationReference?.Unit);
                        break;

                    case IIfcPropertyListValue listValue:
                        // List values take the enumerated path, so a list becomes one comma-joined
                        // string item.
                        AddPropertyEnumeratedValue(objectDefinition.EntityLabel, setName, listValue.Name, listValue.ListValues, listValue.Unit);                        
                        break;

                    case IIfcPropertyBoundedValue boundedValue:
                        // Stored as a single "lower-upper" text, unit taken from the bounded value
                        // or, failing that, from the lower bound's type.
                        AddPropertyBoundedValue(objectDefinition.EntityLabel,
                            setName,
                            boundedValue.Name,
                            boundedValue.LowerBoundValue,
                            boundedValue.UpperBoundValue,
                            boundedValue.Unit);
                        break;

                    case IIfcPropertyReferenceValue _: // не поддерживается
                    case IIfcPropertyTableValue _:
                        // Reference and table values produce no item for the object.
                        continue;

                    case IIfcComplexProperty complexProperty:
                        foreach (var property in complexProperty.HasProperties)
                        {
                            propertiesQueue.Enqueue(property);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Получает значение в удобном формате и его исходный тип
        /// </summary>
        public (DValue Result, string TypeName) GetIfcValueWithTypeName(IExpressValueType ifcValue)
        {
            // A null input returns this empty DValue with an empty type name, which later unit
            // lookups receive as the key.
            var propertyValue = new DValue();
            var typeName = string.Empty;

            if (ifcValue == null)
            {
                return (Result: propertyValue, TypeName: typeName);
            }

            // Runtime class name of the value, such as IfcLengthMeasure; it is both the unit
            // lookup key and the selector for the complex-type cases below.
            typeName = ifcValue.GetType().Name;

            switch (ifcValue)
            {
                // Binary data is kept only as the text of its Value.
                case IExpressBinaryType binType:
                    propertyValue.Value = binType.Value.ToString();
                    break;

                case IExpressBooleanType boolType:
                    propertyValue.BoolValue = boolType.Value;
                    break;

                case IExpressLogicalType logType:
                    propertyValue.BoolValue = logType.Value;
                    break;

                case IExpressIntegerType intType:
                    propertyValue.IntValue = intType.Value;
                    break;

                // Numbers and reals are rounded to four decimals, e.g. 2.718281 becomes 2.7183;
                // integers are kept whole in IntValue.
                case IExpressNumberType numType:
                    propertyValue.DoubleValue = System.Math.Round(numType.Value, 4);
                    break;

                case IExpressRealType realType:
                    propertyValue.DoubleValue = System.Math.Round(realType.Value, 4);
                    break;

                case IExpressStringType strType:
                    propertyValue.StrValue = strType.Value;
                    break;

                //тут можно реализовать или расширить типы значений, которые может возвращать XbimExprerssStuff.GetValueType при инициализации
                case IExpressComplexType angleType when typeName == "IfcCompoundPlaneAngleMeasure":
                    if (angleType is IEnumerable<long> angleComponents)
                    {
                        var angleArray = angleComponents.ToArray();
                        propertyValue.DoubleValue = ConvertAngleComponentsToDouble(angleArray);
                    }
                    break;

                // Complex numbers are stored as text built from their components.
                case IExpressComplexType complexType when typeName == "IfcComplexNumber":
                    if (complexType is IEnumerable<long> complexNumberComponents)
                    {
                        var complexArray = complexNumberComponents.ToArray();
                        propertyValue.StrValue = ConvertComplexNumberToText(complexArray);
                    }
                    break;

                default:
                    // Any other value type is stored as its Value's text, or null when Value is
                    // null.
                    propertyValue.StrValue = ifcValue.Value?.ToString();
                    break;
            }

            return (Result: propertyValue, TypeName: typeName);
        }        

        /// <summary>
        /// Добавляет атрибуты Элемента (список используемых типов см.в XbimSchemaWalker)
        /// </summary>
        /// <param name="product"></param>
        public void FillProductAttributes(IIfcProduct product)
        {
            // Express metadata for the product's runtime type; its Properties drive the attribute
            // loop at the end.
            var ifcProductType = product.ExpressType;

            if (product is IIfcSite site)
            {
                // True north is taken from 3D contexts identified as "Model" that have TrueNorth
                // set; if several match, the last one's values remain.
                foreach (var context in _context.Contexts)
                {
                    if (context is IIfcGeometricRepresentationContext geomContext
                        && geomContext.ContextIdentifier == "Model"
                        && (long)geomContext.CoordinateSpaceDimension.Value == 3
                        && geomContext.TrueNorth != null)
                    {
                        _context.GeoData.SetTrueNorthX(geomContext.TrueNorth.X);
                        _context.GeoData.SetTrueNorthY(geomContext.TrueNorth.Y);
                    }
                }

                // The site's placement offset goes into GeoData in model units, before any scale
                // factor.
                var transform = BimPlacementTree.GetTransform(site, _context);
                _context.GeoData.SetOriginOffsetX(transform.OffsetX);
                _context.GeoData.SetOriginOffsetY(transform.OffsetY);
                _context.GeoData.SetOriginOffsetZ(transform.OffsetZ);

                if (site.RefLatitude.HasValue)
                {
                    // The compound angle becomes decimal degrees in GetIfcValueWithTypeName, the
                    // unit is forced to the plane-angle one, and the resulting DoubleValue is
                    // copied into GeoData.
                    var lat = AddPropertyValue(
                        product.EntityLabel,
                        "Pset_ElementInformation",
                        "RefLatitude",
                        site.RefLatitude.Value,
                        "IfcPlaneAngleMeasure");
                    _context.GeoData.SetLatitude(lat.Value.DoubleValue.Value);
                }

                if (site.RefLongitude.HasValue)
                {
                    var lon = AddPropertyValue(
                        product.EntityLabel,
                        "Pset_ElementInformation",
                        "RefLongitude",
                        site.RefLongitude.Value,
                        "IfcPlaneAngleMeasure");
                    _context.GeoData.SetLongitude(lon.Value.DoubleValue.Value);
                }

                if (site.RefElevation.HasValue)
                {
                    // Elevation follows the same path with the length unit.
                    var alt = AddPropertyValue(
                        product.EntityLabel,
                        "Pset_ElementInformation",
                        "RefElevation",
                        site.RefElevation.Value,
                        "IfcLengthMeasure");
                    _context.GeoData.SetAltitude(alt.Value.DoubleValue.Value);
                }

                // The X, Y and Z items hold the unscaled placement offsets with the length unit,
                // unlike the virtual origin below, which is scaled.
                var xCoordinateValue = new PropertyItem()
                {
                    Name = "X",
                    Value = transform.OffsetX,
                    PropertySetName = "Pset_GeometryInformation",
                    Unit = _context.UnitsContext.GetUnitByTypeName("IfcLengthMeasure")
                };

                AddPropertyItemToMap(product.EntityLabel, xCoordinateValue);

                var yCoordinateValue = new PropertyItem()
                {
                    Name = "Y",
                    Value = transform.OffsetY,
                    PropertySetName = "Pset_GeometryInformation",
                    Unit = _context.UnitsContext.GetUnitByTypeName("IfcLengthMeasure")
                };

                AddPropertyItemToMap(product.EntityLabel, yCoordinateValue);

                var zCoordinateValue = new PropertyItem()
                {
                    Name = "Z",
                    Value = transform.OffsetZ,
                    PropertySetName = "Pset_GeometryInformation",
                    Unit = _context.UnitsContext.GetUnitByTypeName("IfcLengthMeasure")
                };

                AddPropertyItemToMap(product.EntityLabel, zCoordinateValue);

                // The site adds its scaled offset only while neither a site nor a building has set
                // the origin. Example: site offset (100,0,0), building (5,0,0), scale 0.001: site
                // first gives X 0.1, then the building replaces it with 0.005; building first
                // gives 0.005 and the site is skipped.
                if (!_context.VirtualOrigin.HasSite && !_context.VirtualOrigin.HasBuilding)
                {
                    _context.VirtualOrigin.X += transform.OffsetX * _context.GetScaleFactor();
                    _context.VirtualOrigin.Y += transform.OffsetY * _context.GetScaleFactor();
                    _context.VirtualOrigin.Z += transform.OffsetZ * _context.GetScaleFactor();
                    _context.VirtualOrigin.HasSite = true;
                }
            }

            if (product is IIfcBuilding building)
            {
                var transform = BimPlacementTree.GetTransform(building, _context);
                // The first building processed sets the origin by assignment; later buildings
                // leave it unchanged.
                if (!_context.VirtualOrigin.HasBuilding)
                {
                    _context.VirtualOrigin.X = transform.OffsetX * _context.GetScaleFactor();
                    _context.VirtualOrigin.Y = transform.OffsetY * _context.GetScaleFactor();
                    _context.VirtualOrigin.Z = transform.OffsetZ * _context.GetScaleFactor();
                    _context.VirtualOrigin.HasBuilding = true;
                }
            }

            foreach (var metaProperty in ifcProductType.Properties.Values)
            {
                // PredefinedType is stored as the enum's text, or null when unset; continue keeps
                // it out of the generic branch below.
                if (metaProperty.Name == "PredefinedType" && metaProperty.EntityAttribute.EntityType == EntityAttributeType.Enum)
                {
                    var preDefType = metaProperty.PropertyInfo.GetValue(product, null)?.ToString();

                    var preDefTypeProperty = new PropertyItem()
                    .WithName("PredefinedType")
                    .WithPropertyGroupName("Pset_ElementInformation")
                    .WithValue(preDefType);

                    AddPropertyItemToMap(product.EntityLabel, preDefTypeProperty);
                    AddIntoPropertiesTypesCache("Pset_ElementInformation", "PredefinedType", preDefTypeProperty.Value);
                    continue;
                }

                // Only plain-valued attributes (EntityAttributeType.None) whose lower-cased name
                // is not in the ignore list are stored.
                if (!BimIfcAttributeReader.AttributesToIgnore.Contains(metaProperty.Name.ToLower()) &&
                    metaProperty.EntityAttribute.EntityType == EntityAttributeType.None)
                {
                    var value = metaProperty.PropertyInfo.GetValue(product, null);
                    // With IgnoreEmptyProperties off, a null attribute still gets an item carrying
                    // an empty DValue.
                    if (value is null && _context.IgnoreEmptyProperties)
                    {
                        continue;
                    }

                    // Values that are not IExpressValueType become null here, so they also produce
                    // an empty DValue.
                    var ifcValue = value as IExpressValueType;
                    var valueWithType = GetIfcValueWithTypeName(ifcValue);
                    // The unit key is the property's first generic type argument, for example the
                    // measure inside a nullable; non-generic properties give an empty key.
                    var unitName = ExtractPropertyTypeName(metaProperty.PropertyInfo);

                    var unit =
                        _context.UnitsContext.GetUnitByTypeName(unitName);

                    var propertyToAdd = new PropertyItem()
                        .WithName(metaProperty.PropertyInfo.Name)
                        .WithPropertyGroupName("Pset_ElementInformation")
                        .WithValue(valueWithType.Result)
                        .WithUnit(unit);

                    AddPropertyItemToMap(product.EntityLabel, propertyToAdd);
                    AddIntoPropertiesTypesCache("Pset_ElementInformation", metaProperty.PropertyInfo.Name, propertyToAdd.Value);
                }
            }
        }

        public void FillProjectProperties(IIfcProject project)
        {
            // Built fresh on each call and assigned to PropertiesMap as a whole further down,
            // replacing any earlier entry for the project.
            HashSet<PropertyItem> projectProperties = new HashSet<PropertyItem>();

            foreach (var metaProperty in project.ExpressType.Properties.Values)
            {
                // Same attribute filter and conversion as for products.
                if (!BimIfcAttributeReader.AttributesToIgnore.Contains(metaProperty.Name.ToLower()) &&
                    metaProperty.EntityAttribute.EntityType == EntityAttributeType.None)
                {
                    var value = metaProperty.PropertyInfo.GetValue(project, null);

                    if (value is null && _context.IgnoreEmptyProperties)
                    {
                        continue;
                    }

                    var ifcValue = value as IExpressValueType;
                    var valueWithType = GetIfcValueWithTypeName(ifcValue);
                    var unitName = ExtractPropertyTypeName(metaProperty.PropertyInfo);
                    var unit = _context.UnitsContext.GetUnitByTypeName(unitName);
                    projectProperties.Add(new PropertyItem().
                        WithName(metaProperty.PropertyInfo.Name).
                        WithPropertyGroupName("Pset_ElementInformation").
                        WithValue(valueWithType.Result).
                        WithUnit(unit));
                    AddIntoPropertiesTypesCache("Pset_ElementInformation", metaProperty.PropertyInfo.Name, valueWithType.Result);
                }
            }

            var trueNorthPropertySet = new ElementPropertySet
            {
                Name = "TrueNorth",
                Properties = new ElementProperty[2]
            };

            // X and Y read 0 when GeoData holds no true north; those values are set only by the
            // site branch of FillProductAttributes, so that must run first for real values to
            // appear.
            if (_context.GeoData != null)
            {
                var lengthMeasureUnit = _context.UnitsContext.GetUnitByTypeName("IfcLengthMeasure");
                projectProperties.Add(new PropertyItem().
                    WithName("X").
                    WithPropertyGroupName("TrueNorth").
                    WithValue(_context.GeoData.TrueNorthX.GetValueOrDefault()).
                    WithUnit(lengthMeasureUnit));

                projectProperties.Add(new PropertyItem().
                    WithName("Y").
                    WithPropertyGroupName("TrueNorth").
                    WithValue(_context.GeoData.TrueNorthY.GetValueOrDefault()).
                    WithUnit(lengthMeasureUnit));
            };

            var fileInformationPropertySet = new ElementPropertySet
            {
                Name = "Pset_FileInformation"
            };

            // The three file-information items are copied from the model's header as given.
            projectProperties.Add(new PropertyItem().
                WithName("Ifc schema").
                WithPropertyGroupName("Pset_FileInformation").
                WithValue(project.Model.Header.SchemaVersion));

            projectProperties.Add(new PropertyItem().
                WithName("View definition").
                WithPropertyGroupName("Pset_FileInformation").
                WithValue(project.Model.Header.ModelViewDefinition));

            projectProperties.Add(new PropertyItem().
                WithName("Created from").
                WithPropertyGroupName("Pset_FileInformation").
                WithValue(project.Model.Header.CreatingApplication));

            // This assignment replaces the project's entry; the project's own property sets are
            // appended only afterwards by FillObjectProperties, so reversing the two steps would
            // drop them.
            PropertiesMap[project.EntityLabel] = projectProperties;

            // проект может иметь собственные наборы свойств

            if (_context.ProductToPropertyMap.TryGetValue(project.EntityLabel, out var relatedItems))
            {
                FillObjectProperties(project, relatedItems);
            }
        }

        /// <summary>
        /// The unit is resolved from the IFC unit instance when given, otherwise from the runtime
        /// type name of the converted value.
        /// </summary>
        private PropertyItem AddPropertyValue(int entityLabel, string groupName, string name, IExpressValueType ifcValue, IIfcUnit ifcUnit)
        {
            var valueWithTypeName = GetIfcValueWithTypeName(ifcValue);
            var unit = ifcUnit != null
                ? _context.UnitsContext.GetUnitByInstance(ifcUnit)
                : _context.UnitsContext.GetUnitByTypeName(valueWithTypeName.TypeName);

            var pValue = new PropertyItem()
                .WithName(name)
                .WithPropertyGroupName(groupName)
                .WithValue(valueWithTypeName.Result)
                .WithUnit(unit);

            AddPropertyItemToMap(entityLabel, pValue);
            AddIntoPropertiesTypesCache(groupName, name, pValue.Value);

            return pValue;
        }

        /// <summary>
        /// This overload takes the unit key explicitly; the site branch uses it to force the angle
        /// and length units.
        /// </summary>
        private PropertyItem AddPropertyValue(int entityLabel, string groupName, string name, IExpressValueType ifcValue, string typeName)
        {
            var valueWithTypeName = GetIfcValueWithTypeName(ifcValue);
            var unit = _context.UnitsContext.GetUnitByTypeName(typeName);

            var pValue = new PropertyItem()
                .WithName(name)
                .WithPropertyGroupName(groupName)
                .WithValue(valueWithTypeName.Result)
                .WithUnit(unit);

            AddPropertyItemToMap(entityLabel, pValue);
            AddIntoPropertiesTypesCache(groupName, name, pValue.Value);

            return pValue;
        }

        private PropertyItem AddPropertyEnumeratedValue(int entityLabel, string groupName, string name, IItemSet<IIfcValue> ifcValues, IIfcUnit ifcUnit)
        {
            var enumList = new List<string>();
            // Without a unit the item gets 0 rather than a lookup by type name, unlike the other
            // helpers.
            var unit = ifcUnit != null ? _context.UnitsContext.GetUnitByInstance(ifcUnit) : (short)0;

            foreach (var value in ifcValues)
            {
                var valueWithTypeName = GetIfcValueWithTypeName(value);
                // Each value's DValue text is collected and joined by commas, e.g. three values A,
                // B, C become "A,B,C".
                enumList.Add(valueWithTypeName.Result.ToString());
            }

            var pValue = new PropertyItem()
                .WithName(name)
                .WithPropertyGroupName(groupName)
                .WithValue(string.Join(",", enumList))
                .WithUnit(unit);

            AddPropertyItemToMap(entityLabel, pValue);
            AddIntoPropertiesTypesCache(groupName, name, pValue.Value);

            return pValue;
        }

        private PropertyItem AddPropertyBoundedValue(int entityLabel, string groupName, string name, IExpressValueType lowerBoundIfcValue, IExpressValueType upperBoundIfcValue, IIfcUnit ifcUnit)
        {
            var lowerBoundValueTypeName = GetIfcValueWithTypeName(lowerBoundIfcValue);
            var upperBoundValueTypeName = GetIfcValueWithTypeName(upperBoundIfcValue);

            // With no explicit unit the lower bound's type name is the key; a null lower bound
            // gives an empty key.
            var unit = ifcUnit != null
                ? _context.UnitsContext.GetUnitByInstance(ifcUnit)
                : _context.UnitsContext.GetUnitByTypeName(lowerBoundValueTypeName.TypeName);

            // Example: bounds 2 and 5 become the text "2-5".
            var pValue = new PropertyItem()
                .WithName(name)
                .WithPropertyGroupName(groupName)
                .WithValue($"{lowerBoundValueTypeName.Result}-{upperBoundValueTypeName.Result}")
                .WithUnit(unit);

            AddPropertyItemToMap(entityLabel, pValue);
            AddIntoPropertiesTypesCache(groupName, name, pValue.Value);

            return pValue;
        }

        private void AddPropertyItemToMap(int entityLabel, PropertyItem propertyItem)
        {
            // Items go into a HashSet, so one equal to an item already held for this label is not
            // added twice.
            if (PropertiesMap.TryGetValue(entityLabel, out var currentProperties))
            {
                currentProperties.Add(propertyItem);
            }
            else
            {
                PropertiesMap[entityLabel] = new HashSet<PropertyItem>() { propertyItem };
            }
        }

        private void AddIntoPropertiesTypesCache(string groupName, string name, DValue propertyValue)
        {
            // Empty values record no type, so the cache only reflects values actually present.
            if (propertyValue.Value == null)
            {
                return;
            }

            var type = propertyValue.Value.GetType();
            PropertiesTypesCache.AddPropertyType(groupName, name, type);
        }        

        private static string ExtractPropertyTypeName(System.Reflection.PropertyInfo info)
        {            
            // Only the first generic argument's name is returned; non-generic property types give
            // an empty string.
            if (info.PropertyType.GenericTypeArguments.Any())
            {
                return info.PropertyType.GenericTypeArguments[0]?.Name;
            }
            else
            {                
                return string.Empty;
            }
        }

        /// <summary>
        /// Folds an IfcCompoundPlaneAngleMeasure into decimal degrees: components are degrees,
        /// minutes, seconds and an optional fourth part counted in millionths of a second.
        /// Example: {10, 30, 36} gives 10 + 30/60 + 36/3600 = 10.51. At least three components are
        /// read, so a shorter array throws.
        /// </summary>
        private static double ConvertAngleComponentsToDouble(IReadOnlyList<long> components)
        {
            var degrees = components[0];
            var angularMinutes = components[1] / 60d;
            var angularMinutesExtra = components.Count > 3 ? components[3] : 0;
            // The fourth component is scaled by 1/1000000 before joining the seconds, so {0, 0, 1,
            // 500000} gives 1.5 seconds, that is 1.5/3600 degrees.
            var angularSeconds = (components[2] + (angularMinutesExtra / 1000000d)) / 3600d;
            return degrees + angularMinutes + angularSeconds;
        }

        private static string ConvertComplexNumberToText(IReadOnlyList<long> components)
        {
            // The first component is the real part and the second, if present, the imaginary part,
            // e.g. {3, 4} gives 3 + 4i; a single component gives imaginary 0.
            var complex = new System.Numerics.Complex(components[0], components.Count > 1 ? components[1] : 0);
            return complex.ToString();
        }
    }
}
