/*
 * Converts a core NType into a read-only IType for plugins in another AppDomain. Scalar fields are
 * copied as they are. Both attribute lists are rebuilt as PluginDataAttribute wrappers inside
 * read-only collections. The core type kind is mapped to the SDK enum through SetKind, and
 * everything is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    internal class PluginDataType : MarshalByRefObject, IType
    {
        public PluginDataType(NType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            Id = type.Id;
            Name = type.Name;
            Title = type.Title;
            Sort = type.Sort;
            HasFiles = type.HasFiles;
            // Children keeps the object that NType returns, whereas the two attribute lists below
            // are rebuilt.
            Children = type.Children;
            // Each NAttribute gets its own PluginDataAttribute. An attribute that appears in both
            // Attributes and DisplayAttributes therefore ends up as two separate wrapper
            // instances.
            var attributes =new List<IAttribute>(type.Attributes.Select(a=>new PluginDataAttribute(a)));
            Attributes=new ReadOnlyCollection<IAttribute>(attributes);
            var displayAttributes = new List<IAttribute>(type.DisplayAttributes.Select(a => new PluginDataAttribute(a)));
            DisplayAttributes = new ReadOnlyCollection<IAttribute>(displayAttributes);
            // The icon bytes are stored under the name SvgIcon. The array reference returned by
            // NType.Icon is kept, not cloned.
            SvgIcon = type.Icon;
            IsMountable = type.IsMountable;
            Kind = SetKind(type.Kind);
            IsDeleted = type.IsDeleted;
            IsService = type.IsService;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Title { get; private set; }
        public int Sort { get; private set; }
        public bool HasFiles { get; private set; }
        public ReadOnlyCollection<int> Children { get; private set; }
        public ReadOnlyCollection<IAttribute> Attributes { get; private set; }
        public IEnumerable<IAttribute> DisplayAttributes { get; private set; }
        public byte[] SvgIcon { get; private set; }
        public bool IsMountable { get; private set; }
        public SDK.TypeKind Kind { get; private set; }
        public bool IsDeleted { get; private set; }
        public bool IsService { get; private set; }

        /// <summary>
        /// PdfConvertedFile and Regular map by name. Any other core value falls to the default
        /// branch, so a core kind without an SDK counterpart is reported to plugins as Regular.
        /// </summary>
        private SDK.TypeKind SetKind(Core.TypeKind coreKind)
        {
            switch (coreKind)
            {
                case Core.TypeKind.PdfConvertedFile:
                    return SDK.TypeKind.PdfConvertedFile;
                case Core.TypeKind.Regular:
                    return SDK.TypeKind.Regular;
                default:
                    return SDK.TypeKind.Regular;

            }
        }
        
    }
}
