/*
 * Wraps an update API and logs each failed call with the current method and the exception before
 * rethrowing it; starting the update also writes an info line first.
 */
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Reflection;
using log4net;

namespace Welletec.Pilot.Server.Update
{
    internal class AdminServerUpdateLogger : IAdminServerUpdateApi
    {
        private IAdminServerUpdateApi _adminServerUpdateApi;
        private ILog _log;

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
            catch (Exception e)
            {
                // The MethodBase is the log message, so the entry names this wrapper method rather
                // than the inner implementation.
                _log.Error(MethodBase.GetCurrentMethod(), e);
                // A bare throw keeps the original stack trace for callers further up.
                throw;
            }
        }

        public void StartUpdateServer()
        {
            try
            {
                _log.Info("void StartUpdateServer()");
                _adminServerUpdateApi.StartUpdateServer();
            }
            catch (Exception e)
            {
                _log.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }
    }
}
