/*
 * Resolves a dotted path against an automation change context into a flat sequence of values of
 * type T. ResolveAsync splits the path on dots and walks it level by level. At each level, every
 * current node turns the next part into zero or more child nodes, and together these children form
 * the next level. After the last part, the Current values of all remaining nodes are gathered and
 * filtered to T. Unknown parts, missing objects and type mismatches therefore give an empty
 * result, not an error. The node kinds cover the context root, objects, attributes, persons,
 * organisation units, user states, task attachments and single values, and most of them read data
 * through the shared backend.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Automation.Activities
{
    internal class PathResolver
    {
        public static async Task<IEnumerable<T>> ResolveAsync<T>(string path, ResolverContext context, IModifierBackend backend)
        {
            // Example: "initiatingPerson.email" splits into two parts. The root turns
            // "initiatingPerson" into a person node, which turns "email" into one string leaf, so
            // ResolveAsync<string> returns that email. An empty path gives one empty part, which
            // the root does not recognise, so the result is empty.
            var parts = path.Split('.');
            IEnumerable<IPartResolver> resolvers = new[] { new ResolverContextPartResolver(context, backend) };
            foreach (var part in parts)
            {
                List<IPartResolver> newResolvers = new List<IPartResolver>();
                // Nodes are awaited one at a time, in order, so results keep the order of their
                // parent nodes. A level with no nodes leaves every later level empty.
                foreach (var resolver in resolvers)
                {
                    var resolved = await resolver.ResolveAsync(part);
                    newResolvers.AddRange(resolved);
                }

                resolvers = newResolvers;
            }

            // Each node's Current values are flattened and filtered by OfType. For example,
            // ResolveAsync<string> on "new.id" returns nothing, because the id leaf holds a Guid.
            return resolvers.SelectMany(x => x.Current).OfType<T>();
        }

        /// <summary>
        /// Root node over the change context. Its Current is the context itself, but the root is
        /// always replaced after the first part, so paths always start with one of its part names.
        /// </summary>
        private class ResolverContextPartResolver : IPartResolver
        {
            private readonly ResolverContext _context;
            private readonly IModifierBackend _backend;

            public ResolverContextPartResolver(ResolverContext context, IModifierBackend backend)
            {
                _context = context ?? throw new ArgumentNullException(nameof(context));
                _backend = backend ?? throw new ArgumentNullException(nameof(backend));
            }

            private IEnumerable<IPartResolver> Resolve(string part)
            {
                // "old" resolves only when the change carries a previous version of the object.
                if (part == Parts.OLD)
                {
                    var old = _context.Change.Old;
                    if (old != null)
                        yield return new ObjectPartResolver(old, _backend);
                }

                // At the root, "new", "object" and "parent" all give the changed object itself;
                // "parent" here does not step to the object's parent.
                if (part == Parts.NEW || part == Parts.OBJECT || part == Parts.PARENT)
                {
                    var @new = _context.Change.New;
                    if (@new != null)
                        yield return new ObjectPartResolver(@new, _backend);
                }

                if (part == Parts.INITIATING_PERSON)
                {
                    if (_context.InitiatingPerson != null)
                        yield return new PersonPartResolver(_context.InitiatingPerson, _backend);
                }
            }

            public Task<IEnumerable<IPartResolver>> ResolveAsync(string part) => Task.FromResult(Resolve(part));
            public IEnumerable<object> Current => new[] { _context };
        }

        /// <summary>
        /// Object node. Each branch below returns as soon as its part matches and its lookup
        /// succeeds. A match whose lookup finds nothing falls through to the end and gives an empty
        /// array.
        /// </summary>
        private class ObjectPartResolver : IPartResolver
        {
            private readonly INObject _obj;
            private readonly IModifierBackend _backend;

            public ObjectPartResolver(INObject obj, IModifierBackend backend)
            {
                _obj = obj ?? throw new ArgumentNullException(nameof(obj));
                _backend = backend ?? throw new ArgumentNullException(nameof(backend));
            }

            public async Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
            {
                if (part == Parts.ID)
                    return new[] { new SimplePartResolver<Guid>(_obj.Id) };

                if (part == Parts.ATTR)
                {
                    var type = _backend.GetType(_obj.TypeId);
                    if (type != null)
                        return new[] { new AttributesResolver(_obj, type, _backend) };
                }

                // Returns a node for the same object, so "object" inside a path leaves the
                // position unchanged.
                if (part == Parts.OBJECT)
                {
                    return new[] { new ObjectPartResolver(_obj, _backend) };
                }

                if (part == Parts.PARENT)
                {
                    // Loads the parent by ParentId through the backend. A missing parent gives an
                    // empty result.
                    var obj = await _backend.GetObjectAsync(_obj.ParentId);
                    if (obj != null)
                        return new[] { new ObjectPartResolver(obj, _backend) };
                }

                if (part == Parts.CREATOR)
                {
                    var person = _backend.GetPerson(_obj.CreatorId);
                    if (person != null)
                        return new[] { new PersonPartResolver(person, _backend) };
                }

                if (part == Parts.TASKATTACHMENTS)
                {
                    var type = _backend.GetType(_obj.TypeId);
                    // Only task attachment relations count, and their targets are fetched concurrently.
                    // When the type is unknown, nothing is returned.
                    var relations = await Task.WhenAll(_obj.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(r => _backend.GetObjectAsync(r.TargetId)));
                    if (type != null)
                        return new[] { new TaskAttachmentsResolver(relations.Where(x => x != null).ToArray()) };
                }


                // There is one person node per subscriber the backend can find, so later parts fan
                // out across all of them. No subscribers gives an empty result.
                if (part == Parts.SUBSCRIBERS)
                {
                    List<IPartResolver> resolvers = new List<IPartResolver>();
                    var subscribers = await _backend.GetSubscribersAsync(_obj);
                    foreach (var subscriber in subscribers)
                    {
                        // Subscribers that have no person record in the backend are left out.
                        var person = _backend.GetPerson(subscriber);
                        if (person != null)
                            resolvers.Add(new PersonPartResolver(person, _backend));
                    }

                    return resolvers;
                }
                
                if (part == Parts.TITLE)
                {
                    // The title needs the object's type to be computed, so an unknown type gives
                    // no title.
                    var type = _backend.GetType(_obj.TypeId);
                    if (type != null)
                        return new[] { new SimplePartResolver<string>(_obj.GetTitle(type)) };
                }

                return Array.Empty<IPartResolver>();
            }

            public IEnumerable<object> Current => new[] { _obj };
        }

        /// <summary>
        /// Holds the loaded attachment objects, and Current yields them directly. Whatever the next
        /// part is, each attachment becomes one string leaf built from its ToString.
        /// </summary>
        private class TaskAttachmentsResolver : IPartResolver
        {
            private readonly IEnumerable<INObject> _relations;

            public TaskAttachmentsResolver(IEnumerable<INObject> relations)
            {
                _relations = relations;
            }

            private IEnumerable<IPartResolver> Resolve(string part)
            {                
                foreach (var relation in _relations)
                {
                    yield return new SimplePartResolver<string>(relation.ToString());
                }
            }

            public Task<IEnumerable<IPartResolver>> ResolveAsync(string part) => Task.FromResult(Resolve(part));
            public IEnumerable<object> Current => _relations.Select(x => x);
        }
        /// <summary>
        /// Attribute node. The next part names an attribute declared on the object's type; names
        /// the type does not declare give nothing, even if the object stores a value under that
        /// name.
        /// </summary>
        private class AttributesResolver : IPartResolver
        {
            private readonly INObject _obj;
            private readonly INType _type;
            private readonly IModifierBackend _backend;

            public AttributesResolver(INObject obj, INType type, IModifierBackend backend)
            {
                _obj = obj;
                _type = type;
                _backend = backend;
            }

            public async Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
            {
                var attribute = _type.Attributes.FirstOrDefault(x => x.Name == part);
                if (attribute == null) return Enumerable.Empty<IPartResolver>();

                // A stored value is converted according to the attribute's declared type; this
                // branch is taken before any inheritance is considered.
                if (_obj.Attributes.TryGetValue(part, out DValue value))
                    switch (attribute.Type)
                    {
                        case MAttrType.DateTime:
                            // A missing date or integer becomes default(DateTime) or 0, not an
                            // empty result.
                            return new[] { new SimplePartResolver<DateTime>(value.DateValue.GetValueOrDefault()) };
                        case MAttrType.Integer:
                            return new[] { new SimplePartResolver<long>(value.IntValue.GetValueOrDefault()) };
                        case MAttrType.Array:
                            if (value.ArrayValue == null)
                                return Enumerable.Empty<IPartResolver>();
                            // Each array entry becomes its own leaf. For example, a value of
                            // ["a","b"] yields two strings.
                            return value.ArrayValue.Select(x => new SimplePartResolver<string>(x));
                        case MAttrType.UserState:
                            if (!value.GuidValue.HasValue)
                                return Enumerable.Empty<IPartResolver>();
                            var metadata = _backend.GetMetadata();
                            // The stored Guid is matched against the metadata's user states; an id
                            // with no matching state gives nothing.
                            var userState = metadata.UserStates.FirstOrDefault(x => x.Id == value.GuidValue.Value);
                            if (userState == null) 
                                return Enumerable.Empty<IPartResolver>();
                            return new IPartResolver[] { new UserStatePartResolver(userState) };
                        case MAttrType.OrgUnit:
                            if (value.ArrayIntValue == null)
                                return Enumerable.Empty<IPartResolver>();
                            // Each int is an organisation unit id. The lookups run lazily, when
                            // the caller enumerates; ids with no organisation unit are skipped.
                            return value.ArrayIntValue.Select(x => _backend.GetOrganisationUnit(x)).Where(x => x != null).Select(x => new OrgUnitPartResolver(x, _backend));
                        case MAttrType.ElementBook:
                            if (value.ArrayValue == null)
                                return Enumerable.Empty<IPartResolver>();

                            var result = new List<IPartResolver>(value.ArrayValue.Length);
                            foreach (var item in value.ArrayValue)
                            {
                                // Each entry must be a Guid string, because Guid.Parse throws
                                // FormatException on anything else. Ids the backend cannot find
                                // are skipped.
                                var id = Guid.Parse(item);
                                var obj = await _backend.GetObjectAsync(id);
                                if (obj != null)
                                    result.Add(new ObjectPartResolver(obj, _backend));
                            }

                            return result;
                        default:
                            // Any other type is turned into a string with DValue.ToString.
                            return new[] { new SimplePartResolver<string>(value.ToString()) };
                    }

                // Reached only when the object has no stored value. The configuration gives a type
                // id and an attribute name. The walk moves up the ParentId chain to the first
                // ancestor of that type and then resolves the named attribute there, which may
                // itself be inherited again.
                if (attribute.Type == MAttrType.Inherited)
                {
                    var configuration = attribute.ParsedConfiguration().InheritedAttributeConfiguration;
                    if (configuration == null) return Enumerable.Empty<IPartResolver>();

                    var parent = await FindParentOfTypeAsync(_obj.ParentId, configuration.TypeId);
                    if (parent == null) return Enumerable.Empty<IPartResolver>();

                    var type = _backend.GetType(parent.TypeId);
                    var parentResolver = new AttributesResolver(parent, type, _backend);
                    return await parentResolver.ResolveAsync(configuration.AttributeName);

                }

                return Enumerable.Empty<IPartResolver>();
            }

            /// <summary>
            /// Walks upward one ancestor per call. It stops at Guid.Empty, at an object the backend
            /// cannot find, or at the first object whose TypeId matches; there is one backend call
            /// for each ancestor visited.
            /// </summary>
            private async Task<INObject> FindParentOfTypeAsync(Guid objId, int typeId)
            {
                if (objId == Guid.Empty) return null;

                var obj = await _backend.GetObjectAsync(objId);
                if (obj == null) return null;

                if (obj.TypeId == typeId) return obj;

                return await FindParentOfTypeAsync(obj.ParentId, typeId);
            }

            /// <summary>
            /// Current is the whole attribute dictionary, so a path ending in "attr" yields the
            /// dictionary itself.
            /// </summary>
            public IEnumerable<object> Current => new[] { _obj.Attributes };
        }

        private class PersonPartResolver : IPartResolver
        {
            private readonly INPerson _person;
            private readonly IModifierBackend _backend;

            public PersonPartResolver(INPerson person, IModifierBackend backend)
            {
                _person = person;
                _backend = backend;
            }

            private IEnumerable<IPartResolver> Resolve(string part)
            {
                if (part == Parts.ID)
                    yield return new SimplePartResolver<int>(_person.Id);

                if (part == Parts.LOGIN)
                    yield return new SimplePartResolver<string>(_person.Login);

                if (part == Parts.DISPLAY_NAME)
                    yield return new SimplePartResolver<string>(_person.DisplayName);

                if (part == Parts.FULL_NAME)
                    yield return new SimplePartResolver<string>(_person.FullName);

                if (part == Parts.EMAIL)
                    yield return new SimplePartResolver<string>(_person.Email);

                if (part == Parts.MAIN_POSITION)
                {
                    // The main position id comes from the person through the MainPosition
                    // extension. If no matching organisation unit exists, nothing is yielded.
                    var position = _backend.GetOrganisationUnit(Welletec.Pilot.Core.ImmutableExtensions.MainPosition(_person));
                    if (position != null)
                        yield return new OrgUnitPartResolver(position, _backend);
                }

                if (part == Parts.POSITIONS)
                {
                    // Positions are yielded in the person's order, and ids with no organisation
                    // unit are skipped.
                    foreach (var positionId in _person.Positions)
                    {
                        var position = _backend.GetOrganisationUnit(positionId);
                        if (position != null)
                            yield return new OrgUnitPartResolver(position, _backend);
                    }
                }
            }

            public Task<IEnumerable<IPartResolver>> ResolveAsync(string part) => Task.FromResult(Resolve(part));
            public IEnumerable<object> Current => new[] { _person };
        }

        private class OrgUnitPartResolver : IPartResolver
        {
            private readonly INOrganisationUnit _organisationUnit;
            private readonly IModifierBackend _backend;

            public OrgUnitPartResolver(INOrganisationUnit organisationUnit, IModifierBackend backend)
            {
                _organisationUnit = organisationUnit;
                _backend = backend;
            }

            private IEnumerable<IPartResolver> Resolve(string part)
            {
                if (part == Parts.ID)
                    yield return new SimplePartResolver<int>(_organisationUnit.Id);

                if (part == Parts.DISPLAY_NAME)
                    yield return new SimplePartResolver<string>(_organisationUnit.Title);

                if (part == Parts.PERSON)
                {
                    // "person" gives at most one occupant of the position, while "people" fans out
                    // over everyone the backend lists for it.
                    var person = _backend.GetPersonOnPosition(_organisationUnit.Id);
                    if (person != null)
                        yield return new PersonPartResolver(person, _backend);
                }

                if (part == Parts.PEOPLE)
                {
                    var people = _backend.GetPeopleOnPosition(_organisationUnit.Id);
                    foreach (var person in people)
                    {
                        yield return new PersonPartResolver(person, _backend);
                    }
                }
            }

            public Task<IEnumerable<IPartResolver>> ResolveAsync(string part) => Task.FromResult(Resolve(part));
            public IEnumerable<object> Current => new[] { _organisationUnit };
        }

        private class UserStatePartResolver : IPartResolver
        {
            private readonly INUserState _userState;

            public UserStatePartResolver(INUserState userState)
            {
                _userState = userState;
            }

            private IEnumerable<IPartResolver> Resolve(string part)
            {
                // The separate ifs never overlap, because the part names differ, so at most one
                // leaf is yielded.
                if (part == Parts.ID)
                    yield return new SimplePartResolver<Guid>(_userState.Id);
                if (part == Parts.TITLE)
                    yield return new SimplePartResolver<string>(_userState.Title);
                if (part == Parts.NAME)
                    yield return new SimplePartResolver<string>(_userState.Name);
            }

            public Task<IEnumerable<IPartResolver>> ResolveAsync(string part) => Task.FromResult(Resolve(part));
            public IEnumerable<object> Current => new[] { _userState };
        }

        /// <summary>
        /// Leaf node holding one value. Resolve returns an empty sequence, so a path that goes on
        /// past a leaf resolves to nothing.
        /// </summary>
        private class SimplePartResolver<T> : IPartResolver
        {
            private readonly T _value;

            public SimplePartResolver(T value)
            {
                _value = value;
            }

            private IEnumerable<IPartResolver> Resolve(string part)
            {
                return Enumerable.Empty<IPartResolver>();
            }

            public Task<IEnumerable<IPartResolver>> ResolveAsync(string part) => Task.FromResult(Resolve(part));
            /// <summary>
            /// The value is boxed into a one-element array, so a null string still counts as one
            /// element and then fails the OfType filter.
            /// </summary>
            public IEnumerable<object> Current => new object[] { _value };
        }

        private interface IPartResolver
        {
            Task<IEnumerable<IPartResolver>> ResolveAsync(string part);
            IEnumerable<object> Current { get; }
        }

        /// <summary>
        /// Part names are compared with ==, which is an ordinal, case-sensitive match, so "Attr" or
        /// "taskAttachments" match nothing.
        /// </summary>
        private static class Parts
        {
            public const string OLD = "old";
            public const string NEW = "new";
            public const string ATTR = "attr";
            public const string INITIATING_PERSON = "initiatingPerson";
            public const string PERSON = "person";
            public const string PEOPLE = "people";
            public const string LOGIN = "login";
            public const string EMAIL = "email";
            public const string MAIN_POSITION = "mainPosition";
            public const string POSITIONS = "positions";
            public const string ID = "id";
            public const string DISPLAY_NAME = "displayName";
            public const string FULL_NAME = "fullName";
            public const string TITLE = "title";
            public const string NAME = "name";
            public const string SUBSCRIBERS = "subscribers";
            public const string TASKATTACHMENTS = "taskattachments";
            public const string OBJECT = "object";
            public const string PARENT = "parent";
            public const string CREATOR = "creator";
        }
    }
}
