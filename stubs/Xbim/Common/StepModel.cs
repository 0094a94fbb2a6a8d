// Stand-in for Xbim.Essentials' in-memory model of a STEP file: each entity record becomes an
// object implementing the IIfc* interface of its type (a DispatchProxy); an attribute is read from
// the record at the position its [EntityAttribute] names and converted to the property's type,
// an inverse attribute ([InverseProperty]) is found among the entities that point at this one.
// Entity types the stand-in does not declare are kept as plain IPersistEntity objects.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xbim.Common.Metadata;

namespace Xbim.Common.Step21
{
    /// <summary>The interface of an entity whose type the stand-in does not declare.</summary>
    public interface IUndeclaredEntity : IPersistEntity
    {
    }

    internal sealed class StepModelData
    {
        private static readonly Dictionary<string, Type> EntityInterfaces = typeof(StepModelData).Assembly.GetTypes()
            .Where(t => t.IsInterface && t.Namespace == "Xbim.Ifc4.Interfaces" && t.Name.StartsWith("IIfc"))
            .ToDictionary(t => t.Name.Substring(1).ToUpperInvariant(), t => t);

        // Types the stand-in does not declare, read as their supertype (same leading attributes).
        private static readonly Dictionary<string, string> Supertypes = new Dictionary<string, string>
        {
            ["IFCWALLSTANDARDCASE"] = "IFCWALL", ["IFCWALLELEMENTEDCASE"] = "IFCWALL", ["IFCSLABSTANDARDCASE"] = "IFCSLAB",
            ["IFCSLABELEMENTEDCASE"] = "IFCSLAB", ["IFCBEAMSTANDARDCASE"] = "IFCBEAM", ["IFCCOLUMNSTANDARDCASE"] = "IFCCOLUMN",
            ["IFCMEMBERSTANDARDCASE"] = "IFCMEMBER", ["IFCPLATESTANDARDCASE"] = "IFCPLATE", ["IFCDOORSTANDARDCASE"] = "IFCDOOR",
            ["IFCWINDOWSTANDARDCASE"] = "IFCWINDOW", ["IFCOPENINGSTANDARDCASE"] = "IFCOPENINGELEMENT",
        };

        private readonly Dictionary<int, StepRecord> _records = new Dictionary<int, StepRecord>();
        private readonly Dictionary<int, IPersistEntity> _entities = new Dictionary<int, IPersistEntity>();
        private readonly ConcurrentDictionary<(Type, string), Dictionary<int, List<IPersistEntity>>> _inverseIndex =
            new ConcurrentDictionary<(Type, string), Dictionary<int, List<IPersistEntity>>>();

        public StepModelData(IModel model, IEnumerable<StepRecord> records)
        {
            Model = model;
            foreach (var record in records)
                _records[record.Label] = record;
            foreach (var record in _records.Values)
                _entities[record.Label] = CreateEntity(record);
        }

        public IModel Model { get; }

        public IEnumerable<IPersistEntity> Entities => _entities.Values;

        public IPersistEntity Get(int label) => _entities.TryGetValue(label, out var e) ? e : null;

        public StepRecord GetRecord(int label) => _records.TryGetValue(label, out var r) ? r : null;

        private IPersistEntity CreateEntity(StepRecord record)
        {
            var name = record.Name;
            // A StandardCase record is read through its supertype's interface in this stub, so the
            // entity does not implement the StandardCase interface and its ExpressType is the
            // supertype's, unlike Xbim.Essentials, which has its own class for each of these
            // types.
            if (!EntityInterfaces.TryGetValue(name, out var type) && Supertypes.TryGetValue(name, out var super))
                EntityInterfaces.TryGetValue(super, out type);
            type ??= typeof(IUndeclaredEntity);
            var proxy = DispatchProxy.Create(type, typeof(StepEntity));
            ((StepEntity)proxy).Init(this, record, type);
            return (IPersistEntity)proxy;
        }

        /// <summary>The entities of type relationType whose attribute remoteProperty refers to label.</summary>
        public IEnumerable<IPersistEntity> GetInverse(Type relationType, string remoteProperty, int label)
        {
            var index = _inverseIndex.GetOrAdd((relationType, remoteProperty), key =>
            {
                var result = new Dictionary<int, List<IPersistEntity>>();
                var property = ExpressType.Of(key.Item1).Properties.Values.FirstOrDefault(p => p.Name == key.Item2);
                if (property == null)
                    return result;
                foreach (var entity in _entities.Values.Where(e => key.Item1.IsInstanceOfType(e)))
                {
                    var raw = ((StepEntity)(object)entity).Raw(property.EntityAttribute.Order);
                    foreach (var target in References(raw))
                    {
                        if (!result.TryGetValue(target, out var list))
                            result[target] = list = new List<IPersistEntity>();
                        list.Add(entity);
                    }
                }
                return result;
            });
            return index.TryGetValue(label, out var found) ? found : Enumerable.Empty<IPersistEntity>();
        }

