/*
 * Holds one external-task listener per kind of work: file processing, collision detection, model
 * checking, metadata update and coordination model creation. It also accepts incoming external
 * tasks and cancellations by id.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;

namespace Welletec.Pilot.BimServer.Process.ExternalTask
{
    internal interface IExternalTasksListenersContainer
    {
        IExternalTasksListener ProcessingFileListener { get; }
        IExternalTasksListener CollisionDetectorListener { get; }
        IExternalTasksListener BimModelCheckerListener { get; }
        IExternalTasksListener BimMetadataUpdateListener { get; }
        IExternalTasksListener BimCoordinationCreateListener { get; }

        Task ProcessExternalTaskAsync(DExternalTask externalTask);
        Task CancelTaskAsync(Guid id);
    }
}
