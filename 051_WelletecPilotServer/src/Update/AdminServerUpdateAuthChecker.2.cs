/*
 * Wraps the update API so each call first checks that an administrator is authorized and then
 * forwards to the wrapped implementation.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Update
{
    class AdminServerUpdateAuthChecker : IAdminServerUpdateApi
    {
        private IAuthenticationObject _auth;
        private IAdminServerUpdateApi _adminServerUpdateApiUnchecked;

        public AdminServerUpdateAuthChecker(IAuthenticationObject auth, IAdminServerUpdateApi adminServerUpdateApi)
        {
            _auth = auth;
            AdminServerUpdateApi = adminServerUpdateApi;
        }

        /// <summary>
        /// The check runs on every read rather than once at construction, so losing admin rights
        /// refuses the next call. The setter does no check, which lets the constructor store the
        /// target.
        /// </summary>
        private IAdminServerUpdateApi AdminServerUpdateApi
        {
            get
            {
                if (!_auth.IsAdminAuthorized)
                {
                    throw new PilotServerException("There is no authorized administrator");
                }
                return _adminServerUpdateApiUnchecked;
            }
            set { _adminServerUpdateApiUnchecked = value; }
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
