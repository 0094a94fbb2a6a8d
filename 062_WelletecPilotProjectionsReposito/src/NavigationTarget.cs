/*
 * Describes a navigation destination: an object id with an optional version and annotation, extra
 * positional args, a leftover query-parameter map, or a tab type for targets that have no object.
 * The map-based constructors pull id, a and v out of the map through FillFromParemeters, which
 * removes those keys. Parameters afterwards holds only the other keys, and it decides how
 * ToUriString serialises the target. The static New* properties build fresh instances with an
 * empty id and a set Type.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository.Extensions;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class NavigationTarget
    {
        public NavigationTarget(Guid objectId, long version, Guid annotationId, object[] args)
        {
            ObjectId = objectId;
            // new DateTime().Ticks is 0, so a version of 0 is stored as -1, the same value the
            // shorter constructors pass when no version is given.
            Version = new DateTime().Ticks == version ? -1 : version;
            AnnotationId = annotationId;
            Args = args;
        }

        public NavigationTarget(Guid objectId, DateTime version, Dictionary<string, string> parameters)
        {
            Parameters = parameters;
            // FillFromParemeters then overwrites Version; a given version is set again below.
            Version = version.Ticks;
            FillFromParemeters();
            if (objectId != Guid.Empty)
                ObjectId = objectId;
            // A given version wins over the map's, as a given id does; DateTime.MinValue keeps the
            // map's version, or -1 when the map has none.
            if (version != DateTime.MinValue)
                Version = version.Ticks;
            object[] args = Parameters.Values.ToArray();
            Args = args;
        }

        public NavigationTarget(Dictionary<string, string> parameters)
        {
            // The caller's dictionary is kept by reference, so the extraction below removes id, a
            // and v from it as well.
            Parameters = parameters;
            FillFromParemeters();
            // Args is taken after extraction, so it holds only the remaining values; for example,
            // with {id: G, v: 3} it is empty.
            object[] args = Parameters.Values.ToArray();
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

        public Object[] Args { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Convert.ToInt16 throws for values outside -32768..32767. A small version such as 5 comes
        /// back as 5, while a tick-based version returns null.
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

        public static NavigationTarget NewDocumentsExplorer => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Object };

        public static NavigationTarget NewNextTaskTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Task };

        public static NavigationTarget NewReportsTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Report };

        public static NavigationTarget NewChatsTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.Chat };

        public static NavigationTarget WorkingDaysCalendarTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.WorkingDaysCalendarItem };

        public static NavigationTarget NewDraftSearchTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.DraftSearchTab };

        public static NavigationTarget NewXpsMergerTab => new NavigationTarget(Guid.Empty) { Type = NavTargetType.XpsMergerTab };

        public static bool IsEmpty(NavigationTarget target)
        {
            return target == null || (target.ObjectId == default(Guid) && target.Type == NavTargetType.None);
        }

        /// <summary>
        /// Treats any typed target without an object id as a new tab, except a target of the
        /// ProjectFile type.
        /// </summary>
        public static bool IsNewTab(NavigationTarget target)
        {
            return target.ObjectId == default(Guid) && target.Type != NavTargetType.None && target.Type != NavTargetType.ProjectFile;
        }

        public string ToUriString()
        {
            if (Parameters?.Count > 0)
            {
                return
                    $"piloturi://navigate?{CustomPilotUriHandler.UriParameters.Id}={ObjectId}&" +
                    string.Join("&", Parameters.Select(kv => kv.Key + "=" + kv.Value).ToArray());
            }
            return Args.Length == 4
                ? $"{Args[0]}/{Args[1]}/{Args[2]}/{Args[3]}"
                : $"{ObjectId}/{Version}/{AnnotationId}";
        }

        public bool TryExtractParameter(CustomPilotUriHandler.UriParameters parameter, out string returnValue)
        {
            if (Parameters == null)
            {
                returnValue = string.Empty;
                return false;
            }

            var key = parameter.GetStringValue();
            if (key == null)
            {
                returnValue = string.Empty;
                return false;
            }

            // A found key is removed, so each parameter can be extracted only once. A missing key
            // leaves returnValue null and returns false.
            if (Parameters.TryGetValue(key, out returnValue))
            {
                Parameters.Remove(key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites ObjectId, AnnotationId and Version in turn. A missing or unparseable value
        /// gives Guid.Empty or -1; for example, v=abc yields -1.
        /// </summary>
        public void FillFromParemeters()
        {
            ObjectId = TryExtractParameter(CustomPilotUriHandler.UriParameters.Id, out string id) ?
                (Guid.TryParse(id, out Guid objectId) ? objectId : Guid.Empty) : Guid.Empty;
            AnnotationId = TryExtractParameter(CustomPilotUriHandler.UriParameters.AnnotationId, out string annotationId) ?
                (Guid.TryParse(annotationId, out Guid annId) ? annId : Guid.Empty) : Guid.Empty;
            Version = TryExtractParameter(CustomPilotUriHandler.UriParameters.Version, out string v) ?
                (long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out long version) ? version : -1) : -1;
        }
    }
}
