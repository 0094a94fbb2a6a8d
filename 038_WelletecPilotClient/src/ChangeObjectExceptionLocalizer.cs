/*
 * Maps the error kind of a failed object change to a user-facing message taken from the localized
 * resources.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client
{
    public static class ChangeObjectExceptionLocalizer
    {
        /// <summary>
        /// Each known kind returns its own resource string. The custom kind returns the message
        /// carried by the exception info instead of a resource. Any other kind yields null, so
        /// callers must handle a null result.
        /// </summary>
        public static string Localize(IChangeObjectExceptionInfo ex)
        {
            switch (ex.ErrorKind)
            {
                case ChangeObjectErrorKind.InvalidOperation:
                    return Resources.ErrorKindInvalidOperation;
                case ChangeObjectErrorKind.AccessDenied:
                    return Resources.ErrorKindAccessDenied;
                case ChangeObjectErrorKind.FrozenObject:
                    return Resources.ErrorKindFrozenObject;
                case ChangeObjectErrorKind.ObjectAlreadyExists:
                    return Resources.ErrorKindObjectAlreadyExists;
                case ChangeObjectErrorKind.ObjectNotFound:
                    return Resources.ErrorKindObjectNotFound;
                case ChangeObjectErrorKind.TaskStateMachineViolation:
                    return Resources.ErrorKindTaskStateMachineViolation;
                case ChangeObjectErrorKind.CustomChangeObjectErrorKind:
                    return ex.CustomMessage;
                default:
                    return null;
            }
        }
    }
}
