/*
 * Wraps a private clone of an MType. The child type ids and the attributes are frozen into
 * read-only lists at construction, and each attribute is wrapped in an NAttribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only object type definition built from its own copy of an MType; Clone gives an
    /// editable MType.
    /// </summary>
    public class NType : INType
    {
        private readonly MType _type;
        private readonly ReadOnlyCollection<int> _children;
        private readonly ReadOnlyCollection<INAttribute> _attributes;

        public NType(MType source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _type = source.Clone();
            // Null child or attribute lists become empty ones.
            _children = new ReadOnlyCollection<int>((_type.Children ?? Enumerable.Empty<int>()).ToList());
            _attributes = new ReadOnlyCollection<INAttribute>(
                (_type.Attributes ?? Enumerable.Empty<MAttribute>()).Select(a => (INAttribute)new NAttribute(a)).ToList());
        }

        public int Id => _type.Id;
        public string Name => _type.Name;
        public string Title => _type.Title;
        public int Sort => _type.Sort;
        public bool HasFiles => _type.HasFiles;
        public TypeKind Kind => _type.Kind;
        public bool IsDeleted => _type.IsDeleted;
        public bool IsService => _type.IsService;
        public bool IsProject => _type.IsProject;
        public IReadOnlyList<int> Children => _children;
        public IReadOnlyList<INAttribute> Attributes => _attributes;
        /// <summary>
        /// The icon bytes come straight from the held copy.
        /// </summary>
        public byte[] Icon => _type.Icon;
        public bool IsMountable => _type.IsMountable;
        public string Configuration => _type.Configuration;
        public bool IsVisibleOnStorage => _type.IsVisibleOnStorage;
        public Guid StateMachineId => _type.StateMachineId;

        /// <summary>
        /// Each call gives a new, editable MType.
        /// </summary>
        public MType Clone()
        {
            return _type.Clone();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
