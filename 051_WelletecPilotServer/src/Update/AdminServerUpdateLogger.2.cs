/*
 * Wraps another IAdminServerUpdateApi and forwards each call to it unchanged, adding log4net
 * logging around the call. Any exception from the wrapped call is logged at error level with the
 * current method and the exception, then rethrown, so callers still see the failure.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using log4net.Config;

namespace Welletec.Pilot.Server.Update
{
    class AdminServerUpdateLogger : IAdminServerUpdateApi
    {
        private readonly IAdminServerUpdateApi _adminServerUpdateApi;
        private readonly ILog _log;

        public AdminServerUpdateLogger(IAdminServerUpdateApi adminServerUpdateApi, ILog log)
        {
            _adminServerUpdateApi = adminServerUpdateApi;
            _log = log;
        }

        public void UploadUpdatePackageToServer(string updateVersion, byte[] buffer, long pos)
        {
            try
            {           
                _adminServerUpdateApi.UploadUpdatePackageToServer(updateVersion, buffer, pos);
            }
            catch (Exception ex)
            {
                _log.Error(System.Reflection.MethodInfo.GetCurrentMethod(), ex);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }            
        }

        public void StartUpdateServer()
        {
            try
            {
                // The info line is written before the call is forwarded, so it appears even when
                // the call fails.
                _log.Info("void StartUpdateServer()");
                _adminServerUpdateApi.StartUpdateServer();
            }
            catch (Exception ex)
            {
                _log.Error(System.Reflection.MethodInfo.GetCurrentMethod(), ex);
                throw;
            }           
        }
    }
}
