/*
 * Describes where client navigation should go: an object id, a version, an optional annotation id
 * and extra arguments, plus a target Type. Every constructor chains to the four-argument one,
 * which normalizes the version. The static factories make new-tab targets with an empty object id
 * and a set Type, and IsEmpty and IsNewTab classify targets by those two values.
 */
using System;

namespace Welletec.Pilot.Client.Services
{
    public class NavigationTarget
    {
        public NavigationTarget(Guid objectId, long version, Guid annotationId, object[] args)
        {
            ObjectId = objectId;
            // A version equal to DateTime.MinValue.Ticks, which is 0, counts as no version and is
            // stored as -1, the same value the shorter constructors pass. So version 0 becomes -1.
            Version = version.Equals(DateTime.MinValue.Ticks) ? -1 : version;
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

        public short? VersionIndex
        {
            get
            {
                try
                {
                    // Convert.ToInt16 throws OverflowException outside -32768..32767, so a version
                    // of 40000 gives null while -1 gives -1.
                    return Convert.ToInt16(Version);
                }
                catch (OverflowException)
                {
                    return null;
                }
            }
        }

        public NavTargetType Type { get; set; }

        public static NavigationTarget NewDocumentsExplorer => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Object };
        public static NavigationTarget NewNextTaskTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Task };
        public static NavigationTarget NewReportsTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Report };
        public static NavigationTarget NewChatsTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Chat };
        public static NavigationTarget NewDraftSearchTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.DraftSearchTab };
        public static NavigationTarget NewXpsMergerTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.XpsMergerTab };

        public static bool IsEmpty(NavigationTarget target)
        {
            // Empty only when there is no object id and Type is None; the factory targets above
            // are not empty because their Type is set.
            return target == null || (target.ObjectId == default(Guid) && target.Type == NavTargetType.None);
        }

        public static bool IsNewTab(NavigationTarget target)
        {
            // Expects a non-null target. A target with no object id opens a new tab for any Type
            // except None and ProjectFile.
            return target.ObjectId == default(Guid) &&
                   target.Type != NavTargetType.None &&
                   target.Type != NavTargetType.ProjectFile;
        }

        public string ToUriString()
        {
            return string.Format("{0}/{1}/{2}", ObjectId, Version, AnnotationId);
        }
    }
}
