/*
 * Wraps another IBimServer so that any exception from a forwarded call is logged and rethrown
 * unchanged. Event handlers are attached directly to the wrapped server, so this class keeps no
 * handler list. Dispose forwards without any logging.
 */
using System;
using System.Security;
using log4net;

namespace Welletec.Pilot.BimServer.Process
{
    public class BimServerLogger : IBimServer
    {
        private readonly IBimServer _bimServer;
        private readonly ILog _logger;

        public BimServerLogger(IBimServer bimServer, ILog logger)
        {
            _bimServer = bimServer;
            _logger = logger;
        }

        public void Connect()
        {
            // Only the parameterless Connect writes an entry before the call; the overload with
            // credentials logs nothing before its call, so url, login and password are not written
            // here.
            _logger.InfoFormat("Try to connect using settings file");
            try
            {
                _bimServer.Connect();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // throw; keeps the original stack trace, so callers see the wrapped server's
                // exception as it was thrown.
                throw;
            }
        }

        public void Connect(string url, string login, SecureString pass)
        {
            try
            {
                _bimServer.Connect(url, login, pass);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public void Disconnect()
        {
            try
            {
                _bimServer.Disconnect();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public string GetStatus()
        {
            try
            {
                // A successful result passes through untouched; only failures add a log entry.
                return _bimServer.GetStatus();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public void SetThreadsCount(int count)
        {
            try
            {
                _bimServer.SetThreadsCount(count);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public void UpdateRabbitMqParams(string hostName, int port, string username, string pass)
        {
            try
            {
                _bimServer.UpdateRabbitMqParams(hostName, port, username, pass);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public event EventHandler<string> ConnectionStateMessage
        {
            // Add and remove go straight to the wrapped server, which holds the handlers.
            add { _bimServer.ConnectionStateMessage += value; }
            remove { _bimServer.ConnectionStateMessage -= value; }
        }

        public int GetThreadsCount()
        {
            try
            {
                return _bimServer.GetThreadsCount();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public int GetCollisionDetectorThreadsCount()
        {
            try
            {
                return _bimServer.GetCollisionDetectorThreadsCount();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public void SetCollisionDetectorThreadsCount(int count)
        {
            try
            {
                _bimServer.SetCollisionDetectorThreadsCount(count);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public void Dispose()
        {
            // Dispose is the only member that checks for a null wrapped server, and it logs
            // nothing.
            _bimServer?.Dispose();
        }
    }
}
