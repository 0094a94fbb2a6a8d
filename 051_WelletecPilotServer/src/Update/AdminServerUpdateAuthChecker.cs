/*
 * Wraps an update API so that every call first checks that an administrator is authorized,
 * throwing PilotServerException when not and forwarding to the wrapped instance when the check
 * passes.
 */
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Update
{
    internal class AdminServerUpdateAuthChecker(IAuthenticationObject auth, IAdminServerUpdateApi adminServerUpdateApi) : IAdminServerUpdateApi
    {
        private IAuthenticationObject _auth = auth;
        private IAdminServerUpdateApi _adminServerUpdateApiUnchecked = adminServerUpdateApi;

        /// <summary>
        /// The check runs on each get rather than once at construction, so authorization granted or
        /// lost later takes effect on the next call.
        /// </summary>
        private IAdminServerUpdateApi AdminServerUpdateApi
        {
            get
            {
                if (!_auth.IsAdminAuthorized)
                    throw new PilotServerException("There is no authorized administrator");
                return _adminServerUpdateApiUnchecked;
            }
            set => _adminServerUpdateApiUnchecked = value;
        }

        public void StartUpdateServer()
        {
            AdminServerUpdateApi.StartUpdateServer();
        }

        public void UploadUpdatePackageToServer(string updateVersion, byte[] buffer, long pos)
        {
            AdminServerUpdateApi.UploadUpdatePackageToServer(updateVersion, buffer, pos);
        }
    }
}
