/*
 * Asks the processing server, through the objects repository, to create a coordination model for a
 * project when none exists. The call runs as a thread-pool task, and any exception from it goes to
 * the exception listener instead of reaching the caller.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.SDK;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Viewer
{
    class CoordinationModelCreator : ICoordinationModelClientCreator
    {
        private readonly IObjectsRepository _repository;
        private readonly IExceptionListener _exceptionListener;

        public CoordinationModelCreator(IObjectsRepository repository, IExceptionListener exceptionListener)
        {
            _repository = repository;
            _exceptionListener = exceptionListener;
        }

        public async Task CreateCoordinationModelIfNotExists(Guid projectId)
        {
            try
            {
                await Task.Run(async () =>
                {
                    await ProcessingServerCommands.CreateCoordinationModelIfNotExistsAsync(_repository, projectId);
                });
            }
            catch (Exception ex)
            {
                _exceptionListener.HandleError(ex);
            }
        }
    }
}
