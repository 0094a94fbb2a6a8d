/*
 * Carries a user login and asynchronously validates access to a file id through an object id.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public interface IFileAccess
    {
        string UserLogin { get; }
        Task<bool> ValidateAccessAsync(Guid fileId, Guid objectId);
    }
}
