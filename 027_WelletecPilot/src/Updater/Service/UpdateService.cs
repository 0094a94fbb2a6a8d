/*
 * Adapts ServiceUpdater to the Windows service model. It creates one worker in the constructor and
 * forwards the start and stop calls to it, logging each call.
 */
using System;
using System.ServiceProcess;
using Welletec.Pilot.Common;
using log4net;

namespace Welletec.Pilot.Updater.Service
{
    public class UpdateService : ServiceBase
    {
        private readonly ServiceUpdater _service;

        private readonly ILog _logger = LogManager.GetLogger(typeof(UpdateService));

        public UpdateService()
        {
            _service = new ServiceUpdater();
        }

        /// <summary>
        /// Any exception is logged and then rethrown, so ServiceBase still sees the start or stop
        /// as failed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                _logger.Info(LocalEnvironment.GetInfo());
                _logger.InfoFormat("{0} OnStart", ServiceName);

                _service.OnStart();
            }
            catch (Exception e)
            {
                _logger.Error("OnStart", e);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _logger.Info(ServiceName + " OnStop");
                _service.OnStop();
            }
            catch (Exception e)
            {
                _logger.Error("OnStop", e);
                throw;
            }
        }
    }
}
