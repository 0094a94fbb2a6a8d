// Stand-in for Xbim.Common.Metadata (Xbim.Essentials): the schema metadata of an entity type
// (ExpressType with its attributes as ExpressMetaProperty, in schema order). Here the metadata is
// read from the stand-in's IIfc* interfaces: each explicit attribute carries [EntityAttribute]
// with its position in the STEP record, each inverse attribute [InverseProperty].
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xbim.Common.Metadata
{
    public enum EntityAttributeType { None, Set, List, ListUnique, Array, ArrayUnique, Enum, Class, Bag }

    public enum EntityAttributeState { Mandatory, Optional, Derived, DerivedOverride }

    /// <summary>An explicit attribute: its 1-based position in the entity's STEP record and its kind.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EntityAttributeAttribute : Attribute
    {
        public EntityAttributeAttribute(int order, EntityAttributeType entityType = EntityAttributeType.None)
        {
            Order = order;
            EntityType = entityType;
        }

        public int Order { get; }
        public EntityAttributeType EntityType { get; }
        public bool IsEnumerable => EntityType is EntityAttributeType.Set or EntityAttributeType.List or EntityAttributeType.ListUnique
            or EntityAttributeType.Array or EntityAttributeType.ArrayUnique or EntityAttributeType.Bag;
    }

    /// <summary>An inverse attribute: the relations whose named attribute points at this entity.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InversePropertyAttribute : Attribute
    {
        public InversePropertyAttribute(string remoteProperty)
        {
            RemoteProperty = remoteProperty;
        }

        public string RemoteProperty { get; }
    }

    public class ExpressMetaProperty
    {
        public string Name { get; internal set; }
        public PropertyInfo PropertyInfo { get; internal set; }
        public EntityAttributeAttribute EntityAttribute { get; internal set; }
        public bool IsInverse { get; internal set; }
    }

    public class ExpressType
    {
        private static readonly ConcurrentDictionary<Type, ExpressType> Types = new ConcurrentDictionary<Type, ExpressType>();

        private ExpressType(Type type)
        {
            Type = type;
            Name = type.Name.StartsWith("I") ? type.Name.Substring(1) : type.Name;
            ExpressName = Name.ToUpperInvariant();
            var all = new[] { type }.Concat(type.GetInterfaces())
                .SelectMany(t => t.GetProperties())
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .ToList();
            Properties = all
                .Select(p => (p, a: p.GetCustomAttribute<EntityAttributeAttribute>()))
                .Where(x => x.a != null)
                .OrderBy(x => x.a.Order)
                .ToDictionary(x => x.a.Order, x => new ExpressMetaProperty { Name = x.p.Name, PropertyInfo = x.p, EntityAttribute = x.a });
            Inverses = all
                .Where(p => p.GetCustomAttribute<InversePropertyAttribute>() != null)
                .Select(p => new ExpressMetaProperty { Name = p.Name, PropertyInfo = p, IsInverse = true,
                    EntityAttribute = new EntityAttributeAttribute(-1, EntityAttributeType.Set) })
                .ToList();
        }

        public static ExpressType Of(Type entityInterface) => Types.GetOrAdd(entityInterface, t => new ExpressType(t));

        public Type Type { get; }
        public string Name { get; }
        /// <summary>The schema name in upper case, as STEP writes it (IFCWALL).</summary>
        public string ExpressName { get; }
        /// <summary>Explicit attributes by their 1-based order.</summary>
        public IDictionary<int, ExpressMetaProperty> Properties { get; }
        public IList<ExpressMetaProperty> Inverses { get; }
    }
}
