namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Why a change to an object was refused. The value travels with ChangeObjectException from
    /// the server to the client, so existing values must keep their numbers.
    /// </summary>
    public enum ChangeObjectErrorKind
    {
        GeneralError = 0,
        InvalidOperation = 1,
        AccessDenied = 2,
        FrozenObject = 3,
        ObjectAlreadyExists = 4,
        ObjectNotFound = 5,
        TaskStateMachineViolation = 6,
        /// <summary>
        /// The refusal comes with its own text for the user, in CustomMessage.
        /// </summary>
        CustomChangeObjectErrorKind = 7,
        Access = 8,
        NoPermission = 9,
        StructuralCollision = 10,
        IdDuplicated = 11,
        NotFound = 12,
        ObjectNotExists = 13,
        ObjectVerificationFailed = 14,
        OtherError = 15,
        OutdatedClient = 16,
        ParentNotFound = 17
    }
}