        private static IEnumerable<int> References(object raw)
        {
            if (raw is StepRef r)
                yield return r.Label;
            else if (raw is List<object> list)
                foreach (var item in list)
                    foreach (var label in References(item))
                        yield return label;
        }

        /// <summary>Converts a raw STEP value to the type an interface member returns.</summary>
        public object Convert(object raw, Type target)
        {
            if (raw == null || raw is StepDerived)
                return Default(target);
            var underlying = Nullable.GetUnderlyingType(target);
            if (underlying != null)
                return Convert(raw, underlying);

            if (raw is StepRef reference)
            {
                var entity = Get(reference.Label);
                return entity != null && target.IsInstanceOfType(entity) ? entity : Default(target);
            }

            if (raw is StepTyped typed)
            {
                var valueType = FindValueType(typed.Name);
                if (valueType != null && target.IsAssignableFrom(valueType))
                    return Convert(typed.Value, valueType);
                return Convert(typed.Value, target);
            }

            if (raw is List<object> list)
            {
                var elementType = ElementType(target);
                if (target.IsValueType && target.GetMethod("op_Implicit", new[] { typeof(List<long>) }) is MethodInfo fromLongs)
                    return fromLongs.Invoke(null, new object[] { list.Select(i => System.Convert.ToInt64(i, CultureInfo.InvariantCulture)).ToList() });
                if (elementType == null)
                    return Default(target);
                var set = (IList)Activator.CreateInstance(typeof(ItemSet<>).MakeGenericType(elementType));
                foreach (var item in list)
                {
                    var converted = Convert(item, elementType);
                    if (converted != null)
                        set.Add(converted);
                }
                return set;
            }

            if (target.IsEnum)
            {
                var text = raw is StepEnum en ? en.Value : raw.ToString();
                return Enum.TryParse(target, text, true, out var parsed) ? parsed : Default(target);
            }

            var value = raw is StepEnum e ? (e.Value == "T" ? true : e.Value == "F" ? false : (object)null) : raw;
            if (value == null)
                return Default(target);
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(double)) return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (target == typeof(long)) return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (target == typeof(int)) return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (target == typeof(string)) return System.Convert.ToString(value, CultureInfo.InvariantCulture);

            // Value types of the schema: built from their underlying value.
            foreach (var op in target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                         .Where(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == target))
            {
                var from = op.GetParameters()[0].ParameterType;
                var fromUnderlying = Nullable.GetUnderlyingType(from) ?? from;
                if (fromUnderlying == typeof(double) && value is double or long)
                    return op.Invoke(null, new object[] { System.Convert.ToDouble(value, CultureInfo.InvariantCulture) });
                if (fromUnderlying == typeof(long) && value is long)
                    return op.Invoke(null, new[] { value });
                if (fromUnderlying.IsInstanceOfType(value))
                    return op.Invoke(null, new[] { value });
            }
            // A select (interface) given a bare value: the first value type of the schema that takes it.
            return Default(target);
        }

        private static Type ElementType(Type target)
        {
            if (target.IsGenericType && target.GetGenericArguments().Length == 1 &&
                typeof(IEnumerable).IsAssignableFrom(target))
                return target.GetGenericArguments()[0];
            return target.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                ?.GetGenericArguments()[0];
        }

        private static readonly ConcurrentDictionary<string, Type> ValueTypes = new ConcurrentDictionary<string, Type>();

