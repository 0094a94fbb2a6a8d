/*
 * Collects extra journal text from server extensions for each kind of user action. The context
 * classes are read-only carriers of event data handed to the extensions. For most events, the
 * adapter asks each log handler in turn and then each appender. It keeps only non-empty messages,
 * trimmed with Preview, and stops once the combined size reaches the plugin length limit, adding a
 * truncation marker at that point. Metadata, person and org-unit changes go to appenders only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    /// <summary>
    /// Carries a changeset event for extensions: who acted, from where, on which object, the list
    /// of changes, and any error text. Every property is fixed at construction.
    /// </summary>
    internal class ChangesetContext : IChangesetContext
    {
        public ChangesetContext(EventKind eventKind, DateTime serverDateTime, string login, string address, Guid objectId, IReadOnlyList<INChange> changes, string errorString)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            ObjectId = objectId;
            Changes = changes;
            ErrorString = errorString;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public Guid ObjectId { get; }
        public IReadOnlyList<INChange> Changes { get; }
        public string ErrorString { get; }
    }

    internal class PositionChangeContext : IPositionChangedContext
    {
        /// <summary>
        /// Takes both a created and an updated org unit and stores them as given.
        /// </summary>
        public PositionChangeContext(EventKind eventKind, DateTime serverDateTime, string login, string address, INOrganisationUnit created, INOrganisationUnit updated)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            Created = created;
            Updated = updated;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public INOrganisationUnit Created { get; }
        public INOrganisationUnit Updated { get; }
    }

    internal class PersonPositionChangedContext : IPersonPositionChangedContext
    {
        /// <summary>
        /// The dateTimeUtc argument is stored as ServerDateTime.
        /// </summary>
        public PersonPositionChangedContext(EventKind eventKind, DateTime dateTimeUtc, string login, string address, INPersonOnPositionData personOnPositionData)
        {
            EventKind = eventKind;
            ServerDateTime = dateTimeUtc;
            Login = login;
            IpAddress = address;
            PersonOnPositionData = personOnPositionData;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public INPersonOnPositionData PersonOnPositionData { get; }
    }

    internal class LicenseContext : ILicenseContext
    {
        /// <summary>
        /// Arguments go in the order licenseType, sessionId, personId, which differs from the order
        /// of the assignments below.
        /// </summary>
        public LicenseContext(EventKind eventKind, DateTime serverDateTime, string login, string address, int licenseType, Guid sessionId, int personId)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            LicenseType = licenseType;
            PersonId = personId;
            SessionId = sessionId;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public int LicenseType { get; }
        public int PersonId { get; }
        public Guid SessionId { get; }
    }

    internal class FileContext : IFileContext
    {
        /// <summary>
        /// fileId and objectId are both Guids, so swapping them at a call site still compiles. Keep
        /// the argument order objTitle, typeId, fileId, personId, objectId.
        /// </summary>
        public FileContext(EventKind eventKind, DateTime serverDateTime, string login, string address, string objTitle, int typeId, Guid fileId, int personId, Guid objectId)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            ObjectTitle = objTitle;
            TypeId = typeId;
            FileId = fileId;
            PersonId = personId;
            ObjectId = objectId;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public string ObjectTitle { get; }
        public Guid ObjectId { get; }
        public int TypeId { get; }
        public Guid FileId { get; }
        public int PersonId { get; }
    }

    internal class MetadataContext : IMetadataContext
    {
        /// <summary>
        /// Carries only the fields common to every event, with no object or payload.
        /// </summary>
        public MetadataContext(EventKind eventKind, DateTime serverDateTime, string login, string ipAddress)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = ipAddress;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string Login { get; }
        public string IpAddress { get; }
    }

    internal class SnapshotContext : ISnapshotContext
    {
        /// <summary>
        /// Records which object's snapshots were deleted and how many.
        /// </summary>
        public SnapshotContext(EventKind eventKind, DateTime serverDateTime, string login, string address, Guid objectId, int deletedSnapshotsCount)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            ObjectId = objectId;
            DeletedSnapshotsCount = deletedSnapshotsCount;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public Guid ObjectId { get; }
        public int DeletedSnapshotsCount { get; }
    }

    internal class AuthenticationContext : IAuthenticationContext
    {
        public AuthenticationContext(EventKind eventKind, DateTime serverDateTime, string login, string address, string message)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            Message = message;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string IpAddress { get; }
        public string Login { get; }
        public string Message { get; }
    }

    internal class PersonChangeContext : IPersonChangedContext
    {
        /// <summary>
        /// changedPersonId is exposed as PersonId.
        /// </summary>
        public PersonChangeContext(EventKind eventKind, DateTime serverDateTime, string login, string address, int changedPersonId, IReadOnlyList<IPersonChangeData> changeData)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            PersonId = changedPersonId;
            PersonChangeData = changeData;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string Login { get; }
        public string IpAddress { get; }
        public int PersonId { get; }
        public IReadOnlyList<IPersonChangeData> PersonChangeData { get; }
    }

    internal class OrgUnitChangeContext : IOrgUnitChangedContext
    {
        /// <summary>
        /// changedOrgUnitId is exposed as OrgUnitId.
        /// </summary>
        public OrgUnitChangeContext(EventKind eventKind, DateTime serverDateTime, string login, string address, int changedOrgUnitId, IReadOnlyList<AttributeChangeData> changeData)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            OrgUnitId = changedOrgUnitId;
            OrgUnitChangeData = changeData;
        }
        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string Login { get; }
        public string IpAddress { get; }
        public int OrgUnitId { get; }
        public IReadOnlyList<AttributeChangeData> OrgUnitChangeData { get; }
    }

    /// <summary>
    /// Each Process method returns the messages gathered for one event, in this order: log handler
    /// messages in list order, then appender messages, then the marker if the cap was reached.
    /// </summary>
    public class UserActionProcessorsAdapter
    {
        /// <summary>
        /// Full adds the marker only if it is not already present, so it appears at most once per
        /// result.
        /// </summary>
        private const string TruncationMarker = "[truncated]";
        private readonly IModifierBackend _backend;
        public IReadOnlyList<IUserActionLogExtension2> LogHandlers { get; }
        public IReadOnlyList<IUserActionAppender> Appenders { get; }

        /// <summary>
        /// Both extension lists are copied into arrays here, so the adapter does not consult the
        /// manager again after creation.
        /// </summary>
        public static UserActionProcessorsAdapter Create(
            IModifierBackend backend, IServerExtensionManager manager)
        {
            var logHandlers = UserActionLogExt.GetUserActionLoggers(manager).ToArray();
            var appenders = manager.Resolve<IUserActionAppender>().ToArray();
            return new UserActionProcessorsAdapter(logHandlers, appenders, backend);
        }

        private UserActionProcessorsAdapter(
            IReadOnlyList<IUserActionLogExtension2> logHandlers,
            IReadOnlyList<IUserActionAppender> appenders,
            IModifierBackend backend)
        {
            _backend = backend;
            // Null lists become empty arrays, so the loops below need no null checks.
            LogHandlers = logHandlers ?? Array.Empty<IUserActionLogExtension2>();
            Appenders = appenders ?? Array.Empty<IUserActionAppender>();
        }

        public string[] ProcessPositionChanged(IPositionChangedContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                // Fullness is checked before each call, so the last message added can push the
                // total past the limit. For example, with a limit of 100 and a one-character
                // newline, a 60-character message gives 61, which is not full. A second one is
                // added, giving 122, and the next check adds the marker and stops.
                if (Full(result))
                    break;

                // Null or empty replies are dropped and do not count toward the size.
                var message = logExtension.ProcessPositionChanged(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            // Appenders add to the same list and share the same cap. If the handlers already
            // filled it, no appender is called.
            Append(context, result);
            return result.ToArray();
        }

        public string[] ProcessPersonOnPosition(IPersonPositionChangedContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                if (Full(result))
                    break;

                var message = logExtension.ProcessPersonOnPosition(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            Append(context, result);
            return result.ToArray();
        }

        public string[] ProcessLicense(ILicenseContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                if (Full(result))
                    break;

                var message = logExtension.ProcessLicense(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            Append(context, result);
            return result.ToArray();
        }

        public string[] ProcessFileRead(IFileContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                if (Full(result))
                    break;

                var message = logExtension.ProcessFileRead(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            Append(context, result);
            return result.ToArray();
        }

        public string[] ProcessSnapshotsDeletion(ISnapshotContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                if (Full(result))
                    break;

                var message = logExtension.ProcessSnapshotDeletion(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            Append(context, result);
            return result.ToArray();
        }

        public string[] ProcessAuthentication(IAuthenticationContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                if (Full(result))
                    break;

                var message = logExtension.ProcessAuthentication(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            Append(context, result);
            return result.ToArray();
        }

        public string[] ProcessChanges(IChangesetContext context)
        {
            var result = new List<string>();
            foreach (var logExtension in LogHandlers)
            {
                if (Full(result))
                    break;

                var message = logExtension.ProcessChanges(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    result.Add(message.Preview(JournalText.MaxPluginLength));
            }

            Append(context, result);
            return result.ToArray();
        }

        /// <summary>
        /// Log handlers are not consulted for metadata changes; only appenders are.
        /// </summary>
        public string[] ProcessMetadataChanged(IMetadataContext context)
        {
            var result = new List<string>();
            Append(context, result);
            return result.ToArray();
        }

        /// <summary>
        /// Person changes go to appenders only, with the same cap.
        /// </summary>
        public string[] ProcessPersonChanged(IPersonChangedContext context)
        {
            var result = new List<string>();
            Append(context, result);
            return result.ToArray();
        }

        /// <summary>
        /// Org-unit changes go to appenders only, with the same cap.
        /// </summary>
        public string[] ProcessOrgUnitChanged(IOrgUnitChangedContext context)
        {
            var result = new List<string>();
            Append(context, result);
            return result.ToArray();
        }

        /// <summary>
        /// Counts each string's length plus one newline and reports full once the sum reaches
        /// MaxPluginLength. As a side effect, it appends the marker to the collection, and the
        /// marker then counts toward later sums. Because strings are only ever added, a collection
        /// that is full stays full.
        /// </summary>
        private static bool Full(ICollection<string> strings)
        {
            if (strings.Sum(s => s.Length + Environment.NewLine.Length) < JournalText.MaxPluginLength)
                return false;
            if (!strings.Contains(TruncationMarker))
                strings.Add(TruncationMarker);

            return true;
        }

        /// <summary>
        /// Returns early instead of breaking, so no appender runs once the cap is reached, and Full
        /// has already placed the marker.
        /// </summary>
        private void Append(IBaseEventContext context, ICollection<string> strings)
        {
            foreach (var appender in Appenders)
            {
                if (Full(strings))
                    return;
                var message = appender.ProcessEvent(_backend, context);
                if (!string.IsNullOrEmpty(message))
                    strings.Add(message.Preview(JournalText.MaxPluginLength));
            }
        }
    }
}
