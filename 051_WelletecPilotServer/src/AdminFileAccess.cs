/*
 * Provides one shared file-access object under a fixed admin login that reports access as granted
 * for every file and object id pair.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class AdminFileAccess : IFileAccess
    {
        public static readonly IFileAccess Instance = new AdminFileAccess();

        private AdminFileAccess()
        {
        }

        public string UserLogin => "$db_admin$";

        public async Task<bool> ValidateAccessAsync(Guid fileId, Guid objectId)
        {
            return await Task.FromResult(true);
        }
    }
}
