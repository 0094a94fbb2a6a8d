/*
 * Defines how callers get an attachments verifier for creating a version or a task, and the
 * verifier's contract: start verifying one object or a list asynchronously, then call EndVerify.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Services.AttachmentVerificationService
{
    public enum AttachmentVerificationType
    {
        CreateVersion,
        CreateTask
    }

    public interface IAttachmentsVerificationFactory
    {
        IAttachmentsVerifier GetVerifier(AttachmentVerificationType verificationType);
    }

    public interface IAttachmentsVerifier
    {
        Task<bool> BeginVerify(IList<IObject> objects);
        Task<bool> BeginVerify(IObject @object);
        void EndVerify();
    }
}
