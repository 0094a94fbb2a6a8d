/*
 * Collects journal text for each user-action event from two kinds of extensions. Log handlers are
 * called through the method that matches the event type, and appenders are called with the event
 * as a generic context. Each Process method calls the handlers in order, keeps their non-empty
 * results after passing them through JournalText.Preview, then runs the appenders into the same
 * list. A shared size check stops collection once the strings, each counted with a newline, reach
 * JournalText.MaxPluginLength, and it marks the list as truncated. Metadata, person and org-unit
 * events go only to appenders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core.Security;
using Welletec.Pilot.Server.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    /// <summary>
    /// Адаптирует IUserActionLogExtension и IUserActionAppender под IUserActionProcessors
    /// </summary>
    public class UserActionProcessorsAdapter
    {
        /// <summary>
        /// Passed to every handler and appender call.
        /// </summary>
        private readonly IModifierBackend _backend;
        /// <summary>
        /// Added once to a list when the size check first finds that list full.
        /// </summary>
        private const string TruncationMarker = "[truncated]";

        /// <summary>
        /// Создает новый экземпляр обработчика пользовательских действий.
        /// </summary>
        /// <param name="backend">Бэкенд редактора данных.</param>
        /// <param name="manager">Мениджер расшираемости.</param>
        /// <returns>Эеземпляр обработчика пользовательских действий.</returns>
        public static UserActionProcessorsAdapter Create(IModifierBackend backend, IServerExtensionManager manager)
        {
            // Both sequences are materialized into arrays here, so the set of extensions is fixed
            // for the adapter's lifetime.
            var handlers = UserActionLogExt.GetUserActionLoggers(manager).ToArray();
            var appenders = manager.Resolve<IUserActionAppender>().ToArray();
            return new UserActionProcessorsAdapter(handlers, appenders, backend);
        }

        private UserActionProcessorsAdapter(IReadOnlyList<IUserActionLogExtension2> logHandlers, IReadOnlyList<IUserActionAppender> appenders, IModifierBackend backend)
        {
            _backend = backend;
            // Null lists become empty arrays, so the loops run zero times instead of failing.
            LogHandlers = logHandlers ?? Array.Empty<IUserActionLogExtension2>();
            Appenders = appenders ?? Array.Empty<IUserActionAppender>();
        }

        public IReadOnlyList<IUserActionLogExtension2> LogHandlers { get; }
        public IReadOnlyList<IUserActionAppender> Appenders { get; }

        public string[] ProcessPositionChanged(IPositionChangedContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                // The check runs before each handler, so handlers are skipped once the list is
                // full. The last string added can still carry the total past the limit.
                if (Full(strings))
                    break;
                // Handlers are called in array order, so earlier ones get space first when the
                // limit is near.
                var s = ext.ProcessPositionChanged(_backend, context);
                // Null or empty results are dropped and take no space in the limit.
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            // Appenders run after all handlers and share the same list and limit.
            Append(context, strings);
            // The result is an empty array when no extension returns text.
            return strings.ToArray();
        }

        public string[] ProcessPersonOnPosition(IPersonPositionChangedContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                if (Full(strings))
                    break;
                var s = ext.ProcessPersonOnPosition(_backend, context);
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessLicense(ILicenseContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                if (Full(strings))
                    break;
                var s = ext.ProcessLicense(_backend, context);
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessFileRead(IFileContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                if (Full(strings))
                    break;
                var s = ext.ProcessFileRead(_backend, context);
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessSnapshotsDeletion(ISnapshotContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                if (Full(strings))
                    break;
                var s = ext.ProcessSnapshotDeletion(_backend, context);
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessAuthentication(IAuthenticationContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                if (Full(strings))
                    break;
                var s = ext.ProcessAuthentication(_backend, context);
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessChanges(IChangesetContext context)
        {
            var strings = new List<string>();
            foreach (var ext in LogHandlers)
            {
                if (Full(strings))
                    break;
                var s = ext.ProcessChanges(_backend, context);
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }

            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessMetadataChanged(IMetadataContext context)
        {
             var strings = new List<string>();
            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessPersonChanged(IPersonChangedContext context)
        {
            var strings = new List<string>();
            Append(context, strings);
            return strings.ToArray();
        }

        public string[] ProcessOrgUnitChanged(IOrgUnitChangedContext context)
        {
            var strings = new List<string>();
            Append(context, strings);
            return strings.ToArray();
        }

        private static bool Full(ICollection<string> strings)
        {
            // Counts each string plus one newline. For example, with a limit of 100, a
            // two-character newline and strings of 40 and 50 characters, the sum is 42 + 52 = 94,
            // which is below the limit, so collection continues.
            if (strings.Sum(s => s.Length + Environment.NewLine.Length) < JournalText.MaxPluginLength)
                return false;

            // The marker counts toward later sums. The Contains check prevents a second marker
            // when Append checks an already full list again.
            if (!strings.Contains(TruncationMarker))
                strings.Add(TruncationMarker);
            return true;
        }

        private void Append(IBaseEventContext context, ICollection<string> strings)
        {
            // An appender is skipped once the list is full, including when the handlers already
            // filled it.
            foreach (var appender in Appenders)
            {
                if (Full(strings))
                    break;
                var s = appender.ProcessEvent(_backend, context);
                // Appender output is previewed to the same per-string maximum as handler output.
                if (!string.IsNullOrEmpty(s))
                    strings.Add(JournalText.Preview(s, JournalText.MaxPluginLength));
            }
        }
    }
}
