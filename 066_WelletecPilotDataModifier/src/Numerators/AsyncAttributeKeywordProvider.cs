/*
 * Resolves a named attribute of an object to a value, asynchronously. A value stored on the object
 * is made readable through AsyncAttributeValueConverter and then formatted. When no value is
 * stored and the attribute is of the Inherited type, the nearest ancestor of the configured type
 * is loaded and the configured attribute is resolved on it. A depth counter runs through these
 * calls and on into the converter, which bounds recursion. Ancestors come from the object loader,
 * which by default wraps the backend's GetObjectAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.DataModifier.Numerators
{
    public class AsyncAttributeKeywordProvider : IAsyncNumeratorKeywordProvider<INObject>
    {
        /// <summary>
        /// Resolution nested deeper than this gives the text "overflown" instead of a value.
        /// </summary>
        public const int MAX_DEPTH_LEVEL = 10;

        private readonly IModifierBackend _backend;
        private readonly IObjectLoader _loader;
        private readonly IObjectVisitor _visitor;

        public AsyncAttributeKeywordProvider(IModifierBackend backend) : this(backend, new ObjectLoader(backend.GetObjectAsync), NullObjectVisitor.Instance)
        {
        }

        public AsyncAttributeKeywordProvider(IModifierBackend backend, IObjectLoader loader) : this(backend, loader, NullObjectVisitor.Instance)
        {
        }

        public AsyncAttributeKeywordProvider(IModifierBackend backend, IObjectLoader loader, IObjectVisitor visitor)
        {
            _backend = backend;
            _loader = loader;
            _visitor = visitor;
        }

        public async Task<object> GetValueAsync(INObject obj, string keyword, string format, int depth = 0)
        {
            // Each call, the inherited recursion included, raises depth by one, so a first call
            // with the default 0 runs at depth 1 and the eleventh nested call stops.
            depth++;

            if (depth > MAX_DEPTH_LEVEL)
            {
                return "overflown";
            }

            var type = _backend.GetType(obj.TypeId);
            var attr = type?.Attributes.FirstOrDefault(x => x.Name == keyword);
            // A stored value wins over inheritance. A date value is first replaced by its
            // local-time form, and when the type defines no such attribute the value comes back
            // unconverted and unformatted.
            if (obj.Attributes.TryGetValue(keyword, out var value))
            {
                if (value.DateValue != null)
                    value = value.DateValue.Value.ToLocalDateTime();

                if (attr == null) return value;

                var readable = await AsyncAttributeValueConverter.GetReadableAttributeValueAsync(attr, value.Value, _backend, _loader, _visitor, depth);

                // Only IFormattable results take the format, with an empty format when none is
                // given, under the current culture; other results come back as the converter gave
                // them.
                if (readable is IFormattable formattable)
                    readable = formattable.ToString(format ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture);

                return readable;
            }

            // Gives null when the inherited attribute has no configuration or when no ancestor of
            // the configured type exists.
            if (attr?.Type == MAttrType.Inherited)
            {
                var configuration = attr.ParsedConfiguration().InheritedAttributeConfiguration;
                if (configuration == null) return null;

                var parent = await FindParentOfTypeAsync(obj.ParentId, configuration.TypeId);
                if (parent == null) return null;

                return await GetValueAsync(parent, configuration.AttributeName, format, depth);
            }

            return null;
        }

        /// <summary>
        /// Checks the given id itself first, then walks up through ParentId one loaded object at a
        /// time; an empty id or an object the loader cannot find ends the search with null.
        /// </summary>
        private async Task<INObject> FindParentOfTypeAsync(System.Guid objId, int typeId)
        {
            if (objId == System.Guid.Empty) return null;

            var obj = await _loader.LoadObjectAsync(objId);
            if (obj == null) return null;

            if (obj.TypeId == typeId) return obj;

            return await FindParentOfTypeAsync(obj.ParentId, typeId);
        }

        /// <summary>
        /// Wraps the one resolved value, null included, in a single-element sequence.
        /// </summary>
        public async Task<IEnumerable<object>> GetValuesAsync(INObject obj, string keyword, string format, int depth = 0)
        {
            var value = await GetValueAsync(obj, keyword, format);
            return new[] { value };
        }
    }
}
