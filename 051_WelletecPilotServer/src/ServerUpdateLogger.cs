/*
 * Wraps another IServerUpdateApi and forwards each call unchanged, adding logging around it. Every
 * method logs an exception together with the current method and rethrows it with a bare throw, so
 * callers see the original exception and stack trace. GetUpdatePackageSize and
 * GetPackagePathOnServer also log their arguments at Info level before forwarding; the other three
 * log only on failure.
 */
using System;
using System.Reflection;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class ServerUpdateLogger : IServerUpdateApi
    {
        private readonly IServerUpdateApi _serverUpdate;
        private readonly ILog _log;

        /// <summary>
        /// Both dependencies are stored as given; the wrapped instance does the real work.
        /// </summary>
        public ServerUpdateLogger(IServerUpdateApi serverUpdate, ILog log)
        {
            _serverUpdate = serverUpdate;
            _log = log;
        }

        public byte[] UploadUpdatePackageToClient(long pos, int count, string updatePath)
        {
            try
            {
                return _serverUpdate.UploadUpdatePackageToClient(pos, count, updatePath);
            }
            catch (Exception ex)
            {
                // GetCurrentMethod runs in this synchronous wrapper, so the logged object is this
                // wrapper's method, not the inner implementation's.
                _log.Error(MethodInfo.GetCurrentMethod(), ex);
                throw;
            }
        }

        public long GetUpdatePackageSize(string updateFilePath)
        {
            try
            {
                // The arguments are logged before the call, so the entry appears even when the
                // inner call fails.
                _log.InfoFormat("long GetUpdatePackageSize({0})", updateFilePath);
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
                _log.InfoFormat("string GetPackagePathOnServer({0}, {1})", searchTag, environment);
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
