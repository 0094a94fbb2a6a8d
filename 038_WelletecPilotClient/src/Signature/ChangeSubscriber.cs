/*
 * Subscribes to change notifications for one object by building a SubscribeToChangesCommand from
 * the stored context and object id and handing its execution to the dispatcher held by
 * DispatcherHolder through BeginInvoke.
 */
using System;
using Welletec.Pilot.Client.Controls.Commands;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Signature
{
    internal class ChangeSubscriber
    {
        private readonly IContext _context;
        private readonly Guid _objectId;

        public ChangeSubscriber(IContext context, Guid objectId)
        {
            _context = context;
            _objectId = objectId;
        }

        public void SubscribeToChanges()
        {
            // The command gets the ids through a delegate that yields a one-element array holding
            // only this object's id.
            ExecuteInUiThread(() => new SubscribeToChangesCommand(() => new[] { _objectId }, _context).Execute());
        }

        private void ExecuteInUiThread(Action action)
        {
            DispatcherHolder.Dispatcher.BeginInvoke(action);
        }
    }
}
