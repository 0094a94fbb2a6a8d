/*
 * Builds the list of objects to show for an album. It loads the album's children from the
 * repository, keeps ordinary children as they are, and replaces each shortcut child with the
 * object that shortcut links to. The shortcut type is looked up once in the constructor, and each
 * child's type is compared with it by Id.
 */
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Camera360
{
    internal class AlbumChildrenLoader
    {
        private readonly IObjectsRepository _repository;
        private readonly IType _shortcutType;

        public AlbumChildrenLoader(IObjectsRepository repository)
        {
            _repository = repository;
            _shortcutType = _repository.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
        }

        /// <summary>
        /// Returns an empty array when the album has no children, and throws when the album is
        /// null. Ordinary children come first, then shortcut targets from a second repository call.
        /// Shortcuts are resolved one level only, so a target that is itself a shortcut is returned
        /// unchanged.
        /// </summary>
        public async Task<IEnumerable<IDataObject>> LoadAsync(IDataObject album)
        {
            if (album == null)
                throw new NotSupportedException("This object cannot be shown");

            var childrenGuids = album.TypesByChildren;
            if (!childrenGuids.Any())
                return Array.Empty<IDataObject>();

            // The keys of TypesByChildren are the child ids passed to the repository.
            var children = (await _repository.LoadObjectsAsync(childrenGuids.Select(c => c.Key).ToArray())).ToArray();

            var result = new List<IDataObject>();
            result.AddRange(children.Where(c => c.Type.Id != _shortcutType.Id));

            var shortcuts = children.Where(c => c.Type.Id == _shortcutType.Id).ToArray();
            if (shortcuts.Any())
            {
                var ids = shortcuts.Select(s => GetTargetId(s)).ToArray();
                var targets = await _repository.LoadObjectsAsync(ids);
                result.AddRange(targets);
            }
            return result;
        }

        /// <summary>
        /// Throws InvalidOperationException when the link attribute is absent, and Guid.Parse
        /// throws FormatException when its text is not a GUID.
        /// </summary>
        public static Guid GetTargetId(IDataObject shortcut)
        {
            object value;
            if (!shortcut.Attributes.TryGetValue("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", out value))
                throw new InvalidOperationException("Shortcut does not contain the link to the real object");
            return Guid.Parse(value.ToString());
        }
    }
}
