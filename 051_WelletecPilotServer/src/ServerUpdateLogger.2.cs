/*
 * Wraps another IServerUpdateApi and forwards each call to it unchanged. Every method catches any
 * exception, logs it as an error with the current method's reflection info, and rethrows it with
 * throw; so the caller sees the original exception and stack trace. Only GetUpdatePackageSize and
 * GetPackagePathOnServer also log their arguments at info level before forwarding.
 */
using System;
using System.Reflection;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Логирование вызовов удаленного сервера обновлений
    /// </summary>
    class ServerUpdateLogger : IServerUpdateApi
    {
        private readonly IServerUpdateApi _serverUpdate;
        private readonly ILog _log;

        public ServerUpdateLogger(IServerUpdateApi serverUpdate, ILog log)
        {
            _serverUpdate = serverUpdate;
            _log = log;
        }

        /// <summary>
        /// Success is not logged here; only failures reach the log.
        /// </summary>
        public byte[] UploadUpdatePackageToClient(long pos, int count, string updatePath)
        {
            try
            {
                return _serverUpdate.UploadUpdatePackageToClient(pos, count, updatePath);
            }
            catch (Exception ex)
            {
                _log.Error(MethodInfo.GetCurrentMethod(), ex);
                throw;
            }
        }

        public long GetUpdatePackageSize(string updateFilePath)
        {
            try
            {
                // Builds a format string such as "long GetUpdatePackageSize({0})" whose one
                // placeholder receives the path.
                _log.InfoFormat("long " + nameof(GetUpdatePackageSize) + "({0})", updateFilePath);
                return _serverUpdate.GetUpdatePackageSize(updateFilePath);
            }
            catch (Exception ex)
            {
                _log.Error(MethodInfo.GetCurrentMethod(), ex);
                throw;
            }
        }

        public string GetServerVersion()
        {
            try
            {
                return _serverUpdate.GetServerVersion();
            }
            catch (Exception ex)
            {
                _log.Error(MethodInfo.GetCurrentMethod(), ex);
                throw;
            }
        }

        public string GetPackagePathOnServer(string searchTag, string environment)
        {
            try
            {
                // Logs both arguments through placeholders {0} and {1} before forwarding.
                _log.InfoFormat("string " + nameof(GetPackagePathOnServer) + "({0}, {1})", searchTag, environment);
                return _serverUpdate.GetPackagePathOnServer(searchTag, environment);
            }
            catch (Exception ex)
            {
                _log.Error(MethodInfo.GetCurrentMethod(), ex);
                throw;
            }
        }

        public bool CheckUpdateAvailability()
        {
            try
            {
                return _serverUpdate.CheckUpdateAvailability();
            }
            catch (Exception ex)
            {
                _log.Error(MethodInfo.GetCurrentMethod(), ex);
                throw;
            }
        }
    }
}