        private static Type FindValueType(string stepName) => ValueTypes.GetOrAdd(stepName, name =>
            typeof(StepModelData).Assembly.GetTypes().FirstOrDefault(t =>
                t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("Xbim.Ifc4") &&
                string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)));

        private static object Default(Type target)
        {
            if (target.IsValueType && Nullable.GetUnderlyingType(target) == null)
                return Activator.CreateInstance(target);
            if (target.IsGenericType && typeof(IEnumerable).IsAssignableFrom(target) && target != typeof(string))
            {
                var elementType = ElementType(target);
                if (elementType != null)
                    return Activator.CreateInstance(typeof(ItemSet<>).MakeGenericType(elementType));
            }
            return null;
        }
    }

    /// <summary>An entity of the model: the record's values behind the members of its interface.</summary>
    public class StepEntity : DispatchProxy
    {
        private StepModelData _data;
        private StepRecord _record;
        private ExpressType _expressType;
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        internal void Init(StepModelData data, StepRecord record, Type type)
        {
            _data = data;
            _record = record;
            _expressType = ExpressType.Of(type);
        }

        internal object Raw(int order) =>
            order >= 1 && order <= _record.Attributes.Count ? _record.Attributes[order - 1] : null;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name;
            if (name == "ToString")
                return $"#{_record.Label}={_record.Name}";
            if (!name.StartsWith("get_"))
                throw new NotSupportedException($"{targetMethod.DeclaringType?.Name}.{name} is not supported by the Xbim stand-in.");
            name = name.Substring(4);
            switch (name)
            {
                case nameof(IPersistEntity.EntityLabel): return _record.Label;
                case nameof(IPersistEntity.Model): return _data.Model;
                case nameof(IPersistEntity.ExpressType): return _expressType;
            }

            var property = targetMethod.DeclaringType?.GetProperty(name);
            if (property == null)
                throw new NotSupportedException($"{name} is not supported by the Xbim stand-in.");
            return _values.GetOrAdd(name, _ => Read(property));
        }

        private object Read(PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<EntityAttributeAttribute>();
            if (attribute != null)
                return _data.Convert(Raw(attribute.Order), property.PropertyType);

            var inverse = property.GetCustomAttribute<InversePropertyAttribute>();
            if (inverse != null)
            {
                var elementType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
                var found = _data.GetInverse(elementType, inverse.RemoteProperty, _record.Label);
                if (!typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
                    return found.FirstOrDefault();
                var set = (IList)Activator.CreateInstance(typeof(ItemSet<>).MakeGenericType(elementType));
                foreach (var item in found)
                    set.Add(item);
                return set;
            }

            if (property.GetCustomAttribute<ComputedAttribute>() != null)
                return ComputedAttribute.Compute(this, property.Name);

            var derived = property.GetCustomAttribute<DerivedAttribute>();
            if (derived != null)
                return derived.Compute(this, property);

            return _data.Convert(null, property.PropertyType);
        }

        internal object Get(string propertyName, Type interfaceType) =>
            interfaceType.GetProperty(propertyName)?.GetValue(this);
    }

    /// <summary>A derived attribute: an item of a list attribute (Coordinates[0] as X), or the list's length.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DerivedAttribute : Attribute
    {
        public DerivedAttribute(string listProperty, int index = -1)
        {
            ListProperty = listProperty;
            Index = index;
        }

        public string ListProperty { get; }
        /// <summary>The item taken; -1 gives the count of the list.</summary>
        public int Index { get; }

        internal object Compute(StepEntity entity, PropertyInfo property)
        {
            var list = entity.Get(ListProperty, property.DeclaringType) as IList;
            if (Index < 0)
                return System.Convert.ChangeType(list?.Count ?? 0, property.PropertyType, CultureInfo.InvariantCulture);
            var item = list != null && Index < list.Count ? list[Index] : null;
            if (item == null)
                return property.PropertyType == typeof(double) ? double.NaN : null;
            var number = item.GetType().GetProperty("Value")?.GetValue(item) ?? item;
            return System.Convert.ChangeType(number, property.PropertyType, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The toolkit's helper members, worked out from the entity's attributes and relations.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ComputedAttribute : Attribute
    {
        internal static object Compute(StepEntity entity, string name)
        {
            var self = (IPersistEntity)(object)entity;
            switch (name)
            {
                case "PropertySetDefinitions":
                    return new ItemSet<Xbim.Ifc4.Interfaces.IIfcPropertySetDefinition> { (Xbim.Ifc4.Interfaces.IIfcPropertySetDefinition)self };
                case "SurfaceStyles":
                {
                    var styles = new ItemSet<Xbim.Ifc4.Interfaces.IIfcSurfaceStyle>();
                    if (self is Xbim.Ifc4.Interfaces.IIfcSurfaceStyle style)
                        styles.Add(style);
                    else if (self is Xbim.Ifc4.Interfaces.IIfcPresentationStyleAssignment assignment)
                        styles.AddRange(assignment.Styles.OfType<Xbim.Ifc4.Interfaces.IIfcSurfaceStyle>());
                    return styles;
                }
                case "IsContainedIn":
                {
                    if (self is Xbim.Ifc4.Interfaces.IIfcElement element)
                        return element.ContainedInStructure.Select(r => r.RelatingStructure).FirstOrDefault(s => s != null);
                    if (self is Xbim.Ifc4.Interfaces.IIfcObjectDefinition definition)
                        return definition.Decomposes.Select(r => r.RelatingObject).OfType<Xbim.Ifc4.Interfaces.IIfcSpatialElement>().FirstOrDefault();
                    return null;
                }
                case "Dim":
                    return self is Xbim.Ifc4.Interfaces.IIfcCartesianPoint point ? point.Coordinates.Count : 3;
            }
            throw new NotSupportedException($"{name} is not supported by the Xbim stand-in.");
        }
    }

    /// <summary>The item set of an aggregate attribute.</summary>
    public class ItemSet<T> : List<T>, IItemSet<T>
    {
    }
}
