/*
 * Lets legacy IUserActionLogExtension implementations be used wherever IUserActionLogExtension2 is
 * expected. The three callbacks the old interface has are forwarded, the newer ones return an
 * empty string, and ProcessEvent returns null. GetUserActionLoggers gathers both kinds from the
 * extension manager and wraps the legacy ones.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Extensions
{
    internal class UserActionLogExt : IUserActionLogExtension2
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
        /// The newer callbacks have no legacy counterpart, so they produce an empty string for
        /// every context.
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
        /// Returns an empty sequence when no manager is given. Otherwise the result is lazy,
        /// combining extensions resolved under the new interface with a fresh wrapper around each
        /// legacy one.
        /// </summary>
        public static IEnumerable<IUserActionLogExtension2> GetUserActionLoggers(IServerExtensionManager serverExtManager)
        {
            if (serverExtManager != null)
                return serverExtManager.Resolve<IUserActionLogExtension2>()
                    .Union(serverExtManager.Resolve<IUserActionLogExtension>().Select(x => new UserActionLogExt(x)));
            return Enumerable.Empty<IUserActionLogExtension2>();
        }

        public string ProcessEvent(IModifierBackend backend, IBaseEventContext context)
        {
            return null;
        }
    }
}
