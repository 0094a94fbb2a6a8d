/*
 * Evaluates dotted paths such as "initiatingPerson.positions.displayName" against an automation
 * ResolverContext. Each path segment is handed to every resolver produced by the previous segment.
 * Each resolver wraps one node (a context, object, attribute set, person, org unit, user state or
 * plain value) and returns child resolvers for the segments it knows, and none for the rest. The
 * nodes left after the last segment supply their Current values, which are filtered by the
 * requested type. Most resolvers build their children lazily with yield, so backend lookups run
 * when ResolveAsync<T> enumerates the children, not when the task is created.
 */
using System.Collections;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Automation.Activities;

class PathResolver
{
    /// <summary>
    /// Root of every path. Only the first segment is resolved here, and Current exposes the
    /// ResolverContext itself.
    /// </summary>
    class ResolverContextPartResolver : IPartResolver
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
            // "old" resolves to the object's state before the change. It yields nothing when there
            // was no previous state, for example on creation.
            if (part == Parts.OLD)
            {
                var obj = _context.Change.Old;
                if (obj != null)
                    yield return new ObjectPartResolver(obj, _backend);
            }
            // At the root, "new", "object" and "parent" all start from the new state of the
            // changed object.
            if (part == Parts.NEW || part == Parts.OBJECT || part == Parts.PARENT)
            {
                var obj = _context.Change.New;
                if (obj != null)
                    yield return new ObjectPartResolver(obj, _backend);
            }
            if (part == Parts.INITIATING_PERSON && _context.InitiatingPerson != null)
                yield return new PersonPartResolver(_context.InitiatingPerson, _backend);
        }

        public Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
        {
            return Task.FromResult(Resolve(part));
        }

        /// <summary>
        /// Current exposes the ResolverContext itself.
        /// </summary>
        public IEnumerable<object> Current => new[] { _context };
    }

    /// <summary>
    /// Wraps one stored object. Segments it does not recognise fall through to an empty result.
    /// </summary>
    class ObjectPartResolver : IPartResolver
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

            // "attr" is a step into the object's attributes. The next segment names the attribute.
            // If the object's type is unknown, the if falls through and the step yields nothing.
            if (part == Parts.ATTR)
            {
                var type = _backend.GetType(_obj.TypeId);
                if (type != null)
                    return new IPartResolver[] { new AttributesResolver(_obj, type, _backend) };
            }

            // Returns a new resolver for the same object, so "object" can appear mid-path with no
            // effect.
            if (part == Parts.OBJECT)
                return new[] { new ObjectPartResolver(_obj, _backend) };

            // Loads the parent through the backend. A missing parent ends this branch with no
            // result.
            if (part == Parts.PARENT)
            {
                var parent = await _backend.GetObjectAsync(_obj.ParentId);
                if (parent != null)
                    return new[] { new ObjectPartResolver(parent, _backend) };
            }

            // A creator the backend cannot find yields nothing.
            if (part == Parts.CREATOR)
            {
                var person = _backend.GetPerson(_obj.CreatorId);
                if (person != null)
                    return new[] { new PersonPartResolver(person, _backend) };
            }

            if (part == Parts.TASKATTACHMENTS)
            {
                var type = _backend.GetType(_obj.TypeId);
                // All referenced objects are requested at once with Task.WhenAll. References the
                // backend cannot load come back null and are filtered out below.
                var tasks = await Task.WhenAll(_obj.Relations
                    .Where(x => x.Type == RelationType.Reference)
                    .Select(r => _backend.GetObjectAsync(r.TargetId)));

                if (type != null)
                    return new[] { new TaskAttachmentsResolver(tasks.Where(x => x != null).ToArray()) };
            }

            if (part == Parts.SUBSCRIBERS)
            {
                var resolvers = new List<IPartResolver>();
                // One resolver per subscriber the backend can find, in the order the backend returns
                // them; an object without subscribers yields an empty list.
                foreach (var personId in await _backend.GetSubscribersAsync(_obj))
                {
                    var person = _backend.GetPerson(personId);
                    if (person != null)
                        resolvers.Add(new PersonPartResolver(person, _backend));
                }
                return resolvers;

            }

            // The title is built from the object together with its type, so an object whose type
            // is unknown yields no title.
            if (part == Parts.TITLE)
            {
                var type = _backend.GetType(_obj.TypeId);
                if (type != null)
                    return new[] { new SimplePartResolver<string>(_obj.GetTitle(type)) };
            }
            return Array.Empty<IPartResolver>();
        }

        public IEnumerable<object> Current => new[] { _obj };
    }

    /// <summary>
    /// Holds the loaded attachments of a task. Current yields the attachment objects themselves.
    /// </summary>
    class TaskAttachmentsResolver : IPartResolver
    {
        private readonly IEnumerable<INObject> _relations;

        public TaskAttachmentsResolver(IEnumerable<INObject> relations)
        {
            _relations = relations;
        }

        /// <summary>
        /// The segment is ignored: any further step turns each attachment into its ToString text,
        /// so "object.taskattachments.x" gives one string per attachment.
        /// </summary>
        private IEnumerable<IPartResolver> Resolve(string part)
        {
            foreach (var relation in _relations)
            {
                yield return new SimplePartResolver<string>(relation.ToString());
            }
        }

        public Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
        {
            return Task.FromResult(Resolve(part));
        }

        public IEnumerable<object> Current => _relations.Select(x => x);
    }

    /// <summary>
    /// Resolves one attribute by name. The attribute must be declared on the object's type, so a
    /// value stored under an undeclared name is never returned.
    /// </summary>
    class AttributesResolver : IPartResolver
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
            var attr = _type.Attributes.FirstOrDefault(x => x.Name == part);
            if (attr == null)
                return Enumerable.Empty<IPartResolver>();

            // A stored value is converted according to the declared attribute type. Only when no
            // value is stored does the Inherited lookup below apply.
            if (_obj.Attributes.TryGetValue(part, out var value))
            {
                switch (attr.Type)
                {
                    case MAttrType.Date:
                        // A missing date or integer inside a present value becomes
                        // DateTime.MinValue or 0 rather than an empty result.
                        return new[] { new SimplePartResolver<DateTime>(value.DateValue ?? default) };

                    case MAttrType.Integer:
                        return new[] { new SimplePartResolver<long>(value.IntValue ?? 0) };

                    case MAttrType.ArrayOfStrings:
                        if (value.ArrayValue == null)
                            return Enumerable.Empty<IPartResolver>();
                        // Yields one string leaf per array element, so ["a","b"] yields two values
                        // for the same path.
                        return value.ArrayValue.Select(x => new SimplePartResolver<string>(x));

                    case MAttrType.UserState:
                        if (value.GuidValue == null)
                            return Enumerable.Empty<IPartResolver>();

                        // The stored Guid is looked up among the metadata's user states, and an
                        // unknown id yields nothing.
                        var state = _backend.GetMetadata().UserStates.FirstOrDefault(x => x.Id == value.GuidValue.Value);
                        if (state == null)
                            return Enumerable.Empty<IPartResolver>();

                        return new[] { new UserStatePartResolver(state) };

                    case MAttrType.PositionReference:
                        if (value.ArrayIntValue == null)
                            return Enumerable.Empty<IPartResolver>();

                        // Positions that do not resolve to an org unit are skipped, as in PersonPartResolver.
                        return value.ArrayIntValue
                            .Select(x => _backend.GetOrganisationUnit(x))
                            .Where(x => x != null)
                            .Select(x => new OrgUnitPartResolver(x, _backend));

                    case MAttrType.ArrayOfObjectReferences:
                        if (value.ArrayValue == null)
                            return Enumerable.Empty<IPartResolver>();
                        var result = new List<IPartResolver>(value.ArrayValue.Length);
                        foreach (var stringObjId in value.ArrayValue)
                        {
                            // Guid.Parse throws FormatException on a malformed id, which aborts
                            // the whole path resolution.
                            var objId = Guid.Parse(stringObjId);
                            // References are loaded one after another in array order. Ids the
                            // backend cannot find are skipped.
                            var refObject = await _backend.GetObjectAsync(objId);
                            if (refObject != null)
                                result.Add(new ObjectPartResolver(refObject, _backend));
                        }
                        return result;

                    default:
                        // Any other attribute type is exposed as its ToString text.
                        return new[] { new SimplePartResolver<string>(value.ToString()) };
                }
            }

            if (attr.Type == MAttrType.Inherited)
            {
                // An inherited attribute names an ancestor type and an attribute on that ancestor.
                // Without that configuration the step yields nothing.
                var configuration = attr.ParsedConfiguration().InheritedAttributeConfiguration;
                if (configuration == null)
                    return Enumerable.Empty<IPartResolver>();

                var parent = await FindParentOfTypeAsync(_obj.ParentId, configuration.TypeId);
                if (parent == null)
                    return Enumerable.Empty<IPartResolver>();

                var parentType = _backend.GetType(parent.TypeId);
                var resolver = new AttributesResolver(parent, parentType, _backend);
                // Resolves the configured name on the ancestor. If that attribute is Inherited
                // too, the lookup continues further up the tree.
                return await resolver.ResolveAsync(configuration.AttributeName);
            }

            return Enumerable.Empty<IPartResolver>();
        }

        /// <summary>
        /// Walks up from the given id and returns the first ancestor whose TypeId matches. The
        /// starting object itself is never tested, because the caller passes its ParentId. The walk
        /// stops with null at Guid.Empty or at an id the backend cannot load.
        /// </summary>
        private async Task<INObject> FindParentOfTypeAsync(Guid objId, int typeId)
        {
            if (objId == Guid.Empty)
                return null;

            var obj = await _backend.GetObjectAsync(objId);
            if (obj == null)
                return null;

            if (obj.TypeId == typeId)
                return obj;

            return await FindParentOfTypeAsync(obj.ParentId, typeId);
        }

        /// <summary>
        /// Current is the raw attribute collection, so a path ending in "attr" yields that
        /// collection rather than single values.
        /// </summary>
        public IEnumerable<object> Current => new[] { _obj.Attributes };
    }

    /// <summary>
    /// Wraps one person. Its id is an int, while object ids are Guids, which matters when
    /// ResolveAsync&lt;T&gt; filters by type.
    /// </summary>
    class PersonPartResolver : IPartResolver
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
                // Looks up the org unit of the person's main position. If the backend finds no
                // unit, nothing is yielded.
                var organisationUnit = _backend.GetOrganisationUnit(_person.MainPosition());
                if (organisationUnit != null)
                    yield return new OrgUnitPartResolver(organisationUnit, _backend);
            }
            if (part == Parts.POSITIONS)
            {
                // Yields one org unit per position, in the person's position order, and skips
                // positions the backend cannot resolve.
                foreach (var position in _person.Positions)
                {
                    var organisationUnit = _backend.GetOrganisationUnit(position);
                    if (organisationUnit != null)
                        yield return new OrgUnitPartResolver(organisationUnit, _backend);
                }
            }
        }

        public Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
        {
            return Task.FromResult(Resolve(part));
        }

        public IEnumerable<object> Current => new[] { _person };
    }

    class OrgUnitPartResolver : IPartResolver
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

            // For an org unit, "displayName" yields its Title.
            if (part == Parts.DISPLAY_NAME)
                yield return new SimplePartResolver<string>(_organisationUnit.Title);

            if (part == Parts.PERSON)
            {
                // "person" yields at most the single person the backend reports for this position,
                // while "people" below yields everyone on it.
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

        public Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
        {
            return Task.FromResult(Resolve(part));
        }

        public IEnumerable<object> Current => new[] { _organisationUnit };
    }

    class UserStatePartResolver : IPartResolver
    {
        private readonly INUserState _userState;

        public UserStatePartResolver(INUserState userState)
        {
            _userState = userState;
        }

        private IEnumerable<IPartResolver> Resolve(string part)
        {
            if (part == Parts.ID)
                yield return new SimplePartResolver<Guid>(_userState.Id);
            if (part == Parts.TITLE)
                yield return new SimplePartResolver<string>(_userState.Title);
            if (part == Parts.NAME)
                yield return new SimplePartResolver<string>(_userState.Name);
        }

        public Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
        {
            return Task.FromResult(Resolve(part));
        }

        public IEnumerable<object> Current => new[] { _userState };
    }

    /// <summary>
    /// Leaf holding a final value. Any further segment yields nothing, so a path that runs past a
    /// value, such as "new.id.x", returns an empty result.
    /// </summary>
    class SimplePartResolver<T> : IPartResolver
    {
        private readonly T _value;

        public SimplePartResolver(T value)
        {
            _value = value;
        }

        private IEnumerable<IPartResolver> Resolve(string part)
        {
            // A leaf has no children, so it returns an empty sequence.
            return Enumerable.Empty<IPartResolver>();
        }

        public Task<IEnumerable<IPartResolver>> ResolveAsync(string part)
        {
            return Task.FromResult(Resolve(part));
        }

        public IEnumerable<object> Current => new object[] { _value };
    }

    /// <summary>
    /// Contract for one node: ResolveAsync returns the children reached by one segment, and Current
    /// returns the values the node contributes when it is last on the path.
    /// </summary>
    interface IPartResolver
    {
        Task<IEnumerable<IPartResolver>> ResolveAsync(string part);
        IEnumerable<object> Current { get; }
    }

    /// <summary>
    /// Segment names are compared with ==, so matching is case-sensitive: "taskAttachments" matches
    /// nothing, only "taskattachments" does.
    /// </summary>
    static class Parts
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

    /// <summary>
    /// Resolves the path one segment at a time across every current resolver, keeping the order of
    /// results. Once a step yields no resolvers, every later step stays empty. An empty path
    /// becomes the single segment "", which the root does not know, so the result is empty.
    /// </summary>
    public static async Task<IEnumerable<T>> ResolveAsync<T>(string path, ResolverContext context, IModifierBackend backend)
    {
        var parts = path.Split('.');
        IEnumerable<IPartResolver> resolvers = new[] { new ResolverContextPartResolver(context, backend) };
        foreach (var part in parts)
        {
            var newResolvers = new List<IPartResolver>();
            foreach (var resolver in resolvers)
            {
                // The awaited sequence may be lazy. AddRange enumerates it here, which is when the
                // backend is actually queried.
                var current = await resolver.ResolveAsync(part);
                newResolvers.AddRange(current);
            }
            resolvers = newResolvers;
        }
        // OfType<T> silently drops values of other types. For example, "new.id" requested as
        // string returns nothing, because the id is a Guid.
        return resolvers.SelectMany(x => x.Current).OfType<T>();
    }
}
