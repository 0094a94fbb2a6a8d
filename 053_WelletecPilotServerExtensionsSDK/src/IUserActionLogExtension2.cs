/*
 * Obsolete extension of IUserActionLogExtension that adds hooks for license, file read, snapshot
 * deletion and authentication contexts. Implementers must also provide the three inherited
 * methods, and IUserActionAppender's single ProcessEvent replaces all of them.
 */
using System;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    [Obsolete("Use IUserActionAppender instead")]
    public interface IUserActionLogExtension2 : IUserActionLogExtension
    {
        string ProcessLicense(IModifierBackend backend, ILicenseContext context);

        string ProcessFileRead(IModifierBackend backend, IFileContext context);

        string ProcessSnapshotDeletion(IModifierBackend backend, ISnapshotContext context);

        string ProcessAuthentication(IModifierBackend backend, IAuthenticationContext context);
    }
}
