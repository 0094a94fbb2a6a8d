/*
 * Adapts loggers that implement only IUserActionLogExtension to IUserActionLogExtension2, so
 * callers can treat both kinds alike. Position, person-on-position and changeset events are
 * forwarded to the wrapped logger. The license, file-read, snapshot-deletion and authentication
 * handlers return an empty string, and ProcessEvent returns null. GetUserActionLoggers gathers
 * both kinds from the extension manager, wrapping the older ones.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using System.Linq;

namespace Welletec.Pilot.Server.Extensions
{
    class UserActionLogExt : IUserActionLogExtension2
    {
        private readonly IUserActionLogExtension _userActionLogExtension;

        public UserActionLogExt(IUserActionLogExtension userActionLogExtension)
        {
            _userActionLogExtension = userActionLogExtension;
        }

        public string ProcessPositionChanged(IModifierBackend backend, IPositionChangedContext context)
        {
            return _userActionLogExtension.ProcessPositionChanged(backend, context);
        }

        public string ProcessPersonOnPosition(IModifierBackend backend, IPersonPositionChangedContext context)
        {
            return _userActionLogExtension.ProcessPersonOnPosition(backend, context);
        }

        public string ProcessChanges(IModifierBackend backend, IChangesetContext context)
        {
            return _userActionLogExtension.ProcessChanges(backend, context);
        }

        /// <summary>
        /// This and the next three handlers ignore the wrapped logger and return an empty string
        /// for any context.
        /// </summary>
        public string ProcessLicense(IModifierBackend backend, ILicenseContext context)
        {
            return string.Empty;
        }

        public string ProcessFileRead(IModifierBackend backend, IFileContext context)
        {
            return string.Empty;
        }

        public string ProcessSnapshotDeletion(IModifierBackend backend, ISnapshotContext context)
        {
            return string.Empty;
        }

        public string ProcessAuthentication(IModifierBackend backend, IAuthenticationContext context)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns a lazy sequence: the manager is queried and new wrappers are created each time
        /// it is enumerated. A null manager gives an empty sequence.
        /// </summary>
        public static IEnumerable<IUserActionLogExtension2> GetUserActionLoggers(IServerExtensionManager serverExtManager)
        {
            if (serverExtManager != null)
            {
                var eventLoggers =
                    serverExtManager.Resolve<IUserActionLogExtension2>()
                        .Union(serverExtManager.Resolve<IUserActionLogExtension>()
                            .Select(x => new UserActionLogExt(x)));

                return eventLoggers;
            }

            return Enumerable.Empty<IUserActionLogExtension2>();
        }

        /// <summary>
        /// Returns null, unlike the handlers above, which return an empty string.
        /// </summary>
        public string ProcessEvent(IModifierBackend backend, IBaseEventContext context)
        {
            return null;
        }
    }
}
