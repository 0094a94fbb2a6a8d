using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    public static class INObjectExtensions
    {
        /// <summary>
        /// Every file snapshot of the object, oldest first: the previous ones, then the actual one.
        /// </summary>
        public static IEnumerable<INFilesSnapshot> AllSnapshots(this INObject obj)
        {
            foreach (var snapshot in obj.PreviousFileSnapshots)
                yield return snapshot;
            if (obj.ActualFileSnapshot != null)
                yield return obj.ActualFileSnapshot;
        }

        /// <summary>
        /// Every file of every snapshot of the object, oldest snapshot first, each with the creation
        /// time of the snapshot that holds it. A file kept in several snapshots comes once for each.
        /// </summary>
        public static IEnumerable<(DateTime snapshotCreated, INFile file)> GetSnapshotsFiles(this INObject obj)
        {
            return obj.AllSnapshots().SelectMany(snapshot => snapshot.Files.Select(file => (snapshot.Created, file)));
        }

        /// <summary>
        /// Ids of the file bodies in every snapshot of the object, each once.
        /// </summary>
        public static IEnumerable<Guid> GetFilesIds(this INObject obj)
        {
            return obj.AllSnapshots().SelectMany(x => x.Files).Select(x => x.Id).Distinct();
        }

        /// <summary>
        /// True when the object is the top of its own secret subtree.
        /// </summary>
        public static bool IsTopSecret(this INObject obj)
        {
            return obj.SecretInfo.IsTopSecret(obj.Id);
        }

        /// <summary>
        /// Values of the type's attributes shown in the tree, in display order, joined with
        /// " - "; attributes the object lacks are skipped.
        /// </summary>
        public static string GetTitle(this INObject obj, INType type)
        {
            var values = type.Attributes
                .Where(x => x.ShowInTree)
                .OrderBy(x => x.DisplaySortOrder)
                .Select(x => obj.Attributes.TryGetValue(x.Name, out var value) ? value?.ToString() : null)
                .Where(x => !string.IsNullOrEmpty(x));
            return string.Join(" - ", values);
        }

        /// <summary>
        /// The form of the object shown to someone who may not open it: its place in the tree
        /// (id, parent, children, context) and nothing else, so IsForbidden holds for it.
        /// </summary>
        public static DObject ToForbidden(this INObject obj)
        {
            var forbidden = new DObject
            {
                Id = obj.Id,
                ParentId = obj.ParentId,
                LastChange = obj.LastChange
            };
            forbidden.Children.AddRange(obj.Children);
            forbidden.Context.AddRange(obj.Context);
            return forbidden;
        }

        /// <summary>
        /// The object's access records that its children inherit.
        /// </summary>
        public static IReadOnlyList<AccessRecord> InheritableAccess(this INObject obj)
        {
            return obj.Access.Where(x => x.Access.IsInheritable).ToList();
        }
    }
}
