/*
 * Supplies one shared file-access policy that reports a fixed administrator login and grants
 * access to every file and object pair without any check.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class AdminFileAccess : IFileAccess
    {
        private AdminFileAccess()
        {
        }

        public string UserLogin
        {
            get { return "$db_admin$"; }
        }

        public async Task<bool> ValidateAccessAsync(Guid fileId, Guid objectId)
        {
            return await Task.FromResult(true);
        }

        public static readonly IFileAccess Instance = new AdminFileAccess();
    }
}
