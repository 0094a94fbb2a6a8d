using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// The markups of one annotation, one set per document version (keyed by UTC ticks).
    /// </summary>
    public sealed class MarkupCollection
    {
        private readonly List<MarkupVersion> _versions;

        /// <summary>
        /// A null sequence gives an empty collection; null items are dropped; the versions are kept
        /// in number order.
        /// </summary>
        public MarkupCollection(IEnumerable<MarkupVersion> versions)
        {
            _versions = versions?.Where(x => x != null).OrderBy(x => x.Version).ToList() ?? new List<MarkupVersion>();
        }

        public IReadOnlyList<MarkupVersion> Versions => _versions;

        /// <summary>
        /// The last version in number order (the highest number), or null when the collection is
        /// empty. A version renumbered in place keeps its place, so it stays the latest (038's
        /// ClientFileSaver.GetMarkupString renumbers the latest to 0 and then packs the latest).
        /// </summary>
        public MarkupVersion GetLatestVersion()
        {
            return _versions.LastOrDefault();
        }

        public MarkupVersion GetVersion(long version)
        {
            return _versions.FirstOrDefault(x => x.Version == version);
        }

        /// <summary>
        /// A version with the same number is replaced in place; otherwise the version is inserted
        /// in number order.
        /// </summary>
        public void AddOrReplace(MarkupVersion version)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));

            var index = _versions.FindIndex(x => x.Version == version.Version);
            if (index >= 0)
                _versions[index] = version;
            else
                _versions.Insert(_versions.Count(x => x.Version < version.Version), version);
        }

        public CompactMarkupCollection ToCompact()
        {
            return new CompactMarkupCollection(_versions.Select(x => x.ToCompact()).ToArray());
        }

        /// <summary>
        /// A null compact collection gives an empty collection.
        /// </summary>
        public static MarkupCollection FromCompact(CompactMarkupCollection compact)
        {
            return new MarkupCollection(compact?.Versions?.Select(MarkupVersion.FromCompact));
        }
    }

    /// <summary>
    /// The markups drawn on one document version.
    /// </summary>
    public sealed class MarkupVersion
    {
        public MarkupVersion(long version, IEnumerable<Markup> markups)
        {
            Version = version;
            SetMarkups(markups);
        }

        public long Version { get; set; }

        public IReadOnlyList<Markup> Markups { get; private set; }

        /// <summary>
        /// Snapshots the sequence; null gives an empty list and null items are dropped.
        /// </summary>
        public void SetMarkups(IEnumerable<Markup> markups)
        {
            Markups = markups?.Where(x => x != null).ToArray() ?? Array.Empty<Markup>();
        }

        public CompactMarkupVersion ToCompact()
        {
            return new CompactMarkupVersion(Version, Markups.Select(x => x.ToCompact()));
        }

        public static MarkupVersion FromCompact(CompactMarkupVersion compact)
        {
            if (compact == null)
                return null;
            return new MarkupVersion(compact.Version, MarkupFactory.FromCompact(compact.Markups));
        }
    }
}
