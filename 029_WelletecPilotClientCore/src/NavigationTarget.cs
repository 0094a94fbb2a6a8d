/*
 * Describes where to navigate: an object id with optional version, annotation and arguments, or,
 * with an empty id and a Type, a fresh tab of that kind. It also offers helpers to classify
 * targets and format them as a path-like string.
 */
using System;

namespace Welletec.Pilot.ClientCore
{
    public class NavigationTarget
    {
        public NavigationTarget(Guid objectId, long version, Guid annotationId, object[] args)
        {
            ObjectId = objectId;
            // DateTime.MinValue.Ticks is 0, so a version of 0 is normalised to -1. That is the
            // same value the shorter constructors use when no version is given.
            Version = (DateTime.MinValue.Ticks == version) ? -1 : version;
            AnnotationId = annotationId;
            Args = args;
        }

        public NavigationTarget(Guid objectId, long version, Guid annotationId)
            : this(objectId, version, annotationId, new object[0])
        {
        }

        public NavigationTarget(Guid objectId, long version)
            : this(objectId, version, Guid.Empty, new object[0])
        {
        }

        public NavigationTarget(Guid objectId)
            : this(objectId, -1, Guid.Empty, new object[0])
        {
        }

        public NavigationTarget(Guid objectId, object[] args)
            : this(objectId, -1, Guid.Empty, args)
        {
        }

        public Guid ObjectId { get; private set; }

        public long Version { get; private set; }

        public Guid AnnotationId { get; set; }

        public object[] Args { get; private set; }

        /// <summary>
        /// Convert.ToInt16 throws OverflowException outside -32768..32767, and such versions give
        /// null. For example, 5 gives 5, -1 gives -1 and 40000 gives null.
        /// </summary>
        public short? VersionIndex
        {
            get
            {
                try
                {
                    return Convert.ToInt16(Version);
                }
                catch (OverflowException)
                {
                    return null;
                }
            }
        }

        public NavTargetType Type { get; set; }

        /// <summary>
        /// These factories return a new instance on every access. Their empty id plus a non-None
        /// Type is what IsNewTab recognises.
        /// </summary>
        public static NavigationTarget NewDocumentsExplorer => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Object };

        public static NavigationTarget NewNextTaskTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Task };

        public static NavigationTarget NewReportsTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Report };

        public static NavigationTarget NewChatsTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Chat };

        public static NavigationTarget NewDraftSearchTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.DraftSearchTab };

        public static NavigationTarget NewXpsMergerTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.XpsMergerTab };

        public static bool IsEmpty(NavigationTarget target)
        {
            if (target == null)
                return true;
            // A null target, or one with an empty id and Type None, counts as empty. An empty id
            // with any other Type is a new-tab request instead.
            return target.ObjectId == Guid.Empty && target.Type == NavTargetType.None;
        }

        public static bool IsNewTab(NavigationTarget target)
        {
            // An empty id with Type ProjectFile is excluded, so it is neither empty nor a new tab.
            return target.ObjectId == Guid.Empty && target.Type != NavTargetType.None &&
                   target.Type != NavTargetType.ProjectFile;
        }

        public string ToUriString()
        {
            // Produces "objectId/version/annotationId" using the default Guid format. For example,
            // a target with no version prints -1 in the middle segment.
            return $"{ObjectId}/{Version}/{AnnotationId}";
        }
    }
}
